/*
 * Drives the game through its menus and the screens between levels by feeding GameRun button and
 * touch frames, then checks which UI screen is current and what the screen lines show. Progress is
 * mostly set up by calling ProgressionManager.OnLevelComplete directly, and some levels are really
 * played by holding Right. Shown looks only at the latest screen line, while FirstShown searches
 * the whole recorded history so that the order of pictures that passed between asserts can be
 * checked. Save tests call GameRun.Start(keepSave: true) to load what the previous run wrote.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
using Sce.PlayStation.Core;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using LifeOfPixel;

namespace LifeOfPixel.Tests
{
	/// <summary>
	/// The menus and the screens between levels: start, main menu, machine and level select, level
	/// intro, level complete, unlocked, end game, and the save file.
	/// </summary>
	public class MenuTests
	{
		static ProgressionManager Progress
		{
			get { return ProgressionManager.Instance; }
		}

		static UI Ui
		{
			get { return Game.UI; }
		}

		/// <summary>Whether the last screen line shows this image or text.</summary>
		static bool Shown(string item)
		{
			// Entries are split on '|' and trimmed, and the item must equal a whole entry, so
			// "1/64" does not match "11/64".
			return GameRun.Screen.Split('|').Select(s => s.Trim()).Contains(item);
		}

		/// <summary>Index of the first screen line from `from` on that shows item, or -1.</summary>
		static int FirstShown(string item, int from = 0)
		{
			// Returns -1 when nothing matches, so an order check such as first < second fails
			// whenever a picture never appeared.
			for (int i = from; i < GameRun.Screens.Count; i++)
			{
				if (GameRun.Screens[i].Split('|').Select(s => s.Trim()).Contains(item))
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>Levels completed the way the game records them, as if played in this run.</summary>
		static void Complete(int first, int last, float time, Func<int, bool> collectible)
		{
			// The range is inclusive, and the collectible flag is chosen per level: Complete(0, 7,
			// 5f, l => l % 2 == 0) records 8 passes, with collectibles on levels 0, 2, 4 and 6.
			for (int l = first; l <= last; l++)
			{
				Progress.OnLevelComplete(l, time, collectible(l));
			}
		}

		/// <summary>Holds Right through the level to its end.</summary>
		static void PlayThrough()
		{
			// The level must end within these 700 frames of Right, or the assert below fails.
			GameRun.Frames("Right x700\n");
			Assert.Same(Ui.mLevelComplete, Ui.mCurrentScreen);
		}

		static void Press()
		{
			// One frame of Cross, then 40 frames with nothing held; the tests check the current
			// screen only after those frames.
			GameRun.Frames("Cross\nx40\n");
		}

		/// <summary>A finger held on the centre of world-space bounds for one frame.</summary>
		static void Hold(Bounds2 bounds)
		{
			Camera2D camera = (Camera2D)Game.Instance.Scene.Camera;
			// Subtracting the camera centre gives the offset from the middle of the view, and
			// adding half the viewport turns that into a pixel, so bounds centred on the camera
			// map to the middle of the screen.
			Vector2 pixel = bounds.Center - camera.Center + Constants.SCENE_VIEWPORT * 0.5f;
			// The touch lasts only this one frame; a later frame without it lifts the finger.
			GameRun.Frames(string.Format("touch {0},{1}\n", (int)pixel.X, (int)pixel.Y));
		}

		[Fact]
		public void Start_ShowsThreeIntroPicturesThenTitleThenMainMenu()
		{
			GameRun.Start();
			GameRun.Frames("x60\n");
			Assert.Same(Ui.mGameIntro, Ui.mCurrentScreen);
			Assert.True(Shown("Intro01.png"));

			// Three presses step past the intro pictures, and 60 idle frames reach the title.
			GameRun.Frames("Cross\nx40\nCross\nx40\nCross\nx40\nx60\n");
			Assert.Same(Ui.mTitle, Ui.mCurrentScreen);
			int intro2 = FirstShown("Intro02.png");
			int intro3 = FirstShown("Intro03.png");
			int title = FirstShown("title.png");
			Assert.True(FirstShown("Intro01.png") < intro2 && intro2 < intro3 && intro3 < title, string.Join("\n", GameRun.Screens));

			Press();
			Assert.Same(Ui.mMainMenu, Ui.mCurrentScreen);
			Assert.True(Shown("MainMenu.png") && Shown("New game") && Shown("Resume Game") && Shown("Credits"));
		}

		[Fact]
		public void MainMenu_WithoutProgress_ResumeDoesNothing_CreditsAndBack_NewGameOpensMachines()
		{
			GameRun.Start();
			GameRun.ToMainMenu();

			// With no progress, Resume Game (button 2) leaves the main menu as it is.
			GameRun.Tap(Ui.mMainMenu.mButton2Bounds);
			Assert.Same(Ui.mMainMenu, Ui.mCurrentScreen);

			GameRun.Tap(Ui.mMainMenu.mButton3Bounds);
			Assert.Same(Ui.mCredits, Ui.mCurrentScreen);
			Assert.True(Shown("Credits.png"));
			Press();
			Assert.Same(Ui.mMainMenu, Ui.mCurrentScreen);

			// With no progress, New game goes straight to machine select and shows no confirm
			// screen.
			GameRun.Tap(Ui.mMainMenu.mButton1Bounds);
			Assert.Null(Ui.mMainMenu.mConfirmScreen);
			Assert.Same(Ui.mMachines, Ui.mCurrentScreen);
		}

		[Fact]
		public void MainMenu_WithProgress_ResumeOpensMachines_NewGameAsks_NoKeeps_YesResets()
		{
			GameRun.Start();
			// Levels 0 to 2 give three passes, which is the count checked after NO.
			Complete(0, 2, 5f, l => true);
			GameRun.ToMainMenu();

			GameRun.Tap(Ui.mMainMenu.mButton2Bounds);
			Assert.Same(Ui.mMachines, Ui.mCurrentScreen);
			GameRun.Tap(Ui.mMachines.mBackButtonBounds);
			Assert.Same(Ui.mMainMenu, Ui.mCurrentScreen);

			GameRun.Tap(Ui.mMainMenu.mButton1Bounds);
			Assert.NotNull(Ui.mMainMenu.mConfirmScreen);
			Assert.True(Shown("Are you sure?") && Shown("YES") && Shown("NO"));
			// Button 2 of the confirm screen is NO and keeps the progress; button 1 (YES) resets
			// it below.
			GameRun.Tap(Ui.mMainMenu.mConfirmScreen.mButton2Bounds);
			Assert.Null(Ui.mMainMenu.mConfirmScreen);
			Assert.False(Shown("Are you sure?"));
			Assert.Same(Ui.mMainMenu, Ui.mCurrentScreen);
			Assert.Equal(3, Progress.GetTotalNumLevelsPassed());

			GameRun.Tap(Ui.mMainMenu.mButton1Bounds);
			GameRun.Tap(Ui.mMainMenu.mConfirmScreen.mButton1Bounds);
			Assert.Same(Ui.mMachines, Ui.mCurrentScreen);
			Assert.True(Progress.mIsNewGame);
			Assert.Equal(0, Progress.GetTotalNumLevelsPassed());
			Assert.Equal(0, Progress.GetTotalNumCollectibleObtained());
			Assert.False(Progress.GetLevelUnlocked(1));
			Assert.True(Shown("0%") && Shown("0/64"));
		}

		[Fact]
		public void MachineSelect_UnlockedOpensItsLevels_LockedDoesNothing_BackToMenu_ShowsCompletion()
		{
			GameRun.Start();
			// 8 passes open machines 0-3; 4 of the 64 collectibles.
			Complete(0, 7, 5f, l => l % 2 == 0);
			GameRun.ToMainMenu();
			GameRun.Tap(Ui.mMainMenu.mButton2Bounds);
			Assert.Same(Ui.mMachines, Ui.mCurrentScreen);
			// (8/72*0.75 + 4/64*0.25 + 0.00999)*100 = 10.89
			Assert.True(Shown("10%") && Shown("4/64"), GameRun.Screen);

			// CPC is not among the machines open here, so the tap leaves machine select showing.
			GameRun.Tap(Ui.mMachines.mButtonBounds[(int)Machines.CPC]);
			Assert.Same(Ui.mMachines, Ui.mCurrentScreen);

			GameRun.Tap(Ui.mMachines.mButtonBounds[(int)Machines.BBC]);
			Assert.Same(Ui.mLevels, Ui.mCurrentScreen);
			Assert.Equal(Machines.BBC, Ui.mLevels.mMachine);

			GameRun.Tap(Ui.mLevels.mBackButtonBounds);
			Assert.Same(Ui.mMachines, Ui.mCurrentScreen);
			GameRun.Tap(Ui.mMachines.mBackButtonBounds);
			Assert.Same(Ui.mMainMenu, Ui.mCurrentScreen);
		}

		[Fact]
		public void LevelSelect_ShowsTimesAndBadge_LockedDoesNothing_CaptionOnTouch_OpensIntro()
		{
			GameRun.Start();
			// 75.5 seconds shows as 01:15 with the half second dropped, and 3725 seconds is 1 h 2
			// min 5 s, shown as 01:02:05.
			Progress.OnLevelComplete(0, 75.5f, true);
			Progress.OnLevelComplete(1, 3725f, false);
			GameRun.ToMainMenu();
			GameRun.Tap(Ui.mMainMenu.mButton2Bounds);
			GameRun.Tap(Ui.mMachines.mButtonBounds[(int)Machines.ZX81]);
			Assert.Same(Ui.mLevels, Ui.mCurrentScreen);
			Assert.True(Shown("01:15") && Shown("01:02:05") && Shown("CollectibleSpecial.png"), GameRun.Screen);
			// Levels never completed show no time.
			string[] times = GameRun.Screen.Split('|').Select(t => t.Trim()).Where(t => t.Contains(':')).ToArray();
			Assert.Equal(new[] { "01:15", "01:02:05" }, times);
			Assert.True(Shown("Select Level"));

			// Only levels 0 and 1 are passed, so index 3 is still locked.
			GameRun.Tap(Ui.mLevels.mButtonBounds[3]);
			Assert.Same(Ui.mLevels, Ui.mCurrentScreen);

			// The caption is the level file's second and third lines joined by a space.
			string[] lines = File.ReadAllLines(Constants.LEVELS_PATH + Constants.LEVEL_FLOW[2] + ".txt");
			Hold(Ui.mLevels.mButtonBounds[2]);
			Assert.True(Shown(lines[1] + " " + lines[2]), GameRun.Screen);
			Assert.Same(Ui.mLevels, Ui.mCurrentScreen);
			// The level is chosen only once the finger lifts: this empty frame releases it, and
			// the intro follows.
			GameRun.Frames("\nx40\n");
			Assert.Same(Ui.mIntro, Ui.mCurrentScreen);
			Assert.Equal(2, Game.mCurrentLevel);
		}

		[Fact]
		public void LevelIntro_NewFolderShowsMachineIntro_ThenLevelTitle_ThenButtonStartsLevel()
		{
			GameRun.Start();
			GameRun.ToMainMenu();
			GameRun.Tap(Ui.mMainMenu.mButton1Bounds);
			GameRun.Tap(Ui.mMachines.mButtonBounds[(int)Machines.A2600]);
			GameRun.Tap(Ui.mLevels.mButtonBounds[0]);
			GameRun.Frames("x60\n");
			Assert.Same(Ui.mIntro, Ui.mCurrentScreen);
			Assert.Equal(8, Game.mCurrentLevel);
			// The machine intro text is the seventh comma-separated field of the first line of the
			// folder's Intro.txt.
			string intro = File.ReadAllLines(Constants.LEVELS_PATH + "A2600/Intro.txt")[0].Split(',')[6];
			Assert.True(Shown(intro) && Shown("Touch Screen to Start"), GameRun.Screen);

			Press();
			string[] title = File.ReadAllLines(Constants.LEVELS_PATH + Constants.LEVEL_FLOW[8] + ".txt");
			Assert.True(Shown(title[0]) && Shown(title[1]), GameRun.Screen);
			Assert.False(Shown(intro));
			Assert.Same(Ui.mIntro, Ui.mCurrentScreen);

			Press();
			Assert.Same(Ui.mGame, Ui.mCurrentScreen);
			Assert.True(Shown("Player.png"), GameRun.Screen);
		}

		[Fact]
		public void LevelComplete_KeepsBest_Saves_OpensNextIntro_UnlocksMachineByPasses_UnlockedScreenGoesOn()
		{
			GameRun.Start();
			// A best time of 1 second is recorded ahead for level 2, so the real play-through
			// cannot beat it and the stored best stays 1.
			Complete(0, 2, 1f, l => false);
			GameRun.ToMainMenu();
			GameRun.ToLevel(2);
			PlayThrough();
			Assert.Equal(1f, Progress.GetLevelBestTime(2));
			Assert.True(File.Exists(SaveManager.SAVE_FILE_NAME));
			// -1 means no machine was opened by this pass.
			Assert.Equal(-1, Ui.mLevelComplete.mNewMachineUnlocked);
			Assert.True(Shown("LEVEL COMPLETE"));

			// Same folder as the level just played: the next level's title, not the machine intro.
			Press();
			Assert.Same(Ui.mIntro, Ui.mCurrentScreen);
			Assert.Equal(3, Game.mCurrentLevel);
			Assert.True(Shown(File.ReadAllLines(Constants.LEVELS_PATH + Constants.LEVEL_FLOW[3] + ".txt")[0]), GameRun.Screen);
			Assert.False(Shown("Touch Screen to Start"));

			// The fourth pass opens a third machine.
			Assert.False(Progress.GetMachineUnlocked(Machines.ZXSpec));
			// This press starts level 3; its pass is the fourth, which opens the ZX Spectrum.
			Press();
			PlayThrough();
			float time = Ui.mGame.mLevelTimer;
			Assert.True(time > 1f);
			// Level 3 had no recorded time, so the first real time becomes its best.
			Assert.Equal(time, Progress.GetLevelBestTime(3));
			Assert.True(Progress.GetLevelUnlocked(4));
			Assert.True(Progress.GetMachineUnlocked(Machines.ZXSpec));
			Assert.False(Progress.GetMachineUnlocked(Machines.BBC));
			Assert.Equal((int)Machines.ZXSpec, Ui.mLevelComplete.mNewMachineUnlocked);

			Press();
			Assert.Same(Ui.mUnlocked, Ui.mCurrentScreen);
			Assert.True(Shown("You Unlocked the ZX SPECTRUM"), GameRun.Screen);
			Press();
			Assert.Same(Ui.mIntro, Ui.mCurrentScreen);
			Assert.Equal(4, Game.mCurrentLevel);

			// What was recorded is in the save file.
			GameRun.Start(keepSave: true);
			Assert.Equal(time, Progress.GetLevelBestTime(3));
			Assert.True(Progress.GetLevelUnlocked(4));
			Assert.True(Progress.GetMachineUnlocked(Machines.ZXSpec));
		}

		[Fact]
		public void LevelComplete_AfterLastLevel_OpensCredits()
		{
			GameRun.Start();
			// Every special taken: the Master System levels hold none, so the counter never
			// passes 64/64 and the last pass completes the game.
			Complete(0, 70, 1f, l => l < 64);
			Assert.True(Progress.GetLevelUnlocked(71));
			GameRun.ToMainMenu();
			GameRun.ToLevel(71);
			Assert.Equal(71, Game.mCurrentLevel);
			PlayThrough();
			// Searched over every recorded screen line, so the counter never showed past 64 at any
			// point.
			Assert.Equal(-1, FirstShown("65/64"));
			Assert.True(Shown("100%"), GameRun.Screen);
			Press();
			Assert.Same(Ui.mCredits, Ui.mCurrentScreen);
			Assert.True(Shown("Credits.png"));
			Press();
			Assert.Same(Ui.mMainMenu, Ui.mCurrentScreen);

			// The last level's time is saved as well.
			float time = Progress.GetLevelBestTime(71);
			GameRun.Start(keepSave: true);
			Assert.Equal(time, Progress.GetLevelBestTime(71));
		}

		[Fact]
		public void EndGame_AfterLast64thStandardLevel_ThreeOutroPictures_ThenUnlockedOrMainMenu()
		{
			// All 64 collectibles with the last level: the special machine opens after the outro.
			GameRun.Start();
			// Levels 0 to 62 give 63 collectibles; playing level 63 adds the 64th.
			Complete(0, 62, 1f, l => true);
			GameRun.ToMainMenu();
			GameRun.ToLevel(63);
			PlayThrough();
			Assert.True(Progress.GetAllStandardLevelsPassed());
			Press();
			Assert.Same(Ui.mEndGame, Ui.mCurrentScreen);
			// Index of the line showing the first outro picture; the searches below start from it
			// so that nothing from earlier in the run is counted.
			int start = GameRun.Screens.Count - 1;
			Assert.True(Shown("Outro01.png"));
			GameRun.Frames("Cross\nx40\nCross\nx40\n");
			int outro2 = FirstShown("Outro02.png", start);
			int outro3 = FirstShown("Outro03.png", start);
			Assert.True(start < outro2 && outro2 < outro3);
			Assert.Same(Ui.mEndGame, Ui.mCurrentScreen);
			Press();
			Assert.Same(Ui.mUnlocked, Ui.mCurrentScreen);
			Assert.True(Shown("You Unlocked the MASTER SYSTEM"), GameRun.Screen);
			Press();
			Assert.Same(Ui.mMachines, Ui.mCurrentScreen);

			// Without a new machine the outro ends on the main menu; a replay of the level then
			// skips the end game and, level 64 being locked, opens machine select.
			GameRun.Start();
			// Without collectibles the Master System stays locked, so the outro leads back to the
			// main menu.
			Complete(0, 62, 1f, l => false);
			GameRun.ToMainMenu();
			GameRun.ToLevel(63);
			PlayThrough();
			Press();
			Assert.Same(Ui.mEndGame, Ui.mCurrentScreen);
			GameRun.Frames("Cross\nx40\nCross\nx40\nCross\nx40\n");
			Assert.Same(Ui.mMainMenu, Ui.mCurrentScreen);
			// The second completion of level 63 does not show the end game again.
			GameRun.ToLevel(63);
			PlayThrough();
			Press();
			Assert.Same(Ui.mMachines, Ui.mCurrentScreen);
		}

		[Fact]
		public void SaveFile_ProgressSurvivesRestart_ShortFileLeavesNewGame()
		{
			GameRun.Start();
			GameRun.ToMainMenu();
			GameRun.ToLevel(0);
			PlayThrough();
			float time = Progress.GetLevelBestTime(0);

			GameRun.Start(keepSave: true);
			Assert.False(Progress.mIsNewGame);
			Assert.Equal(time, Progress.GetLevelBestTime(0));
			Assert.True(Progress.GetLevelCollectibleObtained(0));
			Assert.True(Progress.GetLevelUnlocked(1));
			GameRun.ToMainMenu();
			GameRun.Tap(Ui.mMainMenu.mButton2Bounds);
			Assert.Same(Ui.mMachines, Ui.mCurrentScreen);

			byte[] save = File.ReadAllBytes(SaveManager.SAVE_FILE_NAME);
			// Keeping only the first half of the file makes the next load treat it as no save.
			File.WriteAllBytes(SaveManager.SAVE_FILE_NAME, save.Take(save.Length / 2).ToArray());
			GameRun.Start(keepSave: true);
			Assert.True(Progress.mIsNewGame);
			GameRun.ToMainMenu();
			GameRun.Tap(Ui.mMainMenu.mButton2Bounds);
			// After the cut-off save, Resume Game does nothing, just as it does with no progress.
			Assert.Same(Ui.mMainMenu, Ui.mCurrentScreen);
			GameRun.Tap(Ui.mMainMenu.mButton1Bounds);
			Assert.Same(Ui.mMachines, Ui.mCurrentScreen);
			Assert.Equal(0, Progress.GetTotalNumLevelsPassed());
		}
	}
}
