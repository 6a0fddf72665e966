// Stand-in for the handheld runtime's media side (textures, images, fonts, sound), written for this
// build from how the game calls it. It is not the real runtime: it draws and plays nothing. Every
// type throws FileNotFoundException when its file is missing, as the device does; image sizes and
// pixels come from the PNG through StbImageSharp.
using System;
using System.IO;
using StbImageSharp;

namespace Sce.PlayStation.Core.Graphics
{
	public enum BlendMode
	{
		Normal,
	}

	public class Texture2D : IDisposable
	{
		public string FileName { get; private set; }
		public int Width { get; private set; }
		public int Height { get; private set; }

		public Texture2D(string fileName, bool mipmap)
		{
			ImageInfo info = Sce.PlayStation.Core.Imaging.Image.ReadInfo(fileName);
			FileName = fileName;
			Width = info.Width;
			Height = info.Height;
		}

		public void Dispose()
		{
		}
	}
}

namespace Sce.PlayStation.Core.Imaging
{
	public struct ImageSize
	{
		public int Width;
		public int Height;

		public ImageSize(int width, int height)
		{
			Width = width;
			Height = height;
		}
	}

	public class Image : IDisposable
	{
		private string mFileName;
		private byte[] mPixels;

		public ImageSize Size { get; private set; }

		public Image(string filename)
		{
			ImageInfo info = ReadInfo(filename);
			mFileName = filename;
			Size = new ImageSize(info.Width, info.Height);
		}

		public void Decode()
		{
			using (FileStream stream = File.OpenRead(mFileName))
			{
				mPixels = ImageResult.FromStream(stream, ColorComponents.RedGreenBlueAlpha).Data;
			}
		}

		/// <summary>
		/// RGBA, 4 bytes a pixel, rows from the top.
		/// </summary>
		public byte[] ToBuffer()
		{
			if (mPixels == null)
			{
				Decode();
			}
			return mPixels;
		}

		public void Dispose()
		{
			mPixels = null;
		}

		internal static void CheckFile(string path)
		{
			if (!File.Exists(path))
			{
				throw new FileNotFoundException("File not found: " + path, path);
			}
		}

		internal static ImageInfo ReadInfo(string path)
		{
			CheckFile(path);
			using (FileStream stream = File.OpenRead(path))
			{
				ImageInfo? info = ImageInfo.FromStream(stream);
				if (info == null)
				{
					throw new InvalidDataException("Not an image: " + path);
				}
				return info.Value;
			}
		}
	}

	public enum FontStyle
	{
		Regular,
	}

	public struct CharMetrics
	{
		public int Width;
		public int HorizontalAdvance;
	}

	/// <summary>
	/// Measures only: each character advances 0.6 of the size, rounded.
	/// </summary>
	public class Font : IDisposable
	{
		public int Size { get; private set; }

		private int Advance
		{
			get { return (int)Math.Round(Size * 0.6f); }
		}

		public Font(string filename, int size, FontStyle style)
		{
			Image.CheckFile(filename);
			Size = size;
		}

		public int GetTextWidth(string text)
		{
			return text.Length * Advance;
		}

		public CharMetrics[] GetTextMetrics(string text)
		{
			CharMetrics[] metrics = new CharMetrics[text.Length];
			for (int i = 0; i < metrics.Length; i++)
			{
				metrics[i].Width = Advance;
				metrics[i].HorizontalAdvance = Advance;
			}
			return metrics;
		}

		public void Dispose()
		{
		}
	}
}

namespace Sce.PlayStation.Core.Audio
{
	public enum SoundStatus
	{
		Stopped,
		Playing,
	}

	public enum BgmStatus
	{
		Stopped,
		Playing,
	}

	public class Sound : IDisposable
	{
		public Sound(string filename)
		{
			Sce.PlayStation.Core.Imaging.Image.CheckFile(filename);
		}

		public SoundPlayer CreatePlayer()
		{
			return new SoundPlayer();
		}

		public void Dispose()
		{
		}
	}

	/// <summary>
	/// Plays nothing. Status is Playing from Play until Stop or Dispose, even for a short sound.
	/// </summary>
	public class SoundPlayer : IDisposable
	{
		public SoundStatus Status { get; private set; }

		public void Play() { Status = SoundStatus.Playing; }
		public void Stop() { Status = SoundStatus.Stopped; }
		public void Dispose() { Stop(); }
	}

	public class Bgm : IDisposable
	{
		public Bgm(string filename)
		{
			Sce.PlayStation.Core.Imaging.Image.CheckFile(filename);
		}

		public BgmPlayer CreatePlayer()
		{
			return new BgmPlayer();
		}

		public void Dispose()
		{
		}
	}

	/// <summary>
	/// Plays nothing. Status is Playing from Play until Stop or Dispose.
	/// </summary>
	public class BgmPlayer : IDisposable
	{
		public BgmStatus Status { get; private set; }
		public bool Loop;

		public void Play() { Status = BgmStatus.Playing; }
		public void Stop() { Status = BgmStatus.Stopped; }
		public void Dispose() { Stop(); }
	}
}
