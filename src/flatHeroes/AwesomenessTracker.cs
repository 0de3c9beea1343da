using System.Collections;
using System.IO;
using UnityEngine;

namespace flatHeroes
{
	/// <summary>
	/// Camera component that, while enabled, keeps the last seconds of the run as small screenshots
	/// taken at a fixed rate (a ring of frames), for the score pop-ups, and encodes them as an
	/// animated GIF (base64, in lastEncodedGif) for posting.
	/// </summary>
	public class AwesomenessTracker : MonoBehaviour
	{
		private static AwesomenessTracker ms_instance = null;

		public float fps = 10f;
		public int numFrames = 30;
		/// <summary>
		/// Each kept frame is the screen shrunk by this factor.
		/// </summary>
		public int downscale = 8;

		public string lastEncodedGif { get; private set; }

		private Texture2D[] m_frames;
		private int m_nextFrame;
		private int m_numCaptured;
		private float m_nextCaptureTime;
		private Texture2D m_screen;
		private bool m_capturing;

		public static AwesomenessTracker Get()
		{
			return ms_instance;
		}

		void Awake()
		{
			ms_instance = this;
			Reset();
		}

		/// <summary>
		/// Forgets the kept frames and the last GIF, for a new run.
		/// </summary>
		public void Reset()
		{
			m_frames = new Texture2D[numFrames];
			m_nextFrame = 0;
			m_numCaptured = 0;
			m_nextCaptureTime = 0f;
			lastEncodedGif = null;
		}

		public float GetFPS()
		{
			return fps;
		}

		void OnEnable()
		{
			if (!m_capturing)
				StartCoroutine(Capture());
		}

		private IEnumerator Capture()
		{
			m_capturing = true;
			while (enabled)
			{
				yield return new WaitForEndOfFrame();
				if (Time.unscaledTime >= m_nextCaptureTime)
				{
					m_nextCaptureTime = Time.unscaledTime + 1f / fps;
					CaptureFrame();
				}
			}
			m_capturing = false;
		}

		private void CaptureFrame()
		{
			int width = Screen.width, height = Screen.height;
			if (m_screen == null || m_screen.width != width || m_screen.height != height)
				m_screen = new Texture2D(width, height);
			m_screen.ReadPixels(new Rect(0, 0, width, height), 0, 0);

			int w = Mathf.Max(1, width / downscale), h = Mathf.Max(1, height / downscale);
			Texture2D frame = m_frames[m_nextFrame];
			if (frame == null || frame.width != w || frame.height != h)
				frame = new Texture2D(w, h);
			for (int y = 0; y < h; y++)
				for (int x = 0; x < w; x++)
					frame.SetPixel(x, y, m_screen.GetPixel(x * downscale, y * downscale));
			frame.Apply();

			m_frames[m_nextFrame] = frame;
			m_nextFrame = (m_nextFrame + 1) % numFrames;
			m_numCaptured = Mathf.Min(m_numCaptured + 1, numFrames);
		}

		/// <summary>
		/// The newest kept frame, or null before any.
		/// </summary>
		public Texture2D GetLastAwesomeScreenshot()
		{
			if (m_numCaptured == 0)
				return null;
			return m_frames[(m_nextFrame - 1 + numFrames) % numFrames];
		}

		/// <summary>
		/// The kept frames, oldest first when ordered, else as they sit in the ring.
		/// </summary>
		public Texture2D[] GetLastAwesomeScreenshotCollection(bool ordered)
		{
			Texture2D[] collection = new Texture2D[m_numCaptured];
			int first = ordered ? (m_nextFrame - m_numCaptured + numFrames) % numFrames : 0;
			for (int i = 0; i < m_numCaptured; i++)
				collection[i] = m_frames[(first + i) % numFrames];
			return collection;
		}

		/// <summary>
		/// Encodes the kept frames, oldest first, as a looping GIF with a 3-3-2 colour palette.
		/// </summary>
		public void CreateGif()
		{
			Texture2D[] frames = GetLastAwesomeScreenshotCollection(true);
			if (frames.Length == 0)
			{
				lastEncodedGif = null;
				return;
			}
			int w = frames[0].width, h = frames[0].height;
			MemoryStream gif = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(gif);
			writer.Write(System.Text.Encoding.ASCII.GetBytes("GIF89a"));
			writer.Write((ushort)w); writer.Write((ushort)h);
			writer.Write(new byte[] { 0xF7, 0, 0 });
			for (int i = 0; i < 256; i++)
				writer.Write(new byte[] { (byte)((i >> 5) * 255 / 7), (byte)(((i >> 2) & 7) * 255 / 7), (byte)((i & 3) * 255 / 3) });
			writer.Write(new byte[] { 0x21, 0xFF, 11 });
			writer.Write(System.Text.Encoding.ASCII.GetBytes("NETSCAPE2.0"));
			writer.Write(new byte[] { 3, 1, 0, 0, 0 });

			ushort delay = (ushort)Mathf.RoundToInt(100f / fps);
			for (int f = 0; f < frames.Length; f++)
			{
				writer.Write(new byte[] { 0x21, 0xF9, 4, 0 }); writer.Write(delay); writer.Write(new byte[] { 0, 0 });
				writer.Write((byte)0x2C); writer.Write((ushort)0); writer.Write((ushort)0);
				writer.Write((ushort)w); writer.Write((ushort)h); writer.Write((byte)0);
				writer.Write((byte)8);
				WriteImageData(writer, frames[f], w, h);
			}
			writer.Write((byte)0x3B);
			lastEncodedGif = System.Convert.ToBase64String(gif.ToArray());
		}

		/// <summary>
		/// LZW data made of 9-bit literal codes only, with a clear code often enough that the
		/// code size never grows; rows top to bottom.
		/// </summary>
		private static void WriteImageData(BinaryWriter writer, Texture2D frame, int w, int h)
		{
			MemoryStream data = new MemoryStream();
			int bits = 0, numBits = 0, sinceClear = 0;
			System.Action<int> put = code =>
			{
				bits |= code << numBits;
				numBits += 9;
				while (numBits >= 8) { data.WriteByte((byte)(bits & 0xFF)); bits >>= 8; numBits -= 8; }
			};
			put(256);
			for (int y = h - 1; y >= 0; y--)
			{
				for (int x = 0; x < w; x++)
				{
					if (sinceClear == 250) { put(256); sinceClear = 0; }
					Color c = frame.GetPixel(x, y);
					put(((int)(Mathf.Clamp01(c.r) * 7) << 5) | ((int)(Mathf.Clamp01(c.g) * 7) << 2) | (int)(Mathf.Clamp01(c.b) * 3));
					sinceClear++;
				}
			}
			put(257);
			if (numBits > 0) data.WriteByte((byte)(bits & 0xFF));

			byte[] bytes = data.ToArray();
			for (int i = 0; i < bytes.Length; i += 255)
			{
				int n = Mathf.Min(255, bytes.Length - i);
				writer.Write((byte)n);
				writer.Write(bytes, i, n);
			}
			writer.Write((byte)0);
		}
	}
}
