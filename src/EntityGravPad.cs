/*
 * Flips the player's gravity and zeroes vertical velocity when the player enters the pad. The
 * player must leave before the pad can trigger again, and mActivateTime also blocks retriggering
 * for GRAV_PAD_REACTIVATION_TIME seconds.
 */
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

namespace LifeOfPixel
{
	public class EntityGravPad : GameEntity
	{
		public SpriteTile Sprite;
		public Bounds2 CollisionBounds;
		
		private bool mWasPlayerInGravPad;
		public const float GRAV_PAD_REACTIVATION_TIME = 1.0f;
		private float mActivateTime;

		public EntityGravPad(string filename, uint gidRotation)
		{
			Sprite = Support.Game_TextureLibrary.SpriteFromFile(filename);
			AddChild(Sprite);
			Tiled.RotateSprite(gidRotation,ref Sprite);
			CollisionBounds = GetCollisionBounds(Sprite);
			mWasPlayerInGravPad = false;
		}

		public override void Tick(float dt)
		{
			base.Tick(dt);

			// The countdown is clamped to exactly 0, because the trigger test below compares
			// mActivateTime with 0.0f.
			if(mActivateTime > 0.0f)
			{
				mActivateTime -= dt;
				if(mActivateTime <= 0.0f)
				{
					mActivateTime = 0.0f;
				}
			}

			EntityPlayer player = Game.Instance.Player;
			
			Bounds2 gravBounds = CollisionBounds + Position;
			Bounds2 playerBounds = player.CollisionBounds + player.Position;
			
			if(Support.Game_TextureLibrary.DoBoundsOverlap(gravBounds, playerBounds))
			{
				if( (mWasPlayerInGravPad == false) && (mActivateTime == 0.0f) )
				{
					player.FlipGravity();
					player.Velocity.Y=0.0f;
					mWasPlayerInGravPad = true;
					//if we collide inside the gravity pad just ignore it for 1 sec
					mActivateTime = GRAV_PAD_REACTIVATION_TIME;
				}
			}
			else
			{
				mWasPlayerInGravPad = false;
			}
		}
	}
}
