/*
 * Starts input, the director, saved progress and the tilemap, then creates the one Game and runs
 * its scene. After that it loops forever: system events, a scene update (only the game UI updates
 * while paused), render, input polling, the game's frame update and a buffer swap.
 */
using System.Diagnostics;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Environment;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.Core.Imaging;

using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

namespace LifeOfPixel
{
	public class Layer : Node
	{
		public Layer ()
		{
		}		
	}
	
	

	public static class EntryPoint
	{
		
		//pause
		public static bool mPaused = false;
		public static void Run (string[] args)
		{		
			PlayerInput.Start();
			
			Director.Initialize(1024 * 4, 100 * 4);

			// The saved level is loaded by reference into ProgressionManager before the tilemap
			// and Game are built.
			SaveManager.Instance.Load(ref ProgressionManager.Instance.mLevel);
			TilemapManager.Instance.LoadTilemap();
			
			Game game = new Game();
			// Game.Instance must be set before input is queried, because
			// PlayerInput.GetTouchPosition reads Game.Instance.Scene.
			Game.Instance = game;
			
			Director.Instance.RunWithScene(game.Scene, true);			
			
			Stopwatch sw = new Stopwatch();
			
			while(true)
			{				
				sw.Start();
				SystemEvents.CheckEvents();
				
				Director.Instance.GL.SetBlendMode(BlendMode.Normal);
				
				// While paused, Director.Update is skipped, so scene nodes do not tick, and only
				// mGame is updated, with a zero step.
				if(mPaused)
				{
					Game.UI.mGame.Update(0.0f);
				}
				else
				{
					Director.Instance.Update();
				}
				
				Director.Instance.Render();
				
				// Polling comes after update and render, so this frame's update reads analog
				// values from the previous poll.
				PlayerInput.Update();
				
				game.FrameUpdate();
				
				sw.Stop();
						
				sw.Reset();
							
				Director.Instance.GL.Context.SwapBuffers();
				Director.Instance.PostSwap();
			}			
		}	
	}

	
	public class GameScene : Scene
	{
		public GameScene ()
		{
		}
	}
}
