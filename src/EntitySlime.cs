/*
 * Drives a hopping enemy that moves a fixed distance sideways on each hop. Tick first picks a
 * direction toward the player, then counts MoveDelay down only while grounded or riding another
 * entity. When the delay expires it replays the idle animation and schedules Jump half a second
 * later on the ActorsL3 layer. Jump applies any wall flip flagged by OnWallCollision, reverses at
 * a detected edge and sets the hop velocity.
 */
using System;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using Sce.PlayStation.Core;
using Math = System.Math;

namespace LifeOfPixel
{
	public class EntitySlime : PhysicsGameEntity
	{
		public const float SLIME_JUMP_DELAY					= 1.0f;
		public const float SLIME_PLAYER_TOUCH_DAMAGE		= 0.2f;
		public const float SLIME_JUMP_Y_SPEED				= 12f;
		public const float SLIME_JUMP_X_SPEED				= 3f;

		public SpriteTile Sprite { get; set; }
		
		public Support.AnimationAction IdleAnimation { get; set; }
		
		public float MoveDelay { get; set; }
		public int MoveDirection { get; set; }
		public bool HasSeenPlayer { get; set; }
		public bool ChangeDirection { get; set; }

		public override void OnWallCollision ()
		{
			// This only flags the turn and Jump applies it, so a wall hit in mid-air takes effect
			// at the next hop.
			ChangeDirection = true;
		}

		Support.RenderOptimisation mRenderOptimisation = new Support.RenderOptimisation();

		public EntitySlime (string filename, int numFrames, float animSpeed) : base()
		{
			Sprite = Support.Game_TextureLibrary.TiledSpriteFromFile(filename, numFrames, 1);
			
			IdleAnimation = new Support.AnimationAction(Sprite, 0, numFrames, animSpeed, false);
			
			CollisionBounds = GetCollisionBounds(Sprite);
			CollisionDatas.Add(new PhysicsCollider.CollisionEntry{type = PhysicsCollider.CollisionEntityType.Enemy, owner = this, 
				collider = Sprite, center = () => { return (GetCollisionCenter(Sprite)); }, 
				radius = () => { return (CollisionBounds.Center.X); },
				bounds = CollisionBounds});
			
			GroundFriction = new Vector2 (0.5f);
			
			Health = 5.0f;
			
			MoveDelay = SLIME_JUMP_DELAY;
			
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
			mRenderOptimisation.Update(this, Sprite, CollisionBounds + Position);

			base.Tick(dt);

			if (Velocity.X < 0)
			{
				Sprite.FlipU = true;
			}
			if (Velocity.X > 0)
			{
				Sprite.FlipU = false;
			}

			// With no player the target is its own position, so Sign gives 0 and the check runs
			// again next tick.
			if (MoveDirection == 0 )
			{
				Vector2 player_pos = Position;
				if (Game.Instance.Player != null)
				{
					player_pos = Game.Instance.Player.LocalToWorld(Vector2.Zero);
				}
				Vector2 to = player_pos - LocalToWorld(Vector2.Zero);
				MoveDirection = FMath.Sign (to.X);
			}

			if (AirborneTime > 0 && mAttachedToEntity == null)
			{
				return;
			}

			MoveDelay -= dt;

			// The countdown keeps running during the 0.5 s wait. If the slime stays grounded,
			// about 0.5 s of the fresh 1 s remains at take-off, so the next hop comes roughly 0.5
			// s after landing.
			if (MoveDelay <= 0)
			{
				Sprite.RunAction(IdleAnimation);
				
				MoveDelay = SLIME_JUMP_DELAY;
				
				Game.Instance.ActorsL3.RunAction(new Sequence{
					new DelayTime{Duration = 0.5f}, new CallFunc(() => Jump ())});
			}
		}

		public void Jump ()
		{
			if (ChangeDirection)
			{
				MoveDirection = -MoveDirection;
			}
			ChangeDirection = false;
			// The look-ahead is MoveDirection * 3 * 12, so ±36 is passed to the edge check.
			if (DetectEdgeCollision (MoveDirection * SLIME_JUMP_X_SPEED * SLIME_JUMP_Y_SPEED))
			{
				MoveDirection = -MoveDirection;
			}
			Velocity = new Vector2(MoveDirection * SLIME_JUMP_X_SPEED, SLIME_JUMP_Y_SPEED);
		}
	}
}
