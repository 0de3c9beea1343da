/*
 * Maps a normalised time to eased progress for each Ease style. InterpolateEase clamps t and then
 * dispatches to small curve helpers. An Out curve is its In curve mirrored as 1 - In(1 - t).
 * InOut, Center and InOutBack build each half from a doubled t scaled to half height. GetOpposite
 * pairs each In style with its Out style so that a curve can be run backwards.
 */
using UnityEngine;

namespace lemon
{
	/// <summary>
	/// Ease curves for the Ease styles: each maps a normalised time 0..1 to a progress that is 0 at
	/// the start and 1 at the end; back and explosion styles may leave 0..1 in between.
	/// </summary>
	public static class Easings
	{
		/// <summary>
		/// Overshoot amount for the back curves, which the variants scale from 0.05 to 2.5 times.
		/// With s = c_back, InBack at t = 0.5 gives 0.25 * (2.70158 * 0.5 - 1.70158) ≈ -0.088.
		/// </summary>
		const float c_back = 1.70158f;

		public static float InterpolateEase(Ease ease, float t)
		{
			// Pinned first so every case sees t in 0..1; t = 1.3 returns the curve's value at 1.
			t = Mathf.Clamp01(t);

			switch (ease)
			{
				case Ease.InQuad: return InQuad(t);
				case Ease.OutQuad: return OutQuad(t);
				case Ease.InOutQuad: return InOutQuad(t);
				case Ease.InQuadCubic: return InPower(t, 2.5f);
				case Ease.OutQuadCubic: return 1f - InPower(1f - t, 2.5f);
				case Ease.InCubic: return InCubic(t);
				case Ease.OutCubic: return OutCubic(t);
				case Ease.InOutCubic: return InOutCubic(t);
				case Ease.InQuartic: return InQuartic(t);
				case Ease.OutQuartic: return OutQuartic(t);
				case Ease.InOutQuartic: return InOut(t, 4f);
				case Ease.InQuintic: return InQuintic(t);
				case Ease.OutQuintic: return 1f - InQuintic(1f - t);
				case Ease.InOutQuintic: return InOut(t, 5f);
				case Ease.InSin: return InSin(t);
				case Ease.OutSin: return OutSin(t);
				case Ease.InOutSin: return 0.5f - 0.5f * Mathf.Cos(t * Mathf.PI);
				case Ease.InCirc: return 1f - Mathf.Sqrt(1f - t * t);
				case Ease.OutCirc: return Mathf.Sqrt(1f - (1f - t) * (1f - t));
				// Each half is a quarter circle squeezed to half height; at t = 0.5 both branches
				// give 0.5, so the two halves join without a jump.
				case Ease.InOutCirc: return t < 0.5f ? (1f - Mathf.Sqrt(1f - 4f * t * t)) * 0.5f : (1f + Mathf.Sqrt(1f - (2f - 2f * t) * (2f - 2f * t))) * 0.5f;
				case Ease.InBackSuperSuperLight: return InBack(t, c_back * 0.15f);
				case Ease.OutBackSuperSuperLight: return OutBack(t, c_back * 0.15f);
				case Ease.OutBackSuperSuperSuperLight: return OutBack(t, c_back * 0.05f);
				case Ease.InOutBackSuperSuperLight: return InOutBack(t, c_back * 0.15f);
				case Ease.InBackSuperLight: return InBack(t, c_back * 0.3f);
				case Ease.OutBackSuperLight: return OutBack(t, c_back * 0.3f);
				case Ease.InOutBackSuperLight: return InOutBack(t, c_back * 0.3f);
				case Ease.InBackLight: return InBack(t, c_back * 0.6f);
				case Ease.OutBackLight: return OutBack(t, c_back * 0.6f);
				case Ease.InOutBackLight: return InOutBack(t, c_back * 0.6f);
				case Ease.InBack: return InBack(t, c_back);
				case Ease.OutBack: return OutBack(t, c_back);
				case Ease.InOutBack: return InOutBack(t, c_back);
				case Ease.InBackStrong: return InBack(t, c_back * 1.5f);
				case Ease.InBackSuperStrong: return InBack(t, c_back * 2.5f);
				case Ease.OutBackStrong: return OutBack(t, c_back * 1.5f);
				case Ease.OutBackSuperStrong: return OutBack(t, c_back * 2.5f);
				case Ease.InOutBackStrong: return InOutBack(t, c_back * 1.5f);
				case Ease.CenterQuad: return Center(t, 2f);
				case Ease.CenterQuartic: return Center(t, 4f);
				// Dividing by 1 - 2^-10 lifts the end to exactly 1, where the raw curve would stop
				// near 0.999.
				case Ease.Explosion: return (1f - Mathf.Pow(2f, -10f * t)) / (1f - Mathf.Pow(2f, -10f));
				// InBack squeezed into the first half, dipping below 0, then OutQuad over the
				// second half; both halves meet at 0.5.
				case Ease.InBackOutQuad: return t < 0.5f ? InBack(2f * t, c_back) * 0.5f : 0.5f + OutQuad(2f * t - 1f) * 0.5f;
				// Styles not listed, such as a linear one, return t unchanged.
				default: return t;
			}
		}

