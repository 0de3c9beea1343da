using System;
using UnityEngine;

namespace lemon.flat
{
	/// <summary>
	/// Contour with 4 rounded corners.
	/// </summary>
	[Serializable]
	public class QuadRoundedCornersContour : Contour
	{
		/// <summary>
		/// Animates height. With the current-value constructor, the start is read again when the
		/// action begins, not when it is built.
		/// </summary>
		public class HeightInterpolation : FloatInterpolation
		{
			public QuadRoundedCornersContour target;

			public bool useCurrentValueAsStart;

			public HeightInterpolation(QuadRoundedCornersContour target, float end, float time, Ease style)
				: base(target.height, end, time, style)
			{
				this.target = target;
				this.useCurrentValueAsStart = true;
			}

			public HeightInterpolation(QuadRoundedCornersContour target, float start, float end, float time, Ease style)
				: base(start, end, time, style)
			{
				this.target = target;
				this.useCurrentValueAsStart = false;
			}

			/// <summary>
			/// Writes the start value immediately so the first frame shows it before any Step.
			/// </summary>
			protected override void OnStart()
			{
				if (this.useCurrentValueAsStart)
				{
					this.m_start = this.target.height;
				}
				this.target.height = this.m_start;
			}

			protected override void OnFinish()
			{
				base.OnFinish();
				this.target.height = this.m_end;
			}

			protected override ActionStatus Step()
			{
				ActionStatus result = base.Step();
				this.target.height = this.val;
				return result;
			}

			/// <summary>
			/// The inverse swaps start and end and uses the opposite ease, keeping the
			/// current-value flag and the copied attributes.
			/// </summary>
			public override Action GenerateInverse()
			{
				Ease ease = Easings.GetOpposite(this.m_ease);
				HeightInterpolation heightInterpolation = new HeightInterpolation(this.target, this.m_end, this.m_start, base.GetTime(), ease);
				heightInterpolation.useCurrentValueAsStart = this.useCurrentValueAsStart;
				heightInterpolation.CopyAttributes(this);
				return heightInterpolation;
			}
		}

		public class WidthInterpolation : FloatInterpolation
		{
			public QuadRoundedCornersContour target;

			public bool useCurrentValueAsStart;

			public WidthInterpolation(QuadRoundedCornersContour target, float end, float time, Ease style)
				: base(target.width, end, time, style)
			{
				this.target = target;
				this.useCurrentValueAsStart = true;
			}

			public WidthInterpolation(QuadRoundedCornersContour target, float start, float end, float time, Ease style)
				: base(start, end, time, style)
			{
				this.target = target;
				this.useCurrentValueAsStart = false;
			}

			protected override void OnStart()
			{
				if (this.useCurrentValueAsStart)
				{
					this.m_start = this.target.width;
				}
				this.target.width = this.m_start;
			}

			protected override void OnFinish()
			{
				base.OnFinish();
				this.target.width = this.m_end;
			}

			protected override ActionStatus Step()
			{
				ActionStatus result = base.Step();
				this.target.width = this.val;
				return result;
			}

			public override Action GenerateInverse()
			{
				Ease ease = Easings.GetOpposite(this.m_ease);
				WidthInterpolation widthInterpolation = new WidthInterpolation(this.target, this.m_end, this.m_start, base.GetTime(), ease);
				widthInterpolation.useCurrentValueAsStart = this.useCurrentValueAsStart;
				widthInterpolation.CopyAttributes(this);
				return widthInterpolation;
			}
		}

		/// <summary>
		/// Animates all four radii together. Only the top-left radius is read as the start value.
		/// </summary>
		public class CornerRadiusInterpolation : FloatInterpolation
		{
			public QuadRoundedCornersContour target;

			public bool useCurrentValueAsStart;

			public CornerRadiusInterpolation(QuadRoundedCornersContour target, float end, float time, Ease style)
				: base(target.m_cornersRadius[0], end, time, style)
			{
				this.target = target;
				this.useCurrentValueAsStart = true;
			}

			public CornerRadiusInterpolation(QuadRoundedCornersContour target, float start, float end, float time, Ease style)
				: base(start, end, time, style)
			{
				this.target = target;
				this.useCurrentValueAsStart = false;
			}

			protected override void OnStart()
			{
				if (this.useCurrentValueAsStart)
				{
					this.m_start = this.target.m_cornersRadius[0];
				}
				this.target.cornerRadius = this.m_start;
			}

