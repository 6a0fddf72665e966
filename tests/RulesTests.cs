using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;
using Sce.PlayStation.Core;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using LifeOfPixel;

namespace LifeOfPixel.Tests
{
	public class RulesTests
	{
		/// <summary>The first LEVEL_FLOW index whose .tmx, or a .tsx it names, holds the text.</summary>
		static int LevelWith(string text)
		{
			for (int i = 0; i < Constants.LEVEL_FLOW.Length; i++)
			{
				string path = Constants.LEVELS_PATH + Constants.LEVEL_FLOW[i] + ".tmx";
				string map = File.ReadAllText(path);
				foreach (Match m in Regex.Matches(map, "source=\"([^\"]+\\.tsx)\""))
				{
					map += File.ReadAllText(Path.Combine(Path.GetDirectoryName(path), m.Groups[1].Value));
				}
				if (map.Contains(text))
				{
					return i;
				}
			}
			throw new InvalidOperationException("no level has " + text);
		}

		static void Near(Vector2 want, Vector2 got)
		{
			Assert.True((want - got).Length() < 0.01f, "want " + want.X + "," + want.Y + " got " + got.X + "," + got.Y);
		}

		[Fact]
		public void ProgressionUnlocks()
		{
			ProgressionManager p = ProgressionManager.Instance;
			p.Reset();
			Assert.True(p.mIsNewGame);
			Assert.True(p.GetMachineUnlocked(Machines.ZX81) && p.GetMachineUnlocked(Machines.A2600));
			Assert.False(p.GetMachineUnlocked(Machines.ZXSpec));

			// The next level opens; the best time is the lowest; a level passed again is one pass.
			Assert.Equal(-1, p.OnLevelComplete(0, 20.0f, false));
			Assert.False(p.mIsNewGame);
			Assert.True(p.GetLevelUnlocked(1));
			Assert.False(p.GetLevelUnlocked(2));
			p.OnLevelComplete(0, 25.0f, false);
			Assert.Equal(20.0f, p.GetLevelBestTime(0));
			p.OnLevelComplete(0, 15.0f, false);
			Assert.Equal(15.0f, p.GetLevelBestTime(0));
			p.OnLevelComplete(0, 16.0f, false);
			Assert.Equal(1, p.GetTotalNumLevelsPassed());

			// A machine's 8th level opens nothing after it.
			Assert.Equal(-1, p.OnLevelComplete(15, 30.0f, false));
			Assert.False(p.GetLevelUnlocked(16));

			// Machines open at 2 + passes / 4: the third at 4 passes, the fourth at 8.
			p.OnLevelComplete(1, 30.0f, false);
			Assert.False(p.GetMachineUnlocked(Machines.ZXSpec));
			Assert.Equal((int)Machines.ZXSpec, p.OnLevelComplete(8, 30.0f, false));
			Assert.True(p.GetMachineUnlocked(Machines.ZXSpec));
			for (int l = 9; l < 12; l++)
			{
				p.OnLevelComplete(l, 30.0f, false);
			}
			Assert.False(p.GetMachineUnlocked(Machines.BBC));
			Assert.Equal((int)Machines.BBC, p.OnLevelComplete(12, 30.0f, false));

			// Every standard level passed opens the eight machines, never the special one.
			for (int l = 0; l < 63; l++)
			{
				p.OnLevelComplete(l, 30.0f, false);
			}
			Assert.False(p.GetAllStandardLevelsPassed());
			p.OnLevelComplete(63, 30.0f, false);
			Assert.True(p.GetAllStandardLevelsPassed());
			Assert.True(p.GetMachineUnlocked(Machines.NES));
			Assert.False(p.GetMachineUnlocked(Machines.MasterSystem));
			Assert.False(p.GetLevelUnlocked(64));

			// Only the 64th collectible opens it; a later pass without one keeps it.
			for (int l = 0; l < 63; l++)
			{
				Assert.Equal(-1, p.OnLevelComplete(l, 30.0f, true));
			}
			Assert.False(p.GetMachineUnlocked(Machines.MasterSystem));
			Assert.Equal((int)Machines.MasterSystem, p.OnLevelComplete(63, 30.0f, true));
			Assert.True(p.GetLevelUnlocked(64));
			p.OnLevelComplete(0, 30.0f, false);
			Assert.True(p.GetLevelCollectibleObtained(0));
			Assert.Equal(64, p.GetTotalNumCollectibleObtained());
		}

