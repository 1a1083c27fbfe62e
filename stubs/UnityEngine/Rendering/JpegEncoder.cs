// Stand-in for the encoder behind Unity's Texture2D.EncodeToJPG: a plain baseline JPEG (YCbCr, no subsampling,
// one quality-scaled table, fixed-length Huffman codes declared in the file).
using System;
using System.IO;

namespace UnityEngine
{
	internal static class JpegEncoder
	{
		static readonly int[] s_BaseQuant =
		{
			16, 11, 10, 16, 24, 40, 51, 61, 12, 12, 14, 19, 26, 58, 60, 55, 14, 13, 16, 24, 40, 57, 69, 56, 14, 17, 22, 29, 51, 87, 80, 62,
			18, 22, 37, 56, 68, 109, 103, 77, 24, 35, 55, 64, 81, 104, 113, 92, 49, 64, 78, 87, 103, 121, 120, 101, 72, 92, 95, 98, 112, 100, 103, 99,
		};
		static readonly int[] s_ZigZag = MakeZigZag();
		static readonly byte[] s_AcSymbols = MakeAcSymbols();

		// Natural (row * 8 + column) index of each zig-zag position.
		static int[] MakeZigZag()
		{
			var zz = new int[64];
			int k = 0;
			for (int s = 0; s < 15; s++)
			{
				int lo = Math.Max(0, s - 7), hi = Math.Min(s, 7);
				if (s % 2 == 0) for (int r = hi; r >= lo; r--) zz[k++] = r * 8 + s - r;
				else for (int r = lo; r <= hi; r++) zz[k++] = r * 8 + s - r;
			}
			return zz;
		}

		// End of block, sixteen zeros, then every (run, size) pair: each gets an 8-bit code, its index here.
		static byte[] MakeAcSymbols()
		{
			var symbols = new byte[162];
			symbols[0] = 0x00;
			symbols[1] = 0xF0;
			int i = 2;
			for (int run = 0; run < 16; run++) for (int size = 1; size <= 10; size++) symbols[i++] = (byte)((run << 4) | size);
			return symbols;
		}

