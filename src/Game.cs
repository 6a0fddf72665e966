using System;
using System.Collections.Generic;
using System.Linq;

using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Environment;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

using IntArrayList  = System.Collections.Generic.List<int>;
using uint32        = System.UInt32;
using float32       = System.Single;

namespace LifeOfPixel
{
	public class Game
	{
		/// <summary>
		/// Starts null and is never assigned inside Game. StartGame reads Instance.Background and
		/// Instance.World, so Instance must hold the running game before StartGame is called.
		/// </summary>
		public static Game Instance = null;

		/// <summary>
		/// Static snaps the camera straight to the screen cell that holds the player. Flick eases
		/// toward that cell. Scroll follows the player, with a speed that grows with the square of
		/// the distance.
		/// </summary>
		public enum ScrollType
		{
			Static = 0,
			Flick,
			Scroll
		}

		public Scene Scene { get; set; }
		public Layer Background{ get; set; }
		public Layer ActorsL1 { get; set; }
		public Layer ActorsL2 { get; set; }
		public Layer ActorsL3 { get; set; }
		public Layer ActorsL4 { get; set; }
		public Layer World { get; set; }
		public Layer EffectsLayer { get; set; }
		public Layer Foreground { get; set; }
		public Layer Interface { get; set; }
		public Random Random { get; set; }

		public EntityPlayer Player { get; set; }
		public PhysicsCollider Collider { get; set; }
		public Support.ParticleEffectsManager ParticleEffects { get; set; }
		public Support.ParticleEffectsManager ParticleEffectsDeath { get; set; }

		public static UI UI { get; set; }
		/// <summary>
		/// The viewport rectangle around the camera centre. It is only recomputed by
		/// UpdateCameraBounds, which runs in StartGame and in TickGame when the whole-pixel camera
		/// position changes, so IsBoundOnScreen can lag behind the camera at other times.
		/// </summary>
		Bounds2 m_cameraBounds;

		/// <summary>
		/// Toggled by the left shoulder button only when the debug camera cheat constant is on.
		/// While it is set, the directional axes move CameraCenter by 4 units per tick and player
		/// following is skipped.
		/// </summary>
		public bool m_debugCamera;

		/// <summary>
		/// Entities queued in these lists reach their layer only when UpdateSceneActors runs from
		/// FrameUpdate, after Collider.Collide, so the layer child lists stay unchanged while
		/// collision runs.
		/// </summary>
		public List<GameEntity> ActorsL1AddQueue { get; set; }
		public List<GameEntity> ActorsL1RemoveQueue { get; set; }

		public List<GameEntity> ActorsL2AddQueue { get; set; }
		public List<GameEntity> ActorsL2RemoveQueue { get; set; }

		public List<GameEntity> ActorsL3AddQueue { get; set; }
		public List<GameEntity> ActorsL3RemoveQueue { get; set; }

		public List<GameEntity> ActorsL4AddQueue { get; set; }
		public List<GameEntity> ActorsL4RemoveQueue { get; set; }

		//Camera Management via Sce.PlayStation.HighLevel.GameEngine2D.Base.Camera2D 

		public Vector2 TitleCameraCenter { get; set; }

		/// <summary>
		/// CameraCenter is the unrounded camera position that is carried from tick to tick. The
		/// real camera gets a whole-pixel copy of it. CameraTarget drives movement only in Scroll
		/// mode.
		/// </summary>
		public Vector2 CameraTarget { get; set; }
		public Vector2 CameraCenter { get; set; }

		/// <summary>
		/// Static, so every Game instance shares the scroll mode.
		/// </summary>
		public static ScrollType mScrollType = ScrollType.Static;

		public bool PlayerDead { get; set; }
		public bool ResetLevel { get; set; }
		public bool FinishedLevel { get; set; }

		//Clouds and Objects will share the scale
		public float WorldScale = 1.0f;

		//Data we load in
		public static int mCurrentLevel = 0;

		public SpriteTile LightShafts { get; set; }
		public ActionBase EnemySpawnerLoop { get; set; }

		/// <summary>
		/// Non-null while a screen transition runs. FrameUpdate creates it, TickGame advances it
		/// each tick and sets it back to null once it reports finished.
		/// </summary>
		public ScreenTransition mScreenTransition;

		/// <summary>
		/// Each LEVEL_FLOW entry is split on '/' and the second segment is the name, so
		/// "forest/level1" gives "level1". An entry with no slash throws IndexOutOfRangeException.
		/// </summary>
		public static string GetCurrentLevelName() 
		{
			return Constants.LEVEL_FLOW[mCurrentLevel].Split('/')[1];
		}	
		/// <summary>
		/// Returns the first '/' segment of the same entry. For "forest/level1" this is "forest",
		/// the folder that TileSet joins onto LEVELS_PATH.
		/// </summary>
		public static string GetCurrentLevelPath() 
		{
			return Constants.LEVEL_FLOW[mCurrentLevel].Split('/')[0];
		}	

