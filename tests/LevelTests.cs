using System;
using System.Linq;
using Xunit;
using Sce.PlayStation.Core;
using LifeOfPixel;

namespace LifeOfPixel.Tests
{
	/// <summary>
	/// Playing a level: collectibles and the exit, the things that kill the player and the restart,
	/// ladders, platforms, gravity pads and slide tiles, the pause overlay and the restart button.
	/// </summary>
	public class LevelTests
	{
		static EntityPlayer Player
		{
			get { return Game.Instance.Player; }
		}

		static UI Ui
		{
			get { return Game.UI; }
		}

		/// <summary>Whether the last screen line shows this image or text.</summary>
		static bool Shown(string item)
		{
			return GameRun.Screen.Split('|').Select(s => s.Trim()).Contains(item);
		}

		/// <summary>Where the level places the first entity of this name (and destructibility).</summary>
		static Vector2 Spawn(string name, bool destructible = false)
		{
			return TilemapManager.Instance.mEntitiesLayer.mSpawnEntities.First(e => e.mName == name && e.mProperties.mDestructible == destructible).mPosition;
		}

		/// <summary>From a fresh start into LEVEL_FLOW index level, the levels before it completed.</summary>
		static void Play(int level)
		{
			GameRun.Start();
			for (int l = 0; l < level; l++)
			{
				ProgressionManager.Instance.OnLevelComplete(l, 1f, false);
			}
			GameRun.ToMainMenu();
			GameRun.ToLevel(level);
			Assert.Same(Ui.mGame, Ui.mCurrentScreen);
			Assert.Equal(level, Game.mCurrentLevel);
		}

		/// <summary>
		/// Holds the buttons one frame at a time until done holds (checked before each frame);
		/// fails after max frames.
		/// </summary>
		static void Hold(string buttons, Func<EntityPlayer, bool> done, int max = 600)
		{
			for (int i = 0; i < max && !done(Player); i++)
			{
				GameRun.Frames(buttons + "\n");
			}
			Assert.True(done(Player), string.Format("'{0}' for {1} frames: player at {2},{3}; {4}", buttons, max, Player.Position.X, Player.Position.Y, GameRun.Screen));
		}

		/// <summary>
		/// After a death: the level waits for a button only once the death sequence is over, then
		/// starts again with a new player at the start.
		/// </summary>
		static void RestartAfterDeath()
		{
			EntityPlayer dead = Player;
			Vector2 start = dead.mStartPosition;
			Assert.True(dead.InDeathSequence);
			GameRun.Frames("Cross\nx40\n");
			Assert.Same(dead, Player);

			Hold("", p => Game.Instance.PlayerDead, 180);
			GameRun.Frames("Cross\nx40\n");
			Assert.NotSame(dead, Player);
			Assert.False(Game.Instance.PlayerDead);
			Assert.False(Player.InDeathSequence || Player.mInLiquid);
			Assert.Equal(EntityPlayer.PLAYER_HEALTH, Player.Health);
			Assert.Equal(start.X, Player.Position.X, 1f);
			Assert.Equal(start.Y, Player.Position.Y, 1f);
			Assert.Same(Ui.mGame, Ui.mCurrentScreen);
		}

		[Fact]
		public void PlayLevel_DoorCoinsCountAndOpenExit_SpecialTaken_ClosedExitWaits_OpenExitCompletes()
		{
			Play(0);
			Assert.True(Shown("0/2") && Shown("0/64") && Shown("CollectibleSpecial.png"), GameRun.Screen);

			// Jump over the first door coin; the second one and the special are picked up.
			Vector2 first = Spawn("CollDoor");
			Hold("Right", p => p.Position.X > first.X - 90);
			GameRun.Frames("Right Cross\n");
			Hold("Right", p => Shown("1/2"));
			Assert.True(Player.Position.X > first.X + 32);
			Hold("Right", p => Shown("1/64"));
			Assert.False(Shown("CollectibleSpecial.png"));

			// At the exit with a coin left: the door is shut and the level goes on.
			Vector2 exit = Spawn("Exit");
			Hold("Right", p => p.Position.X > exit.X);
			GameRun.Frames("Right x60\n");
			Assert.Same(Ui.mGame, Ui.mCurrentScreen);
			Assert.False(Game.Instance.FinishedLevel);

			// Back for the last coin, then the open exit ends the level.
			Hold("Left", p => Shown("2/2"));
			Hold("Right", p => Ui.mCurrentScreen == Ui.mLevelComplete);
			Assert.True(Shown("LEVEL COMPLETE"));
			Assert.True(ProgressionManager.Instance.GetLevelCollectibleObtained(0));
			Assert.True(ProgressionManager.Instance.GetLevelUnlocked(1));
		}