			protected override void OnFinish()
			{
				base.OnFinish();
				this.target.cornerRadius = this.m_end;
			}

			protected override ActionStatus Step()
			{
				ActionStatus result = base.Step();
				this.target.cornerRadius = this.val;
				return result;
			}

			public override Action GenerateInverse()
			{
				Ease ease = Easings.GetOpposite(this.m_ease);
				CornerRadiusInterpolation cornerRadiusInterpolation = new CornerRadiusInterpolation(this.target, this.m_end, this.m_start, base.GetTime(), ease);
				cornerRadiusInterpolation.useCurrentValueAsStart = this.useCurrentValueAsStart;
				cornerRadiusInterpolation.CopyAttributes(this);
				return cornerRadiusInterpolation;
			}
		}

		public class SetCornerRadiusAction : Action
		{
			public float radius;

			public QuadRoundedCornersContour target;

			public SetCornerRadiusAction(QuadRoundedCornersContour target, float radius)
			{
				this.target = target;
				this.radius = radius;
			}

			protected override ActionStatus Step()
			{
				this.target.cornerRadius = this.radius;
				return ActionStatus.Stopped;
			}
		}

		/// <summary>
		/// Unlike the size interpolations, OnStart does not write the start value to the target,
		/// and OnFinish writes the last val rather than m_end.
		/// </summary>
		public class SpaceInterpolation : FloatInterpolation
		{
			private bool useCurrentValueAsStart;

			private QuadRoundedCornersContour m_target;

			public SpaceInterpolation(QuadRoundedCornersContour target, float end, float time, Ease ease)
				: base(target.space, end, time, ease)
			{
				this.m_target = target;
				this.useCurrentValueAsStart = true;
			}

			/// <summary>
			/// useCurrentValueAsStart defaults to false here, so the given start is kept.
			/// </summary>
			public SpaceInterpolation(QuadRoundedCornersContour target, float start, float end, float time, Ease ease)
				: base(start, end, time, ease)
			{
				this.m_target = target;
			}

			protected override void OnStart()
			{
				if (this.useCurrentValueAsStart)
				{
					this.m_start = this.m_target.space;
				}
			}

			protected override void OnFinish()
			{
				base.OnFinish();
				this.m_target.space = this.val;
			}

			protected override ActionStatus Step()
			{
				ActionStatus result = base.Step();
				this.m_target.space = this.val;
				return result;
			}
		}

		public class SpaceOffsetInterpolation : FloatInterpolation
		{
			private bool useCurrentValueAsStart;

			private QuadRoundedCornersContour m_target;

			public SpaceOffsetInterpolation(QuadRoundedCornersContour target, float end, float time, Ease ease)
				: base(target.spaceOffset, end, time, ease)
			{
				this.m_target = target;
				this.useCurrentValueAsStart = true;
			}

			public SpaceOffsetInterpolation(QuadRoundedCornersContour target, float start, float end, float time, Ease ease)
				: base(start, end, time, ease)
			{
				this.m_target = target;
			}

			protected override void OnStart()
			{
				if (this.useCurrentValueAsStart)
				{
					this.m_start = this.m_target.spaceOffset;
				}
			}

			protected override void OnFinish()
			{
				base.OnFinish();
				this.m_target.spaceOffset = this.val;
			}

			protected override ActionStatus Step()
			{
				ActionStatus result = base.Step();
				this.m_target.spaceOffset = this.val;
				return result;
			}
		}

		public class SetNumSegmentsPerCornerAction : Action
		{
			public int numSegments;

			public QuadRoundedCornersContour target;

			public SetNumSegmentsPerCornerAction(QuadRoundedCornersContour target, int numSegments)
			{
				this.target = target;
				this.numSegments = numSegments;
			}

			protected override ActionStatus Step()
			{
				this.target.numSegmentsPerCorner = this.numSegments;
				return ActionStatus.Stopped;
			}
		}

		/// <summary>
		/// Values index m_cornersRadius: 0 TL, 1 TR, 2 DL, 3 DR.
		/// </summary>
		private enum Corner
		{
			TopLeft = 0,
			TopRight = 1,
			DownLeft = 2,
			DownRight = 3,
			Count = 4
		}

		private enum Line
		{
			Top = 0,
			Right = 1,
			Down = 2,
			Left = 3,
			Count = 4
		}