		[Fact]
		public void SaveLayoutAndRoundTrip()
		{
			ProgressionManager p = ProgressionManager.Instance;
			p.Reset();
			p.OnLevelComplete(0, 12.5f, true);
			p.OnLevelComplete(5, 3.25f, false);
			// A longer file from before is replaced, not overwritten in place.
			File.WriteAllBytes(SaveManager.SAVE_FILE_NAME, new byte[1000]);
			SaveManager.Instance.Save(ref p.mLevel);

			// Each level: unlocked, collectible, then the best time as a float, in level order.
			byte[] bytes = File.ReadAllBytes(SaveManager.SAVE_FILE_NAME);
			Assert.Equal(Constants.LEVEL_FLOW.Length * 6, bytes.Length);
			Assert.Equal(new byte[] { 1, 1 }, bytes.Take(2));
			Assert.Equal(12.5f, BitConverter.ToSingle(bytes, 2));
			Assert.Equal(new byte[] { 1, 0 }, bytes.Skip(6).Take(2));
			Assert.Equal(-1.0f, BitConverter.ToSingle(bytes, 8));
			Assert.Equal(3.25f, BitConverter.ToSingle(bytes, 5 * 6 + 2));
			Assert.Equal(new byte[] { 1, 0 }, bytes.Skip(8 * 6).Take(2));
			Assert.Equal(new byte[] { 0, 0 }, bytes.Skip(9 * 6).Take(2));

			p.Reset();
			SaveManager.Instance.Load(ref p.mLevel);
			Assert.False(p.mIsNewGame);
			Assert.True(p.GetLevelCollectibleObtained(0));
			Assert.Equal(12.5f, p.GetLevelBestTime(0));
			Assert.Equal(3.25f, p.GetLevelBestTime(5));
			Assert.True(p.GetLevelUnlocked(6));
			Assert.False(p.GetLevelUnlocked(7));
			Assert.Equal(-1.0f, p.GetLevelBestTime(7));

			// A cut-off file is not taken as a saved game.
			File.WriteAllBytes(SaveManager.SAVE_FILE_NAME, bytes.Take(100).ToArray());
			p.Reset();
			SaveManager.Instance.Load(ref p.mLevel);
			Assert.True(p.mIsNewGame);
			File.Delete(SaveManager.SAVE_FILE_NAME);
		}