		[Fact]
		public void Death_SpikesLiquidEnemyAndShotKill_ButtonAfterDeathRestartsAtStart()
		{
			// Spikes behind the start.
			Play(1);
			Hold("Left", p => p.InDeathSequence, 200);
			Assert.True(Player.Health <= 0);
			RestartAfterDeath();

			// Liquid: the player sinks and dies on the pool's floor.
			Play(4);
			Hold("Left", p => p.mInLiquid, 200);
			Assert.False(Player.InDeathSequence);
			Hold("", p => p.InDeathSequence, 200);
			RestartAfterDeath();

			// A robot overhead: jumping into it.
			Play(9);
			Vector2 robot = Spawn("Robot");
			Hold("Left", p => p.Position.X < robot.X + 8, 200);
			Assert.False(Player.InDeathSequence);
			GameRun.Frames("Cross\n");
			Hold("", p => p.InDeathSequence, 60);
			RestartAfterDeath();

			// A GunWalker on the ledge shoots the player at the top of the ladder; it cannot reach
			// the ladder itself.
			Play(7);
			Hold("Left Up", p => p.mLadder != null, 300);
			int before = GameRun.Screens.Count;
			Hold("Up", p => p.InDeathSequence, 600);
			Assert.Contains(GameRun.Screens.Skip(before), s => s.Contains("shot.png"));
			Assert.Equal(Spawn("Ladder").X, Player.Position.X, 1f);
			RestartAfterDeath();

			// Spare1 in its pen: over the wall by the ladder, its touch kills.
			Play(17);
			Hold("Left Up", p => p.mLadder != null, 300);
			Hold("Up", p => p.Position.Y > 400, 300);
			Hold("Left", p => p.Position.X < 260, 120);
			Hold("", p => p.InDeathSequence, 900);
			RestartAfterDeath();
		}

		[Fact]
		public void Mechanics_LadderPlatformsGravityPadsSlideTiles()
		{
			// Ladder: Up climbs, the player stays put on it without input, Down climbs down.
			Play(3);
			Hold("Left Up", p => p.mLadder != null, 300);
			float bottom = Player.Position.Y;
			GameRun.Frames("Up x30\n");
			float climbed = Player.Position.Y;
			Assert.True(climbed > bottom + 60, climbed.ToString());
			GameRun.Frames("x30\n");
			Assert.Equal(climbed, Player.Position.Y);
			GameRun.Frames("Down x20\n");
			Assert.True(Player.Position.Y < climbed - 40);
			Assert.NotNull(Player.mLadder);

			// A second jump while falling starts from no vertical speed, as the first one does.
			Play(0);
			GameRun.Frames("Cross\n");
			float lift = Player.Velocity.Y;
			Hold("", p => p.Velocity.Y < -5, 120);
			GameRun.Frames("Cross\n");
			Assert.Equal(lift, Player.Velocity.Y, 0.5f);

			// Destructible platform: jumped onto from the right, it carries the player, then breaks.
			Play(6);
			float floor = Player.Position.Y;
			Vector2 breakable = Spawn("Platform", true);
			Hold("Left", p => p.Position.X < breakable.X + 78);
			GameRun.Frames("Left Cross\nLeft x14\n");
			Hold("", p => p.mAttachedToEntity is EntityPlatform, 60);
			Assert.Equal(breakable.Y + 32, Player.Position.Y, 1f);
			Assert.True(Shown("PlatformBreak.png"));
			Hold("", p => p.Position.Y == floor, 120);
			Assert.False(Shown("PlatformBreak.png"), GameRun.Screen);

			// Moving platform: jump from under its path until landing on it, then ride along.
			Vector2 moving = Spawn("Platform");
			Hold("Left", p => p.Position.X < moving.X + 16);
			for (int i = 0; i < 10 && !(Player.mAttachedToEntity is EntityPlatform); i++)
			{
				GameRun.Frames("Cross\nx5\n");
				Hold("", p => p.AirborneTime == 0, 120);
			}
			Assert.IsType<EntityPlatform>(Player.mAttachedToEntity);
			float least = Player.Position.X;
			float most = least;
			for (int i = 0; i < 60; i++)
			{
				GameRun.Frames("\n");
				least = Math.Min(least, Player.Position.X);
				most = Math.Max(most, Player.Position.X);
			}
			Assert.True(most - least > 15, least + " .. " + most);
			Assert.IsType<EntityPlatform>(Player.mAttachedToEntity);
			Assert.Equal(moving.Y + 32, Player.Position.Y, 1f);

			// Gravity pads: the floor pad flips the player up under the overhang, the hanging one
			// flips it back down.
			Play(10);
			floor = Player.Position.Y;
			Hold("Left", p => p.IsAntiGravity(), 300);
			GameRun.Frames("Left x5\n");
			Hold("Left", p => p.AirborneTime == 0, 120);
			Assert.True(Player.IsAntiGravity());
			Assert.True(Player.Position.Y > floor + 32, Player.Position.Y.ToString());
			Hold("Right", p => !p.IsAntiGravity(), 300);
			Hold("", p => p.Position.Y == floor, 120);

			// Slide tiles push the player back to the right, with no input, until off them.
			Play(2);
			GameRun.Frames("Left Cross\nLeft x20\n");
			Hold("", p => p.mSlidingTime > 0, 120);
			float x = Player.Position.X;
			GameRun.Frames("x30\n");
			Assert.True(Player.Position.X > x + 30, x + " -> " + Player.Position.X);
		}

