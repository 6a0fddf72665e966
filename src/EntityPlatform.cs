using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;

using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

namespace LifeOfPixel
{
	public class EntityPlatform : GameEntity
	{
		public Support.SpriteD Sprite{ get; set;}
		private Bounds2 CollisionBounds;
		public Vector2 mMovement;
		public Vector2 mMovementStart;
		public float mSpeed;
		public float mEntityTime;
		private int m_id;
		private static int m_sid=0;

		
		public Support.AnimationAction IdleAnimation{ get; set;}
		public Support.AnimationAction DestroyAnimation{ get; set;}
		public float mDestroyTime;
		public bool mDestructible;
		public float mTimeToDestroyPlatform;

		//we include the concept of an entityspritelist that will reduce / optimize the rendering
		private static Support.EntitySpriteListD mEntitySpriteList = new Support.EntitySpriteListD();
		//see render optimisation code
		private Support.RenderOptimisation mRenderOptimisation = new Support.RenderOptimisation();


		public EntityPlatform(Vector2 startPosition, string filename, int numFrames, float animSpeed)
		{
			m_id = m_sid;
			++m_sid;
			
			this.Position = startPosition;

			//once added to sprite list they cannot be removed , use update instead, the update function
			Sprite = mEntitySpriteList.Init( startPosition, filename, numFrames, Game.Instance.ActorsL2AddQueue );
			IdleAnimation = new Support.AnimationAction( Sprite, 0, 1, animSpeed, true);
			DestroyAnimation = new Support.AnimationAction( Sprite, 0, numFrames, animSpeed, false);
			CollisionBounds = GetCollisionBounds(Sprite);	
			
			Sprite.RunAction(IdleAnimation);
			mEntityTime = 0.0f;
			mDestroyTime = -1.0f;
			// The destroy delay is the same as animSpeed.
			mTimeToDestroyPlatform = animSpeed;
			mDestructible = false;
		}

		public override void OnExit()
		{		
			//make sure we don't have any actions that reference this entity
			Sprite.StopAllActions();

			IdleAnimation = null;
			DestroyAnimation = null;
	
			Sprite.DeInit();
			
			//remove the collision info
			Bounds2 collideBounds = this.CollisionBounds + this.Position;
			WorldLayer.Instance.RemoveCollision(collideBounds);

			base.OnExit();
		}
		