		[Fact]
		public void TiledFlagsAndRotation()
		{
			const uint H = Tiled.FLIPPED_HORIZONTALLY_FLAG, V = Tiled.FLIPPED_VERTICALLY_FLAG, D = Tiled.FLIPPED_DIAGONALLY_FLAG;
			Assert.Equal(7u, Tiled.ClearFlags(H | V | D | 7));
			Assert.Equal(0x1FFFFFFFu, Tiled.ClearFlags(0x1FFFFFFF));
			Assert.True(Tiled.IsFlippedHorizontally(H | 3) && !Tiled.IsFlippedVertically(H | 3) && !Tiled.IsFlippedDiagonally(H | 3));
			Assert.True(Tiled.IsFlippedVertically(V | 3) && !Tiled.IsFlippedHorizontally(V | 3) && !Tiled.IsFlippedDiagonally(V | 3));
			Assert.True(Tiled.IsFlippedDiagonally(D | 3) && !Tiled.IsFlippedHorizontally(D | 3) && !Tiled.IsFlippedVertically(D | 3));

			// Counter-clockwise angles of the editor's turns: H+D a quarter clockwise, H+V a half,
			// V+D three quarters; a single flag is no turn.
			Assert.Equal(0.0f, Tiled.GetRotation(3));
			Assert.Equal(0.0f, Tiled.GetRotation(H | 3));
			Assert.Equal(0.0f, Tiled.GetRotation(D | 3));
			Assert.Equal(-FMath.PIOVER2, Tiled.GetRotation(H | D | 3));
			Assert.Equal(-FMath.PI, Tiled.GetRotation(H | V | 3));
			Assert.Equal(-(FMath.PI + FMath.PIOVER2), Tiled.GetRotation(V | D | 3));

			// Where the tile image's bottom-left, bottom-right and top-left corners land on the
			// 32x32 cell at 64,96; the diagonal flip mirrors about the image's top-left to
			// bottom-right diagonal, so the tile stays on its cell.
			Vector2 bl = new Vector2(64, 96), br = new Vector2(96, 96), tl = new Vector2(64, 128), tr = new Vector2(96, 128);
			var cases = new[]
			{
				new { Gid = 3u, P00 = bl, P10 = br, P01 = tl },
				new { Gid = H | 3, P00 = br, P10 = bl, P01 = tr },
				new { Gid = V | 3, P00 = tl, P10 = tr, P01 = bl },
				new { Gid = H | V | 3, P00 = tr, P10 = tl, P01 = br },
				new { Gid = D | 3, P00 = tr, P10 = br, P01 = tl },
				new { Gid = V | D | 3, P00 = br, P10 = tr, P01 = bl },
			};
			foreach (var c in cases)
			{
				TRS trs = new TRS(new Bounds2(bl, tr));
				Tiled.RotateSprite(c.Gid, ref trs);
				Near(c.P00, trs.Point00);
				Near(c.P10, trs.Point10);
				Near(c.P01, trs.Point01);
			}
		}

		[Fact]
		public void WorldCollisionFloorAndCeiling()
		{
			// LEVEL_FLOW[0], 32-pixel tiles: ground of tile 1 in the two bottom rows (y 0 to 64),
			// a ledge of tile 3 over columns 21 to 25 at y 192 to 224, open above.
			GameRun.Start();
			WorldLayer w = WorldLayer.Instance;
			Assert.Equal(1u, w.GetCollision(new Vector2(100, 10)));
			Assert.Equal(3u, w.GetCollision(new Vector2(22 * 32 + 5, 200)));
			Assert.Equal(0u, w.GetCollision(new Vector2(100, 100)));
			// Off the world's sides counts as the nearest column.
			Assert.Equal(1u, w.GetCollision(new Vector2(-50, 10)));
			Assert.Equal(1u, w.GetCollision(new Vector2(5000, 10)));
			// A box reports the first solid corner.
			Assert.Equal(1u, w.GetCollision(new Bounds2(new Vector2(100, 60), new Vector2(130, 90))));
			Assert.Equal(3u, w.GetCollision(new Bounds2(new Vector2(22 * 32, 150), new Vector2(22 * 32 + 20, 195))));
			Assert.Equal(0u, w.GetCollision(new Bounds2(new Vector2(100, 70), new Vector2(130, 180))));
			Assert.Equal(1, w.GetTileAtPoint(new Vector2(100, 10)).mNumFrames);
			Assert.Null(w.GetTileAtPoint(new Vector2(100, 100)));

			// The floor is the top of the first solid below, or of the solid the point is in.
			float ledgeX = 22 * 32 + 16;
			Assert.Equal(64.0f, w.GetFloorHeight(new Vector2(100, 300)));
			Assert.Equal(64.0f, w.GetFloorHeight(new Vector2(100, 10)));
			Assert.Equal(224.0f, w.GetFloorHeight(new Vector2(ledgeX, 400)));
			Assert.Equal(224.0f, w.GetFloorHeight(new Vector2(ledgeX, 200)));
			Assert.Equal(64.0f, w.GetFloorHeight(new Vector2(ledgeX, 100)));
			// The ceiling is the bottom of the first solid above; none gives the world's top.
			Assert.Equal(192.0f, w.GetCeilingHeight(new Vector2(ledgeX, 100)));
			Assert.Equal(17 * 32.0f, w.GetCeilingHeight(new Vector2(100, 100)));
			Assert.Equal(17 * 32.0f, w.GetCeilingHeight(new Vector2(ledgeX, 300)));

			// A block added at run time is solid to both searches; removing it leaves the map's tiles.
			Bounds2 block = new Bounds2(new Vector2(320, 320), new Vector2(352, 352));
			w.AddCollision(block);
			Assert.Equal(w.cCustomCollisionRef, w.GetCollision(new Vector2(330, 330)));
			Assert.Equal(352.0f, w.GetFloorHeight(new Vector2(335, 450)));
			Assert.Equal(320.0f, w.GetCeilingHeight(new Vector2(335, 100)));
			w.RemoveCollision(new Bounds2(new Vector2(320, 0), new Vector2(352, 352)));
			Assert.Equal(0u, w.GetCollision(new Vector2(330, 330)));
			Assert.Equal(1u, w.GetCollision(new Vector2(330, 10)));
			Assert.Equal(64.0f, w.GetFloorHeight(new Vector2(335, 450)));

			// Tiles wider than 32 pixels: both searches step down a row at a time, also from a
			// solid cell (the ledge's row is 6).
			w.mGridTileSize = new Vector2i(64, 64);
			ledgeX = 22 * 64 + 32;
			Task<float> floor = Task.Run(() => w.GetFloorHeight(new Vector2(ledgeX, 600)));
			Task<float> ceiling = Task.Run(() => w.GetCeilingHeight(new Vector2(ledgeX, 400)));
			Assert.True(floor.Wait(5000) && ceiling.Wait(5000));
			Assert.Equal(7 * 64.0f, floor.Result);
			Assert.Equal(6 * 64.0f, ceiling.Result);
		}