		/// <summary>
		/// Tests against the cached m_cameraBounds rather than the live camera, so the result
		/// reflects the camera as of the last UpdateCameraBounds call.
		/// </summary>
		public bool IsBoundOnScreen(Bounds2 bound)
		{
			return bound.Overlaps(m_cameraBounds);
		}

		/// <summary>
		/// Computes the view from the live camera centre. The comparisons are strict, so a point
		/// lying exactly on a screen edge counts as off screen.
		/// </summary>
		public bool IsPointOnScreen(Vector2 point)
		{
			var camera				= Scene.Camera as Camera2D;
			Vector2 sceneMin 		= camera.Center - (Constants.SCENE_VIEWPORT * 0.5f);
			Vector2 sceneMax 		= camera.Center + (Constants.SCENE_VIEWPORT * 0.5f);

			if( point.X > (sceneMin.X) && point.X < (sceneMax.X) && 
				point.Y > (sceneMin.Y) && point.Y < (sceneMax.Y) ) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// Builds the layers, the particle managers and the UI, loads the first tilemap into
		/// Background and World, and starts the title tick.
		/// </summary>
		public Game()
		{
			Scene		= new Scene();

		    Background 	= new Layer();
		    ActorsL1 	= new Layer();
		    ActorsL2 	= new Layer();
		    ActorsL3 	= new Layer();
		    ActorsL4 	= new Layer();
		    World 		= new Layer();
			EffectsLayer= new Layer();
		    Foreground	= new Layer();
		    Interface	= new Layer();

		    Random = new Random();
			Collider = new PhysicsCollider();

			ParticleEffects		= new Support.ParticleEffectsManager("particle_dot.png");
			ParticleEffects.EnterLevel();

			ParticleEffectsDeath		= new Support.ParticleEffectsManager("particle_death.png");
			ParticleEffectsDeath.EnterLevel();

			UI = new UI();

			ActorsL1AddQueue		= new List<GameEntity>();
			ActorsL1RemoveQueue		= new List<GameEntity>();
			ActorsL2AddQueue		= new List<GameEntity>();
			ActorsL2RemoveQueue		= new List<GameEntity>();
			ActorsL3AddQueue		= new List<GameEntity>();
			ActorsL3RemoveQueue		= new List<GameEntity>();
			ActorsL4AddQueue		= new List<GameEntity>();
			ActorsL4RemoveQueue		= new List<GameEntity>();

			//	Setup part draw order
			Scene.AddChild(Background);	
			// AddChild order sets the draw order: ActorsL1 draws behind the World tiles, ActorsL2
			// to ActorsL4 draw over them, and Interface draws last, on top.
			Scene.AddChild(ActorsL1);	
			Scene.AddChild(World);		
			Scene.AddChild(ActorsL2);	
			Scene.AddChild(ActorsL3);	
			Scene.AddChild(ActorsL4);	
			Scene.AddChild(EffectsLayer);	
			Scene.AddChild(Interface);	

			Scene.Camera.SetViewFromViewport();
			{
				Vector2 onscreenSize = new Vector2(Constants.SCENE_VIEWPORT.X, Constants.SCENE_VIEWPORT.Y);
				var camera				= Scene.Camera as Camera2D;

				// Centring the camera at half the viewport puts world (0,0) at the bottom-left of
				// the screen. A W by H viewport is centred at (W/2, H/2).
				camera.SetViewFromHeightAndCenter(onscreenSize.Y, (onscreenSize / 2));
				TitleCameraCenter = camera.Center;

				CameraTarget	= TitleCameraCenter;
				CameraCenter	= camera.Center;				
			}

			EffectsLayer.AddChild(ParticleEffects);
			EffectsLayer.AddChild(ParticleEffectsDeath);
			
			Interface.AddChild(UI);

			//Load level from file to create the initial scene
			TilemapManager.Instance.CreateScene(Background, World);

			UI.GotoGameIntroScreen();
			FinishedLevel = false;

			// An interval of 0 runs TickTitle every frame until StartGame swaps it for TickGame.
			Scheduler.Instance.Schedule(Scene, TickTitle, 0, false);

			// Tilemap debug drawing is hooked onto ActorsL3, so it is drawn at that layer's depth.
			ActorsL3.AdHocDraw += DebugDraw;
		}

		public void TickTitle( float dt )
		{
			var camera					= Scene.Camera as Camera2D;
			// Pins the camera every frame, which also undoes any position left over from gameplay
			// after ReturnToMainMenu.
			camera.Center		= TitleCameraCenter;
		}

		/// <summary>
		/// With restart false, the next tilemap is loaded and the scene, the particles and the
		/// collectible counters are reset before entities spawn. With restart true, the current map
		/// stays and only the entities are respawned.
		/// </summary>
		public void StartGame( bool restart )
		{
			FinishedLevel = false;
			ResetLevel = false;

			if(restart == false)
			{
				EntityCollectible.StaticReset();

				//BEFORE we spawn the entities
				//We need to update the TilemapManager to the next level's data
				//Before we spawn using that data
				TilemapManager.Instance.LoadTilemap();
				TilemapManager.Instance.CreateScene( Instance.Background, Instance.World );

				ParticleEffects.EnterLevel();
				ParticleEffectsDeath.EnterLevel();
			}
			
			// Spawning has to follow LoadTilemap, because it reads the tilemap data that was just
			// loaded.
			TilemapManager.Instance.SpawnEntities();

			if(restart == false)
			{
				// The maximums are copied after SpawnEntities, so they include whatever the spawn
				// step added to the counters. On a restart the maximums are kept as they were.
				EntityCollectible.mMaxDoorCollectibles = EntityCollectible.mNumDoorCollectibles;
				EntityCollectible.mMaxSpecialCollectibles = EntityCollectible.mNumSpecialCollectibles;
			}

			// TickGame unschedules itself before calling StartGame(true), so unscheduling both
			// ticks here and then scheduling TickGame leaves exactly one game tick running.
			Scheduler.Instance.Unschedule(Scene, TickTitle);
			Scheduler.Instance.Schedule(Scene, TickGame, 0, false);

			BackgroundLayer.Instance.Reset();
			// ResetPlayerCamera reads Player, so the spawn step above has to leave Player set.
			ResetPlayerCamera();

			UpdateCameraBounds();

			WorldLayer.Instance.OptimizeLists();
		}

		public void EndLevel()
		{
			// ResetPlayerCamera dereferences Player, so Player must still be set here. TickGame
			// clears Player only after EndLevel returns. Background and World are left untouched;
			// ClearLevel removes those.
			ResetPlayerCamera();

			ActorsL1.RemoveAllChildren(true);
			ActorsL2.RemoveAllChildren(true);
			ActorsL3.RemoveAllChildren(true);
			ActorsL4.RemoveAllChildren(true);
			
			Collider.Clear();
			
			PlayerDead = false;
		}

		public void ResetPlayerCamera()
		{
			// Uses the Director's current scene camera rather than Scene.Camera, so both must
			// refer to the same camera for the result to show.
			var camera		= Director.Instance.CurrentScene.Camera	as Camera2D;

			if( mScrollType == ScrollType.Flick || mScrollType == ScrollType.Static )
			{
				Player.Position					= Player.mStartPosition;

				Vector2		collCenter			= Player.mStartPosition + Player.CollisionBounds.Center;				

				int 		xScrnIndex			= (int)(collCenter.X / Constants.SCENE_VIEWPORT.X);
				// Rows are the viewport height minus the info bar. Example with a 960x544 viewport
				// and a 32 bar: a collision centre of (1000, 600) gives xIndex 1 and yIndex
				// 600/512 = 1, so the centre is (1440, 544 + 272 - 64) = (1440, 752).
				int 		yScrnIndex			= (int)(collCenter.Y / (Constants.SCENE_VIEWPORT.Y - ScreenGame.INFO_BAR_HEIGHT));

				Vector2 	cameraCenter		= new Vector2(	xScrnIndex * Constants.SCENE_VIEWPORT.X + Constants.SCENE_VIEWPORT.X * 0.5f,
				                                              yScrnIndex * Constants.SCENE_VIEWPORT.Y + Constants.SCENE_VIEWPORT.Y * 0.5f - ScreenGame.INFO_BAR_HEIGHT * (yScrnIndex + 1) );

				CameraCenter					= cameraCenter;
				CameraTarget					= cameraCenter;
			}
			else if( mScrollType	== ScrollType.Scroll ) 
			{
				Player.Position					= Player.mStartPosition;

				Vector2		collCenter			= Player.mStartPosition + Player.CollisionBounds.Center;				

				Vector2 	cameraCenter		= collCenter;

				CameraCenter					= cameraCenter;
				CameraTarget					= cameraCenter;			
			}


			float worldWidth			= WorldLayer.Instance.mCollisionLayer.mLayerWidth  * WorldLayer.Instance.mGridTileSize.X;
			float worldHeight			= WorldLayer.Instance.mCollisionLayer.mLayerHeight * WorldLayer.Instance.mGridTileSize.Y;

			float borderMarginX			= (Constants.SCENE_VIEWPORT.X * 0.5f);
			float borderMarginY			= (Constants.SCENE_VIEWPORT.Y * 0.5f);

			// Keeps the camera half a viewport inside the world edges so nothing past the map is
			// shown. The lower limit drops by the info bar height so the bottom row can sit under
			// the bar.
			CameraCenter 				= new Vector2(
													  FMath.Clamp(CameraCenter.X, borderMarginX,            worldWidth  - borderMarginX), 
													  FMath.Clamp(CameraCenter.Y, borderMarginY - ScreenGame.INFO_BAR_HEIGHT, worldHeight - borderMarginY)
													  );

			// The cast to int truncates toward zero, placing the camera on whole pixels.
			camera.Center			= new Vector2( (float)(int)(CameraCenter.X), 
			                                      (float)(int)(CameraCenter.Y)
			                                     );
		}

		/// <summary>
		/// Unlike EndLevel, this also calls Cleanup on each actor layer and does not touch Player.
		/// It then swaps TickGame back for TickTitle.
		/// </summary>
		public void ReturnToMainMenu()
		{
			ActorsL1.RemoveAllChildren(true);
			ActorsL1.Cleanup();
			
			ActorsL2.RemoveAllChildren(true);
			ActorsL2.Cleanup();

			ActorsL3.RemoveAllChildren(true);
			ActorsL3.Cleanup();

			ActorsL4.RemoveAllChildren(true);
			ActorsL4.Cleanup();

			Collider.Clear();

			Scheduler.Instance.Unschedule(Scene, TickGame);
			Scheduler.Instance.Schedule(Scene, TickTitle, 0, false);

			UI.GotoMainMenuScreen();
		}

		private void UpdateCameraBounds()
		{
			var camera = Scene.Camera as Camera2D;
			Vector2 sceneMin = camera.Center - (Constants.SCENE_VIEWPORT * 0.5f);
			Vector2 sceneMax = camera.Center + (Constants.SCENE_VIEWPORT * 0.5f);

			// Same rectangle as IsPointOnScreen builds, but cached for IsBoundOnScreen.
			m_cameraBounds = new Bounds2(sceneMin, sceneMax);
		}

		public void TickGame(float dt)
		{
			bool resetOccurred, transitionFinished;

			if(mScreenTransition != null)
			{					
				// A reset reported by the transition clears the level and Player. The null Player
				// then sends this tick into the restart branch below on the same frame.
				transitionFinished = mScreenTransition.UpdateTransition( dt, out resetOccurred );
			
				if( resetOccurred )
				{
					//clear level
					EndLevel();
					Player = null;
				}
			
				if( transitionFinished )
				{
					//clear screen transition
					mScreenTransition = null;
				}
			}

			// A null Player always triggers a restart: TickGame stops itself, and StartGame(true)
			// respawns entities and schedules TickGame again.
			if( Player == null )
			{	
				Scheduler.Instance.Unschedule(Scene, TickGame);
				StartGame( true );
			}
			else
			{
				//////////////////////////////////////////////////////////////////////////////////
				//Move screen around such that only one screen can be seen at a time
				//Finally translate the screen too
				//////////////////////////////////////////////////////////////////////////////////
				Vector2 collPointC			= GameEntity.GetCollisionCenter(Player.BodySprite);
				
				Camera2D camera				= Director.Instance.CurrentScene.Camera as Camera2D;
				Vector2 oldCameraCenter		= camera.Center;
				
				float worldWidth			= WorldLayer.Instance.mCollisionLayer.mLayerWidth  * WorldLayer.Instance.mGridTileSize.X;
				float worldHeight			= WorldLayer.Instance.mCollisionLayer.mLayerHeight * WorldLayer.Instance.mGridTileSize.Y;


				if ( PlayerInput.LeftShoulderButton( ) && Constants.CHEAT_ENABLE_DEBUG_CAMERA  ) {
					m_debugCamera = !m_debugCamera;
				}

				if( m_debugCamera ) {
					Vector2 center = CameraCenter;

					center.X += PlayerInput.LeftRightAxis() * 4.0f;
					center.Y += PlayerInput.UpDownAxis() * 4.0f;

					CameraCenter = center;
				}
				else if( mScrollType == ScrollType.Flick || mScrollType == ScrollType.Static ) 
				{
	
					int xScrnIndex		= (int)(collPointC.X / Constants.SCENE_VIEWPORT.X);
					// Same screen-cell formula as ResetPlayerCamera, applied to the player's
					// current collision centre.
					int yScrnIndex		= (int)(collPointC.Y / (Constants.SCENE_VIEWPORT.Y - ScreenGame.INFO_BAR_HEIGHT));

					Vector2 newCameraCenter		= new Vector2(	xScrnIndex * Constants.SCENE_VIEWPORT.X + Constants.SCENE_VIEWPORT.X * 0.5f,
						                                      yScrnIndex * Constants.SCENE_VIEWPORT.Y + Constants.SCENE_VIEWPORT.Y * 0.5f - ScreenGame.INFO_BAR_HEIGHT * (yScrnIndex + 1) );
				
					if( mScrollType == ScrollType.Flick ) {
						// Moves 5% of the remaining distance each tick. From 100 units away the
						// camera moves 5, then 4.75, and so on, approaching the cell without a
						// fixed end time.
						CameraCenter	= CameraCenter.Lerp(newCameraCenter, 0.05f);
					} 
					else if( mScrollType == ScrollType.Static ) {
						CameraCenter	= newCameraCenter;
					}
				}
				else if( mScrollType	== ScrollType.Scroll ) 
				{
					// When the world is no taller than the viewport, the target keeps its previous
					// Y, so the camera only scrolls horizontally.
					bool mapScrollVert		= worldHeight > Constants.SCENE_VIEWPORT.Y;

					CameraTarget 		= new Vector2(	collPointC.X, 
					                                  mapScrollVert ? collPointC.Y : CameraTarget.Y 
					                                 );

					Vector2 diff		= (CameraTarget - CameraCenter);

					if( diff.LengthSquared() > 0.0f ) 
					{
						float dX			= (CameraTarget.X - CameraCenter.X);
						float factorX		= FMath.Abs(dX) / Constants.SCENE_VIEWPORT.X;
						// Speed is (|dX|/W)^2 * W/2 * CAMERA_MOVEMENT_SPEED per tick, and dt is
						// not used. With W=960 and dX=480 this is 0.25*480 = 120 times the speed
						// constant.
						float speedX		= factorX * factorX * Constants.SCENE_VIEWPORT.X * 0.5f * Constants.CAMERA_MOVEMENT_SPEED;
					
						// Steps of 0.5 or less are skipped, so the camera stops once it is close
						// to the target instead of creeping by fractions.
						if( speedX > 0.5f ) {
							CameraCenter 	= new Vector2(	CameraCenter.X + FMath.Sign(dX) * speedX, 
					              				        CameraCenter.Y);
						}
					
						float dY			= (CameraTarget.Y - CameraCenter.Y);
						float factorY		= FMath.Abs(dY) / Constants.SCENE_VIEWPORT.Y;
						float speedY		= factorY * factorY * Constants.SCENE_VIEWPORT.Y * 0.5f * Constants.CAMERA_MOVEMENT_SPEED;
					
						if( speedY > 0.5f ) {
							CameraCenter 	= new Vector2(	CameraCenter.X, 
					              				        CameraCenter.Y + FMath.Sign(dY) * speedY);
						}
					}
				}

				//the borderMarginX and Y make sure we don't clamp the background
				//to stop the border being seen.
				Vector2 v2SceneViewport			= new Vector2(Constants.SCENE_VIEWPORT.X * 0.5f, Constants.SCENE_VIEWPORT.Y * 0.5f);
				// These margins are the same half-viewport clamp limits used in ResetPlayerCamera.
				float borderMarginX				= v2SceneViewport.X;
				float borderMarginY				= v2SceneViewport.Y;

				CameraCenter 				= new Vector2(
				                                          FMath.Clamp(CameraCenter.X, borderMarginX,            worldWidth  - borderMarginX), 
				                                          FMath.Clamp(CameraCenter.Y, borderMarginY - ScreenGame.INFO_BAR_HEIGHT, worldHeight - borderMarginY)
				                                          );
				
				////////////////////////////////////////////////////////////////////////////////////////
				//we need to convert the v2SceneViewport value into a 0 base bottom left corner of the 
				//view port instead of in the center
				//
				//by default cameraCenter is in the center of the screen and we need to find out 
				//the modified camera center
				v2SceneViewport.X = CameraCenter.X - v2SceneViewport.X;
				// X becomes the left edge of the view. Y becomes the top edge minus the world
				// height, a value of zero or less. Example: world height 1088, centre Y 272, half
				// height 272 gives 544 - 1088 = -544.
				v2SceneViewport.Y = CameraCenter.Y + v2SceneViewport.Y - worldHeight;
				
				BackgroundLayer.Instance.Update( v2SceneViewport );

				// Adding 0.01 before truncating keeps float error such as 479.9999 from dropping a
				// whole pixel to 479.
				camera.Center			= new Vector2( (float)(int)(CameraCenter.X + 0.01f), 
				                                      (float)(int)(CameraCenter.Y + 0.01f)
				                                     );
				
				// The bounds and the world-list optimisation are refreshed only when the
				// whole-pixel camera position actually changes.
				if( oldCameraCenter != camera.Center ) {
					UpdateCameraBounds();
					WorldLayer.Instance.OptimizeLists();
				}
				
				// The music is requested every tick while the player is alive and not in the death
				// sequence.
				if(Player.Health > 0.0f && !Player.InDeathSequence)
				{
					Support.MusicSystem.Instance.PlayNoClobber("game_game_music.mp3");			
				}
			}
		}

		/// <summary>
		/// For each layer, removals run before additions, so an entity queued for both ends up
		/// attached. All eight queues are emptied only after every layer has been processed.
		/// </summary>
		public void UpdateSceneActors()
		{
			foreach(GameEntity entity in ActorsL1RemoveQueue)
			{
				// The second argument requests cleanup of the removed node as well as detaching
				// it.
				ActorsL1.RemoveChild( entity, true );
			}
			foreach(GameEntity entity in ActorsL2RemoveQueue)
			{
				ActorsL2.RemoveChild( entity, true );
			}
			foreach(GameEntity entity in ActorsL3RemoveQueue)
			{
				ActorsL3.RemoveChild( entity, true );
			}
				
			foreach(GameEntity entity in ActorsL4RemoveQueue)
			{
				ActorsL4.RemoveChild( entity, true );
			}

			foreach(GameEntity entity in ActorsL1AddQueue)
			{
				ActorsL1.AddChild( entity );
			}
			foreach(GameEntity entity in ActorsL2AddQueue)
			{
				ActorsL2.AddChild( entity );
			}
			foreach(GameEntity entity in ActorsL3AddQueue)
			{
				ActorsL3.AddChild( entity );
			}

			foreach(GameEntity entity in ActorsL4AddQueue)
			{
				ActorsL4.AddChild( entity );
			}
						
			ActorsL1RemoveQueue.Clear();
			ActorsL2RemoveQueue.Clear();
			ActorsL3RemoveQueue.Clear();
			ActorsL4RemoveQueue.Clear();
			ActorsL1AddQueue.Clear();
			ActorsL2AddQueue.Clear();
			ActorsL3AddQueue.Clear();
			ActorsL4AddQueue.Clear();
		}

		/// <summary>
		/// Collision runs before queued scene changes are applied, so entities queued during
		/// collision join or leave their layers on this same frame.
		/// </summary>
		public void FrameUpdate()
		{
			Collider.Collide();
			UpdateSceneActors();

			// The null check allows only one transition at a time. ResetLevel stays true until
			// StartGame clears it, so without this check a new transition would start every frame.
			if(mScreenTransition == null)
			{
				if((PlayerDead && PlayerInput.AnyButton())
					|| ResetLevel ) 
				{
					mScreenTransition = new ScreenTransition();
				}
			}
		}

		public void DebugDraw()
		{
			TilemapManager.Instance.DebugDraw();
		}

		public void PlayerDied()
		{
			PlayerDead = true;
		}

		public void ClearLevel()
		{
			// EndLevel already empties the actor layers; this also empties Background and World.
			EndLevel();

			Background.RemoveAllChildren(true);
			World.RemoveAllChildren(true);
			ActorsL1.RemoveAllChildren(true);
			ActorsL2.RemoveAllChildren(true);
			ActorsL3.RemoveAllChildren(true);
			ActorsL4.RemoveAllChildren(true);
		}

		/// <summary>
		/// Only sets the flag and shows the completion screen; mCurrentLevel is not changed here.
		/// </summary>
		public void GotoNextLevel()
		{
			FinishedLevel = true;
			UI.GotoLevelCompleteScreen();

		}
	}

