// Stand-in for the Unity engine's Rect (UnityEngine): a 2D rectangle by position and size, with Unity's min/max setters.
using System;
using System.Globalization;

namespace UnityEngine
{
	[Serializable]
	public struct Rect : IEquatable<Rect>
	{
		/// <summary>
		/// Only the position, the size, the centre and the min/max edges are kept here. Unity's
		/// Rect also offers Contains, Overlaps, position, size and more, which this stub lacks.
		/// </summary>
		float m_XMin, m_YMin, m_Width, m_Height;
		public Rect(float x, float y, float width, float height) { m_XMin = x; m_YMin = y; m_Width = width; m_Height = height; }

		public float x { get => m_XMin; set => m_XMin = value; }
		public float y { get => m_YMin; set => m_YMin = value; }
		public float width { get => m_Width; set => m_Width = value; }
		public float height { get => m_Height; set => m_Height = value; }
		public Vector2 center { get => new Vector2(m_XMin + m_Width / 2f, m_YMin + m_Height / 2f); set { m_XMin = value.x - m_Width / 2f; m_YMin = value.y - m_Height / 2f; } }
		public float xMin { get => m_XMin; set { float old = xMax; m_XMin = value; m_Width = old - m_XMin; } }
		public float yMin { get => m_YMin; set { float old = yMax; m_YMin = value; m_Height = old - m_YMin; } }
		public float xMax { get => m_Width + m_XMin; set => m_Width = value - m_XMin; }
		public float yMax { get => m_Height + m_YMin; set => m_Height = value - m_YMin; }

		public static bool operator ==(Rect l, Rect r) => l.x == r.x && l.y == r.y && l.width == r.width && l.height == r.height;
		public static bool operator !=(Rect l, Rect r) => !(l == r);
		public bool Equals(Rect o) => this == o;
		public override bool Equals(object o) => o is Rect r && this == r;
		public override int GetHashCode() => x.GetHashCode() ^ (width.GetHashCode() << 2) ^ (y.GetHashCode() >> 2) ^ (height.GetHashCode() >> 1);
		public override string ToString() => ToString("F2");
		public string ToString(string f) => "(x:" + x.ToString(f, CultureInfo.InvariantCulture) + ", y:" + y.ToString(f, CultureInfo.InvariantCulture) + ", width:" + width.ToString(f, CultureInfo.InvariantCulture) + ", height:" + height.ToString(f, CultureInfo.InvariantCulture) + ")";
	}
}
