using System;
using System.Collections.Generic;
using System.IO;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Environment;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using LifeOfPixel;

namespace LifeOfPixel.Tests
{
	/// <summary>
	/// Starts the game and steps its frames as EntryPoint.Run does, with the device's input read
	/// from a script (the stand-in's input lines) instead of standard input.
	/// </summary>
	public static class GameRun
	{
		class ScriptEnd : Exception
		{
		}

		static Game mGame;

		/// <summary>What the screen showed, one line each time it changed.</summary>
		public static List<string> Screens = new List<string>();

		/// <summary>
		/// A new start of the program; progress is what the save file holds (none unless a test
		/// writes one first).
		/// </summary>
		public static void Start(bool keepSave = false)
		{
			// The game of an earlier start leaves the running scene, so its nodes stop ticking.
			if (mGame != null)
			{
				Director.Instance.RunWithScene(new Scene(), true);
			}
			if (!keepSave)
			{
				File.Delete(SaveManager.SAVE_FILE_NAME);
			}
			ProgressionManager.Instance.Reset();
			Game.mCurrentLevel = 0;
			EntryPoint.mPaused = false;
			SystemEvents.OnInputEnd = () => { throw new ScriptEnd(); };
			Screens.Clear();

			PlayerInput.Start();
			Director.Initialize(1024 * 4, 100 * 4);
			SaveManager.Instance.Load(ref ProgressionManager.Instance.mLevel);
			TilemapManager.Instance.LoadTilemap();
			mGame = new Game();
			Game.Instance = mGame;
			Director.Instance.RunWithScene(mGame.Scene, true);
		}

		/// <summary>Runs one frame for each input line of the script (`xN` repeats a line).</summary>
		public static void Frames(string script)
		{
			SystemEvents.Input = new StringReader(script);
			TextWriter console = Console.Out;
			StringWriter screen = new StringWriter();
			Console.SetOut(screen);
			try
			{
				while (true)
				{
					SystemEvents.CheckEvents();
					Director.Instance.GL.SetBlendMode(BlendMode.Normal);
					if (EntryPoint.mPaused)
					{
						Game.UI.mGame.Update(0.0f);
					}
					else
					{
						Director.Instance.Update();
					}
					Director.Instance.Render();
					PlayerInput.Update();
					mGame.FrameUpdate();
					Director.Instance.GL.Context.SwapBuffers();
					Director.Instance.PostSwap();
				}
			}
			catch (ScriptEnd)
			{
			}
			finally
			{
				Console.SetOut(console);
				foreach (string line in screen.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries))
				{
					Screens.Add(line.TrimEnd('\r'));
				}
			}
		}

		/// <summary>The last screen line, without its frame number.</summary>
		public static string Screen
		{
			get
			{
				string line = Screens[Screens.Count - 1];
				return line.Substring(line.IndexOf('|') + 1);
			}
		}

		/// <summary>
		/// A finger on the centre of world-space bounds for one frame, then lifted (menu buttons
		/// fire on the lift), then `wait` frames.
		/// </summary>
		public static void Tap(Bounds2 bounds, int wait = 40)
		{
			Camera2D camera = (Camera2D)Game.Instance.Scene.Camera;
			Vector2 pixel = bounds.Center - camera.Center + Constants.SCENE_VIEWPORT * 0.5f;
			Frames(string.Format("touch {0},{1}\n\nx{2}\n", (int)pixel.X, (int)pixel.Y, wait));
		}

		/// <summary>From the start to the main menu: the three intro pictures and the title.</summary>
		public static void ToMainMenu()
		{
			Frames("x5\nCross\nx40\nCross\nx40\nCross\nx40\nCross\nx40\n");
		}

		/// <summary>
		/// From the main menu into level index (LEVEL_FLOW), through the menus and the level's
		/// intro (the machine's intro where it shows, then the level's title, each passed with a button).
		/// </summary>
		public static void ToLevel(int level)
		{
			ScreenMainMenu menu = Game.UI.mMainMenu;
			Tap(ProgressionManager.Instance.mIsNewGame ? menu.mButton1Bounds : menu.mButton2Bounds);
			Tap(Game.UI.mMachines.mButtonBounds[level / 8]);
			// The machine's intro comes first when the level's folder is not the last one played.
			bool machineIntro = Game.UI.mIntro.mLastLevelPath != Constants.LEVEL_FLOW[level].Split('/')[0];
			Tap(Game.UI.mLevels.mButtonBounds[level % 8]);
			Frames(machineIntro ? "x5\nCross\nx40\nCross\nx40\n" : "x5\nCross\nx40\n");
		}
	}
}
