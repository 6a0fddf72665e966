/*
 * The same hopping behaviour as the other spare enemy, with a longer delay and a bigger jump.
 * MoveDelay drains only on the ground, and each time it reaches zero a sequence on ActorsL3 waits
 * 0.5 s and then calls Jump. MoveDirection starts at 0 and is set toward the player's X once that
 * difference is nonzero. A pending wall hit or a detected edge negates it before each jump's
 * velocity is built. Facing follows Velocity.X.
 */
using Sce.PlayStation.Core;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

namespace LifeOfPixel
{
	public class EntitySpare2 : PhysicsGameEntity
	{
		public SpriteTile Sprite
		{
			get;
			set;
		}
		
		public Support.AnimationAction IdleAnimation
		{
			get;
			set;
		}
		
		public float MoveDelay
		{
			get;
			set;
		}

		public int MoveDirection
		{
			get;
			set;
		}
		
		public bool HasSeenPlayer
		{
			get;
			set;
		}
		
		public bool ChangeDirection
		{
			get;
			set;
		}
		
		/// <summary>
		/// Deferred: Jump reads this flag and clears it.
		/// </summary>
		public override void OnWallCollision ()
		{
			ChangeDirection = true;
		}
		
		private Support.RenderOptimisation mRenderOptimisation = new Support.RenderOptimisation();
		
		public const float SPARE2_JUMP_DELAY =1.2f;
		public const float SPARE2_PLAYER_TOUCH_DAMAGE = 0.2f;
		public const float SPARE2_JUMP_Y_SPEED = 14.0f;
		public const float SPARE2_JUMP_X_SPEED = 4.0f;
		
		public EntitySpare2(string filename, int numFrames, float animSpeed)
		{
			Sprite = Support.Game_TextureLibrary.TiledSpriteFromFile(filename, numFrames, 1);
			IdleAnimation = new Support.AnimationAction(Sprite, 0, numFrames, animSpeed, false);
			
			CollisionBounds = GameEntity.GetCollisionBounds(Sprite);
			CollisionDatas.Add(new PhysicsCollider.CollisionEntry() {
			                    type = PhysicsCollider.CollisionEntityType.Enemy,
			                    owner = this,
			                    collider = Sprite,
			                    center = () => { return GameEntity.GetCollisionCenter(Sprite); },
			                    radius = () => { return CollisionBounds.Center.X; },
			                    bounds = CollisionBounds
			});
			GroundFriction = new Vector2(0.5f);
			
			Health = 5.0f;
			MoveDelay = SPARE2_JUMP_DELAY;
			HasSeenPlayer = true;
			
			MoveDirection = 0;
			ChangeDirection = false;
			
			Sprite.RunAction(IdleAnimation);
		}
		
		public override void OnExit()
		{
			Sprite.StopAllActions();
			IdleAnimation = null;
			
			base.OnExit();
		}
		
		public override void Tick (float dt)
		{
			
			// Create our sprite's bounds to do a quick test to see if we're off screen, this allows us
			// to remove some update/rendering on things out of the fustrum
			
			mRenderOptimisation.Update(this, Sprite, CollisionBounds + Position);
			
			base.Tick (dt);
			
			// catch the negatives first
			if (Velocity.X < 0.0f)
			{
				Sprite.FlipU = true;
			}
			if (Velocity.X > 0.0f)
			{
				Sprite.FlipU = false;
			}
			
			// Initialize the movement flip flop variable
			if (MoveDirection == 0)
			{
				// Falls back to this entity's own Position when no player exists. An X difference
				// of 0 keeps MoveDirection at 0 and retries next tick.
				Vector2 playerLocation = Position;
				if (Game.Instance.Player != null)
				{
					playerLocation = Game.Instance.Player.LocalToWorld(Vector2.Zero);
				}
				
				Vector2 direction = playerLocation - LocalToWorld(Vector2.Zero);
				MoveDirection = FMath.Sign(direction.X);
			}

			// Airborne and unattached means the countdown stops and no new jump is queued.
			if (AirborneTime > 0.0f && mAttachedToEntity == null)
				return;
			
			// Example: with dt of 0.02 the 1.2 s delay reaches zero after 60 grounded ticks, and
			// Jump then fires 0.5 s into the next countdown.
			MoveDelay -= dt;
			if (MoveDelay <= 0.0f)
			{
				Sprite.RunAction(IdleAnimation);
				MoveDelay = SPARE2_JUMP_DELAY;
	
				Sequence sequence = new Sequence();
				sequence.Add(new DelayTime() { Duration = 0.5f } );
				sequence.Add(new CallFunc(() => { Jump(); }));
				 
				Game.Instance.ActorsL3.RunAction(sequence);
			}
		}
		
		public void Jump()
		{
			// Skip this move, flip opposite for the next.
			if (ChangeDirection == true)
			{
				MoveDirection = -MoveDirection;
			}
			ChangeDirection = false;

			// The argument here is MoveDirection × 56 (4 × 14). A wall flag and a true edge result
			// together negate twice and leave the direction unchanged.
			if (DetectEdgeCollision(MoveDirection * (SPARE2_JUMP_X_SPEED * SPARE2_JUMP_Y_SPEED)) == true)
			{
				MoveDirection = -MoveDirection;
			}
			 
			// Each jump sets velocity to (±4, 14), or to (0, 14) while the direction is still 0.
			Velocity = new Vector2(MoveDirection * SPARE2_JUMP_X_SPEED, SPARE2_JUMP_Y_SPEED);
		}
	}
}
