/*
 * Drives a jumping enemy that leaps at the player once it has spotted them. Tick counts MoveDelay
 * down only while grounded or riding an entity. When the delay expires it replays the idle
 * animation, resets the delay to 2 s and schedules Jump 0.5 s later on ActorsL3. Jump aims at the
 * player if it can see them now or has seen them before, and otherwise jumps straight up.
 */
using System;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using Sce.PlayStation.Core;
using Math = System.Math;

namespace LifeOfPixel
{
	public class EntityTeeth : PhysicsGameEntity
	{
		public const float TEETH_JUMP_DELAY = 2;
		public const float TEETH_PLAYER_TOUCH_DAMAGE		= 0.2f;
		public const float TEETH_JUMP_Y_SPEED				= 20f;
		public const float TEETH_JUMP_X_SPEED				= 6f;

		public SpriteTile Sprite { get; set; }
		
		public Support.AnimationAction IdleAnimation { get; set; }
		
		public float MoveDelay { get; set; }
		public int MoveDirection { get; set; }
		public bool HasSeenPlayer { get; set; }

		Support.RenderOptimisation mRenderOptimisation = new Support.RenderOptimisation();

		public EntityTeeth (string filename, int numFrames, float animSpeed) : base()
		{
			Sprite = Support.Game_TextureLibrary.TiledSpriteFromFile(filename, numFrames, 1);
			
			IdleAnimation = new Support.AnimationAction(Sprite, 0, numFrames, animSpeed, true);
			
			CollisionBounds = GetCollisionBounds(Sprite);
			CollisionDatas.Add(new PhysicsCollider.CollisionEntry{type = PhysicsCollider.CollisionEntityType.Enemy, owner = this, 
				collider = Sprite, center = () => { return (GetCollisionCenter(Sprite)); }, 
				radius = () => { return (CollisionBounds.Center.X); },
				bounds = CollisionBounds});
			
			GroundFriction = new Vector2 (0.5f);
			
			Health = 5.0f;
			
			MoveDelay = TEETH_JUMP_DELAY;
			
			HasSeenPlayer = false;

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

			// Flips when moving right, as the square head does.
			if (Velocity.X < 0)
			{
				Sprite.FlipU = false;
			}
			if (Velocity.X > 0)
			{
				Sprite.FlipU = true;
			}

			if (AirborneTime > 0 && mAttachedToEntity == null)
			{
				return;
			}

			// Paused while airborne, so the 2 s counts only on the ground, and the 0.5 s wait
			// before Jump counts toward it as well.
			MoveDelay -= dt;

			if (MoveDelay <= 0)
			{
				Sprite.RunAction(IdleAnimation);
				
				MoveDelay = TEETH_JUMP_DELAY;
				
				Game.Instance.ActorsL3.RunAction(new Sequence{
					new DelayTime{Duration = 0.5f}, new CallFunc(() => Jump ())});
			}
		}
		public void Jump ()
		{
			// Once CanBeSeenFrom succeeds, HasSeenPlayer stays true, so later jumps aim at the
			// player even when out of sight.
			if (HasSeenPlayer || (Game.Instance.Player != null && Game.Instance.Player.CanBeSeenFrom(Position)))
			{
				HasSeenPlayer = true;
				Vector2 player_pos = Position;
				if (Game.Instance.Player != null)
				{
					player_pos = Game.Instance.Player.LocalToWorld(Vector2.Zero);
				}
				Vector2 to = player_pos - LocalToWorld(Vector2.Zero);
				MoveDirection = FMath.Sign (to.X);

				// Passes ±120 (6 * 20) to the edge check and jumps the other way if an edge is
				// reported.
				if (DetectEdgeCollision (MoveDirection * TEETH_JUMP_X_SPEED * TEETH_JUMP_Y_SPEED))
				{
					MoveDirection = -MoveDirection;
				}
			}
			else
			{
				// When the player is unseen the jump is vertical, with velocity (0, 20).
				MoveDirection = 0;
			}
			Velocity = new Vector2(MoveDirection * TEETH_JUMP_X_SPEED, TEETH_JUMP_Y_SPEED);
		}
	}
}