		private enum HiddenStatus
		{
			Complete = 0,
			Partially = 1,
			None = 2
		}

		private class ElementAngleLimits
		{
			public float min;

			public float max;
		}

		private float m_space;

		private float m_spaceOffset;

		private float m_width = 1f;

		private float m_height = 1f;

		private int m_numSegments = 8;

		private float[] m_cornersRadius = new float[4] { 0.2f, 0.2f, 0.2f, 0.2f };

		private HiddenStatus[] m_cornersHiddenStatus = new HiddenStatus[4]
		{
			HiddenStatus.None,
			HiddenStatus.None,
			HiddenStatus.None,
			HiddenStatus.None
		};

		private HiddenStatus[] m_linesHiddenStatus = new HiddenStatus[4]
		{
			HiddenStatus.None,
			HiddenStatus.None,
			HiddenStatus.None,
			HiddenStatus.None
		};

		private ElementAngleLimits[] m_cornerLimits;

		private ElementAngleLimits[] m_lineLimits;

		public float width
		{
			get
			{
				return this.m_width;
			}
			set
			{
				this.SetNeedToUpdate(this.m_width != value);
				this.m_width = value;
			}
		}

		public float height
		{
			get
			{
				return this.m_height;
			}
			set
			{
				this.SetNeedToUpdate(this.m_height != value);
				this.m_height = value;
			}
		}

		public int numSegmentsPerCorner
		{
			get
			{
				return this.m_numSegments;
			}
			set
			{
				this.SetNeedToUpdate(this.m_numSegments != value);
				this.m_numSegments = value;
				this.UpdateNumVertices();
			}
		}

		public float cornerTopLeftRadius
		{
			get
			{
				return this.m_cornersRadius[0];
			}
			set
			{
				this.SetNeedToUpdate(this.cornerTopLeftRadius != value);
				this.m_cornersRadius[0] = value;
				this.UpdateConerLimits(Corner.TopLeft);
				this.UpdateNumVertices();
			}
		}

		public float cornerTopRightRadius
		{
			get
			{
				return this.m_cornersRadius[1];
			}
			set
			{
				this.SetNeedToUpdate(this.cornerTopRightRadius != value);
				this.m_cornersRadius[1] = value;
				this.UpdateConerLimits(Corner.TopRight);
				this.UpdateNumVertices();
			}
		}

		public float cornerDownLeftRadius
		{
			get
			{
				return this.m_cornersRadius[2];
			}
			set
			{
				this.SetNeedToUpdate(this.cornerDownLeftRadius != value);
				this.m_cornersRadius[2] = value;
				this.UpdateConerLimits(Corner.DownLeft);
				this.UpdateNumVertices();
			}
		}

		public float cornerDownRightRadius
		{
			get
			{
				return this.m_cornersRadius[3];
			}
			set
			{
				this.SetNeedToUpdate(this.cornerDownRightRadius != value);
				this.m_cornersRadius[3] = value;
				this.UpdateConerLimits(Corner.DownRight);
				this.UpdateNumVertices();
			}
		}

		public float cornerRadius
		{
			set
			{
				this.cornerTopLeftRadius = value;
				this.cornerTopRightRadius = value;
				this.cornerDownLeftRadius = value;
				this.cornerDownRightRadius = value;
			}
		}

		/// <summary>
		/// The space to generate in the circle of the contour
		/// </summary>
		public float space
		{
			get
			{
				return this.m_space;
			}
			set
			{
				this.SetNeedToUpdate(this.m_space != value);
				this.m_space = value;
				this.UpdateSpace();
				this.UpdateNumVertices();
			}
		}

		/// <summary>
		/// The offset for the space of the circle
		/// </summary>
		public float spaceOffset
		{
			get
			{
				return this.m_spaceOffset;
			}
			set
			{
				this.SetNeedToUpdate(this.m_spaceOffset != value);
				this.m_spaceOffset = value;
				this.UpdateSpace();
				this.UpdateNumVertices();
			}
		}

		/// <summary>
		/// Starts with every corner counted as rounded, matching the default radii of 0.2.
		/// </summary>
		public QuadRoundedCornersContour()
		{
			this.numShapeVertices = this.numSegmentsPerCorner * 4 + 4;
			this.m_cornerLimits = new ElementAngleLimits[4];
			for (int i = 0; i < 4; i++)
			{
				this.m_cornerLimits[i] = new ElementAngleLimits();
			}
			this.m_lineLimits = new ElementAngleLimits[4];
			for (int j = 0; j < 4; j++)
			{
				this.m_lineLimits[j] = new ElementAngleLimits();
			}
		}

