/*
 * Gives game entities simple platformer physics against the world's floor and ceiling height
 * queries. On each Tick, when enabled, it first resolves overlap with the surface opposite
 * gravity. It then applies gravity and velocity, damps velocity with ground or air friction, steps
 * back out of walls, clamps onto the ground and tracks airborne time to fire OnLanded. The sign of
 * GravityForce sets the gravity direction, and the position helpers pick the floor or ceiling side
 * from it. Entities are in the static list between OnEnter and OnExit, and subclasses react
 * through the three virtual collision hooks.
 */
using System;
using Sce.PlayStation.Core;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using System.Collections.Generic;

namespace LifeOfPixel
{
	public class PhysicsGameEntity : GameEntity
	{
		protected bool m_collisionEnabled = true;

		//velocity
		public Vector2 Velocity = Vector2.Zero;
		
		//air friction
		public Vector2 AirFriction = Vector2.One;
		
		public Vector2 GroundFriction = Vector2.One;
		
		/// <summary>
		/// Time since the entity last touched ground; above zero means airborne. It starts above
		/// zero, so the first landing fires OnLanded.
		/// </summary>
		public float AirborneTime = 0.15f;
		
		/// <summary>
		/// Added to Velocity.Y each tick while not attached; a positive value means anti-gravity.
		/// </summary>
		public float GravityForce = -0.45f;
		
		/// <summary>
		/// Offsets relative to Position: Center.X is added to reach the entity's horizontal middle,
		/// and Max.Y to reach its top.
		/// </summary>
		public Bounds2 CollisionBounds = Bounds2.Zero;
		
		/// <summary>
		/// Distance from the ground within which the entity still counts as landed.
		/// </summary>
		public static float EntityAttachRange = 2.0f;
		
		//flag
		public bool mPhysicsEnabled = true;		
		
		/// <summary>
		/// Fraction of Center.X used to probe the ground left and right of the middle; with
		/// Center.X 10, the probes sit at -6 and +6.
		/// </summary>
		public const float ENTITY_EDGE_LENIENCE = 0.6f;
		
		public static List<PhysicsGameEntity> mPhysicsEntityList = new List<PhysicsGameEntity>();
		
		public PhysicsGameEntity ()
			: base()
		{
		}
		
		/// <summary>
		/// While set, gravity is not applied and AirborneTime does not grow; under normal gravity
		/// the entity also counts as landed.
		/// </summary>
		public GameEntity mAttachedToEntity = null;
		
		public override void OnEnter()
		{
			mPhysicsEntityList.Add(this);
			
			base.OnEnter();
		}		
		
		public override void OnExit()
		{
			mPhysicsEntityList.Remove(this);
			mAttachedToEntity = null;
			base.OnExit();
		}		
		
		public bool Collidable
		{
			get { return m_collisionEnabled; }	
		}
		
		public bool IsAntiGravity()
		{
			return GravityForce > 0.0f;
		}		
		
		public virtual void FlipGravity()
		{
			GravityForce *= -1.0f;
		}
		
		public Vector2 GetBasePosition()
		{
			return GetBasePosition(Position);
		}
		/// <summary>
		/// The side that rests on the ground: bottom middle under normal gravity, top middle under
		/// anti-gravity.
		/// </summary>
		public Vector2 GetBasePosition(Vector2 pos)
		{
			if(!IsAntiGravity())
			{
				return GetLowerPosition(pos);
			}
			
			return GetUpperPosition(pos);
		}
		
		public Vector2 GetUpperPosition()
		{
			return GetUpperPosition(Position);
		}		
		
		public Vector2 GetLowerPosition()
		{
			return GetLowerPosition(Position);
		}
		
		public Vector2 GetUpperPosition(Vector2 pos)
		{
			return new Vector2(pos.X + CollisionBounds.Center.X, pos.Y + CollisionBounds.Max.Y);
		}		
		