	/// <summary>
	/// Tiled stores flip flags in the top three bits of a tile GID.
	/// </summary>
	public class Tiled
	{
		//Tiled GID Manipulation
		public const uint32 FLIPPED_HORIZONTALLY_FLAG		= 0x80000000;
		public const uint32 FLIPPED_VERTICALLY_FLAG			= 0x40000000;
		public const uint32 FLIPPED_DIAGONALLY_FLAG			= 0x20000000;

		///<Summary>
		/// Removes all 3 rotation bits from a GID before we use it 
		/// to find which tile its using in a tilemap
		///</Summary>
		public static uint32 ClearFlags(uint32 gid)
		{
			// Masks off the three top bits. For example, 0x80000005 becomes 5.
			return gid & ~(FLIPPED_HORIZONTALLY_FLAG | FLIPPED_VERTICALLY_FLAG | FLIPPED_DIAGONALLY_FLAG);
		}

		public static bool IsFlippedHorizontally(uint32 gid)
		{
			return (gid & FLIPPED_HORIZONTALLY_FLAG) != 0;
		}

		public static bool IsFlippedVertically(uint32 gid)
		{
			return (gid & FLIPPED_VERTICALLY_FLAG) != 0;
		}

		public static bool IsFlippedDiagonally(uint32 gid)
		{
			return (gid & FLIPPED_DIAGONALLY_FLAG) != 0;
		}

