/*
 * A plain float rectangle given by its top-left corner and size. Right and bottom add width and
 * height, so bottom lies below top when height is positive, and `one` sets all four fields to 1.
 */
using UnityEngine;
public struct Rectf
{
	public float x;
	public float y;
	public float width;
	public float height;

	public float left { get { return this.x; } }
	public float right { get { return this.x + width; } }
	public float top { get { return this.y; } }
	public float bottom { get { return this.y + height; } }

	public Vector2 topLeft { get { return new Vector2(left, top); } }
	public Vector2 bottomRight { get { return new Vector2(right, bottom); } }

	public static readonly Rectf zero = new Rectf(0f, 0f, 0f, 0f);
	public static readonly Rectf one = new Rectf(1f, 1f, 1f, 1f);

	public Rectf(float x, float y, float width, float height)
	{
		this.x = x;
		this.y = y;
		this.width = width;
		this.height = height;
	}
}
