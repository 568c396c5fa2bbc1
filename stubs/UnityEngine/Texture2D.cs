// Stand-in for the Unity engine: Texture2D; pixels are kept in memory (row 0 at the bottom), nothing is drawn.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public class Texture2D : Texture
	{
		Color32[] pixels;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
		{
		}

		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false)
		{
		}

		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
		{
			base.width = width;
			base.height = height;
			format = textureFormat;
			mipmapCount = mipChain ? 1 + (int)Math.Floor(Math.Log(Math.Max(1, Math.Max(width, height)), 2)) : 1;
		}

		public TextureFormat format { get; private set; }
		public int mipmapCount { get; private set; }
		public bool isReadable { get { return true; } }

		Color32[] Pixels
		{
			get
			{
				int n = Math.Max(0, width) * Math.Max(0, height);
				if (pixels == null || pixels.Length != n)
				{
					pixels = new Color32[n];
				}
				return pixels;
			}
		}

		int Index(int x, int y)
		{
			if (wrapMode == TextureWrapMode.Repeat)
			{
				x = ((x % width) + width) % width;
				y = ((y % height) + height) % height;
			}
			else
			{
				x = Mathf.Clamp(x, 0, width - 1);
				y = Mathf.Clamp(y, 0, height - 1);
			}
			return y * width + x;
		}

		public Color GetPixel(int x, int y)
		{
			if (width <= 0 || height <= 0)
			{
				return Color.clear;
			}
			return Pixels[Index(x, y)];
		}

		public void SetPixel(int x, int y, Color color)
		{
			if (x >= 0 && y >= 0 && x < width && y < height)
			{
				Pixels[y * width + x] = color;
			}
		}

		public Color GetPixelBilinear(float u, float v)
		{
			if (width <= 0 || height <= 0)
			{
				return Color.clear;
			}
			float fx = u * width - 0.5f;
			float fy = v * height - 0.5f;
			int x0 = (int)Math.Floor(fx);
			int y0 = (int)Math.Floor(fy);
			float tx = fx - x0;
			float ty = fy - y0;
			Color bottom = Color.LerpUnclamped(GetPixel(x0, y0), GetPixel(x0 + 1, y0), tx);
			Color top = Color.LerpUnclamped(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), tx);
			return Color.LerpUnclamped(bottom, top, ty);
		}

		public Color[] GetPixels()
		{
			return GetPixels(0);
		}

		/// <summary>
		/// miplevel is ignored: every level returns the full-size base pixels, where Unity returns
		/// that mip's smaller array.
		/// </summary>
		public Color[] GetPixels(int miplevel)
		{
			Color32[] src = Pixels;
			Color[] result = new Color[src.Length];
			for (int i = 0; i < src.Length; i++)
			{
				result[i] = src[i];
			}
			return result;
		}

		public void SetPixels(Color[] colors)
		{
			SetPixels(colors, 0);
		}

		/// <summary>
		/// miplevel is ignored here too; writes always go to the base pixels.
		/// </summary>
		public void SetPixels(Color[] colors, int miplevel)
		{
			Color32[] dst = Pixels;
			int n = Math.Min(dst.Length, colors.Length);
			for (int i = 0; i < n; i++)
			{
				dst[i] = colors[i];
			}
		}

		public Color32[] GetPixels32()
		{
			return GetPixels32(0);
		}

		public Color32[] GetPixels32(int miplevel)
		{
			return (Color32[])Pixels.Clone();
		}

		public void SetPixels32(Color32[] colors)
		{
			SetPixels32(colors, 0);
		}

		public void SetPixels32(Color32[] colors, int miplevel)
		{
			Color32[] dst = Pixels;
			Array.Copy(colors, dst, Math.Min(dst.Length, colors.Length));
		}

		public void SetPixels32(int x, int y, int blockWidth, int blockHeight, Color32[] colors)
		{
			SetPixels32(x, y, blockWidth, blockHeight, colors, 0);
		}

		public void SetPixels32(int x, int y, int blockWidth, int blockHeight, Color32[] colors, int miplevel)
		{
			Color32[] dst = Pixels;
			for (int j = 0; j < blockHeight; j++)
			{
				for (int i = 0; i < blockWidth; i++)
				{
					int k = j * blockWidth + i;
					int px = x + i;
					int py = y + j;
					if (k < colors.Length && px >= 0 && py >= 0 && px < width && py < height)
					{
						dst[py * width + px] = colors[k];
					}
				}
			}
		}

		public void Apply()
		{
		}

		public void Apply(bool updateMipmaps)
		{
		}

		/// <summary>
		/// makeNoLongerReadable is ignored, so the pixels stay readable; Unity frees the CPU copy,
		/// after which reads fail.
		/// </summary>
		public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
		{
		}

		public bool Resize(int width, int height)
		{
			base.width = width;
			base.height = height;
			pixels = null;
			return true;
		}

		// Nothing is rendered, so there is nothing to read back from the screen.
		public void ReadPixels(Rect source, int destX, int destY)
		{
		}

		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
		{
		}

		// Takes the image size from a PNG or JPEG header; the pixels are left blank.
		public bool LoadImage(byte[] data)
		{
			return LoadImage(data, false);
		}

		public bool LoadImage(byte[] data, bool markNonReadable)
		{
			if (data == null || data.Length == 0)
			{
				return false;
			}
			int w;
			int h;
			if (ReadImageSize(data, out w, out h))
			{
				Resize(w, h);
			}
			// Returns true even when the header is not recognized, leaving the size as it was;
			// Unity returns false for data it cannot decode.
			return true;
		}

		static bool ReadImageSize(byte[] d, out int w, out int h)
		{
			w = 0;
			h = 0;
			if (d.Length >= 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
			{
				w = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19];
				h = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
				return w > 0 && h > 0;
			}
			if (d.Length >= 4 && d[0] == 0xFF && d[1] == 0xD8)
			{
				int i = 2;
				while (i + 9 < d.Length)
				{
					if (d[i] != 0xFF)
					{
						i++;
						continue;
					}
					byte marker = d[i + 1];
					int len = (d[i + 2] << 8) | d[i + 3];
					if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
					{
						h = (d[i + 5] << 8) | d[i + 6];
						w = (d[i + 7] << 8) | d[i + 8];
						return w > 0 && h > 0;
					}
					i += 2 + len;
				}
			}
			return false;
		}

		// A real PNG (8-bit RGBA) of the stored pixels.
		public byte[] EncodeToPNG()
		{
			int w = Math.Max(1, width);
			int h = Math.Max(1, height);
			Color32[] src = width > 0 && height > 0 ? Pixels : new Color32[1];
			byte[] raw = new byte[h * (1 + w * 4)];
			int p = 0;
			for (int row = h - 1; row >= 0; row--)
			{
				raw[p++] = 0;
				for (int x = 0; x < w; x++)
				{
					Color32 c = src[row * w + x];
					raw[p++] = c.r;
					raw[p++] = c.g;
					raw[p++] = c.b;
					raw[p++] = c.a;
				}
			}
			MemoryStream idat = new MemoryStream();
			using (ZLibStream z = new ZLibStream(idat, CompressionLevel.Fastest, true))
			{
				z.Write(raw, 0, raw.Length);
			}
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
			byte[] ihdr = new byte[13];
			WriteInt(ihdr, 0, w);
			WriteInt(ihdr, 4, h);
			ihdr[8] = 8;
			ihdr[9] = 6;
			WriteChunk(png, "IHDR", ihdr);
			WriteChunk(png, "IDAT", idat.ToArray());
			WriteChunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		// No JPEG encoder here: the same image as a PNG (LoadImage reads either).
		public byte[] EncodeToJPG()
		{
			return EncodeToPNG();
		}

		public byte[] EncodeToJPG(int quality)
		{
			return EncodeToPNG();
		}

		static void WriteInt(byte[] b, int offset, int v)
		{
			b[offset] = (byte)(v >> 24);
			b[offset + 1] = (byte)(v >> 16);
			b[offset + 2] = (byte)(v >> 8);
			b[offset + 3] = (byte)v;
		}

		static void WriteChunk(Stream s, string type, byte[] data)
		{
			byte[] chunk = new byte[12 + data.Length];
			WriteInt(chunk, 0, data.Length);
			for (int i = 0; i < 4; i++)
			{
				chunk[4 + i] = (byte)type[i];
			}
			Array.Copy(data, 0, chunk, 8, data.Length);
			WriteInt(chunk, 8 + data.Length, (int)Crc32.Compute(chunk, 4, 4 + data.Length));
			s.Write(chunk, 0, chunk.Length);
		}
	}
}