		class Probe : GameEntity
		{
			public static Dictionary<Node, string> sNames = new Dictionary<Node, string>();
			public List<string> mCalls = new List<string>();

			public override void CollideTo(GameEntity owner, Node collider)
			{
				mCalls.Add("to " + sNames[owner] + " " + sNames[collider]);
			}

			public override void CollideFrom(GameEntity owner, Node collider)
			{
				mCalls.Add("from " + sNames[owner] + " " + sNames[collider]);
			}
		}

		static Probe Add(PhysicsCollider c, PhysicsCollider.CollisionEntityType type, string name, float x, float y, float radius)
		{
			Probe p = new Probe() { Position = new Vector2(x, y) };
			Node node = new Node();
			Probe.sNames[p] = name;
			Probe.sNames[node] = name + "Body";
			c.Add(type, p, node, () => p.Position + new Vector2(16, 16), () => radius, new Bounds2(Vector2.Zero, new Vector2(32, 32)));
			return p;
		}

		[Fact]
		public void ColliderPairs()
		{
			PhysicsCollider c = new PhysicsCollider();
			var player = PhysicsCollider.CollisionEntityType.EntityPlayer;
			var enemy = PhysicsCollider.CollisionEntityType.Enemy;
			Probe p = Add(c, player, "P", 0, 0, 16);
			Probe e = Add(c, enemy, "E", 20, 0, 16);
			Probe g = Add(c, enemy, "G", 10, 0, 16);
			// Near enough by radius but the boxes apart; far away; the player's own enemy entry.
			Probe h = Add(c, enemy, "H", 0, 40, 200);
			Probe f = Add(c, enemy, "F", 300, 0, 16);
			Node shot = new Node();
			Probe.sNames[shot] = "PShot";
			c.Add(enemy, p, shot, () => p.Position, () => 16, new Bounds2(Vector2.Zero, new Vector2(32, 32)));
			c.Collide();

			// Player and enemy overlap both ways; two enemies never; an entity never meets itself.
			Assert.Equal(new[] { "from E EBody", "from G GBody", "to E EBody", "to G GBody" }, p.mCalls.OrderBy(s => s));
			Assert.Equal(new[] { "from P PBody", "to P PBody" }, e.mCalls.OrderBy(s => s));
			Assert.Equal(new[] { "from P PBody", "to P PBody" }, g.mCalls.OrderBy(s => s));
			Assert.Empty(h.mCalls);
			Assert.Empty(f.mCalls);

			// Entries last one pass.
			c.Collide();
			Assert.Equal(4, p.mCalls.Count);

			// The box is 12.5% to 87.5% of its size, moved to the position.
			Bounds2 b = c.GetScaledCollisionBounds(new Bounds2(Vector2.Zero, new Vector2(40, 40)), new Vector2(100, 0), 0.875f);
			Near(new Vector2(105, 5), b.Min);
			Near(new Vector2(135, 35), b.Max);
		}

