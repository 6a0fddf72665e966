/*
 * Runs an exit door that opens once EntityCollectible.mNumDoorCollectibles reaches zero. On that
 * change it shows frame 1 and plays a sound, and it then advances the level when the player's
 * bounds overlap it or a cheat flag fires. Static frame counters, shared by every exit, measure
 * the average frame rate that is logged on exit.
 */
using System;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;

using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

namespace LifeOfPixel
{
	public class EntityExit : GameEntity
	{

		public SpriteTile Sprite {get; set;}
		public Bounds2 CollisionBounds;
		private bool mExitActive;

		/// <summary>
		/// These counters are static, so every exit adds to them, and they are zeroed only when an
		/// exit fires.
		/// </summary>
		static int m_dbFrameCount = 0;
		static float m_dbFrameTime = 0.0f;
		
		public EntityExit(string fileName)
		{
			Sprite = Support.Game_TextureLibrary.TiledSpriteFromFile(fileName, 2, 1);
			Sprite.TileIndex1D = 0;
			CollisionBounds = GetCollisionBounds(Sprite);

			this.AddChild(Sprite);

			mExitActive = false;
		}
		
		public override void Tick(float dt)
		{
			base.Tick(dt);

			// Once the level is finished, neither the door nor the frame counters update.
			if(Game.Instance.FinishedLevel)
				return;

			//get the door collision bounds
			Bounds2 doorBB = CollisionBounds;
			doorBB += this.Position;
			
			if(mExitActive == false && EntityCollectible.mNumDoorCollectibles == 0)
			{	
				mExitActive = true;
				Sprite.TileIndex1D = 1;
				Support.SoundSystem.Instance.Play("heart_collect.wav");
			}

			//get the player collision bounds
			EntityPlayer player = Game.Instance.Player;
			Bounds2 playerBB = player.CollisionBounds + player.Position;
			
			m_dbFrameTime += dt;
			++m_dbFrameCount;
			// open door and player has collided with it
			if ( (mExitActive && Support.Game_TextureLibrary.DoBoundsOverlap(doorBB, playerBB)) ||
			     (Constants.CHEAT_LEVEL_SKIP_ENABLE && PlayerInput.TriangleButton()) ||        // CHEATS
			     (Constants.CHEAT_AUTO_LEVEL_SKIP_ENABLE && m_dbFrameCount > 200))
			{
				
				// The average frame rate is frames divided by elapsed time. For example, 300
				// frames over 10 s gives 30.
				float avgfps = (1.0f/(m_dbFrameTime /(float)m_dbFrameCount));
				m_dbFrameCount = 0;
				m_dbFrameTime = 0.0f;
				System.Console.WriteLine("avftime: " + Game.mCurrentLevel + " "+ avgfps);
				
				Game.Instance.GotoNextLevel();
			}
		}
	}
}