		[Fact]
		public void Pause_StartStopsGame_ContinueResumes_StartToggles_QuitGoesToMainMenu()
		{
			Play(0);
			GameRun.Frames("Right x20\n");
			GameRun.Frames("Start\n");
			ScreenPause pause = Ui.mGame.mPauseScreen;
			Assert.NotNull(pause);
			Assert.True(EntryPoint.mPaused);
			Assert.True(Shown("CONTINUE") && Shown("QUIT"), GameRun.Screen);

			// Nothing moves and the level clock stands still.
			float x = Player.Position.X;
			float timer = Ui.mGame.mLevelTimer;
			GameRun.Frames("Right x30\n");
			Assert.Equal(x, Player.Position.X);
			Assert.Equal(timer, Ui.mGame.mLevelTimer);

			GameRun.Tap(pause.mButton1Bounds, 5);
			Assert.Null(Ui.mGame.mPauseScreen);
			Assert.False(EntryPoint.mPaused);
			Assert.False(Shown("CONTINUE"));
			GameRun.Frames("Right x10\n");
			Assert.True(Player.Position.X > x);
			Assert.True(Ui.mGame.mLevelTimer > timer);

			GameRun.Frames("Start\nx5\nStart\nx5\n");
			Assert.Null(Ui.mGame.mPauseScreen);
			Assert.False(EntryPoint.mPaused);

			GameRun.Frames("Start\n");
			GameRun.Tap(Ui.mGame.mPauseScreen.mButton2Bounds, 60);
			Assert.Same(Ui.mMainMenu, Ui.mCurrentScreen);
			Assert.Null(Ui.mGame.mPauseScreen);
			Assert.False(EntryPoint.mPaused);
			Assert.False(Shown("Player.png"));

			// The level quit can be started again, from its beginning (its machine's intro is not
			// shown again, only the level's title).
			GameRun.Tap(Ui.mMainMenu.mButton1Bounds);
			GameRun.Tap(Ui.mMachines.mButtonBounds[0]);
			GameRun.Tap(Ui.mLevels.mButtonBounds[0]);
			GameRun.Frames("x5\nCross\nx40\n");
			Assert.Same(Ui.mGame, Ui.mCurrentScreen);
			Assert.True(Shown("0/2"), GameRun.Screen);
			Assert.Equal(Player.mStartPosition, Player.Position);
		}

		[Fact]
		public void RestartButton_StartsLevelAgainFromItsStart()
		{
			Play(0);
			Hold("Right", p => Shown("1/2"));
			EntityPlayer before = Player;
			GameRun.Tap(Ui.mGame.m_Restart_ButtonBounds);
			Assert.Same(Ui.mGame, Ui.mCurrentScreen);
			Assert.NotSame(before, Player);
			Assert.Equal(Player.mStartPosition, Player.Position);
			Assert.True(Shown("0/2"), GameRun.Screen);
		}
	}
}
