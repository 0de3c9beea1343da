/*
 * Builds a plain rectangular Contour in world space. size sets the height and rectangleFactor
 * scales the width. GenerateVertices emits the four corners as four edges, reusing the cached
 * vertices while nothing has changed.
 */
using System;
using UnityEngine;

namespace lemon.flat
{
	[Serializable]
	public class QuadrilateralContour : Contour
	{
		private float m_size = 1f;

		private float m_rectangleFactor = 1f;

		public float size
		{
			get
			{
				return this.m_size;
			}
			set
			{
				this.SetNeedToUpdate(this.m_size != value);
				this.m_size = value;
			}
		}

		public float rectangleFactor
		{
			get
			{
				return this.m_rectangleFactor;
			}
			set
			{
				this.SetNeedToUpdate(this.m_rectangleFactor != value);
				this.m_rectangleFactor = value;
			}
		}

		public QuadrilateralContour()
		{
			this.numShapeVertices = 4;
		}

		public override void GenerateVertices(int numVertices)
		{
			// Rebuilds only on a new vertex count, a reported change or a moved transform. A new
			// count also reallocates the vertex buffer.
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
			// Half height, with the width scaled by rectangleFactor. For example, size 2 and
			// factor 1.5 put the corners at x ±1.5, y ±1.
			float num = this.size * 0.5f;
			float num2 = num * this.rectangleFactor;

			Vector3 vector = base.transform.TransformPoint(new Vector3(0f - num2, num, 0f));
			Vector3 vector2 = base.transform.TransformPoint(new Vector3(num2, num, 0f));
			Vector3 vector3 = base.transform.TransformPoint(new Vector3(0f - num2, 0f - num, 0f));
			Vector3 vector4 = base.transform.TransformPoint(new Vector3(num2, 0f - num, 0f));

			// Clockwise order TL, TR, BR, BL. rectangleFactor scales the horizontal extent
			// relative to size.
			this.SetFirstVertex(vector);
			this.AddUniformSegment(vector, vector2);
			this.AddUniformSegment(vector2, vector4);
			this.AddUniformSegment(vector4, vector3);
			this.AddLastUniformSegment(vector3);
		}
	}
}
