// Stand-in for the Unity engine's Texture, Texture2D, RenderTexture, MovieTexture and their enums
// (UnityEngine): plain. A Texture2D keeps its pixels (GetPixel/SetPixel, ReadPixels reads blank screen
// pixels, LoadImage decodes a PNG or JPG through the StbImageSharp package). A RenderTexture and a
// MovieTexture keep their values; nothing is drawn or played.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public enum FilterMode { Point = 0, Bilinear = 1 }
	public enum TextureFormat { RGBA32 = 4 }
	public enum RenderTextureFormat { ARGB32 = 0, Default = 7 }
	public enum RenderTextureReadWrite { Default = 0 }

	public class Texture : Object
	{
		protected int m_width, m_height;
		public virtual int width { get { return m_width; } set { m_width = value; } }
		public virtual int height { get { return m_height; } set { m_height = value; } }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
	}

	public class Texture2D : Texture
	{
		Color[] m_pixels;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			m_width = width; m_height = height; this.format = format;
			m_pixels = new Color[width * height];
		}
		Texture2D() : this(2, 2) { }

		public TextureFormat format { get; private set; }
		public override int width { get { return m_width; } set { } }
		public override int height { get { return m_height; } set { } }

		public Color GetPixel(int x, int y)
		{
			if (m_width == 0 || m_height == 0) return Color.clear;
			// Coordinates outside the texture are always clamped to the edge here. Unity clamps or
			// repeats them by the texture's wrap mode, and a new Texture2D repeats by default.
			x = Mathf.Clamp(x, 0, m_width - 1); y = Mathf.Clamp(y, 0, m_height - 1);
			return m_pixels[y * m_width + x];
		}
		public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < m_width && y < m_height) m_pixels[y * m_width + x] = c; }
		/// <summary>
		/// This is empty because the pixels live only in this object's array, while Unity uploads
		/// the changed pixels to the GPU on this call.
		/// </summary>
		public void Apply() { }

		// Decodes a PNG or JPG through StbImageSharp, the first row of the file the top one; data it cannot read
		// leaves the texture as it was and answers false.
		public bool LoadImage(byte[] data)
		{
			StbImageSharp.ImageResult image;
			try { image = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
			catch (Exception) { return false; }
			m_width = image.Width; m_height = image.Height; m_pixels = new Color[m_width * m_height];
			for (int i = 0; i < m_pixels.Length; i++)
				m_pixels[(m_height - 1 - i / m_width) * m_width + i % m_width] = new Color32(image.Data[i * 4], image.Data[i * 4 + 1], image.Data[i * 4 + 2], image.Data[i * 4 + 3]);
			return true;
		}

		public void ReadPixels(Rect source, int destX, int destY)
		{
			for (int y = 0; y < (int)source.height; y++)
				for (int x = 0; x < (int)source.width; x++)
					SetPixel(destX + x, destY + y, Color.black);
		}

		// A PNG of opaque black pixels (the screen, as nothing is drawn), row by row.
		internal static byte[] BlackPNG(int width, int height)
		{
			byte[] row = new byte[1 + width * 4];
			for (int x = 0; x < width; x++) row[4 + x * 4] = 255;
			var packed = new MemoryStream();
			using (var z = new ZLibStream(packed, CompressionLevel.Fastest, true))
				for (int y = 0; y < height; y++) z.Write(row, 0, row.Length);
			return PNG(width, height, packed);
		}

		static byte[] PNG(int m_width, int m_height, MemoryStream packed)
		{

			var png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			var header = new byte[13];
			BigEndian(header, 0, (uint)m_width); BigEndian(header, 4, (uint)m_height);
			header[8] = 8; header[9] = 6;
			Chunk(png, "IHDR", header);
			Chunk(png, "IDAT", packed.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		static void BigEndian(byte[] b, int at, uint v) { b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v; }

		static void Chunk(Stream s, string type, byte[] data)
		{
			var b = new byte[12 + data.Length];
			BigEndian(b, 0, (uint)data.Length);
			for (int i = 0; i < 4; i++) b[4 + i] = (byte)type[i];
			Array.Copy(data, 0, b, 8, data.Length);
			uint crc = 0xFFFFFFFF;
			for (int i = 4; i < 8 + data.Length; i++)
			{
				crc ^= b[i];
				for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
			}
			BigEndian(b, 8 + data.Length, crc ^ 0xFFFFFFFF);
			s.Write(b, 0, b.Length);
		}
	}

	public class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default, RenderTextureReadWrite.Default) { }
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
		{
			m_width = width; m_height = height; this.depth = depth; this.format = format;
		}
		RenderTexture() : this(256, 256, 16) { }

		public int depth { get; set; }
		public RenderTextureFormat format { get; set; }
		public int antiAliasing { get; set; } = 1;
	}

	public sealed class MovieTexture : Texture
	{
		public MovieTexture() { m_width = 1920; m_height = 1080; }
		public AudioClip audioClip { get; set; }
		public bool loop { get; set; }
		public bool isPlaying { get; private set; }
		public void Play() { isPlaying = true; }
		public void Pause() { isPlaying = false; }
		public void Stop() { isPlaying = false; }
	}
}
