using Sce.PlayStation.Core;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

using static LifeOfPixel.Support;

namespace LifeOfPixel
{
    /// <summary>
    /// Ground walker that, once it has seen the player, turns to follow them, limited by a cooldown
    /// between turns.
    /// </summary>
    public class EntityBob : PhysicsGameEntity
    {
        // Player touch damage
        public const float BOB_PLAYER_TOUCH_DAMAGE = 0.2f;
        public const float BOB_MOVE_SPEED = 0.75f;
        
        // Min time till can turn back
        public const float BOB_MIN_TURN_TIME = 2.0f;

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
        
		public EntityBob(string filename, int numFrames, float animSpeed)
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
				// Falls back to its own position so the sign is 0 when there is no player.
				Vector2 playerPos = Position;
				if(Game.Instance.Player != null)
				 	playerPos = Game.Instance.Player.LocalToWorld(Vector2.Zero);
				                
				Vector2 deltaPos = playerPos - LocalToWorld(Vector2.Zero);
				MoveDirection = FMath.Sign(deltaPos.X);
			}
			
			// Do not move if not on the ground
			if(AirborneTime > 0.0f && mAttachedToEntity == null)
				return;
			
			// Determine if has been seen by the player
			if(Game.Instance.Player != null && Game.Instance.Player.CanBeSeenFrom(Position))
			{
				// Once set it stays true, so the bob keeps following even after losing sight.
				HasSeenPlayer = true;
			}
			
            // Move in a direction towards the player if they have been seen
			if(HasSeenPlayer)
			{	
				// Get the relative position of the player
				Vector2 playerPos = Position;
				if(Game.Instance.Player != null)
				 	playerPos = Game.Instance.Player.LocalToWorld(Vector2.Zero);
				                
				// Compared in world space, so this works when the bob is attached to a moving
				// entity.
				Vector2 deltaPos = playerPos - LocalToWorld(Vector2.Zero);
				
				// Any change to movement? Reset cooldown
				if(FMath.Sign(deltaPos.X) != MoveDirection && MoveTime < 0.0f)
				{
					// A turn toward the player happens only after MoveTime drops below zero, so it
					// can reverse at most once every 2 seconds.
					MoveDirection = FMath.Sign(deltaPos.X);	
					MoveTime = BOB_MIN_TURN_TIME;
				}
			}
			
			// Update the velocity correctly
            Velocity = new Vector2(MoveDirection * BOB_MOVE_SPEED, 0.0f);
            
            // On an edge, but can move in directions 
            if(DetectEdgeCollision(FMath.Sign(Velocity.X) * CollisionBounds.Max.X))
            {
                Velocity.X = 0.0f;
                MoveDirection = -MoveDirection;
                // The cooldown also stops it from turning straight back toward the player and off
                // the same ledge.
                MoveTime = BOB_MIN_TURN_TIME;
            }

            // Flip sprite to face the move direction
			if(Velocity.X < 0)
				Sprite.FlipU = true;
			if(Velocity.X > 0)
				Sprite.FlipU = false;
		}
	}
}
