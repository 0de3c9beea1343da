/*
 * Builds the outline of a rectangle with four independently rounded corners as a world-space
 * Contour, and provides Action classes that set or animate its size, radii, segment count and the
 * angular gap given by space and spaceOffset. Property setters report whether the value changed
 * through SetNeedToUpdate before storing it. The radius, space and offset setters also recompute
 * the vertex count and the angle ranges of corners and edges. GenerateVertices skips work when
 * nothing changed. Otherwise it clamps the radii to fit, then walks the left edge, top-left arc,
 * top edge and so on clockwise, using SetFirstVertex, AddUniformSegment and AddLastUniformSegment.
 */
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
		public class HeightInterpolation : FloatInterpolation
		{
			public QuadRoundedCornersContour target;

			public bool useCurrentValueAsStart;

			/// <summary>
			/// Reads the current height for the base start value. Because useCurrentValueAsStart is
			/// set, OnStart reads it again, so changes made before the action starts are picked up.
			/// </summary>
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

			protected override void OnStart()
			{
				if (this.useCurrentValueAsStart)
				{
					this.m_start = this.target.height;
				}
				// Writes the start height right away so the contour matches the interpolation
				// before the first Step.
				this.target.height = this.m_start;
			}

			protected override void OnFinish()
			{
				base.OnFinish();
				this.target.height = this.m_end;
			}

			protected override ActionStatus Step()
			{
				// base.Step runs first, so val holds the new interpolated value before it is
				// written to the target.
				ActionStatus result = base.Step();
				this.target.height = this.val;
				return result;
			}

			/// <summary>
			/// The inverse swaps start and end, uses the opposite easing and keeps the same
			/// duration. Because useCurrentValueAsStart is copied over, the inverse still starts
			/// from whatever height the contour has when it runs.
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

		/// <summary>
		/// Mirrors HeightInterpolation step by step, driving width instead.
		/// </summary>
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

		public class CornerRadiusInterpolation : FloatInterpolation
		{
			public QuadRoundedCornersContour target;

			public bool useCurrentValueAsStart;

			/// <summary>
			/// Only the top-left radius is read as the current value, while OnStart, Step and
			/// OnFinish write all four radii through cornerRadius.
			/// </summary>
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

			/// <summary>
			/// One-shot action: applies the radius to all four corners and stops after its first
			/// Step.
			/// </summary>
			protected override ActionStatus Step()
			{
				this.target.cornerRadius = this.radius;
				return ActionStatus.Stopped;
			}
		}

		/// <summary>
		/// Unlike the size interpolations, OnStart only captures the start value and leaves space
		/// untouched until the first Step. The start-and-end constructor leaves
		/// useCurrentValueAsStart at false.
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
				// Assigns the last interpolated val, not m_end.
				this.m_target.space = this.val;
			}

			protected override ActionStatus Step()
			{
				ActionStatus result = base.Step();
				this.m_target.space = this.val;
				return result;
			}
		}

		/// <summary>
		/// Same pattern as SpaceInterpolation, applied to spaceOffset.
		/// </summary>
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

			/// <summary>
			/// One-shot action. The numSegmentsPerCorner setter also recomputes numShapeVertices.
			/// </summary>
			protected override ActionStatus Step()
			{
				this.target.numSegmentsPerCorner = this.numSegments;
				return ActionStatus.Stopped;
			}
		}

		/// <summary>
		/// The values double as indices into m_cornersRadius, m_cornersHiddenStatus and
		/// m_cornerLimits. Count is the array length.
		/// </summary>
		private enum Corner
		{
			TopLeft = 0,
			TopRight = 1,
			DownLeft = 2,
			DownRight = 3,
			Count = 4
		}

		/// <summary>
		/// The values index m_lineLimits and m_linesHiddenStatus.
		/// </summary>
		private enum Line
		{
			Top = 0,
			Right = 1,
			Down = 2,
			Left = 3,
			Count = 4
		}

		/// <summary>
		/// Result of CheckHiddenElement: how much of a corner or edge falls inside the space gap.
		/// </summary>
		private enum HiddenStatus
		{
			Complete = 0,
			Partially = 1,
			None = 2
		}

		/// <summary>
		/// Angles in radians from the +y axis, as produced by Acos, so both lie in 0..π.
		/// </summary>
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

		/// <summary>
		/// Order is TL, TR, DL, DR, following Corner. These are the requested radii.
		/// GenerateVertices clamps copies and leaves these values as set.
		/// </summary>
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
				// The comparison runs before the assignment, so it sees the old value.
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
				// The vertex count scales with the segment count, so it is refreshed here.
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
				// Refreshes this corner's angle range and those of its two adjoining edges, then
				// the vertex count.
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
				// Goes through each corner setter so each one updates its own limits and change
				// flag.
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
				// The gap has moved, so all four corners are reclassified, and through them all
				// four edges.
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

		public QuadRoundedCornersContour()
		{
			// Default count with all four corners rounded: 8 segments * 4 + 4 = 36.
			// UpdateNumVertices gives the same value for the default radii.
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
		/// When width equals height, the clamping in GenerateVertices keeps each radius and the
		/// arcs form a circle. For example, width 1 gives radius 0.5 and shares of 0.5, so min(0.5,
		/// 0.5, 0.5) = 0.5.
		/// </summary>
		public void MakeItCircle()
		{
			this.cornerRadius = this.width * 0.5f;
		}

		public override void GenerateVertices(int numVertices)
		{
			// Cached vertices are reused only when the requested count is unchanged, no setter
			// reported a change, and the transform has not moved. A new count always reallocates
			// the buffer and rebuilds.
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
			float topLeftRadius = this.m_cornersRadius[0];
			float downRightRadius = this.m_cornersRadius[3];
			float topRadiiSum = topLeftRadius + this.cornerTopRightRadius;
			float leftRadiiSum = topLeftRadius + this.cornerDownLeftRadius;
			float downRadiiSum = downRightRadius + this.cornerDownLeftRadius;
			float rightRadiiSum = downRightRadius + this.cornerTopRightRadius;
			// Each corner gets a share of an edge proportional to its radius. For example, width 1
			// with top-left 0.8 and top-right 0.4 gives a share of 0.8/1.2 ≈ 0.67, so top-left is
			// clamped to 0.67, or less if its height share is smaller. A zero sum gives a share of
			// 0 instead of dividing by zero.
			float topLeftWidthShare = ((topRadiiSum == 0f) ? 0f : (topLeftRadius / topRadiiSum));
			float topLeftHeightShare = ((leftRadiiSum == 0f) ? 0f : (topLeftRadius / leftRadiiSum));
			topLeftRadius = Mathf.Min(topLeftRadius, Mathf.Min(this.width * topLeftWidthShare, this.height * topLeftHeightShare));
			float downRightWidthShare = ((downRadiiSum == 0f) ? 0f : (downRightRadius / downRadiiSum));
			float downRightHeightShare = ((rightRadiiSum == 0f) ? 0f : (downRightRadius / rightRadiiSum));
			downRightRadius = Mathf.Min(downRightRadius, Mathf.Min(this.width * downRightWidthShare, this.height * downRightHeightShare));
			// Down-left and top-right take the complements of the shares already computed on their
			// edges, so the two shares on each edge add to 1.
			float downLeftWidthShare = 1f - downRightWidthShare;
			float downLeftHeightShare = 1f - topLeftHeightShare;
			float downLeftRadius = Mathf.Min(this.m_cornersRadius[2], Mathf.Min(this.width * downLeftWidthShare, this.height * downLeftHeightShare));
			float topRightWidthShare = 1f - topLeftWidthShare;
			float topRightHeightShare = 1f - downRightHeightShare;
			float topRightRadius = Mathf.Min(this.m_cornersRadius[1], Mathf.Min(this.width * topRightWidthShare, this.height * topRightHeightShare));
			float halfWidth = this.width * 0.5f;
			float halfHeight = this.height * 0.5f;

			// Edge end points are the tangent points of the clamped arcs and are converted to
			// world space at once. The arc centers below stay local because GenerateCorner
			// transforms each arc point itself.
			Vector3 leftEdgeTop = base.transform.TransformPoint(new Vector3(0f - halfWidth, halfHeight - topLeftRadius));
			Vector3 topEdgeLeft = base.transform.TransformPoint(new Vector3(0f - halfWidth + topLeftRadius, halfHeight));
			Vector3 topEdgeRight = base.transform.TransformPoint(new Vector3(halfWidth - topRightRadius, halfHeight));
			Vector3 rightEdgeTop = base.transform.TransformPoint(new Vector3(halfWidth, halfHeight - topRightRadius));
			Vector3 rightEdgeDown = base.transform.TransformPoint(new Vector3(halfWidth, 0f - halfHeight + downRightRadius));
			Vector3 downEdgeRight = base.transform.TransformPoint(new Vector3(halfWidth - downRightRadius, 0f - halfHeight));
			Vector3 downEdgeLeft = base.transform.TransformPoint(new Vector3(0f - halfWidth + downLeftRadius, 0f - halfHeight));
			Vector3 leftEdgeDown = base.transform.TransformPoint(new Vector3(0f - halfWidth, 0f - halfHeight + downLeftRadius));
			Vector3 topLeftArcCenter = new Vector3(0f - halfWidth + topLeftRadius, halfHeight - topLeftRadius);
			Vector3 topRightArcCenter = new Vector3(halfWidth - topRightRadius, halfHeight - topRightRadius);
			Vector3 downLeftArcCenter = new Vector3(0f - halfWidth + downLeftRadius, 0f - halfHeight + downLeftRadius);
			Vector3 downRightArcCenter = new Vector3(halfWidth - downRightRadius, 0f - halfHeight + downRightRadius);

			this.SetFirstVertex(leftEdgeTop);
			// The test uses the requested radius, matching the condition UpdateNumVertices uses to
			// count corner vertices.
			if (this.cornerTopLeftRadius > 0f)
			{
				// The angle offsets 3π/2, 0, π/2 and π start each arc where the preceding edge
				// ends, because GenerateCorner places points at (sin, cos), measured clockwise
				// from +y.
				this.GenerateCorner(topLeftRadius, 4.712389f, topLeftArcCenter, leftEdgeTop, topEdgeLeft);
			}
			this.AddUniformSegment(topEdgeLeft, topEdgeRight);
			if (this.cornerTopRightRadius > 0f)
			{
				this.GenerateCorner(topRightRadius, 0f, topRightArcCenter, topEdgeRight, rightEdgeTop);
			}
			this.AddUniformSegment(rightEdgeTop, rightEdgeDown);
			if (this.cornerDownRightRadius > 0f)
			{
				this.GenerateCorner(downRightRadius, 1.5707964f, downRightArcCenter, rightEdgeDown, downEdgeRight);
			}
			this.AddUniformSegment(downEdgeRight, downEdgeLeft);
			if (this.cornerDownLeftRadius > 0f)
			{
				this.GenerateCorner(downLeftRadius, Mathf.PI, downLeftArcCenter, downEdgeLeft, leftEdgeDown);
			}
			// The left edge is the last segment, ending the clockwise walk that began at
			// leftEdgeTop.
			this.AddLastUniformSegment(leftEdgeDown);
		}

		private void GenerateCorner(float radius, float angleOffset, Vector3 cornerPos, Vector3 previousVertex, Vector3 lastVertex)
		{
			// Each arc has numSegmentsPerCorner segments: numSegmentsPerCorner - 1 inner points
			// plus a final segment to lastVertex. With 8 segments, each step is π/16 and 7 inner
			// points are computed.
			float segmentAngle = 1.5707964f / this.numSegmentsPerCorner;
			float angle = angleOffset;
			for (int i = 1; i < this.numSegmentsPerCorner; i++)
			{
				angle += segmentAngle;
				float sin = Mathf.Sin(angle);
				float cos = Mathf.Cos(angle);
				// sin gives x and cos gives y, so angle 0 points straight up and angles grow
				// clockwise. For top-left, starting from 3π/2, the arc runs from (-r, 0) to (0, r)
				// around its center.
				Vector3 arcPoint = new Vector3(radius * sin, radius * cos, 0f) + cornerPos;
				arcPoint = base.transform.TransformPoint(arcPoint);
				this.AddUniformSegment(previousVertex, arcPoint);
				previousVertex = arcPoint;
			}
			this.AddUniformSegment(previousVertex, lastVertex);
		}

		private void UpdateNumVertices()
		{
			// Counts one vertex per side, plus numSegmentsPerCorner per rounded corner, plus 2
			// when a gap is set. The defaults give 4 + 4*8 = 36.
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
		/// A corner's angle range spans its two tangent points as seen from the contour center.
		/// </summary>
		private void UpdateConerLimits(Corner corner)
		{
			int cornerIndex = (int)corner;
			float radius = this.m_cornersRadius[cornerIndex];
			Vector3 lhs;
			Vector3 rhs;
			Vector3 up = Vector3.up;
			float halfWidth = this.m_width * 0.5f;
			float halfHeight = this.m_height * 0.5f;
			switch (corner)
			{
			case Corner.TopLeft:
				// For top-left, lhs is the top tangent point and rhs the left one.
				lhs = new Vector3(0f - halfWidth + radius, halfHeight, 0f);
				rhs = new Vector3(0f - halfWidth, halfHeight - radius, 0f);
				this.UpdateLineLimits(Line.Top);
				this.UpdateLineLimits(Line.Left);
				break;
			case Corner.TopRight:
				lhs = new Vector3(halfWidth - radius, halfHeight, 0f);
				rhs = new Vector3(halfWidth, halfHeight - radius, 0f);
				this.UpdateLineLimits(Line.Top);
				this.UpdateLineLimits(Line.Right);
				break;
			case Corner.DownLeft:
				lhs = new Vector3(0f - halfWidth + radius, 0f - halfHeight, 0f);
				rhs = new Vector3(0f - halfWidth, 0f - halfHeight + radius, 0f);
				this.UpdateLineLimits(Line.Down);
				this.UpdateLineLimits(Line.Left);
				break;
			default:
				lhs = new Vector3(halfWidth - radius, 0f - halfHeight, 0f);
				rhs = new Vector3(halfWidth, 0f - halfHeight + radius, 0f);
				this.UpdateLineLimits(Line.Down);
				this.UpdateLineLimits(Line.Right);
				break;
			}
			lhs.Normalize();
			rhs.Normalize();
			ElementAngleLimits elementAngleLimits = this.m_cornerLimits[cornerIndex];
			// Acos of the dot product with up gives the unsigned angle from +y, in 0..π, so points
			// mirrored across the y axis get the same angle.
			elementAngleLimits.min = Mathf.Acos(Vector3.Dot(up, lhs));
			elementAngleLimits.max = Mathf.Acos(Vector3.Dot(up, rhs));
			this.m_cornersHiddenStatus[cornerIndex] = this.CheckHiddenElement(elementAngleLimits);
		}

		/// <summary>
		/// Compares an element's angle range with the gap from spaceOffset to spaceOffset + space.
		/// With offset 0.5 and space 1, the gap is 0.5..1.5. Then min 0.6, max 1.2 is Complete; min
		/// 0.6, max 1.6 is Partially; min 1.6 is None; min 0.2, max 0.4 is None.
		/// </summary>
		private HiddenStatus CheckHiddenElement(ElementAngleLimits elementAngleLimit)
		{
			float spaceStart = this.m_spaceOffset;
			float spaceEnd = this.m_spaceOffset + this.space;
			if (elementAngleLimit.min >= spaceStart)
			{
				if (elementAngleLimit.min >= spaceEnd)
				{
					return HiddenStatus.None;
				}
				if (elementAngleLimit.max < spaceEnd)
				{
					return HiddenStatus.Complete;
				}
				return HiddenStatus.Partially;
			}
			if (elementAngleLimit.max <= spaceStart)
			{
				return HiddenStatus.None;
			}
			if (elementAngleLimit.max > spaceEnd)
			{
				return HiddenStatus.Partially;
			}
			return HiddenStatus.Complete;
		}

		private void UpdateSpace()
		{
			this.UpdateConerLimits(Corner.TopLeft);
			this.UpdateConerLimits(Corner.TopRight);
			this.UpdateConerLimits(Corner.DownLeft);
			this.UpdateConerLimits(Corner.DownRight);
		}

		/// <summary>
		/// Edge ranges run between the tangent points of the corners at each end, following the
		/// clockwise order Top, Right, Down, Left.
		/// </summary>
		private void UpdateLineLimits(Line line)
		{
			Vector3 lhs;
			Vector3 rhs;
			Vector3 up = Vector3.up;
			float halfWidth = this.m_width * 0.5f;
			float halfHeight = this.m_height * 0.5f;
			float startRadius;
			float endRadius;
			switch (line)
			{
			case Line.Top:
				startRadius = this.m_cornersRadius[0];
				endRadius = this.m_cornersRadius[1];
				lhs = new Vector3(0f - halfWidth + startRadius, halfHeight, 0f);
				rhs = new Vector3(halfWidth - endRadius, halfHeight, 0f);
				break;
			case Line.Right:
				startRadius = this.m_cornersRadius[1];
				endRadius = this.m_cornersRadius[3];
				lhs = new Vector3(halfWidth, halfHeight - startRadius, 0f);
				rhs = new Vector3(halfWidth, 0f - halfHeight + endRadius, 0f);
				break;
			case Line.Down:
				startRadius = this.m_cornersRadius[3];
				endRadius = this.m_cornersRadius[2];
				lhs = new Vector3(halfWidth - startRadius, 0f - halfHeight, 0f);
				rhs = new Vector3(0f - halfWidth + endRadius, 0f - halfHeight, 0f);
				break;
			default:
				startRadius = this.m_cornersRadius[2];
				endRadius = this.m_cornersRadius[0];
				lhs = new Vector3(0f - halfWidth, 0f - halfHeight + startRadius, 0f);
				rhs = new Vector3(0f - halfWidth, halfHeight - endRadius, 0f);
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