		[Fact]
		public void TilemapReadsTileAndLayerProperties()
		{
			GameRun.Start();
			// Tile properties come from external tilesets (.tsx beside the level).
			Game.mCurrentLevel = LevelWith("source=\"PlatformBreak.tsx\"");
			TilemapManager.Instance.LoadTilemap();
			Assert.Equal(Game.ScrollType.Scroll, Game.mScrollType);
			List<TileSet> sets = TilemapManager.Instance.mTileSets;
			TileSet world = sets.Single(s => s.mImagePath.EndsWith("/Tiles.png"));
			TileSet platform = sets.Single(s => s.mImagePath.EndsWith("/Platform.png"));
			TileSet breaking = sets.Single(s => s.mImagePath.EndsWith("/PlatformBreak.png"));
			TileSet player = sets.Single(s => s.mName == "Player");

			Assert.Equal(1u, world.mFirstGID);
			Assert.Equal(3.0f, world.GetProperties(1).mSlideSpeed);
			Assert.Equal(0.0f, world.GetProperties(0).mSlideSpeed);
			Assert.NotNull(world.mCollisionMap);

			Assert.Equal(new Vector2(64, 0), platform.GetProperties(0).mMovement);
			Assert.Equal(0.5f, platform.GetProperties(0).mSpeed);
			Assert.Equal(new Vector2i(64, 32), platform.mTileSize);
			// Collision false: no collision map for the set.
			Assert.Null(platform.mCollisionMap);

			Assert.True(breaking.GetProperties(0).mDestructible);
			Assert.Equal(4, breaking.GetProperties(0).mNumFrames);
			Assert.Equal(0.5f, breaking.GetProperties(0).mAnimSpeed);
			// An animated set is cut into its frames along one row.
			Assert.Equal(new Vector2i(4, 1), breaking.mSprite.TextureInfo.NumTiles);

			// An image path from a .tsx that leaves the level folder resolves.
			Assert.True(File.Exists(player.mImagePath));
			Assert.Contains(TilemapManager.Instance.mEntitiesLayer.mSpawnEntities, s => s.mName == "Platform" && s.mProperties.mMovement.X == 64.0f);

			// Layer properties: the World layer's ScrollType, a Background layer's parallax; a
			// level without a ScrollType is Scroll again.
			Game.mCurrentLevel = LevelWith("value=\"Static\"");
			TilemapManager.Instance.LoadTilemap();
			Assert.Equal(Game.ScrollType.Static, Game.mScrollType);
			Game.mCurrentLevel = LevelWith("value=\"Flick\"");
			TilemapManager.Instance.LoadTilemap();
			Assert.Equal(Game.ScrollType.Flick, Game.mScrollType);
			Game.mCurrentLevel = LevelWith("ParallaxSpeed");
			TilemapManager.Instance.LoadTilemap();
			BackgroundLayer.Layer back = BackgroundLayer.Instance.mLayers.Single();
			Assert.Equal(0.5f, back.mParallaxSpeed);
			Assert.Equal(Vector2.Zero, back.m_ParallaxOrigin);
			// A BKG image gets no collision map.
			Assert.Null(TilemapManager.Instance.mTileSets.Single(s => s.mImagePath.EndsWith("/BKG_Tiles.png")).mCollisionMap);
			Game.mCurrentLevel = 0;
			TilemapManager.Instance.LoadTilemap();
			Assert.Equal(Game.ScrollType.Scroll, Game.mScrollType);

			// A device region that writes decimals with a comma reads the files' points the same.
			CultureInfo region = CultureInfo.CurrentCulture;
			CultureInfo comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
			comma.NumberFormat.NumberDecimalSeparator = ",";
			comma.NumberFormat.NumberGroupSeparator = ".";
			CultureInfo.CurrentCulture = comma;
			try
			{
				Game.mCurrentLevel = LevelWith("source=\"PlatformBreak.tsx\"");
				TilemapManager.Instance.LoadTilemap();
				Assert.Equal(0.5f, TilemapManager.Instance.mTileSets.Single(s => s.mImagePath.EndsWith("/Platform.png")).GetProperties(0).mSpeed);
			}
			finally
			{
				CultureInfo.CurrentCulture = region;
			}
		}