		/// <summary>
		/// The checks run in order and the first match wins, so all three flags together give
		/// -PI/2. Any single flag, or no flags, gives 0.
		/// </summary>
		public static float GetRotation(uint32 gid)
		{
			//3 bit = 90
			if(IsFlippedHorizontally(gid) && IsFlippedDiagonally(gid))
			{
				return -FMath.PIOVER2;
			}
			//5 bit - 180
			else if(IsFlippedHorizontally(gid) && IsFlippedVertically(gid))
			{
				return -FMath.PI;
			}
			//6 bit - 270
			else if(IsFlippedVertically(gid) && IsFlippedDiagonally(gid))
			{
				return -(FMath.PI + FMath.PIOVER2);
			}
			else //0 is gid no bits set
			{
				return 0.0f;
			}

		}

		/// <summary>
		/// The H and V flips rebuild the quad from opposite corners, mirroring it, and both can
		/// apply in turn. The diagonal flag then turns the quad about its centre: a quarter turn
		/// when V is clear, three quarters when V is set.
		/// </summary>
		public static void RotateSprite(uint32 gid, ref TRS trs)
		{
			bool hFlip		= IsFlippedHorizontally(gid);
			bool vFlip		= IsFlippedVertically(gid);
			bool dFlip		= IsFlippedDiagonally(gid);

			if(hFlip)
			{
				trs = new TRS(new Bounds2(trs.Point10, trs.Point01));
			}
			if(vFlip)
			{
				trs = new TRS(new Bounds2(trs.Point01, trs.Point10));
			}
			if(dFlip)
			{
				// Covers the diagonal flag with H only or with neither H nor V. Any combination
				// that includes V takes the else branch.
				if((hFlip && vFlip == false) || (!hFlip && !vFlip) ) 
				{
					TRS convertTRS = new TRS(new Bounds2(trs.Point10, trs.Point01));
					//rotate is clockwise - radians + || degrees +
					TRS rotation = convertTRS;
					rotation.Rotate(FMath.PIOVER2);
					//we want a center pivot like we have when we don't rotate
					Vector2 diff = rotation.Center - convertTRS.Center;
					
					trs = rotation;
					// Moving T back by the shift of the centre makes the turn happen about the
					// quad's centre instead of its origin.
					trs.T -= diff;
				}
				else
				{
					//rotation is anti clockwise - radians - || degrees - 
					TRS convertTRS = new TRS(new Bounds2(trs.Point10, trs.Point01));
					TRS rotation = convertTRS;
					
					rotation.Rotate((FMath.PI + FMath.PIOVER2));
					//we want a center pivot like we have when we don't rotate
					Vector2 diff = rotation.Center - convertTRS.Center;
					
					trs = rotation;
					trs.T -= diff;
				}
			}
		}

