// Stand-in for Unity's Texture, Texture2D, RenderTexture and Graphics.Blit: pixels kept in memory (Texture2D) or
// sizes only (RenderTexture; nothing is drawn); EncodeToPNG and EncodeToJPG write real image files of the pixels.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public enum TextureFormat { RGB24 = 3, RGBA32 = 4 }

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	public class Texture2D : Texture
	{
		Color[] m_Pixels;

		public TextureFormat format { get; }

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
		{
			base.width = width;
			base.height = height;
			format = textureFormat;
			m_Pixels = new Color[width * height];
		}

		/// <summary>Stand-in only: the blank texture that Resources gives for an art file.</summary>
		public static Texture2D Placeholder(string name, int width = 64, int height = 64) => new Texture2D(width, height) { name = name };

		public override int width { get { return base.width; } set { throw new NotSupportedException("Texture2D width is read-only."); } }
		public override int height { get { return base.height; } set { throw new NotSupportedException("Texture2D height is read-only."); } }

		public void SetPixel(int x, int y, Color color)
		{
			if (x >= 0 && y >= 0 && x < width && y < height) m_Pixels[y * width + x] = color;
		}
		public Color[] GetPixels() => (Color[])m_Pixels.Clone();
		public void SetPixels(Color[] colors) { Array.Copy(colors, m_Pixels, Math.Min(colors.Length, m_Pixels.Length)); }
		public void Apply() { }

		/// <summary>Copies the active render target's pixels; nothing is drawn, so the area becomes opaque black.</summary>
		public void ReadPixels(Rect source, int destX, int destY)
		{
			for (int y = 0; y < (int)source.height; y++)
				for (int x = 0; x < (int)source.width; x++)
					SetPixel(destX + x, destY + y, Color.black);
		}

		/// <summary>A baseline JPEG of the pixels at the given quality (1-100).</summary>
		public byte[] EncodeToJPG(int quality) => JpegEncoder.Encode(m_Pixels, width, height, quality);

		/// <summary>An 8-bit RGBA PNG of the pixels (rows written top first).</summary>
		public byte[] EncodeToPNG()
		{
			var raw = new MemoryStream();
			for (int y = height - 1; y >= 0; y--)
			{
				raw.WriteByte(0);
				for (int x = 0; x < width; x++)
				{
					Color32 c = m_Pixels[y * width + x];
					raw.WriteByte(c.r); raw.WriteByte(c.g); raw.WriteByte(c.b); raw.WriteByte(c.a);
				}
			}
			byte[] data = raw.ToArray();
			var z = new MemoryStream();
			z.WriteByte(0x78); z.WriteByte(0x9C);
			using (var deflate = new DeflateStream(z, CompressionLevel.Optimal, true)) deflate.Write(data, 0, data.Length);
			uint a = 1, b = 0;
			foreach (byte d in data) { a = (a + d) % 65521; b = (b + a) % 65521; }
			WriteBigEndian(z, (b << 16) | a);

			var png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			var header = new MemoryStream();
			WriteBigEndian(header, (uint)width);
			WriteBigEndian(header, (uint)height);
			header.Write(new byte[] { 8, 6, 0, 0, 0 }, 0, 5);
			WriteChunk(png, "IHDR", header.ToArray());
			WriteChunk(png, "IDAT", z.ToArray());
			WriteChunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		static void WriteChunk(Stream s, string type, byte[] data)
		{
			WriteBigEndian(s, (uint)data.Length);
			byte[] chunk = new byte[4 + data.Length];
			for (int i = 0; i < 4; i++) chunk[i] = (byte)type[i];
			Array.Copy(data, 0, chunk, 4, data.Length);
			s.Write(chunk, 0, chunk.Length);
			WriteBigEndian(s, Crc32.Compute(chunk));
		}

		static void WriteBigEndian(Stream s, uint v)
		{
			s.WriteByte((byte)(v >> 24)); s.WriteByte((byte)(v >> 16)); s.WriteByte((byte)(v >> 8)); s.WriteByte((byte)v);
		}
	}

	public class RenderTexture : Texture
	{
		bool m_Created;

		public int depth { get; set; }
		/// <summary>The render target that ReadPixels reads from (null: the screen).</summary>
		public static RenderTexture active { get; set; }

		public RenderTexture(int width, int height, int depth)
		{
			this.width = width;
			this.height = height;
			this.depth = depth;
		}

		public bool IsCreated() => m_Created;
		public void Release() { m_Created = false; }
	}

	public static class Graphics
	{
		/// <summary>Nothing is drawn: a render texture keeps no pixels.</summary>
		public static void Blit(Texture source, RenderTexture dest) { }
	}

	/// <summary>The CRC-32 (IEEE) used by PNG chunks and Animator.StringToHash.</summary>
	internal static class Crc32
	{
		static readonly uint[] s_Table = MakeTable();

		static uint[] MakeTable()
		{
			var table = new uint[256];
			for (uint n = 0; n < 256; n++)
			{
				uint c = n;
				for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
				table[n] = c;
			}
			return table;
		}

		public static uint Compute(byte[] data)
		{
			uint c = 0xFFFFFFFFu;
			foreach (byte b in data) c = s_Table[(c ^ b) & 0xFF] ^ (c >> 8);
			return c ^ 0xFFFFFFFFu;
		}
	}
}