		public static byte[] Encode(Color[] pixels, int width, int height, int quality)
		{
			quality = Mathf.Clamp(quality, 1, 100);
			int scale = quality < 50 ? 5000 / quality : 200 - quality * 2;
			var quant = new int[64];
			for (int i = 0; i < 64; i++) quant[i] = Mathf.Clamp((s_BaseQuant[i] * scale + 50) / 100, 1, 255);
			var acCode = new int[256];
			for (int i = 0; i < s_AcSymbols.Length; i++) acCode[s_AcSymbols[i]] = i;

			var o = new MemoryStream();
			void Marker(int m, byte[] body)
			{
				o.WriteByte(0xFF); o.WriteByte((byte)m);
				o.WriteByte((byte)((body.Length + 2) >> 8)); o.WriteByte((byte)(body.Length + 2));
				o.Write(body, 0, body.Length);
			}
			o.WriteByte(0xFF); o.WriteByte(0xD8);
			Marker(0xE0, new byte[] { (byte)'J', (byte)'F', (byte)'I', (byte)'F', 0, 1, 1, 0, 0, 1, 0, 1, 0, 0 });
			var dqt = new byte[65];
			for (int i = 0; i < 64; i++) dqt[1 + i] = (byte)quant[s_ZigZag[i]];
			Marker(0xDB, dqt);
			Marker(0xC0, new byte[] { 8, (byte)(height >> 8), (byte)height, (byte)(width >> 8), (byte)width, 3, 1, 0x11, 0, 2, 0x11, 0, 3, 0x11, 0 });
			var dht = new MemoryStream();
			dht.WriteByte(0x00);
			for (int len = 1; len <= 16; len++) dht.WriteByte((byte)(len == 4 ? 12 : 0));
			for (int v = 0; v < 12; v++) dht.WriteByte((byte)v);
			dht.WriteByte(0x10);
			for (int len = 1; len <= 16; len++) dht.WriteByte((byte)(len == 8 ? s_AcSymbols.Length : 0));
			dht.Write(s_AcSymbols, 0, s_AcSymbols.Length);
			Marker(0xC4, dht.ToArray());
			Marker(0xDA, new byte[] { 3, 1, 0x00, 2, 0x00, 3, 0x00, 0, 63, 0 });

			int bitBuffer = 0, bitCount = 0;
			void Bits(int value, int count)
			{
				for (int b = count - 1; b >= 0; b--)
				{
					bitBuffer = (bitBuffer << 1) | ((value >> b) & 1);
					if (++bitCount == 8)
					{
						o.WriteByte((byte)bitBuffer);
						if (bitBuffer == 0xFF) o.WriteByte(0);
						bitBuffer = 0; bitCount = 0;
					}
				}
			}
			int SizeOf(int v) { v = Math.Abs(v); int s = 0; while (v > 0) { s++; v >>= 1; } return s; }
			void Value(int v, int size) { if (size > 0) Bits(v < 0 ? v + (1 << size) - 1 : v, size); }

			var prevDc = new int[3];
			var block = new float[3][] { new float[64], new float[64], new float[64] };
			var coef = new int[64];
			for (int by = 0; by < height; by += 8)
			for (int bx = 0; bx < width; bx += 8)
			{
				for (int y = 0; y < 8; y++)
				for (int x = 0; x < 8; x++)
				{
					// JPEG rows run top down; texture rows bottom up. Edge blocks repeat the last pixel.
					int px = Math.Min(bx + x, width - 1), py = height - 1 - Math.Min(by + y, height - 1);
					Color32 c = pixels[py * width + px];
					block[0][y * 8 + x] = 0.299f * c.r + 0.587f * c.g + 0.114f * c.b - 128f;
					block[1][y * 8 + x] = -0.168736f * c.r - 0.331264f * c.g + 0.5f * c.b;
					block[2][y * 8 + x] = 0.5f * c.r - 0.418688f * c.g - 0.081312f * c.b;
				}
				for (int comp = 0; comp < 3; comp++)
				{
					float[] d = Dct(block[comp]);
					for (int i = 0; i < 64; i++) coef[i] = Mathf.Clamp((int)Math.Round(d[s_ZigZag[i]] / quant[s_ZigZag[i]]), -1023, 1023);
					int diff = coef[0] - prevDc[comp];
					prevDc[comp] = coef[0];
					int dcSize = SizeOf(diff);
					Bits(dcSize, 4);
					Value(diff, dcSize);
					int run = 0;
					for (int i = 1; i < 64; i++)
					{
						if (coef[i] == 0) { run++; continue; }
						while (run > 15) { Bits(acCode[0xF0], 8); run -= 16; }
						int size = SizeOf(coef[i]);
						Bits(acCode[(run << 4) | size], 8);
						Value(coef[i], size);
						run = 0;
					}
					if (run > 0) Bits(acCode[0x00], 8);
				}
			}
			if (bitCount > 0) Bits(0x7F, 8 - bitCount);
			o.WriteByte(0xFF); o.WriteByte(0xD9);
			return o.ToArray();
		}

		static readonly float[] s_Cos = MakeCos();
		static float[] MakeCos()
		{
			var c = new float[64];
			for (int x = 0; x < 8; x++) for (int u = 0; u < 8; u++) c[x * 8 + u] = (float)Math.Cos((2 * x + 1) * u * Math.PI / 16);
			return c;
		}

		// The 8x8 forward DCT, separably: rows, then columns.
		static float[] Dct(float[] f)
		{
			var tmp = new float[64];
			var result = new float[64];
			for (int y = 0; y < 8; y++)
				for (int u = 0; u < 8; u++)
				{
					float s = 0f;
					for (int x = 0; x < 8; x++) s += f[y * 8 + x] * s_Cos[x * 8 + u];
					tmp[y * 8 + u] = s * (u == 0 ? 0.70710678f : 1f) * 0.5f;
				}
			for (int u = 0; u < 8; u++)
				for (int v = 0; v < 8; v++)
				{
					float s = 0f;
					for (int y = 0; y < 8; y++) s += tmp[y * 8 + u] * s_Cos[y * 8 + v];
					result[v * 8 + u] = s * (v == 0 ? 0.70710678f : 1f) * 0.5f;
				}
			return result;
		}
	}
}