		/// <summary>
		/// The sprite form of RotateSprite: turns the sprite's quad the same way.
		/// </summary>
		public static void RotateSprite(uint32 gid, ref SpriteTile sprite)
		{
			// A property cannot be passed by ref, so the quad is copied into a local, changed, and
			// then written back.
			TRS quad = sprite.Quad;
			RotateSprite(gid, ref quad);
			sprite.Quad = quad;
		}

		/// <summary>
		/// Turns the sprite's quad by angle (radians, as GetRotation gives) about the quad's
		/// centre; EntitySpikes passes the angle from GetRotation.
		/// </summary>
		public static void RotateSprite(float angle, ref SpriteTile sprite)
		{
			TRS quad = sprite.Quad;
			Vector2 center = quad.Center;
			quad.Rotate(angle);
			// Rotate turns the quad about its origin; subtracting the centre's drift puts the
			// centre back where it started.
			quad.T -= quad.Center - center;
			sprite.Quad = quad;
		}
	}

	public class TileSet
	{
		/// <summary>
		/// Per-tile settings looked up by tile ID. The parameterless constructor gives one frame
		/// and zero motion, and it leaves mGravity at the field default of 0.
		/// </summary>
		public class DataProperties
		{
			public DataProperties()
			{
				mTileID 			= 0;
				mMovement 			= Vector2.Zero;
				mSpeed				= 0.0f;
				mAnimSpeed			= 0.0f;
				mNumFrames			= 1;
				mDestructible		= false;
				mSlideSpeed			= 0.0f;
			}
			