		public override void Tick(float dt)
		{
			//update the rendering
			Sprite.UpdateESL(this.mRenderOptimisation, CollisionBounds + Position);
		
			//also calls physics tick
			base.Tick(dt);

			//remove existing collision info, because we will update it elsewhere
			Bounds2 platformBounds = this.CollisionBounds + this.Position;
			// The old collision box is removed before moving, so the world grid never holds a
			// stale box for this platform.
			WorldLayer.Instance.RemoveCollision(platformBounds);

			//get amount we want to travel
			float newMove = mEntityTime * FMath.PI * mSpeed;
			float sinm = FMath.Sin(newMove);
			Vector2 newPos = mMovementStart + (mMovement * sinm);
			
			//use this to collide with other physics entities
			Vector2 movedThisFrame = newPos - Position;

			Position = newPos;
			Sprite.Position = newPos; 	//because the renderer is not attached to this object the render update below won't work! do manual update here 
			
			//now update the collision bounds
			platformBounds = this.CollisionBounds + this.Position;
			WorldLayer.Instance.AddCollision(platformBounds);

			foreach( PhysicsGameEntity entity in PhysicsGameEntity.mPhysicsEntityList ) 
			{
				//don't bother if collidable is off
				if(entity.Collidable == true)
				{

				
				//keep the parent up to date!

				if( entity.mAttachedToEntity == this)
				{
					// Riders are first snapped to the platform's new surface (its bottom under
					// anti-gravity, its top otherwise), then moved by the platform's displacement.
					if(entity.IsAntiGravity())
						entity.ClampToFloor(this.Position.Y);
					else
						entity.ClampToFloor(this.Position.Y + this.CollisionBounds.Max.Y);

					MoveEntity( entity, movedThisFrame);
				}


				// Attachment is only considered while the entity is moving toward the platform
				// surface or standing still relative to gravity. Moving away detaches it.
				if( (entity.Velocity.Y <= 0.0f && !entity.IsAntiGravity()) ||
				    (entity.Velocity.Y >= 0.0f && entity.IsAntiGravity()) )
				{
					//work out the position of the entity inside this one
					Vector2 entityPosInside = entity.GetBasePosition();
					entityPosInside.Y += entity.IsAntiGravity() ? PhysicsGameEntity.EntityAttachRange : -PhysicsGameEntity.EntityAttachRange;
					
					//E/attackrange                            _
					//E   entityX is > platformX-scaleToChar  (o_ 
					//   entityE is > platformX               //|
					//    E  entityX is < platformX+scaleToChar //\
					//     E                                      _
					//                                          (o

					Bounds2 collideWithBounds = GetCollideWithBounds(CollisionBounds, this.Position);

					Vector2 min=collideWithBounds.Min;
					Vector2 max = collideWithBounds.Max;
				
					Vector2 entitySize = entity.CollisionBounds.Size;

					// The horizontal test range is widened by half the entity's width on each
					// side, so an entity overhanging the edge still counts.
					min.X -= entitySize.X*0.5f;
					max.X += entitySize.X*0.5f;
					
					collideWithBounds = new Bounds2(min,max);

					if(collideWithBounds.IsInside(entityPosInside))
					{
						
						//work out the attach to box here
						Vector2 left = entityPosInside - new Vector2(entity.CollisionBounds.Center.X*PhysicsGameEntity.ENTITY_EDGE_LENIENCE, 0.0f);
						Vector2 right = entityPosInside + new Vector2(entity.CollisionBounds.Center.X*PhysicsGameEntity.ENTITY_EDGE_LENIENCE, 0.0f);
						
						Bounds2 attachBounds = GetAttachToBounds(CollisionBounds, this.Position, entity.IsAntiGravity());
							
						bool leftInside = attachBounds.IsInside(left);
						bool rightInside = attachBounds.IsInside(right);

						//our input has fallen below					
						if( (leftInside || rightInside)&&
						    (entity.mAttachedToEntity != this))
						{
							if(entity.GetType() == typeof(EntityPlayer))
							{
								//set destruct active
								
								if(mDestructible && mDestroyTime < 0.0f)
								{
									Sprite.StopAction(IdleAnimation);
									Sprite.RunAction(DestroyAnimation);
									
									mDestroyTime = mEntityTime + mTimeToDestroyPlatform;
								}
							}
							
							entity.AirborneTime = 0.0f;
							
							entity.mAttachedToEntity = this;
							if(entity.IsAntiGravity()){
								entity.ClampToFloor(this.Position.Y);
								// Velocity into the platform is cleared. Velocity moving away from
								// it is kept.
								entity.Velocity = new Vector2(entity.Velocity.X, FMath.Min(entity.Velocity.Y, 0.0f) );
							}
							else{
								entity.ClampToFloor(this.Position.Y + this.CollisionBounds.Max.Y);
								entity.Velocity = new Vector2(entity.Velocity.X, FMath.Max(entity.Velocity.Y, 0.0f) );
							}
						}
					}
					else
					{
						if(entity.mAttachedToEntity == this)
						{
							entity.mAttachedToEntity = null;
						}
					}
				}
				else
				{
					if(entity.mAttachedToEntity == this)
					{
						entity.mAttachedToEntity = null;
					}
				}
				}
			}
			
			mEntityTime +=dt;
			
			// The platform dies after the countdown started when the player landed.
			if(mDestroyTime>0.0f && mEntityTime> mDestroyTime)
			{
				this.Die(null, 0.0f);
			}
		}
		
		public void MoveEntity(PhysicsGameEntity entity, Vector2 movedThisFrame )
		{
			Vector2 oldPos = entity.Position;
			Vector2 oldVelocity = entity.Velocity;
			
			// Velocity is set to the frame's displacement only for the wall check. Then it is
			// restored, so the platform's push does not add to the entity's own velocity.
			entity.Position += movedThisFrame;
			entity.Velocity = movedThisFrame;
			
			// If the push would put the rider into a wall, the position is reverted, so the rider
			// stays in place instead of being pushed through.
			if(entity.DetectWallCollision() != 0)
			{
				//player ran into a wall, undo the platform collision
				entity.Position = oldPos;
			}

			//revert velocity because its not right
			entity.Velocity = oldVelocity;
		}
		
		public Bounds2 GetCollideWithBounds(Bounds2 bounds, Vector2 pos)
		{
			Bounds2 collideBounds = bounds;

			collideBounds += pos;

			return collideBounds;
		}

		public Bounds2 GetAttachToBounds(Bounds2 bounds, Vector2 pos, bool isAntiGrav)
		{
			Bounds2 collideBounds = bounds;
			
			// Only the surface half of the box counts for attaching: the lower half under
			// anti-gravity, the upper half otherwise.
			if(isAntiGrav)
				collideBounds.Max.Y*=0.5f;
			else
				collideBounds.Min.Y = collideBounds.Max.Y*0.5f;
				
			collideBounds += pos;

			return collideBounds;
		}
		
		
		/// <summary>
		/// Every rider is detached before dying, so no entity keeps a reference to a removed
		/// platform.
		/// </summary>
		public override void Die(Vector2 ?source, float damage)
		{
			//make all the objects that are mounted on this entity slide off!
			//check every entity!
			foreach( PhysicsGameEntity entity in PhysicsGameEntity.mPhysicsEntityList ) 
			{
				//keep the parent up to date!
				if( entity.mAttachedToEntity == this)
				{
					entity.mAttachedToEntity = null;
				}
			}
			base.Die(source,damage);
		}
	}


}
