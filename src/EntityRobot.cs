/*
 * Drives a hovering enemy. The constructor builds its animated sprite and registers it with the
 * physics collider as an enemy. Each Tick adds 0.45 to Y velocity before the base physics step,
 * then nudges Y velocity to keep the robot within a 60-unit band below a target height taken from
 * HoverArea.Y, plus a sine wobble. The target height is jittered when the robot overlaps world
 * collision, and by chance on every 60th frame. A countdown re-aims MoveDirection at HoverArea.
 */
using System;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using Sce.PlayStation.Core;
using Math = System.Math;

namespace LifeOfPixel
{
	public class EntityRobot : PhysicsGameEntity
	{
		public const float ROBOT_PLAYER_TOUCH_DAMAGE		= 0.2f;
		public const float ROBOT_MOVE_UP_SPEED				= 0.2f;
		public const float ROBOT_MOVE_DOWN_SPEED			= 0.075f;
		public const float ROBOT_SPEED_X_SCALAR				= 0;
		public const float ROBOT_SPEED_Y_SCALAR				= 0.075f;
		public const float ROBOT_HOVER_Y_RANGE				= 2.5f * 24f;

		public SpriteTile Sprite { get; set; }
		
		public Support.AnimationAction IdleAnimation { get; set; }
		
		public float MoveDelay { get; set; }
		public float MoveTime { get; set; }
		public int MoveDirection { get; set; }
		public Vector2 HoverArea;

		Support.RenderOptimisation mRenderOptimisation = new Support.RenderOptimisation();

		public EntityRobot (string filename, int numFrames, float animSpeed) : base()
		{
			Sprite = Support.Game_TextureLibrary.TiledSpriteFromFile(filename, numFrames, 1);
			
			IdleAnimation = new Support.AnimationAction(Sprite, 0, numFrames, animSpeed, true);
			
			CollisionBounds = GetCollisionBounds(Sprite);
			CollisionDatas.Add(new PhysicsCollider.CollisionEntry{type = PhysicsCollider.CollisionEntityType.Enemy, owner = this, 
				collider = Sprite, center = () => { return (GetCollisionCenter(Sprite)); }, 
				radius = () => { return (CollisionBounds.Center.X); },
				bounds = CollisionBounds});
			
			GroundFriction = new Vector2 (0.5f);
			AirFriction = new Vector2 (0.98f);
			
			Health = 5.0f;
			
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

			Velocity += Vector2.UnitY * 0.45f;
			
			base.Tick(dt);

			// While invincible, steering, flipping and both timers pause.
			if (InvincibleTime > 0)
			{
				return;
			}
			
			if (Velocity.X < 0)
			{
				Sprite.FlipU = true;
			}
			if (Velocity.X > 0)
			{
				Sprite.FlipU = false;
			}

			MoveTime -= dt;
			MoveDelay -= dt;
			float hoverY = HoverArea.Y;
			const float noise_range = 10 * 10f;
			Bounds2 collision_bounds = new Bounds2 
				{ 
					Min = -CollisionBounds.Max * 0.5f + Position,
					Max = CollisionBounds.Max * 0.5f + Position
				};
			// Zeroing MoveDelay forces a re-aim at HoverArea at the end of this same tick.
			if (WorldLayer.Instance.GetCollision(collision_bounds) != 0)
			{
				MoveDelay = 0;
				hoverY = HoverArea.Y + Game.Instance.Random.NextSignedFloat() * noise_range;
			}
			if (FrameCount % 60 == 0 && (Game.Instance.Random.Next() % 4) == 0)
			{
				hoverY = HoverArea.Y + Game.Instance.Random.NextSignedFloat() * noise_range;
			}
			// With the X scalar at 0 the target is 0, so X velocity shrinks by 1.5% per tick
			// whatever MoveDirection is.
			float vx = FMath.Lerp(Velocity.X, MoveDirection * ROBOT_SPEED_X_SCALAR, .015f);
			float vy = Velocity.Y;
			// Example with hoverY 200: at Y 250 velocity drops by 0.075, at Y 130 (below 140) it
			// rises by 0.2, and between 140 and 200 neither applies.
			if (Position.Y > hoverY)
			{
				vy += -ROBOT_MOVE_DOWN_SPEED;
			}
			if (Position.Y < (hoverY - ROBOT_HOVER_Y_RANGE))
			{
				vy += ROBOT_MOVE_UP_SPEED;
			}
			vy += ROBOT_SPEED_Y_SCALAR * FMath.Sin (FrameCount * 0.015f) * FMath.Sin (FrameCount * 0.04f);
			Velocity = new Vector2 (vx, vy);
			if (MoveDelay <= 0)
			{
				Vector2 to = HoverArea - Position;
				MoveDirection = FMath.Sign(to.X);
				// The new period is 1.75 s plus up to 1.25 s scaled by a random float.
				MoveTime = 1.75f + Game.Instance.Random.NextFloat() * 1.25f;
				MoveDelay = MoveTime;
			}
		}
	}
}