		public Vector2 GetLowerPosition(Vector2 pos)
		{
			return new Vector2(pos.X + CollisionBounds.Center.X, pos.Y);
		}
		
		
		public float GetGroundHeight(Vector2 pos)
		{
			if(!IsAntiGravity())
			{
				return WorldLayer.Instance.GetFloorHeight(pos);
			}
			
			return WorldLayer.Instance.GetCeilingHeight(pos);
		}
		
		public float GetGroundHeightPureHD(Vector2 pos)
		{
			if(!IsAntiGravity())
			{
				return WorldLayer.Instance.GetFloorHeightPureHD(pos);
			}
			
			return WorldLayer.Instance.GetCeilingHeightPureHD(pos);
		}
		
		/// <summary>
		/// Samples the surface at both probe points and keeps the supporting one: the higher floor
		/// (floors 20 and 32 give 32) or the lower ceiling under anti-gravity.
		/// </summary>
		public float GetAdjustedGroundHeight(Vector2 pos, bool dblog = false)
		{
			var lpos = pos - new Vector2(CollisionBounds.Center.X * ENTITY_EDGE_LENIENCE, 0.0f);
			var rpos = pos + new Vector2(CollisionBounds.Center.X * ENTITY_EDGE_LENIENCE, 0.0f);
			
			if(IsAntiGravity())	
			{
				var gh = GetGroundHeightPureHD(lpos);
				var gh2 = GetGroundHeightPureHD(rpos);
				
				return gh2 > gh ? gh : gh2;
			}
			
			var gh3 = GetGroundHeightPureHD(lpos);
			var gh4 = GetGroundHeightPureHD(rpos);	
			
			if(dblog)
			{
				System.Console.Write("ghop {0} {1} \n", gh3, gh4);
			}		
			
			return gh3 > gh4 ? gh3 : gh4;
		}
		
