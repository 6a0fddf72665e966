using System;
using Sce.PlayStation.Core;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

using static LifeOfPixel.Support;

namespace LifeOfPixel
{
    /// <summary>
    /// Ground enemy that alternates a 2 second walk with a stationary burst of 3 shots aimed at the
    /// player.
    /// </summary>
    public class EntityGunWalker : PhysicsGameEntity
    {
        // Player touch damage
        public const float GUN_WALKER_PLAYER_TOUCH_DAMAGE = 0.2f;
        
        /// <summary>
        /// Shot speed per tick along the unit direction to the player.
        /// </summary>
        public const float GUN_WALKER_FIRING_VELOCITY = 4.5f;
        public const int GUN_WALKER_NUM_SHOTS_PER_ROUND = 3;
        /// <summary>
        /// At most three shots per burst, a third of a second apart, so a full burst takes about
        /// one second.
        /// </summary>
        public const float GUN_WALKER_TIME_BETWEEN_SHOTS = 0.333f;
        public const float GUN_WALKER_TIME_SPENT_MOVING = 2.0f;
        public const float GUN_WALKER_MOVE_SPEED = 1.15f;
		
		// Num shots remaining
        public int mShotCount;
        
        // Time til the next shot            
        public float mNextShotTime;
        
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
		
		// Has seen the player before?
        public bool HasSeenPlayer
		{
			get;
			set;
		}
        
        // For rendering
        private RenderOptimisation mRenderOptimisation = new RenderOptimisation();
        
		public EntityGunWalker(string filename, int numFrames, float animSpeed)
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
			
			// Default health
			Health = 5.0f;
			
			// Set up the movement
			HasSeenPlayer = false;
			
			// Set up shots
			mShotCount = 0;
			// Both start at zero, so the first Tick where MoveTime is below zero reloads and
			// starts a walk instead of firing.
			mNextShotTime = 0.0f;
            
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
            
            // Sort out movement
			base.Tick(dt);
            
            // Flip sprite to face the move direction
			if(Velocity.X < 0)
				Sprite.FlipU = true;
			if(Velocity.X > 0)
				Sprite.FlipU = false;
			
			// Do not move if not on the ground
			if(AirborneTime > 0.0f && mAttachedToEntity == null)
				return;
			
			// Update timers
            MoveTime -= dt;
            // Timers only count down on the ground, so a falling walker pauses its walk and shot
            // cycle.
            MoveDelay -= dt;
            // Shot time keeps counting down while walking, so the first shot of a burst fires as
            // soon as firing starts.
            mNextShotTime -= dt;
            
            // While walking
            if(MoveTime > 0.0f && MoveTime < GUN_WALKER_TIME_SPENT_MOVING)
            {
                // Move in a direction
	            Velocity = new Vector2(MoveDirection * GUN_WALKER_MOVE_SPEED, 0.0f);
	            
                // On an edge, but can move in directions 
	            if(DetectEdgeCollision(FMath.Sign(Velocity.X) * CollisionBounds.Max.X))
	            {
	                Velocity.X = 0.0f;
	                MoveDirection = -MoveDirection;
	                // Returning skips the else branches, but MoveTime keeps running, so the walk
	                // still ends on time.
	                return;
	            }
            }
            // Let shots off?
            else if(MoveTime < 0.0f)
            {
                // Has been seen by the player?
                if(mShotCount > 0 && (HasSeenPlayer || (Game.Instance.Player != null && Game.Instance.Player.CanBeSeenFrom(Position))))
                {
                    // Once seen, it keeps firing later bursts even without line of sight.
                    HasSeenPlayer = true;

                    // Shoots stationary
                    if(mNextShotTime <= 0.0f)
                    {
                        // Deaf inside Pixel
                        if(Game.Instance.Player.InDeathSequence || Game.Instance.Player.Health <= 0.0f) {
                            // Clears the burst so the next tick falls through to the reload branch
                            // and starts a new walk.
                            mShotCount = 0;
                            mNextShotTime = GUN_WALKER_TIME_BETWEEN_SHOTS;
                            return;
                        }
                            
                        // Get the shot direction
		                Vector2 moveDir = (Game.Instance.Player.Position - Position).Normalize();
		                
                        // Create shot
                        Vector2 shotVelocity = moveDir * GUN_WALKER_FIRING_VELOCITY;
                        // Spawned at the lower position raised by the bounds' center height, about
                        // the walker's middle.
                        Vector2 shotPos = GetLowerPosition() + new Vector2(0.0f, CollisionBounds.Center.Y);
		                
		                // Added through a queue so the actor list is not changed while it is being
		                // ticked.
		                Game.Instance.ActorsL3AddQueue.Add(new EntityShot() {
                            Position = shotPos,
                            Velocity = shotVelocity,
		                });
                        
                        // Use up a shot
                        mShotCount--;
                        mNextShotTime = GUN_WALKER_TIME_BETWEEN_SHOTS;
		                // Facing follows the aim, since velocity is zero while firing.
		                if(moveDir.X < 0)
		                    Sprite.FlipU = true;
		                if(moveDir.X > 0)
		                    Sprite.FlipU = false;
                        
                        // Velocity X is cleared so the walker stays still while the burst lasts.
                        Velocity.X = 0.0f;
                    }
                }
                else
                {
                    // Get the relative position of the player
                    Vector2 playerPos = Position;
                    // Falls back to its own position, so without a player the direction is 0 and
                    // it walks in place.
                    if(Game.Instance.Player != null)
                        playerPos = Game.Instance.Player.LocalToWorld(Vector2.Zero);
                                    
                    Vector2 deltaPos = playerPos - LocalToWorld(Vector2.Zero);
                    
                    MoveDirection = FMath.Sign(deltaPos.X);
                    // Set to exactly the walk limit, one tick's dt puts it inside the walk window
                    // on the next tick.
                    MoveTime = GUN_WALKER_TIME_SPENT_MOVING;
                    // Reached whenever shots run out or the player is not in view, so an unseen
                    // walker keeps pacing toward the player.
                    mShotCount = GUN_WALKER_NUM_SHOTS_PER_ROUND;
                }
            }
		}
	}
}