			public DataProperties(uint32 tileID, Vector2 movement, float speed, float animSpeed, int numFrames, bool destructible, float slideSpeed, float gravity )
			{
				mTileID 			= tileID;
				mMovement 			= movement;
				mSpeed				= speed;
				mAnimSpeed			= animSpeed;
				mNumFrames			= numFrames;
				mDestructible		= destructible;
				mSlideSpeed			= slideSpeed;
				mGravity			= gravity;
			}

			//GID
			public uint32 mTileID;
			
			//Tile properties
			public Vector2 mMovement;
			public float mSpeed;
			public bool mDestructible;
			
			public int mNumFrames;
			public float mAnimSpeed;
			
			public float mSlideSpeed;
			public float mGravity;
		}

		public List<DataProperties> mDataPropertyList = new List<DataProperties>();

		public TileSet(string name, string imagePath, uint32 firstGID, int imageWidth, int imageHeight, int tileWidth, int tileHeight) 
		{
			mName = name;
			// The image path is resolved against the current level's folder, so it depends on
			// mCurrentLevel at the moment the TileSet is constructed.
			mImagePath = Constants.LEVELS_PATH + Game.GetCurrentLevelPath() + "/" + imagePath;
			mFirstGID = Tiled.ClearFlags(firstGID);
			mImageSize = new Vector2i(imageWidth, imageHeight);
			mTileSize = new Vector2i(tileWidth, tileHeight);
			// Componentwise integer division: a 256x128 image with 32x32 tiles gives a 8x4 grid.
			mTileGrid = mImageSize / mTileSize;
		}

