/*
 * Drives the player character each frame: Tick picks one of three movement modes (sinking in
 * liquid, climbing a ladder, or normal ground and air control in Update), lets the physics base
 * class integrate, then runs the slide and idle-blink timers. Every animation change goes through
 * SetAnimation, which swaps actions on BodySprite through AnimationTable and starts or stops the
 * blink clock held in mIdleTime. Ladder mode is entered and left through OnLadderEnter and
 * OnLadderExit, which turn physics off and on. Death runs through Die or KillInstantly, which
 * store the source and damage, set InDeathSequence so Tick stops, and queue KillPlayer on a
 * delayed action sequence.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Input;
using GameEngine2D = Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using AnimationAction = LifeOfPixel.Support.AnimationAction;

namespace LifeOfPixel
{
	public class EntityPlayer : PhysicsGameEntity
	{
		public const float MAX_VELOCITY = 20.0f;
		public const float JUMP_SPEED = 15.0f;
		public const float LADDER_CLIMB_SPEED = 3.0f;
		public const float PLAYER_HEALTH = 5.0f;
		
		/// <summary>
		/// Jumping from the ground is allowed while the feet are within this distance of the ground
		/// below (above under anti-gravity), so a press still counts just before landing or just
		/// after walking off a ledge.
		/// </summary>
		public const float MAX_HEIGHT_ABOVE_GROUND_ALLOWED_FOR_JUMPING = 40.0f;

		/// <summary>
		/// Half-extents of the box used by CanBeSeenFrom.
		/// </summary>
		public const float VISIBLE_TO_ENEMIES_Y_RANGE	= 125.0f;
		public const float VISIBLE_TO_ENEMIES_X_RANGE	= 400.0f;
		
		/// <summary>
		/// Seconds, counted down in Tick only while no jump is in progress.
		/// </summary>
		public const float TIME_TO_REGAIN_CONTROL_AFTER_SLIDE = 0.45f;
		
		/// <summary>
		/// Added to Velocity.X per Update, scaled by the stick axis; with the axis at 1 on the
		/// ground, X grows by 1.35 a tick until friction or the ±20 clamp stops it.
		/// </summary>
		public const float GroundResponsiveness = 1.35f;
		public const float AirResponsiveness = 1.25f;
		/// <summary>
		/// Speed below which the player counts as stopped for the walk animation and facing.
		/// </summary>
		public const float IdleAnimationSpeedThreshold = 0.1f;
		
		public static bool INVINCIBLE = false;	// cheating...

        public GameEngine2D.SpriteTile BodySprite { get; set; }
		public Vector2 mStartPosition;
		
		public string CurrentAnimation { get; set; }
        public Dictionary< string, AnimationAction > AnimationTable { get; set; }


		public static Vector2 PLAYER_TOUCH_ENEMY_VELOCITY_PUSH = new Vector2(10, 4);

		public float JumpTime { get; set; }
		private int mNumJumps;
		public EntityLadder mLadder;
		private bool mLadderBreakoffReady = true;
		public bool mInLiquid;
		public float mSlidingTime;
		public bool DoneFirstLanding { get; set; }

		/// <summary>
		/// -1 means the blink clock is off; any value of 0 or more is seconds of idle time, seeded
		/// at random by SetAnimation.
		/// </summary>
		public float mIdleTime = -1;

		public bool InDeathSequence { get; set; }
		/// <summary>
		/// Source and damage saved by Die or KillInstantly for KillPlayer, which runs later from an
		/// action sequence.
		/// </summary>
		private Vector2? mHackSource;
		private float mHackDamage;
		/// <summary>
		/// Ticks left before the next footstep sound while walking on the ground.
		/// </summary>
		public int FootstepDelay { get; set; }

        public EntityPlayer(Vector2 startPosition, string fileName, int numFrames, float animSpeed)
		{
			{
				// The sheet is cut into a 2 by 5 grid, giving frames 0 to 9 that the animation
				// table below indexes.
				BodySprite = Support.Game_TextureLibrary.TiledSpriteFromFile(Path.GetFullPath(fileName), 2, 5);
				AddChild(BodySprite);
				CollisionBounds = GetCollisionBounds(BodySprite);
				// The centre is a lambda, so the collider reads the sprite's current position each
				// time it asks; the radius is the x of the bounds' centre.
				CollisionDatas.Add(new PhysicsCollider.CollisionEntry
                {
					type = PhysicsCollider.CollisionEntityType.EntityPlayer,
					owner = this,
					collider = BodySprite,
					center = () => {return GetCollisionCenter(BodySprite);},
					radius = () => {return CollisionBounds.Center.X;},
					bounds = CollisionBounds
				});
			}
			
            {
                AnimationTable = new Dictionary< string, AnimationAction >();
                // Each entry plays a frame range of the sheet at the given speed; the last
                // argument is true only for Walk.
                AnimationTable.Add("Idle",	new AnimationAction(BodySprite, 8, 9, 0.5f, false));
                AnimationTable.Add("Blink",	new AnimationAction(BodySprite, 9, 10, 1.0f, false));
                AnimationTable.Add("Walk",	new AnimationAction(BodySprite, 6, 8, 0.5f, true));
                AnimationTable.Add("Jump",	new AnimationAction(BodySprite, 4, 6, 0.15f, false));
                AnimationTable.Add("Fall",	new AnimationAction(BodySprite, 2, 4, 0.15f, false));
                AnimationTable.Add("Die",	new AnimationAction(BodySprite, 0, 2, 0.5f, false));
				// CurrentAnimation is still null here, so nothing is stopped and the blink clock
				// gets its first seed.
				SetAnimation("Idle");
			}
			
			Position = startPosition;
			mStartPosition = startPosition;
			
			mNumJumps = 0;

			InDeathSequence = false;
			
			AirFriction = new Vector2(0.7f, 0.98f);
			GroundFriction = new Vector2(0.7f, 0.99f);
			Health = PLAYER_HEALTH;
			
			mLadder = null;
			mInLiquid = false;
			mSlidingTime = 0.0f;
		}
		
		~EntityPlayer()
		{
			mSlidingTime = 0.0f;
		}

		public override void Tick(float dt)
		{
			// Once a death is scheduled, input and physics both stop for the player.
			if (InDeathSequence)
				return;

			// After the level ends, physics still runs but input is ignored.
			if (Game.Instance.FinishedLevel)
			{
				base.Tick(dt);
				return;
			}
			
			// In liquid, gravity is off and the player sinks 0.2 units a tick; touching the floor
			// there kills the player through OnFloorCollision.
			if (mInLiquid)
			{
				GravityForce = 0.0f;
				Position = new Vector2(Position.X, Position.Y - 0.2f);
			}
			else if (mLadder != null)
			{
				UpdateOnLadder();
			}
			else
			{
				Update();
			}
			
			base.Tick (dt);
			
			// The slide timer only runs down while no jump is in progress; when it expires,
			// control returns and Idle is shown.
			if ((mSlidingTime != 0.0f) && (mNumJumps == 0))
			{
				mSlidingTime -= dt;
				if (mSlidingTime < 0.0f)
				{
					mSlidingTime = 0.0f;
					if (InDeathSequence == false)
						SetAnimation("Idle");
				}
			}
			
			// Blinks for the first 0.25 s of every 3 s of idle time; for example, mIdleTime 6.1
			// gives 0.1 and shows Blink, while 7.0 gives 1.0 and shows Idle.
			if (mIdleTime >= 0.0f)
			{
				mIdleTime += dt;
				float time = mIdleTime % 3.0f;
				if (time < 0.25f)
				{
					SetAnimation("Blink");
				}
				else
				{
					SetAnimation("Idle");
				}
			}
		}
		
		public override void OnFloorCollision()
		{
			if (mInLiquid)
			{
				Die (Position, 0.0f);
			}
		}
		
		/// <summary>
		/// Chooses Jump or Fall by whether Velocity.Y points away from the ground, which flips sign
		/// under anti-gravity; on the ground any horizontal speed, however small, picks Walk.
		/// </summary>
		public void DetermineAnimation()
		{
			if (AirborneTime > 0)
			{
				if (IsAntiGravity())
				{
					if (Velocity.Y < 0)
						SetAnimation("Jump");
					else
						SetAnimation("Fall");
				}
				else
				{
					if (Velocity.Y > 0)
						SetAnimation("Jump");
					else
						SetAnimation("Fall");
				}
			}
			else
			{
				if (Velocity.X != 0)
					SetAnimation("Walk");
				else
					SetAnimation("Idle");
			}
		}
		
		public void OnLadderEnter(EntityLadder ladder)
		{
			// Physics is turned off so UpdateOnLadder sets Position directly; breakoff waits until
			// the stick is released, so the direction used to grab the ladder does not step
			// straight off it.
			mLadder = ladder;
			
			mPhysicsEnabled = false;
			mLadderBreakoffReady = false;
			
			Velocity = Vector2.Zero;
			SetAnimation("Idle");
		}
		
		public void OnLadderExit()
		{
			mLadder = null;
			mPhysicsEnabled = true;
			mLadderBreakoffReady = true;
		}
		
		private void UpdateOnLadder()
		{
			// Keeps the player's collision centre lined up with the ladder's on the x axis.
			float stableX = mLadder.Position.X + mLadder.CollisionBounds.Center.X - CollisionBounds.Center.X;
			Position = new Vector2(stableX, Position.Y);
			
			float axis = PlayerInput.LeftRightAxis();
			if ((axis > 0.5f) || (axis < -0.5f))
			{
				if (mLadderBreakoffReady)
				{
					// Step distance is 0.525 of the ladder's centre x plus EntityAttachRange; for
					// example, a centre of 20 and an attach range of 4 give 14.5.
					float lateralStepAway = (mLadder.CollisionBounds.Center.X * 0.75f) * 0.7f + EntityAttachRange;
					if (axis < -0.5f)
						lateralStepAway = -lateralStepAway;
					Vector2 potentialPos = new Vector2(stableX + lateralStepAway, Position.Y);
					Bounds2 potentialBounds = CollisionBounds + potentialPos;
					// Trimming the test box by EntityAttachRange at top and bottom lets a step off
					// succeed while the player touches a floor or ceiling tile.
					potentialBounds.Min.Y += EntityAttachRange;
					potentialBounds.Max.Y -= EntityAttachRange;
					if (WorldLayer.Instance.GetCollision(potentialBounds) == 0)
						Position = potentialPos;
				}
			}
			else
			{
				mLadderBreakoffReady = true;
			}
			
			float verticalAxis = PlayerInput.UpDownAxis();
			Vector2 position = Position + (Vector2.UnitY * verticalAxis * LADDER_CLIMB_SPEED);
			Vector2 climbTestPoint = Vector2.Zero;
			// The test point is the top centre when climbing up and the bottom centre when
			// climbing down, both taken at the new position.
			if (verticalAxis > 0)
			{
				if (CurrentAnimation != "Walk")
					SetAnimation("Walk");
				climbTestPoint = new Vector2(position.X + CollisionBounds.Center.X, position.Y + CollisionBounds.Max.Y);
			}
			else if (verticalAxis < 0)
			{
				if (CurrentAnimation != "Walk")
					SetAnimation("Walk");
				climbTestPoint = new Vector2(position.X + CollisionBounds.Center.X, position.Y);
			}
			else
			{
				if (CurrentAnimation != "Idle")
					SetAnimation ("Idle");
			}

			Bounds2 bounds = mLadder.GetBounds();
			// Past the ladder's ends, the move is allowed only into empty space or into another
			// ladder.
			if ((verticalAxis != 0.0f) && (bounds.IsInside(climbTestPoint) == false))
			{
				if ((WorldLayer.Instance.GetCollision(climbTestPoint) == 0) || ((EntityLadder.IsPointInsideAnyLadder(climbTestPoint) != null)))
				{
					Position = position;
				}
			}
			else if (bounds.IsInside(climbTestPoint))
			{
				Position = position;
			}
		}
		
		public override void FlipGravity()
		{
			// The sprite is mirrored vertically to match the new gravity direction before the base
			// class flips it.
			BodySprite.FlipV = !BodySprite.FlipV;
			base.FlipGravity();
		}

		private void Update()
		{
			var game = Game.Instance;
			if (game.m_debugCamera)
				return;
			
			if (AirborneTime == 0)
			{
				// Touching ground resets the jump count, which allows a fresh double jump.
				mNumJumps = 0;
			}
			
			Vector2 basePosition = GetBasePosition();
			
			// Two foot probes sit either side of the base, at the edge-lenience fraction of the
			// centre x and EntityAttachRange beyond the feet toward the ground.
			Vector2 leftPos = basePosition - new Vector2(CollisionBounds.Center.X * ENTITY_EDGE_LENIENCE, 0);
			Vector2 rightPos = basePosition + new Vector2(CollisionBounds.Center.X * ENTITY_EDGE_LENIENCE, 0);
			
			Vector2 leftFoot = new Vector2(leftPos.X, leftPos.Y + (IsAntiGravity() ? EntityAttachRange : -EntityAttachRange));
			var props1 = WorldLayer.Instance.GetTileAtPoint(leftFoot);
			Vector2 rightFoot = new Vector2(rightPos.X, rightPos.Y + (IsAntiGravity() ? EntityAttachRange : -EntityAttachRange));
			var props2 = WorldLayer.Instance.GetTileAtPoint(rightFoot);
			if ((props1 != null) || (props2 != null))
			{
				float slideSpeed1 = (props1 != null) ? props1.mSlideSpeed : 0.0f;
				float slideSpeed2 = (props2 != null) ? props2.mSlideSpeed : 0.0f;
				if ((slideSpeed1 != 0.0f) || (slideSpeed2 != 0.0f))
				{
					// The left foot's slide speed wins when both are set; the slide sets
					// Velocity.X directly and starts the control-loss timer.
					float slideSpeed = (slideSpeed1 == 0 ? slideSpeed2 : slideSpeed1);
					mSlidingTime = TIME_TO_REGAIN_CONTROL_AFTER_SLIDE;
					Velocity.X = slideSpeed;
				}
			}
			
			float groundHeight = GetAdjustedGroundHeight(GetBasePosition());
			
			bool canJump = IsAntiGravity() ? (groundHeight - basePosition.Y < MAX_HEIGHT_ABOVE_GROUND_ALLOWED_FOR_JUMPING) : (basePosition.Y - groundHeight < MAX_HEIGHT_ABOVE_GROUND_ALLOWED_FOR_JUMPING);
			// A second jump is allowed in the air after a first one, and being attached to another
			// entity also counts.
			bool canDoubleJump = ((mAttachedToEntity != null) || (mNumJumps > 0));
			
			if ((canJump == true) || (canDoubleJump == true))
			{
				// Keeping mNumJumps below 2 caps the player at one jump plus one double jump until
				// AirborneTime returns to 0.
				if (mNumJumps < 2)
				{
					if (PlayerInput.CrossButton())
					{
						// For the double jump, velocity toward the ground is cancelled first so
						// the full jump speed applies; for example, Velocity.Y of -8 becomes 0 and
						// then 15.
						if (mNumJumps > 0)
						{
							if (IsAntiGravity())
								Velocity.Y = (Velocity.Y > 0) ? 0 : Velocity.Y;
							else
								Velocity.Y = (Velocity.Y < 0) ? 0 : Velocity.Y;
						}
						
						++mNumJumps;
						// Makes AirborneTime nonzero so the rest of this method takes the airborne
						// branches on this tick.
						AirborneTime += 0.0001f;
						
						mAttachedToEntity = null;
						mSlidingTime = 0.0f;
						
						if (IsAntiGravity())
							Velocity -= (Vector2.UnitY * JUMP_SPEED);
						else
							Velocity += (Vector2.UnitY * JUMP_SPEED);
                        SetAnimation("Jump");
						EmitJumpLandParticles(5, 3.0f);
						
						Support.SoundSystem.Instance.Play("player_jump.wav");
					}
				}
			}
			
			if (AirborneTime == 0)
			{
				float amtMoveLeftRight = PlayerInput.LeftRightAxis();
				
				Velocity += Vector2.UnitX * GroundResponsiveness * amtMoveLeftRight;
				if (Math.Abs(Velocity.X) > IdleAnimationSpeedThreshold)
				{
					if ((CurrentAnimation == "Idle") || (CurrentAnimation == "Blink"))
						SetAnimation("Walk");
					
					// The footstep sound plays once every 10 ticks of ground movement: it plays at
					// 0, resets to 10 and then counts down from 9.
					if (FootstepDelay <= 0)
					{
						Support.SoundSystem.Instance.PlayNoClobber("player_walk.wav");
						FootstepDelay = 10;
					}
					FootstepDelay -= 1;
				}
				else
				{
					if ((Velocity == Vector2.Zero) && (CurrentAnimation == "Jump"))
						SetAnimation("Idle");

					if (CurrentAnimation == "Walk")
						SetAnimation("Idle");
				}
			}
			else
			{
				float amtMoveLeftRight = PlayerInput.LeftRightAxis();
				Velocity += Vector2.UnitX * AirResponsiveness * amtMoveLeftRight;
			}
			
			if (AirborneTime > 0)
			{
				DetermineAnimation();
			}
			
			if (CurrentAnimation == "Jump")
			{
				if (IsAntiGravity())
				{
					if (Velocity.Y >= 0)
						SetAnimation("Fall");
				}
				else
				{
					if (Velocity.Y <= 0)
						SetAnimation("Fall");
				}
			}
			
			// Each axis is clamped to ±20 on its own, so diagonal speed can reach about 28.
			Velocity = new Vector2(FMath.Clamp(Velocity.X, -MAX_VELOCITY, MAX_VELOCITY), FMath.Clamp(Velocity.Y, -MAX_VELOCITY, MAX_VELOCITY));
			
			// Between the two thresholds the facing stays as it was; FlipU is true while moving
			// right.
			if (Velocity.X < -IdleAnimationSpeedThreshold)
				BodySprite.FlipU = false;
			if (Velocity.X > IdleAnimationSpeedThreshold)
				BodySprite.FlipU = true;
		}
		
		public override void OnLanded()
		{
			// Landing dust, sound and Idle are skipped while a slide is running.
			if (mSlidingTime == 0.0f)
			{
				EmitJumpLandParticles(8, 3.0f);
				Support.SoundSystem.Instance.Play("player_land.wav");
				if (InDeathSequence == false)
					SetAnimation("Idle");
			}
		}
		
		public void SetAnimation(string animation)
		{
			// Returning early for the current name keeps a running animation from restarting every
			// tick; every name must be a key of AnimationTable, because the indexer throws
			// otherwise.
			if (CurrentAnimation == animation)
				return;

			if (CurrentAnimation != null)
			{
				// remove if playing
				BodySprite.StopAction(AnimationTable[CurrentAnimation]);
			}
			CurrentAnimation = animation;
			BodySprite.RunAction(AnimationTable[animation]);
            AnimationTable[animation].Reset();
			
			// Entering Idle starts the blink clock at a random 0 to 10 s only if it is off, so
			// going back to Idle from Blink keeps its phase; any other animation turns it off.
			if (animation == "Idle")
			{
				if (mIdleTime == -1.0f)
					mIdleTime = Game.Instance.Random.NextFloat() * 10.0f;
			}
			
			if ((animation != "Idle") && (animation != "Blink"))
			{
				if (mIdleTime >= 0.0f)
				{
					mIdleTime = -1.0f;
				}					
			}
		}
		
		public override void CollideFrom(GameEntity owner, GameEngine2D.Node collider)
		{
			base.CollideTo (owner, collider);
			
			// Types are compared exactly, so a subclass of a listed enemy does not match; the
			// damage of 5 equals PLAYER_HEALTH.
			var type = owner.GetType();
			if ((type == typeof(EntityBlob)) ||
				(type == typeof(EntitySlime)) ||
				(type == typeof(EntityTeeth)) ||
				(type == typeof(EntitySquareHead)) ||
				(type == typeof(EntityMud)) ||
				(type == typeof(EntityGunWalker)) ||
				(type == typeof(EntityBob)) ||
				(type == typeof(EntityBat)) ||
				(type == typeof(EntityRobot)) ||
				(type == typeof(EntityGhost)) ||
				(type == typeof(EntitySpare1)) ||
				(type == typeof(EntitySpare2))
				)
			{
				Vector2 other = GetCollisionCenter(collider);
				TakeDamage(5, other);
			}
		}
		
		public override void TakeDamage (float damage, Vector2? source)
		{
			// Either cheat flag blocks all damage, including the sound.
			if ((INVINCIBLE == true) || (Constants.CHEAT_INVULNERABLE == true))
				return;

			if (InDeathSequence == false)
				Support.SoundSystem.Instance.Play("player_take_damage.wav");
			base.TakeDamage (damage, source);
		}

		public void KillInstantly(Vector2? source)
		{
			// instant death...
			if ((InDeathSequence == false) && (Constants.CHEAT_INVULNERABLE == false))
			{
				// Unlike Die, health is removed at once and the Die animation is not set;
				// KillPlayer is queued with no delay.
				Health -= EntityPlayer.PLAYER_HEALTH;
				
				// KillPlayer reads mHackSource.Value, so source must be non-null.
				mHackSource = source;
				mHackDamage = EntityPlayer.PLAYER_HEALTH;
				
				var seq = new Sce.PlayStation.HighLevel.GameEngine2D.Sequence();
				seq.Add(new Sce.PlayStation.HighLevel.GameEngine2D.DelayTime { Duration = 0 });
				seq.Add(new Sce.PlayStation.HighLevel.GameEngine2D.CallFunc(KillPlayer));
				Game.Instance.ActorsL3.RunAction(seq);
				
				InDeathSequence = true;
			}
		}
		
		public override void Die(Vector2? source, float damage)
		{
			// The InDeathSequence guard means only the first death request queues KillPlayer; the
			// Die animation plays for 1.5 s first.
			if ((InDeathSequence == false) && (Constants.CHEAT_INVULNERABLE == false))
			{
				SetAnimation("Die");

				mHackSource = source;
				mHackDamage = damage;
				
				var seq = new Sce.PlayStation.HighLevel.GameEngine2D.Sequence();
				seq.Add(new Sce.PlayStation.HighLevel.GameEngine2D.DelayTime { Duration = 1.5f });
				seq.Add(new Sce.PlayStation.HighLevel.GameEngine2D.CallFunc(KillPlayer));
				Game.Instance.ActorsL3.RunAction(seq);
				
				InDeathSequence = true;
			}
		}
		
		public void KillPlayer()
		{
			Vector2 pos = GetCollisionCenter(BodySprite);
			// The three bursts scale with damage; for example, damage 5 gives 25, 40 and 60.
			SpawnDamageParticles(pos, mHackSource.Value, mHackDamage * 5.0f, Support.Color(174, 35, 50, 255));
			SpawnDamageParticles(pos, mHackSource.Value, mHackDamage * 8.0f, Support.Color(96, 35, 50, 255));
			SpawnDamageParticles(pos, mHackSource.Value, mHackDamage * 12.0f, Support.Color(255, 0, 8, 255));					
				
			// Game.PlayerDied runs 0.5 s after the particles, on the ActorsL3 node.
			var seq = new Sce.PlayStation.HighLevel.GameEngine2D.Sequence();
			seq.Add(new Sce.PlayStation.HighLevel.GameEngine2D.DelayTime { Duration = 0.5f });
			seq.Add(new Sce.PlayStation.HighLevel.GameEngine2D.CallFunc(Game.Instance.PlayerDied));
			Game.Instance.ActorsL3.RunAction(seq);
			
			if (mInLiquid)
				Support.SoundSystem.Instance.Play("water_game_over.wav");
			else
				Support.SoundSystem.Instance.Play("game_game_over.wav");

			base.Die(mHackSource, mHackDamage);
		}
		
		public void EmitJumpLandParticles(int count, float power)
		{
			// Particles start below the body's centre by half the collision height, which is
			// roughly at the feet.
			Vector2 point = GetCollisionCenter(BodySprite) - Vector2.UnitY * CollisionBounds.Center.Y;
			Vector4 debrisColor = new Vector4(1, 1, 1, 1.0f);
			Game.Instance.ParticleEffects.AddParticlesBurst(count, point, Vector2.UnitY, debrisColor, power, 0.75f);
		}

		public bool CanBeSeenFrom(Vector2 point)
		{
			// Box test on Position: a point 300 to the left and 100 below can see the player,
			// while one 130 above or below cannot.
			Vector2 delta = Position - point;
			if ((FMath.Abs(delta.Y) < VISIBLE_TO_ENEMIES_Y_RANGE) && (FMath.Abs(delta.X) < VISIBLE_TO_ENEMIES_X_RANGE))
			{
				return true;
			}
			return false;
		}
	}
}