		public override void Tick (float dt)
		{
			//update position, velocity, gravity, etc
			if(mPhysicsEnabled)
			{
				var preV = Position;
				
				var db = false;
				
				//check floor collision against new pos
				//ensure converted to track pos
				if(IsAntiGravity())	
				{
					var lowerPos = GetLowerPosition();
					
					// ensure no edge artifact
					var basePosA = lowerPos - new Vector2(CollisionBounds.Center.X * ENTITY_EDGE_LENIENCE, 0.0f);
					var basePosB = lowerPos + new Vector2(CollisionBounds.Center.X * ENTITY_EDGE_LENIENCE, 0.0f);
					var heightA = WorldLayer.Instance.GetFloorHeightPureHD(basePosA);
					var heightB = WorldLayer.Instance.GetFloorHeightPureHD(basePosB);	
					
					if(lowerPos.Y < heightA)	
					{
						Velocity.Y = 0.0f;	
						// ClampToCeiling clamps against the opposite surface by flipping gravity
						// around a ClampToFloor call.
						ClampToCeiling(heightA);
					}	
					else if(lowerPos.Y < heightB)	
					{
						Velocity.Y = 0.0f;	
						ClampToCeiling(heightB);
					}
				}
				else
				{					
					var upperPos = GetUpperPosition();
					
					// ensure no edge artifact
					var basePosA = upperPos - new Vector2(CollisionBounds.Center.X * ENTITY_EDGE_LENIENCE, 0.0f);
					var basePosB = upperPos + new Vector2(CollisionBounds.Center.X * ENTITY_EDGE_LENIENCE, 0.0f);
					var heightA = WorldLayer.Instance.GetCeilingHeightPureHD(basePosA);
					var heightB = WorldLayer.Instance.GetCeilingHeightPureHD(basePosB);	
					
					if(upperPos.Y > heightA)	
					{
						Velocity.Y = 0.0f;	
						ClampToCeiling(heightA);
					}	
					else if(upperPos.Y > heightB)	
					{
						Velocity.Y = 0.0f;	
						ClampToCeiling(heightB);
					}					
				}
				
				
				// Kept so that after a wall hit the ground can be re-read at the x position from
				// before the move.
				var preMovePos = Position;
				
				if(mAttachedToEntity == null)
				{
					// Motion is per tick: dt is not used for it, only for AirborneTime. Gravity is
					// added before moving, so this tick's move includes it.
					Velocity += Vector2.UnitY * GravityForce;
				}
				
				Position += Velocity;
				
				
				
				
				
				// Friction is applied after the move, so it only affects the next tick.
				if(AirborneTime <= 0.0f)
				{
					Velocity *= GroundFriction;
				}
				else
				{
					Velocity *= AirFriction;
				}
				
				
				
				
				
				var basePos = GetAdjustedGroundHeight(GetBasePosition(), db);
				
				if(db)
				{
					if(((GetBasePosition().Y) - basePos) > 100)
					{
						GetAdjustedGroundHeight(GetBasePosition(), db);
						
						System.Console.Write("gh {0} {1} {2} \n", GetBasePosition().Y, basePos, preV.Y);
					}
				}
				
				// The wall code is read once, after the move. The loop then steps back one unit at
				// a time against Velocity.X while still blocked (code 2), for at most
				// |Velocity.X|+1 steps; Velocity.X 3.5 allows five steps.
				var wallDetect = DetectWallCollision();
				var wallCount = FMath.Abs(Velocity.X);
				wallCount += 1;
				while((DetectWallCollision() == 2) && (Math.Abs(Velocity.X) > 0.0f) && wallCount > 0)
				{
					if(Velocity.X > 0)
					{
						var t = Position;
						t.X--;
						
						Position = t;
					}
					else
					{
						var t = Position;
						t.X++;
						
						Position = t;						
					}
					
					wallCount--;
				}
				// Code 1 marks a raised surface ahead and code 2 a blocking wall. Either way the
				// ground is re-read at the pre-move x, but only code 2 stops horizontal motion.
				if(wallDetect != 0)
				{
					basePos = GetAdjustedGroundHeight(GetBasePosition(preMovePos));
					if(db)
					{
						System.Console.Write("gh2 {0} \n", basePos);
					}
					
					OnWallCollision();
					
					if(wallDetect == 2)
					{
						Velocity.X = 0.0f;						
					}
				}
				
				ClampToFloor(basePos);
				
				// Tiny velocities are zeroed so friction does not leave them decaying forever.
				if(Math.Abs(Velocity.X) < 0.0001f)
				{
					Velocity = new Vector2(0.0f, Velocity.Y);
				}				
				
				if(Math.Abs(Velocity.Y) < 0.0001f)
				{
					Velocity = new Vector2(Velocity.X, 0.0f);
				}
				
				
				// On landing, AirborneTime is cleared and any velocity toward the ground is
				// dropped, keeping only motion away from it.
				if(IsAntiGravity())
				{
					if(GetBasePosition().Y >= (basePos - EntityAttachRange))
					{
						if(AirborneTime > 0.0f)
						{
							OnLanded();
						}
						
						AirborneTime = 0.0f;
						Velocity = new Vector2(Velocity.X, FMath.Min(Velocity.Y, 0.0f));					
					}
					else
					{
						if(mAttachedToEntity == null)
						{
							AirborneTime += dt;
						}
					}
				}
				else
				{
					if((Position.Y <= (basePos + EntityAttachRange)) || (mAttachedToEntity != null))
					{
						if(AirborneTime > 0.0f)
						{
							OnLanded();
						}
						
						AirborneTime = 0.0f;
						Velocity = new Vector2(Velocity.X, FMath.Max(Velocity.Y, 0.0f));
					}
					else
					{
						if(mAttachedToEntity == null)
						{
							AirborneTime += dt;
						}
					}		
				}				
			}
			
			// Runs even while physics is disabled.
			base.Tick(dt);
			
			GetTransform();
		}			
		