		/// <summary>
		/// Radius of half the width. With equal width and height the outline is a circle once
		/// clamped.
		/// </summary>
		public void MakeItCircle()
		{
			this.cornerRadius = this.width * 0.5f;
		}

		/// <summary>
		/// Rebuilds only when the requested count changes, a property marked the contour dirty, or
		/// the transform moved. A new count reallocates the buffer.
		/// </summary>
		public override void GenerateVertices(int numVertices)
		{
			if (this.numRequestedVertices == numVertices)
			{
				if (!this.m_needToUpdate && !base.transform.hasChanged)
				{
					return;
				}
			}
			else
			{
				this.numRequestedVertices = numVertices;
				this.m_vertices = new Vector3[this.numRequestedVertices];
			}
			base.GenerateVertices(numVertices);
			// Radii are scaled so adjacent corners share each side in proportion to their
			// requested radii, then capped by the request. Example: width 1, top-left 0.8 and
			// top-right 0.4 give shares 2/3 and 1/3, so top-left becomes min(0.8, 0.667) = 0.667
			// and top-right min(0.4, 0.333) = 0.333.
			float num = this.m_cornersRadius[0];
			float num2 = this.m_cornersRadius[3];
			float num3 = num + this.cornerTopRightRadius;
			float num4 = num + this.cornerDownLeftRadius;
			float num5 = num2 + this.cornerDownLeftRadius;
			float num6 = num2 + this.cornerTopRightRadius;
			// A zero sum means both radii are zero; the share is forced to 0 to avoid dividing by
			// zero.
			float num7 = ((num3 == 0f) ? 0f : (num / num3));
			float num8 = ((num4 == 0f) ? 0f : (num / num4));
			num = Mathf.Min(num, Mathf.Min(this.width * num7, this.height * num8));
			float num9 = ((num5 == 0f) ? 0f : (num2 / num5));
			float num10 = ((num6 == 0f) ? 0f : (num2 / num6));
			num2 = Mathf.Min(num2, Mathf.Min(this.width * num9, this.height * num10));
			// The remaining corners take whatever share their neighbours left, so each side's two
			// radii together never exceed that side's length.
			float num11 = 1f - num9;
			float num12 = 1f - num8;
			float num13 = Mathf.Min(this.m_cornersRadius[2], Mathf.Min(this.width * num11, this.height * num12));
			float num14 = 1f - num7;
			float num15 = 1f - num10;
			float num16 = Mathf.Min(this.m_cornersRadius[1], Mathf.Min(this.width * num14, this.height * num15));
			float num17 = this.width * 0.5f;
			float num18 = this.height * 0.5f;

			// Points 1 to 8 are where each straight edge meets a corner, in world space, walking
			// clockwise from the left end of the top-left arc.
			Vector3 vector = base.transform.TransformPoint(new Vector3(0f - num17, num18 - num));
			Vector3 vector2 = base.transform.TransformPoint(new Vector3(0f - num17 + num, num18));
			Vector3 vector3 = base.transform.TransformPoint(new Vector3(num17 - num16, num18));
			Vector3 vector4 = base.transform.TransformPoint(new Vector3(num17, num18 - num16));
			Vector3 vector5 = base.transform.TransformPoint(new Vector3(num17, 0f - num18 + num2));
			Vector3 vector6 = base.transform.TransformPoint(new Vector3(num17 - num2, 0f - num18));
			Vector3 vector7 = base.transform.TransformPoint(new Vector3(0f - num17 + num13, 0f - num18));
			Vector3 vector8 = base.transform.TransformPoint(new Vector3(0f - num17, 0f - num18 + num13));
			// Arc centres stay in local space because GenerateCorner transforms each arc point
			// itself.
			Vector3 vector9 = new Vector3(0f - num17 + num, num18 - num);
			Vector3 vector10 = new Vector3(num17 - num16, num18 - num16);
			Vector3 vector11 = new Vector3(0f - num17 + num13, 0f - num18 + num13);
			Vector3 vector12 = new Vector3(num17 - num2, 0f - num18 + num2);

			// Edges are appended in outline order: top-left arc, top, top-right arc, right,
			// bottom-right arc, bottom, bottom-left arc, left. Reordering would produce a crossed
			// outline.
			this.SetFirstVertex(vector);
			// A zero radius skips the arc, matching UpdateNumVertices, which counts no segments
			// for that corner.
			if (this.cornerTopLeftRadius > 0f)
			{
				// Start angles are measured with sin for x and cos for y, so 4.712389 (3π/2)
				// points left of the centre and the arc sweeps clockwise by π/2.
				this.GenerateCorner(num, 4.712389f, vector9, vector, vector2);
			}
			this.AddUniformSegment(vector2, vector3);
			if (this.cornerTopRightRadius > 0f)
			{
				this.GenerateCorner(num16, 0f, vector10, vector3, vector4);
			}
			this.AddUniformSegment(vector4, vector5);
			if (this.cornerDownRightRadius > 0f)
			{
				this.GenerateCorner(num2, 1.5707964f, vector12, vector5, vector6);
			}
			this.AddUniformSegment(vector6, vector7);
			if (this.cornerDownLeftRadius > 0f)
			{
				this.GenerateCorner(num13, (float)Math.PI, vector11, vector7, vector8);
			}
			this.AddLastUniformSegment(vector8);
		}