		/// <summary>
		/// A finalizer, so it runs whenever the garbage collector gets to the object, not at a
		/// fixed point in the game.
		/// </summary>
		~TileSet()
		{
			mSprite.Cleanup();
			mSprite = null;
		}

		public string mName;
		public string mImagePath;
		public Vector2i mImageSize;
		public Vector2i mTileSize;
		public Vector2i mTileGrid;

		public uint32 mFirstGID;
		public SpriteTile mSprite;
		public bool[] mCollisionMap;

		/// <summary>
		/// Linear search that returns the first match. An unmatched ID returns a fresh default
		/// object rather than null. The uint and int comparison widens both sides to long, so a
		/// negative tileID never matches.
		/// </summary>
		public DataProperties GetProperties(int tileID)
		{
			foreach(DataProperties dataProperty in mDataPropertyList)
			{
				if(dataProperty.mTileID == tileID)
				{
					return dataProperty;
				}
			}
			return new DataProperties();
		}

		public void CreateSprite(bool generateCollision)
		{
			//don't build map collision if this is BKG
			if (generateCollision) {		
				string[] pathParts = mImagePath.Split('/');
				// Compares the first three letters of the file name, ignoring case, so
				// "bkg_sky.png" is skipped. A file name shorter than three characters makes
				// Substring throw.
				if (pathParts[pathParts.Length - 1].Substring(0, 3).ToUpper() != "BKG") {
					mCollisionMap = Support.BuildCollisionMap(mImagePath);
				}
			}

			// Only the first property entry decides animation. With more than one frame, the image
			// is sliced into that many columns in a single row instead of into the tile grid.
			int numFrames = mDataPropertyList.Count > 0 ? mDataPropertyList[0].mNumFrames : 1;

			if (numFrames > 1) {
				mSprite	= Support.Game_TextureLibrary.TiledSpriteFromFile( mImagePath, numFrames, 1);
			} else {
				mSprite	= Support.Game_TextureLibrary.TiledSpriteFromFile( mImagePath, mTileGrid.X, mTileGrid.Y );
			}
		}
	}

	public class TileLayer
	{
		public int mLayerWidth;
		public int mLayerHeight;

		public TileLayer(int layerWidth, int layerHeight)
		{
			mLayerWidth = layerWidth;
			mLayerHeight = layerHeight;
		}

		/// <summary>
		/// Expects mTileSets sorted by ascending mFirstGID and returns the last set whose first GID
		/// is at or below gid. With first GIDs 1, 65 and 129, gid 70 gives the second set. Flag
		/// bits should be cleared first, because a set flag makes gid exceed every first GID and so
		/// selects the last set. A gid below every first GID returns sets[0], and an empty list
		/// throws.
		/// </summary>
		public TileSet LookupTileSet(uint32 gid)
		{
			List<TileSet> sets = TilemapManager.Instance.mTileSets;

			TileSet value = sets[0];	// This should never be null but could return the wrong answer
			foreach(TileSet set in sets)
			{
				if(gid < set.mFirstGID)
				{
					break;
				}
				
				value = set;
			}
			
			return value;
		}
	}
}
