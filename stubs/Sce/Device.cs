// Stand-in for the handheld runtime's device side (pad, touch screen, system events), written for
// this build from how the game calls it. It is not the real runtime: the device's input is read
// from standard input, one line per frame (see SystemEvents).
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

namespace Sce.PlayStation.Core.Input
{
	/// <summary>
	/// Bit order from bit 0 up, as ILXPAD.decodeVita reads it.
	/// </summary>
	[Flags]
	public enum GamePadButtons
	{
		Left = 1 << 0,
		Up = 1 << 1,
		Right = 1 << 2,
		Down = 1 << 3,
		Square = 1 << 4,
		Triangle = 1 << 5,
		Circle = 1 << 6,
		Cross = 1 << 7,
		Start = 1 << 8,
		Select = 1 << 9,
		L = 1 << 10,
		R = 1 << 11,
	}

	/// <summary>
	/// The sticks are always at rest here: the input lines have no stick.
	/// </summary>
	public struct GamePadData
	{
		public GamePadButtons Buttons;
		public float AnalogLeftX;
		public float AnalogLeftY;
		public float AnalogRightX;
		public float AnalogRightY;
	}

	public static class GamePad
	{
		internal static GamePadData sData;

		public static GamePadData GetData(int index)
		{
			return sData;
		}
	}
}

namespace Sce.PlayStation.Core.Environment
{
	/// <summary>
	/// Each CheckEvents call is one frame of the device's input, read from Input one line per frame:
	/// the names of the buttons held (Left Right Up Down Cross Circle Square Triangle Start Select L R),
	/// "touch X,Y" for a finger at screen pixel X,Y (0,0 at the bottom left of 960x544), and "xN" at
	/// the end to hold the line for N frames; an empty line holds nothing. When Input is a terminal,
	/// frames run at 60 a second and a frame with no line typed holds nothing. After the last line,
	/// OnInputEnd runs (by default the program exits with code 0).
	/// </summary>
	public static class SystemEvents
	{
		public static TextReader Input = Console.In;
		public static Action OnInputEnd = () => System.Environment.Exit(0);

		private const float SCREEN_WIDTH = 960.0f;
		private const float SCREEN_HEIGHT = 544.0f;
		private const long FRAME_TICKS = TimeSpan.TicksPerSecond / 60;

		private static string sLine = "";
		private static int sFramesLeft;
		private static ConcurrentQueue<string> sTyped;
		private static Stopwatch sClock;
		private static long sNextFrame;

		public static void CheckEvents()
		{
			bool terminal = Input == Console.In && !Console.IsInputRedirected;
			if (terminal)
			{
				WaitForFrame();
			}
			while (sFramesLeft <= 0)
			{
				string line = terminal ? NextTypedLine() : Input.ReadLine();
				if (line == null)
				{
					OnInputEnd();
					sLine = "";
					sFramesLeft = 1;
					break;
				}
				sLine = ReadRepeat(line, out sFramesLeft);
			}
			sFramesLeft--;
			Apply(sLine);
		}

		private static void WaitForFrame()
		{
			if (sClock == null)
			{
				sClock = Stopwatch.StartNew();
				sNextFrame = sClock.Elapsed.Ticks;
			}
			long now = sClock.Elapsed.Ticks;
			if (now < sNextFrame)
			{
				Thread.Sleep(TimeSpan.FromTicks(sNextFrame - now));
			}
			sNextFrame = Math.Max(now, sNextFrame) + FRAME_TICKS;
		}

		/// <summary>
		/// A line typed since the last frame, or an empty one if none was; null once input ends.
		/// </summary>
		private static string NextTypedLine()
		{
			if (sTyped == null)
			{
				sTyped = new ConcurrentQueue<string>();
				TextReader reader = Input;
				Thread thread = new Thread(() =>
				{
					string typed;
					while ((typed = reader.ReadLine()) != null)
					{
						sTyped.Enqueue(typed);
					}
					sTyped.Enqueue(null);
				});
				thread.IsBackground = true;
				thread.Start();
			}
			string line;
			return sTyped.TryDequeue(out line) ? line : "";
		}

		/// <summary>
		/// Splits a trailing "xN" off the line; without one the line holds for one frame.
		/// </summary>
		private static string ReadRepeat(string line, out int frames)
		{
			frames = 1;
			string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length > 0)
			{
				string last = words[words.Length - 1];
				int n;
				if (last.Length > 1 && last[0] == 'x' && int.TryParse(last.Substring(1), NumberStyles.None, CultureInfo.InvariantCulture, out n))
				{
					frames = n;
					return string.Join(" ", words, 0, words.Length - 1);
				}
			}
			return line;
		}