		/// <summary>
		/// Draws a quarter arc as numSegmentsPerCorner chords: numSegmentsPerCorner - 1 interior
		/// points, then a closing chord to lastVertex. A segment count of zero gives an infinite
		/// step angle.
		/// </summary>
		private void GenerateCorner(float radius, float angleOffset, Vector3 cornerPos, Vector3 previousVertex, Vector3 lastVertex)
		{
			float num = 1.5707964f / (float)this.numSegmentsPerCorner;
			float num2 = angleOffset;
			for (int i = 1; i < this.numSegmentsPerCorner; i++)
			{
				num2 += num;
				float f = Mathf.Sin(num2);
				float f2 = Mathf.Cos(num2);
				Vector3 vector = new Vector3(radius * f, radius * f2, 0f) + cornerPos;
				vector = base.transform.TransformPoint(vector);
				this.AddUniformSegment(previousVertex, vector);
				previousVertex = vector;
			}
			// Ending on the precomputed lastVertex avoids a gap from float drift along the arc.
			this.AddUniformSegment(previousVertex, lastVertex);
		}

		/// <summary>
		/// Four vertices for the straight sides, plus one segment count per rounded corner, plus
		/// two for the cut ends when a gap exists. The total must be recomputed whenever a radius,
		/// the segment count or the gap changes.
		/// </summary>
		private void UpdateNumVertices()
		{
			this.numShapeVertices = 4;
			this.numShapeVertices += ((this.cornerTopLeftRadius > 0f) ? this.numSegmentsPerCorner : 0);
			this.numShapeVertices += ((this.cornerTopRightRadius > 0f) ? this.numSegmentsPerCorner : 0);
			this.numShapeVertices += ((this.cornerDownLeftRadius > 0f) ? this.numSegmentsPerCorner : 0);
			this.numShapeVertices += ((this.cornerDownRightRadius > 0f) ? this.numSegmentsPerCorner : 0);
			if (this.space != 0f)
			{
				this.numShapeVertices += 2;
			}
		}

		/// <summary>
		/// Stores the angle range a corner covers, measured from local up (0 to π, so left and
		/// right halves give the same angles), and whether the gap hides it. The two neighbouring
		/// lines are refreshed too because their ends move with the radius.
		/// </summary>
		private void UpdateConerLimits(Corner corner)
		{
			int num = (int)corner;
			float num2 = this.m_cornersRadius[num];
			Vector3 lhs;
			Vector3 rhs;
			Vector3 up = Vector3.up;
			float num3 = this.m_width * 0.5f;
			float num4 = this.m_height * 0.5f;
			switch (corner)
			{
			case Corner.TopLeft:
				lhs = new Vector3(0f - num3 + num2, num4, 0f);
				rhs = new Vector3(0f - num3, num4 - num2, 0f);
				this.UpdateLineLimits(Line.Top);
				this.UpdateLineLimits(Line.Left);
				break;
			case Corner.TopRight:
				lhs = new Vector3(num3 - num2, num4, 0f);
				rhs = new Vector3(num3, num4 - num2, 0f);
				this.UpdateLineLimits(Line.Top);
				this.UpdateLineLimits(Line.Right);
				break;
			case Corner.DownLeft:
				lhs = new Vector3(0f - num3 + num2, 0f - num4, 0f);
				rhs = new Vector3(0f - num3, 0f - num4 + num2, 0f);
				this.UpdateLineLimits(Line.Down);
				this.UpdateLineLimits(Line.Left);
				break;
			default:
				lhs = new Vector3(num3 - num2, 0f - num4, 0f);
				rhs = new Vector3(num3, 0f - num4 + num2, 0f);
				this.UpdateLineLimits(Line.Down);
				this.UpdateLineLimits(Line.Right);
				break;
			}
			// Normalising a zero vector, for example a zero radius at a zero-size contour, yields
			// zero, and Acos of 0 is π/2.
			lhs.Normalize();
			rhs.Normalize();
			ElementAngleLimits elementAngleLimits = this.m_cornerLimits[num];
			elementAngleLimits.min = Mathf.Acos(Vector3.Dot(up, lhs));
			elementAngleLimits.max = Mathf.Acos(Vector3.Dot(up, rhs));
			this.m_cornersHiddenStatus[num] = this.CheckHiddenElement(elementAngleLimits);
		}