		/// <summary>
		/// The style that traces the same curve backwards in time, used by inverse interpolations.
		/// </summary>
		public static Ease GetOpposite(Ease ease)
		{
			switch (ease)
			{
				case Ease.InQuad: return Ease.OutQuad;
				case Ease.OutQuad: return Ease.InQuad;
				case Ease.InQuadCubic: return Ease.OutQuadCubic;
				case Ease.OutQuadCubic: return Ease.InQuadCubic;
				case Ease.InCubic: return Ease.OutCubic;
				case Ease.OutCubic: return Ease.InCubic;
				case Ease.InQuartic: return Ease.OutQuartic;
				case Ease.OutQuartic: return Ease.InQuartic;
				case Ease.InQuintic: return Ease.OutQuintic;
				case Ease.OutQuintic: return Ease.InQuintic;
				case Ease.InSin: return Ease.OutSin;
				case Ease.OutSin: return Ease.InSin;
				case Ease.InCirc: return Ease.OutCirc;
				case Ease.OutCirc: return Ease.InCirc;
				case Ease.InBackSuperLight: return Ease.OutBackSuperLight;
				case Ease.OutBackSuperLight: return Ease.InBackSuperLight;
				case Ease.InBackSuperSuperLight: return Ease.OutBackSuperSuperLight;
				case Ease.OutBackSuperSuperLight: return Ease.InBackSuperSuperLight;
				// No In style uses weight 0.05, so this one maps to the 0.15 style and the pairing
				// is not one to one.
				case Ease.OutBackSuperSuperSuperLight: return Ease.InBackSuperSuperLight;
				case Ease.InBackLight: return Ease.OutBackLight;
				case Ease.OutBackLight: return Ease.InBackLight;
				case Ease.InBack: return Ease.OutBack;
				case Ease.OutBack: return Ease.InBack;
				case Ease.InBackStrong: return Ease.OutBackStrong;
				case Ease.OutBackStrong: return Ease.InBackStrong;
				case Ease.InBackSuperStrong: return Ease.OutBackSuperStrong;
				case Ease.OutBackSuperStrong: return Ease.InBackSuperStrong;
				case Ease.Explosion: return Ease.InQuintic;
				// Unlisted styles come back as they are; for the InOut and Center curves, which
				// satisfy f(1 - t) = 1 - f(t), that is their own reverse.
				default: return ease;
			}
		}

		public static float InQuad(float t) { return t * t; }
		public static float OutQuad(float t) { return t * (2f - t); }
		public static float InOutQuad(float t) { return InOut(t, 2f); }
		public static float InCubic(float t) { return t * t * t; }
		public static float OutCubic(float t) { return 1f - InCubic(1f - t); }
		public static float InOutCubic(float t) { return InOut(t, 3f); }
		public static float InQuartic(float t) { return t * t * t * t; }
		public static float OutQuartic(float t) { return 1f - InQuartic(1f - t); }
		public static float InQuintic(float t) { return t * t * t * t * t; }
		public static float InSin(float t) { return 1f - Mathf.Cos(t * Mathf.PI * 0.5f); }
		public static float OutSin(float t) { return Mathf.Sin(t * Mathf.PI * 0.5f); }

		static float InPower(float t, float power)
		{
			// Pow of a negative base with a fractional power such as 2.5 gives NaN, so negative
			// values are floored to 0 first.
			return Mathf.Pow(Mathf.Max(t, 0f), power);
		}

		static float InOut(float t, float power)
		{
			// With power 2, t = 0.25 gives 0.5^2 * 0.5 = 0.125 and t = 0.75 gives 1 - 0.125 =
			// 0.875.
			return t < 0.5f ? InPower(2f * t, power) * 0.5f : 1f - InPower(2f - 2f * t, power) * 0.5f;
		}

		/// <summary>
		/// Fast at both ends and slow through the middle: the reverse of InOut.
		/// </summary>
		static float Center(float t, float power)
		{
			// With power 2, t = 0.25 gives (1 - 0.25) * 0.5 = 0.375 and t = 0.75 gives 0.5 + 0.125
			// = 0.625, so the curve moves fast near both ends.
			return t < 0.5f ? (1f - InPower(1f - 2f * t, power)) * 0.5f : 0.5f + InPower(2f * t - 1f, power) * 0.5f;
		}

		static float InBack(float t, float s)
		{
			// Gives 0 at t = 0 and 1 at t = 1 for any s, and goes negative for t below s / (s +
			// 1), which is about 0.63 for c_back.
			return t * t * ((s + 1f) * t - s);
		}

		static float OutBack(float t, float s)
		{
			return 1f - InBack(1f - t, s);
		}

		static float InOutBack(float t, float s)
		{
			// The overshoot is raised by 1.525 before the halves are built; with c_back, s becomes
			// about 2.595.
			s *= 1.525f;
			return t < 0.5f ? InBack(2f * t, s) * 0.5f : 1f - InBack(2f - 2f * t, s) * 0.5f;
		}
	}
}
