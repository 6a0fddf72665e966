using System;
using Sce.PlayStation.Core;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

using static LifeOfPixel.Support;

namespace LifeOfPixel
{
    /// <summary>
    /// Flying enemy with the same hover and drift behaviour as EntityBat.
    /// </summary>
    public class EntityGhost : PhysicsGameEntity
    {
        // Player touch damage
        public const float GHOST_PLAYER_TOUCH_DAMAGE = 0.2f;
        
        /// <summary>
        /// Up push is larger than the down push so lift can overcome the 0.45 gravity added each
        /// tick.
        /// </summary>
        public const float GHOST_MOVE_UP_SPEED = 0.2f;
        public const float GHOST_MOVE_DOWN_SPEED = 0.075f;
        
        /// <summary>
        /// Target horizontal speed; the 0.015 lerp makes turning around gradual.
        /// </summary>
        public  const float GHOST_SPEED_X_SCALAR = 3.0f;
        public  const float GHOST_SPEED_Y_SCALAR = 0.075f;
		
		/// <summary>
		/// Band height below the hover target where no vertical push applies.
		/// </summary>
		public  const float GHOST_HOVER_Y_RANGE = 60.0f;
		
        public Vector2 HoverArea;
        
		// Properties
        public SpriteTile Sprite
		{
			get;
			set;
		}
        
        public AnimationAction IdleAnimation
        {
            get;
            set;
        }
        
		// Move Delay, the time it takes to move again
        public float MoveDelay 
		{
			get;
			set;
		}
		
		// Move Time, how long it has been moving for
        public float MoveTime 
		{
			get;
			set;
		}
		
		// Move Direction, 1 or -1
        public int MoveDirection
		{
			get;
			set;
		}
        
        // For rendering
        private RenderOptimisation mRenderOptimisation = new RenderOptimisation();
        
		public EntityGhost(string filename, int numFrames, float animSpeed)
		{
			// Create the sprite and idle animation
			Sprite = Game_TextureLibrary.TiledSpriteFromFile(filename, numFrames, 1);
			IdleAnimation = new AnimationAction(Sprite, 0, numFrames, animSpeed, true);
			
			// Set the collision bounds
			CollisionBounds = GameEntity.GetCollisionBounds(Sprite);
			
			// Set the collision data
			CollisionDatas.Add(new PhysicsCollider.CollisionEntry() {
				                    type = PhysicsCollider.CollisionEntityType.Enemy,
				                    owner = this,
				                    collider = Sprite,
				                    center = () => { return GameEntity.GetCollisionCenter(Sprite); }, 
				                    radius = () => { return CollisionBounds.Center.X; },
				                    bounds = CollisionBounds
				});
			
			// Friction to works nicely with delta time
			GroundFriction = new Vector2(0.5f);
            // Air friction applies because the ghost is nearly always airborne.
            AirFriction = new Vector2(0.98f);
			
			// Default health
			Health = 5.0f;
			
			// Play idle anim
			Sprite.RunAction(IdleAnimation);
		}
        
        public override void OnExit()
        {
            // Stop the animation
            Sprite.StopAllActions();
            IdleAnimation = null;
            
            // Call base
            base.OnExit();
        }

        public override void Tick(float dt)
		{
            // Determine if sprite on screen
            mRenderOptimisation.Update(this, Sprite, CollisionBounds + Position);
            
			// Add gravity
			Velocity += Vector2.UnitY * 0.45f;
			
            // Gravity is added before base.Tick so the physics step integrates it with this tick's
            // velocity.
            base.Tick(dt);
            
            // Return if invinicible
            if(InvincibleTime > 0.0f)
                return;
            
            // Flip sprite to face the move direction
			if(Velocity.X < 0)
				Sprite.FlipU = true;
			if(Velocity.X > 0)
				Sprite.FlipU = false;
            
            // MoveTime is set but not read here; MoveDelay alone triggers retargeting.
            MoveTime -= dt;
            MoveDelay -= dt;
            
            // The target is chosen per tick and not stored, so a random offset only affects this
            // tick.
            float moveHoverY = HoverArea.Y;
            
            // Stay airborne
            Bounds2 eBounds = new Bounds2() {
                Min = -CollisionBounds.Max * 0.5f + Position, 
                Max = +CollisionBounds.Max * 0.5f + Position,
            };
            
            // If hits a wall, retarget immediately
            if(WorldLayer.Instance.GetCollision(eBounds) != 0) {
                MoveDelay = 0.0f;
                // Offset of up to plus or minus 100 around HoverArea.Y, assuming NextSignedFloat
                // is in -1..1.
                moveHoverY = HoverArea.Y + Game.Instance.Random.NextSignedFloat() * 10.0f * 10.0f;
            }
            
            // Retarget occasionally
            if(FrameCount % 60 == 0 && Game.Instance.Random.Next() % 4 == 0)
            {
                // Passes on roughly one in four of every sixtieth frame.
                moveHoverY = HoverArea.Y + Game.Instance.Random.NextSignedFloat() * 10.0f * 10.0f;
            }
            
            // Lerp horizontal movement so that it gradually turns around
            float lerpHorSpeed = FMath.Lerp(Velocity.X, MoveDirection * GHOST_SPEED_X_SCALAR, 0.015f);
            
            float moveVerSpeed = Velocity.Y;
            
            // Determine up/down movement
            if(Position.Y > moveHoverY)
                moveVerSpeed += -GHOST_MOVE_DOWN_SPEED;
			// For moveHoverY = 200, above 200 pushes down by 0.075 and below 140 pushes up by 0.2.
			if(Position.Y < moveHoverY - GHOST_HOVER_Y_RANGE)
				moveVerSpeed += +GHOST_MOVE_UP_SPEED;
                     
            // Add a little bit of sine wave movement
            moveVerSpeed += GHOST_SPEED_Y_SCALAR * FMath.Sin(FrameCount * 0.0150f) * FMath.Sin(FrameCount * 0.04f);
            
            // Overwrites the physics result; only the X part carries over through the lerp.
            Velocity = new Vector2(lerpHorSpeed, moveVerSpeed);
            
            // Find new move direction
            if(MoveDelay <= 0.0f)
            {
                Vector2 deltaPos = HoverArea - Position;
                
                // Sign is 0 when level with HoverArea, so the target speed is zero until the next
                // retarget.
                MoveDirection = FMath.Sign(deltaPos.X);
                // Waits 1.75 to 3.0 seconds, assuming NextFloat is in 0..1.
                MoveTime = 1.75f + Game.Instance.Random.NextFloat() * 1.25f;
                MoveDelay = MoveTime;
            }
		}
	}
}