		/// <summary>
		/// Classifies an angle range against the gap [spaceOffset, spaceOffset + space]: fully
		/// outside, fully inside, or straddling an edge.
		/// </summary>
		private HiddenStatus CheckHiddenElement(ElementAngleLimits elementAngleLimit)
		{
			float num = this.m_spaceOffset;
			float num2 = this.m_spaceOffset + this.space;
			if (elementAngleLimit.min >= num)
			{
				if (elementAngleLimit.min >= num2)
				{
					return HiddenStatus.None;
				}
				if (elementAngleLimit.max < num2)
				{
					return HiddenStatus.Complete;
				}
				return HiddenStatus.Partially;
			}
			if (elementAngleLimit.max <= num)
			{
				return HiddenStatus.None;
			}
			if (elementAngleLimit.max > num2)
			{
				return HiddenStatus.Partially;
			}
			return HiddenStatus.Complete;
		}

		/// <summary>
		/// The gap bounds change every corner's and line's hidden status, so all four are
		/// recomputed.
		/// </summary>
		private void UpdateSpace()
		{
			this.UpdateConerLimits(Corner.TopLeft);
			this.UpdateConerLimits(Corner.TopRight);
			this.UpdateConerLimits(Corner.DownLeft);
			this.UpdateConerLimits(Corner.DownRight);
		}

		/// <summary>
		/// Same angle-range test as for corners, taken over the straight part between the two
		/// adjacent arcs.
		/// </summary>
		private void UpdateLineLimits(Line line)
		{
			Vector3 lhs;
			Vector3 rhs;
			Vector3 up = Vector3.up;
			float num = this.m_width * 0.5f;
			float num2 = this.m_height * 0.5f;
			float num3;
			float num4;
			switch (line)
			{
			case Line.Top:
				num3 = this.m_cornersRadius[0];
				num4 = this.m_cornersRadius[1];
				lhs = new Vector3(0f - num + num3, num2, 0f);
				rhs = new Vector3(num - num4, num2, 0f);
				break;
			case Line.Right:
				num3 = this.m_cornersRadius[1];
				num4 = this.m_cornersRadius[3];
				lhs = new Vector3(num, num2 - num3, 0f);
				rhs = new Vector3(num, 0f - num2 + num4, 0f);
				break;
			case Line.Down:
				num3 = this.m_cornersRadius[3];
				num4 = this.m_cornersRadius[2];
				lhs = new Vector3(num - num3, 0f - num2, 0f);
				rhs = new Vector3(0f - num + num4, 0f - num2, 0f);
				break;
			default:
				num3 = this.m_cornersRadius[2];
				num4 = this.m_cornersRadius[0];
				lhs = new Vector3(0f - num, 0f - num2 + num3, 0f);
				rhs = new Vector3(0f - num, num2 - num4, 0f);
				break;
			}
			lhs.Normalize();
			rhs.Normalize();
			ElementAngleLimits elementAngleLimits = this.m_lineLimits[(int)line];
			elementAngleLimits.min = Mathf.Acos(Vector3.Dot(up, lhs));
			elementAngleLimits.max = Mathf.Acos(Vector3.Dot(up, rhs));
			this.m_linesHiddenStatus[(int)line] = this.CheckHiddenElement(elementAngleLimits);
		}
	}
}