		private static void Apply(string line)
		{
			GamePadButtons buttons = 0;
			bool touching = false;
			Vector2 touchPos = Vector2.Zero;
			string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			for (int i = 0; i < words.Length; i++)
			{
				GamePadButtons button;
				if (words[i] == "touch" && i + 1 < words.Length)
				{
					string[] xy = words[++i].Split(',');
					float x, y;
					if (xy.Length == 2 && float.TryParse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x)
						&& float.TryParse(xy[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
					{
						touching = true;
						touchPos = new Vector2(x / SCREEN_WIDTH * 2.0f - 1.0f, y / SCREEN_HEIGHT * 2.0f - 1.0f);
						continue;
					}
					Console.Error.WriteLine("input: bad touch position '" + words[i] + "'");
				}
				else if (char.IsLetter(words[i][0]) && Enum.TryParse(words[i], false, out button) && Enum.IsDefined(typeof(GamePadButtons), button))
				{
					buttons |= button;
				}
				else
				{
					Console.Error.WriteLine("input: unknown word '" + words[i] + "'");
				}
			}
			GamePad.sData = new GamePadData { Buttons = buttons };
			Input2.Update(buttons, touching, touchPos);
		}
	}
}

namespace Sce.PlayStation.HighLevel.GameEngine2D.Base
{
	public static class Input2
	{
		public class ButtonState
		{
			private bool mWasDown;
			private bool mDown;

			/// <summary>Held this frame.</summary>
			public bool Down { get { return mDown; } }
			/// <summary>Went down this frame.</summary>
			public bool Press { get { return mDown && !mWasDown; } }

			internal void Set(bool down)
			{
				mWasDown = mDown;
				mDown = down;
			}
		}

		public class GamePadState
		{
			public readonly ButtonState Left = new ButtonState();
			public readonly ButtonState Right = new ButtonState();
			public readonly ButtonState Up = new ButtonState();
			public readonly ButtonState Down = new ButtonState();
			public readonly ButtonState Cross = new ButtonState();
			public readonly ButtonState Circle = new ButtonState();
			public readonly ButtonState Square = new ButtonState();
			public readonly ButtonState Triangle = new ButtonState();
			public readonly ButtonState Start = new ButtonState();
			public readonly ButtonState Select = new ButtonState();
			public readonly ButtonState L = new ButtonState();
			public readonly ButtonState R = new ButtonState();
		}

		public class TouchState : ButtonState
		{
			/// <summary>
			/// Normalized: -1..1 on each axis, (0,0) the screen centre, Y up. Kept after the finger lifts.
			/// </summary>
			public Vector2 Pos { get; internal set; }
		}

		public static readonly GamePadState GamePad0 = new GamePadState();
		public static readonly TouchState Touch00 = new TouchState();

		internal static void Update(GamePadButtons buttons, bool touching, Vector2 touchPos)
		{
			GamePad0.Left.Set((buttons & GamePadButtons.Left) != 0);
			GamePad0.Right.Set((buttons & GamePadButtons.Right) != 0);
			GamePad0.Up.Set((buttons & GamePadButtons.Up) != 0);
			GamePad0.Down.Set((buttons & GamePadButtons.Down) != 0);
			GamePad0.Cross.Set((buttons & GamePadButtons.Cross) != 0);
			GamePad0.Circle.Set((buttons & GamePadButtons.Circle) != 0);
			GamePad0.Square.Set((buttons & GamePadButtons.Square) != 0);
			GamePad0.Triangle.Set((buttons & GamePadButtons.Triangle) != 0);
			GamePad0.Start.Set((buttons & GamePadButtons.Start) != 0);
			GamePad0.Select.Set((buttons & GamePadButtons.Select) != 0);
			GamePad0.L.Set((buttons & GamePadButtons.L) != 0);
			GamePad0.R.Set((buttons & GamePadButtons.R) != 0);
			Touch00.Set(touching);
			if (touching)
			{
				Touch00.Pos = touchPos;
			}
		}
	}
}

namespace Sce.PlayStation.HighLevel.UI
{
	/// <summary>
	/// Holds the namespace, which some of the game's files name in a using line; nothing in it is used.
	/// </summary>
	public static class UINamespace
	{
	}
}