		/// <summary>
		/// Holds Right through a level whose World layer has the scroll type, and returns the
		/// camera centre and the player's collision centre of each frame until the level ends.
		/// </summary>
		static List<Vector2[]> PlayRight(string scrollType, out float far)
		{
			GameRun.Start();
			int level = LevelWith("name=\"ScrollType\" value=\"" + scrollType + "\"");
			ProgressionManager.Instance.mIsNewGame = false;
			ProgressionManager.Instance.mLevel[level / 8 * 8].mUnlocked = true;
			ProgressionManager.Instance.mLevel[level].mUnlocked = true;
			GameRun.ToMainMenu();
			GameRun.ToLevel(level);
			Assert.Same(Game.UI.mGame, Game.UI.mCurrentScreen);
			Assert.Equal(scrollType, Game.mScrollType.ToString());

			// The second screen's centre, held inside the world.
			float worldWidth = WorldLayer.Instance.mCollisionLayer.mLayerWidth * WorldLayer.Instance.mGridTileSize.X;
			Assert.True(worldWidth > 960.0f, "the level is one screen wide");
			far = Math.Min(960.0f + 480.0f, worldWidth - 480.0f);

			List<Vector2[]> frames = new List<Vector2[]>();
			for (int i = 0; i < 600 && !Game.Instance.FinishedLevel; i++)
			{
				GameRun.Frames("Right\n");
				Camera2D camera = (Camera2D)Game.Instance.Scene.Camera;
				frames.Add(new[] { camera.Center, GameEntity.GetCollisionCenter(Game.Instance.Player.BodySprite) });
			}
			Assert.True(Game.Instance.FinishedLevel);
			Assert.Equal(480.0f, frames[0][0].X);
			Assert.Equal(far, frames[frames.Count - 1][0].X);
			// One screen high: the bottom row's centre, lowered by the info bar.
			Assert.All(frames, f => Assert.Equal(272.0f - ScreenGame.INFO_BAR_HEIGHT, f[0].Y));
			return frames;
		}

		[Fact]
		public void CameraByScrollType()
		{
			float far;
			// Static: on the player's screen, switching in one frame as the player crosses over.
			List<Vector2[]> frames = PlayRight("Static", out far);
			Assert.All(frames, f => Assert.Equal(f[1].X < 960.0f ? 480.0f : far, f[0].X));

			// Flick: still until the player crosses, then eases 5% of the way each frame.
			frames = PlayRight("Flick", out far);
			Assert.All(frames.Where(f => f[1].X < 955.0f), f => Assert.Equal(480.0f, f[0].X));
			List<float> moving = frames.Select(f => f[0].X).Where(x => x > 480.0f && x < far).ToList();
			Assert.InRange(moving.Count, 4, 40);
			Assert.Equal((int)(480.0f + 0.05f * (1440.0f - 480.0f)), (int)moving[0]);
			for (int i = 1; i < frames.Count; i++)
			{
				Assert.True(frames[i][0].X >= frames[i - 1][0].X);
			}

			// Scroll: follows the player a little behind, well before the screen's edge.
			frames = PlayRight("Scroll", out far);
			Assert.Contains(frames, f => f[1].X < 700.0f && f[0].X > 480.0f);
			foreach (Vector2[] f in frames.Where(f => f[0].X > 480.0f && f[0].X < far))
			{
				Assert.InRange(f[1].X - f[0].X, 0.0f, 200.0f);
			}
			for (int i = 1; i < frames.Count; i++)
			{
				Assert.InRange(frames[i][0].X - frames[i - 1][0].X, 0.0f, 10.0f);
			}
		}
	}
}