		/// <summary>
		/// Probes the leading edge in the direction of Velocity.X, with x truncated to an integer.
		/// It returns 2 outside the world's x bounds or when the surface there is over half the
		/// body height past the base (floor 20, Max.Y 16, base Y 10: 20-8=12&gt;10 gives 2). It
		/// returns 1 if a sample one body height further in finds a higher floor (or lower
		/// ceiling), and 0 otherwise.
		/// </summary>
		public int DetectWallCollision()
		{
			Vector2 worldPos = GetBasePosition();
			
			if(FMath.Sign(Velocity.X) < 0)
			{
				worldPos.X = worldPos.X - CollisionBounds.Center.X;
			}
			else if(FMath.Sign(Velocity.X) > 0)
			{
				worldPos.X = worldPos.X + CollisionBounds.Center.X;
			}
			
			float worldMinX = 0.0f;
			float worldMaxX = 0.0f;
			
			worldPos.X = (int)worldPos.X;
			
			WorldLayer.Instance.GetWorldXBounds(ref worldMinX, ref worldMaxX);
			
			if(worldPos.X < worldMinX || worldPos.X > worldMaxX)
			{
				return 2;
			}			
			
			if(IsAntiGravity())
			{
				//upper detect
				float higher = WorldLayer.Instance.GetCeilingHeight(worldPos);
				
				if(higher + CollisionBounds.Max.Y * 0.5f < worldPos.Y)
				{
					return 2;
				}
				
				worldPos.Y = worldPos.Y - CollisionBounds.Max.Y;
				
				float lower = WorldLayer.Instance.GetCeilingHeight(worldPos);	
				
				if(lower < higher)
				{
					return 1;
				}
			}
			else
			{
				float lower = WorldLayer.Instance.GetFloorHeight(worldPos);	
				
				if(lower - CollisionBounds.Max.Y * 0.5f > worldPos.Y)
				{
					return 2;
				}				
				
				worldPos.Y = worldPos.Y + CollisionBounds.Max.Y;
				
				float higher = WorldLayer.Instance.GetFloorHeight(worldPos);	
				
				if(higher > lower)
				{
					return 1;
				}
			}
			
			return 0;
		}
		
		/// <summary>
		/// True when the floor heights here and distanceX ahead differ by more than 16; it always
		/// reads floors, whatever the gravity.
		/// </summary>
		public bool DetectEdgeCollision(float distanceX)
		{
			float lY = WorldLayer.Instance.GetFloorHeight(GetBasePosition(Position));
			float rY = WorldLayer.Instance.GetFloorHeight(GetBasePosition(Position + new Vector2(distanceX, 0.0f)));
			
			if(FMath.Abs(lY - rY) > 16)
			{
				return true;
			}
			
			return false;
		}		
		
		
		/// <summary>
		/// Gravity ends unchanged, but an override of FlipGravity runs twice.
		/// </summary>
		public void ClampToCeiling(float floorHeight)
		{
			FlipGravity();
			ClampToFloor(floorHeight);
			FlipGravity();
		}
		
		/// <summary>
		/// Under normal gravity, Y is raised to at least floorHeight. Under anti-gravity, the top
		/// is lowered to at most the given height and converted back by subtracting Max.Y. X is
		/// clamped so the middle stays inside the world bounds. OnFloorCollision fires whenever
		/// either coordinate changed.
		/// </summary>
		public void ClampToFloor(float floorHeight)
		{
			float newPosY;
			
			if(IsAntiGravity())	
			{
				newPosY = FMath.Min(GetBasePosition(Position).Y, floorHeight);
				newPosY -= CollisionBounds.Max.Y;
			}
			else
			{
				newPosY = FMath.Max(Position.Y, floorHeight);
			}
			
			var preV = Position;
			
			float worldMinX = 0.0f;
			float worldMaxX = 0.0f;
			WorldLayer.Instance.GetWorldXBounds(ref worldMinX, ref worldMaxX);
			
			Position = new Vector2(FMath.Clamp(Position.X, worldMinX - CollisionBounds.Center.X, worldMaxX - CollisionBounds.Center.X), newPosY);
			
			Position = new Vector2(Position.X, newPosY);
			
			if(Position != preV)
			{
				OnFloorCollision();
			}
		}

		public virtual void OnWallCollision()
		{
		}
		
		public virtual void OnFloorCollision()
		{
		}
		
		public virtual void OnLanded()
		{
		}

	}

}
