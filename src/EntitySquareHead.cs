/*
 * Drives a walking enemy that paces along the ground and, once it has seen the player, turns to
 * follow them. Tick counts MoveTime down as a turn lock, picks an initial direction toward the
 * player, and while grounded sets a fixed horizontal speed. It reverses at ledges detected ahead,
 * and OnWallCollision reverses it at walls. Turning toward the player and reversing at a ledge
 * both reset the lock to 2 s.
 */
using System;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using Sce.PlayStation.Core;
using Math = System.Math;

namespace LifeOfPixel
{
	public class EntitySquareHead : PhysicsGameEntity
	{
		public const float SQUARE_HEAD_PLAYER_TOUCH_DAMAGE		= 0.2f;
		public const float SQUARE_HEAD_MOVE_SPEED				= 0.5f;
		public const float SQUARE_HEAD_MIN_TURN_TIME			= 2;

		public SpriteTile Sprite { get; set; }
		
		public Support.AnimationAction IdleAnimation { get; set; }
		
		public float MoveDelay { get; set; }
		public float MoveTime { get; set; }
		public int MoveDirection { get; set; }
		public bool HasSeenPlayer { get; set; }

		/// <summary>
		/// Reverses at once, unlike the ledge turn below, and leaves MoveTime unchanged.
		/// </summary>
		public override void OnWallCollision ()
		{
			MoveDirection = -MoveDirection;
		}

		Support.RenderOptimisation mRenderOptimisation = new Support.RenderOptimisation();

		public EntitySquareHead (string filename, int numFrames, float animSpeed) : base()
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
			
			MoveTime -= dt;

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

			// Once seen, HasSeenPlayer stays true for good.
			if (Game.Instance.Player != null && Game.Instance.Player.CanBeSeenFrom(Position))
			{
				HasSeenPlayer = true;
			}
			if (HasSeenPlayer)
			{
				Vector2 player_pos = Position;
				if (Game.Instance.Player != null)
				{
					player_pos = Game.Instance.Player.LocalToWorld(Vector2.Zero);
				}
				Vector2 to = player_pos - LocalToWorld(Vector2.Zero);

				// The MoveTime < 0 test blocks turning again within 2 s of the last turn, so the
				// walker does not flip every tick around the player. If the player is directly
				// above, Sign is 0 and it stops.
				if (FMath.Sign (to.X) != MoveDirection && MoveTime < 0)
				{
					MoveDirection = FMath.Sign (to.X);
					MoveTime = SQUARE_HEAD_MIN_TURN_TIME;
				}
			}
			// Y velocity is zeroed on every grounded tick.
			Velocity = new Vector2(MoveDirection * SQUARE_HEAD_MOVE_SPEED, 0);

			// Looks ahead by CollisionBounds.Max.X in the walking direction.
			if (DetectEdgeCollision (FMath.Sign (Velocity.X) * CollisionBounds.Max.X))
			{
				Velocity.X = 0;
				MoveDirection = -MoveDirection;
				// Locking turns keeps the player-follow check from steering it straight back over
				// the ledge.
				MoveTime = SQUARE_HEAD_MIN_TURN_TIME;
			}

			// Flips when moving right, the reverse of the robot and the slime.
			if (Velocity.X > 0)
			{
				Sprite.FlipU = true;
			}
			if (Velocity.X < 0)
			{
				Sprite.FlipU = false;
			}
		}

	}
}
