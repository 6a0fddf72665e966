using Sce.PlayStation.Core;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

using static LifeOfPixel.Support;

namespace LifeOfPixel
{
    /// <summary>
    /// Ground walker that patrols at a faster speed, turning at walls and ledges.
    /// </summary>
    public class EntityMud : PhysicsGameEntity
    {
        // Player touch damage
        public const float MUD_PLAYER_TOUCH_DAMAGE = 0.2f;
        
        // Move speed
        public const float MUD_MOVE_SPEED = 1.4f;
        
        // Min time till can turn back
        public const float MUD_MIN_TURN_TIME = 2.0f;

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
        
        // Collision with a wall
        public override void OnWallCollision()
        {
            // Simply flip its direction when hit a wall
            MoveDirection = -MoveDirection;
        }
        
        // For rendering
        private RenderOptimisation mRenderOptimisation = new RenderOptimisation();
        
		public EntityMud(string filename, int numFrames, float animSpeed)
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
			HasSeenPlayer = true;
			// Zero marks the direction as unchosen so the first Tick faces it toward the player.
			MoveDirection = 0;
			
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
			
			// Update timers
            MoveTime -= dt;
            
            // Chosen initial facing direction
			if(MoveDirection == 0)
			{
				// Falls back to its own position so the sign is 0 without a player.
				Vector2 playerPos = Position;
				if(Game.Instance.Player != null)
				 	playerPos = Game.Instance.Player.LocalToWorld(Vector2.Zero);
				                
				Vector2 deltaPos = playerPos - LocalToWorld(Vector2.Zero);
				// Stays 0 if the player is directly above or below, and the check repeats on the
				// next tick.
				MoveDirection = FMath.Sign(deltaPos.X);
			}
			
			// Do not move if not on the ground
			if(AirborneTime > 0.0f && mAttachedToEntity == null)
				return;
			
			// Determine if has been seen by the player
			if(HasSeenPlayer || (Game.Instance.Player != null && Game.Instance.Player.CanBeSeenFrom(Position)))
			{
				// HasSeenPlayer starts true here, so it patrols without needing a sighting.
				HasSeenPlayer = true;
				
	            // Update the velocity 
	            Velocity = new Vector2(MoveDirection * MUD_MOVE_SPEED, 0.0f);
	            
	            // The probe uses the edge in the move direction, scaled by the bounds' half width.
	            if(DetectEdgeCollision(FMath.Sign(Velocity.X) * CollisionBounds.Max.X))
	            {
                    // Zeroing X also stops the sprite from flipping this tick.
                    Velocity.X = 0.0f;
	                MoveDirection = -MoveDirection;
	            }

                // Flip sprite to face the move direction
				if(Velocity.X < 0)
					Sprite.FlipU = true;
				if(Velocity.X > 0)
					Sprite.FlipU = false;
			}
		}
	}
}
