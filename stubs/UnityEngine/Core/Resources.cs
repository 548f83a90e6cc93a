// Stand-in for Unity (UnityEngine): Resources (blank placeholders for art, no prefabs), textures with real pixels and PNG, sprites, asset bundles (an existing file opens as one that holds nothing).
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine
{
	public class ScriptableObject : Object { }

	public class Texture : Object
	{
		public int width { get; internal set; }
		public int height { get; internal set; }
	}

	public enum TextureFormat
	{
		RGB24 = 3,
		RGBA32 = 4
	}

	public class RenderTexture : Texture
	{
		public static RenderTexture active { get; set; }

		public RenderTexture(int width, int height, int depth)
		{
			this.width = width;
			this.height = height;
		}
	}

	public class Texture2D : Texture
	{
		Color[] pixels;
		readonly TextureFormat format;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
		{
			format = textureFormat;
			Resize(width, height);
		}

		void Resize(int w, int h)
		{
			width = w;
			height = h;
			pixels = new Color[w * h];
		}

		public void Apply() { }

		// Copies from the active render target; nothing renders here, so what it reads is black.
		public void ReadPixels(Rect source, int destX, int destY)
		{
			for (int y = 0; y < (int)source.height && destY + y < height; y++)
				for (int x = 0; x < (int)source.width && destX + x < width; x++)
					pixels[(destY + y) * width + destX + x] = new Color(0f, 0f, 0f, 1f);
		}

		public byte[] EncodeToPNG()
		{
			bool alpha = format != TextureFormat.RGB24;
			int channels = alpha ? 4 : 3;
			var raw = new byte[(width * channels + 1) * height];
			int i = 0;
			for (int y = height - 1; y >= 0; y--)
			{
				raw[i++] = 0;
				for (int x = 0; x < width; x++)
				{
					var c = pixels[y * width + x];
					raw[i++] = ToByte(c.r);
					raw[i++] = ToByte(c.g);
					raw[i++] = ToByte(c.b);
					if (alpha)
						raw[i++] = ToByte(c.a);
				}
			}
			var png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			var header = new byte[13];
			WriteInt(header, 0, width);
			WriteInt(header, 4, height);
			header[8] = 8;
			header[9] = (byte)(alpha ? 6 : 2);
			WriteChunk(png, "IHDR", header);
			var packed = new MemoryStream();
			using (var zlib = new ZLibStream(packed, CompressionLevel.Optimal, true))
				zlib.Write(raw, 0, raw.Length);
			WriteChunk(png, "IDAT", packed.ToArray());
			WriteChunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		// Reads an 8-bit RGB or RGBA PNG (as EncodeToPNG writes them); the texture takes its size.
		public bool LoadImage(byte[] data)
		{
			if (data == null || data.Length < 8 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G')
				return false;
			int w = 0, h = 0, channels = 0;
			var packed = new MemoryStream();
			for (int at = 8; at + 8 <= data.Length;)
			{
				int length = ReadInt(data, at);
				string type = System.Text.Encoding.ASCII.GetString(data, at + 4, 4);
				if (type == "IHDR")
				{
					w = ReadInt(data, at + 8);
					h = ReadInt(data, at + 12);
					channels = data[at + 17] == 6 ? 4 : data[at + 17] == 2 ? 3 : 0;
					if (data[at + 16] != 8 || channels == 0 || data[at + 20] != 0)
						return false;
				}
				else if (type == "IDAT")
					packed.Write(data, at + 8, length);
				at += length + 12;
			}
			var raw = new MemoryStream();
			packed.Position = 0;
			using (var zlib = new ZLibStream(packed, CompressionMode.Decompress))
				zlib.CopyTo(raw);
			var bytes = raw.ToArray();
			int stride = w * channels;
			if (bytes.Length < (stride + 1) * h)
				return false;
			var line = new byte[stride];
			var previous = new byte[stride];
			Resize(w, h);
			for (int row = 0; row < h; row++)
			{
				int filter = bytes[row * (stride + 1)];
				Array.Copy(bytes, row * (stride + 1) + 1, line, 0, stride);
				for (int k = 0; k < stride; k++)
				{
					int left = k >= channels ? line[k - channels] : 0, up = previous[k], upLeft = k >= channels ? previous[k - channels] : 0;
					int predicted = filter == 1 ? left : filter == 2 ? up : filter == 3 ? (left + up) / 2 : filter == 4 ? Paeth(left, up, upLeft) : 0;
					line[k] = (byte)(line[k] + predicted);
				}
				for (int x = 0; x < w; x++)
					pixels[(h - 1 - row) * w + x] = new Color(line[x * channels] / 255f, line[x * channels + 1] / 255f, line[x * channels + 2] / 255f, channels == 4 ? line[x * channels + 3] / 255f : 1f);
				(previous, line) = (line, previous);
			}
			return true;
		}

		static int Paeth(int a, int b, int c)
		{
			int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
			return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
		}

		static byte ToByte(float v) { return (byte)Math.Round(Mathf.Clamp01(v) * 255f); }

		static void WriteInt(byte[] b, int at, int v)
		{
			b[at] = (byte)(v >> 24);
			b[at + 1] = (byte)(v >> 16);
			b[at + 2] = (byte)(v >> 8);
			b[at + 3] = (byte)v;
		}

		static int ReadInt(byte[] b, int at) { return b[at] << 24 | b[at + 1] << 16 | b[at + 2] << 8 | b[at + 3]; }

		static void WriteChunk(Stream s, string type, byte[] body)
		{
			var chunk = new byte[body.Length + 12];
			WriteInt(chunk, 0, body.Length);
			System.Text.Encoding.ASCII.GetBytes(type, 0, 4, chunk, 4);
			body.CopyTo(chunk, 8);
			uint crc = 0xFFFFFFFF;
			for (int i = 4; i < body.Length + 8; i++)
			{
				crc ^= chunk[i];
				for (int k = 0; k < 8; k++)
					crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
			}
			WriteInt(chunk, body.Length + 8, (int)~crc);
			s.Write(chunk, 0, chunk.Length);
		}
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return new Sprite { texture = texture, rect = rect }; }
	}

	public class ResourceRequest : AsyncOperation
	{
		internal Object loaded;

		public Object asset { get { return loaded; } }
	}

	public static class Resources
	{
		// Art is not here: a sprite, texture or audio clip is a blank placeholder of that name; prefabs and anything else are absent.
		public static Object Load(string path) { return Load(path, typeof(Object)); }

		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

		public static Object Load(string path, Type systemTypeInstance)
		{
			string name = Path.GetFileNameWithoutExtension(path);
			if (systemTypeInstance == typeof(Sprite))
				return Sprite.Create(new Texture2D(32, 32) { name = name }, new Rect(0, 0, 32, 32), new Vector2(0.5f, 0.5f));
			if (systemTypeInstance == typeof(Texture2D) || systemTypeInstance == typeof(Texture))
				return new Texture2D(32, 32) { name = name };
			if (systemTypeInstance == typeof(AudioClip))
				return new AudioClip { name = name };
			return null;
		}

		public static T[] LoadAll<T>(string path) where T : Object
		{
			var placeholder = Load<T>(path);
			return placeholder == null ? new T[0] : new[] { placeholder };
		}

		public static ResourceRequest LoadAsync<T>(string path) where T : Object { return new ResourceRequest { loaded = Load<T>(path) }; }

		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
	}

	public class AssetBundleRequest : AsyncOperation
	{
		public Object asset { get { return null; } }
	}

	public class AssetBundleCreateRequest : AsyncOperation
	{
		public AssetBundle assetBundle { get { return null; } }
	}

	// Unity's bundle format cannot be read here: a bundle file that exists opens (LoadFromFile) as a bundle that holds nothing.
	public class AssetBundle : Object
	{
		AssetBundle() { }

		public static AssetBundle LoadFromFile(string path)
		{
			if (File.Exists(path))
				return new AssetBundle();
			Debug.LogError("Unable to open archive file: " + path);
			return null;
		}

		public static AssetBundleCreateRequest LoadFromFileAsync(string path)
		{
			Debug.LogError("Unable to open archive file: " + path);
			return new AssetBundleCreateRequest();
		}

		public bool Contains(string name) { return false; }
		public T LoadAsset<T>(string name) where T : Object { return null; }
		public AssetBundleRequest LoadAssetAsync<T>(string name) { return new AssetBundleRequest(); }
		public void Unload(bool unloadAllLoadedObjects) { }
	}
}
