/*
 * Enumerates named easing curves as integers counting up from zero; only the names are declared
 * here, with no curve formulas.
 */
using UnityEngine;

namespace lemon
{
	public enum Ease
	{
		Linear,
		InQuad,OutQuad,InOutQuad,InQuadCubic,OutQuadCubic,
		InCubic,OutCubic,InOutCubic,
		InQuartic,OutQuartic,InOutQuartic,
		InQuintic,OutQuintic,InOutQuintic,
		InSin,OutSin,InOutSin,
		InCirc,OutCirc,InOutCirc,
		InBackSuperLight,OutBackSuperLight,InOutBackSuperLight,
		InBackSuperSuperLight,OutBackSuperSuperLight,OutBackSuperSuperSuperLight,InOutBackSuperSuperLight,
		InBackLight,OutBackLight,InOutBackLight,
		InBack,OutBack,InOutBack,
		InBackStrong,InBackSuperStrong,OutBackStrong,OutBackSuperStrong,InOutBackStrong,
		CenterQuad,CenterQuartic,Explosion,
		InBackOutQuad,
		/// <summary>
		/// Count is not a curve: its value equals the number of members before it, so it can bound
		/// loops or arrays over the curves.
		/// </summary>
		Count,
	}
}
