/*
 * Runs a spike trap through a timed cycle and kills the player on contact. The sprite comes from a
 * static list shared by every spike entity and is handed back to it in OnExit. Each Tick advances
 * a four-state machine (Waiting, Fire, AfterFireWait, Retract), lerping Position between a fired
 * point and a retracted point. In the deadly phases it then tests a trimmed copy of the player
 * bounds against the spike bounds and calls KillInstantly. A speed of 0 keeps the spikes extended
 * and always deadly.
 */
using System;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using Sce.PlayStation.Core;
using Math = System.Math;

namespace LifeOfPixel
{
	public class EntitySpikes : GameEntity
	{
		public const float SPIKES_WAIT_TIME = 3;
		public const float SPIKES_FIRE_TIME = 0.1f;
		public const float SPIKES_AFTER_FIRE_TIME = 1;
		public const float SPIKES_RETRACT_TIME = 3;
		public const float SPIKES_RETRACT_SCALE = 0.2f;
		public const float SPIKES_NOT_DEADLY_DURING_RETRACT_THRESHOLD = 0.5f;

		public SpriteTile Sprite;
		public Bounds2 CollisionBounds;
		static Support.EntitySpriteList mEntitySpriteList = new Support.EntitySpriteList();
		public enum State
		{
			Waiting,
			Fire,
			AfterFireWait,
			Retract
		}
		
		public Support.AnimationAction IdleAnimation { get; set; }
		
		public Vector2 mFirePosition;
		public Vector2 mRetractPosition;
		float mTimer;
		float mRotation;
		float mTimeScale;
		/// <summary>
		/// Starts as Waiting, the enum default.
		/// </summary>
		public State mState;
		
		public override void OnExit()
		{
			Sprite.StopAllActions();
			
			IdleAnimation = null;
			
			mEntitySpriteList.DeInit(Sprite);

			base.OnExit();
		}

		Support.RenderOptimisation mRenderOptimisation = new Support.RenderOptimisation();

		public EntitySpikes (string filename, Vector2 position, float rotation, float speed) : base()
		{
			Sprite = mEntitySpriteList.Init(position, filename, 1, Game.Instance.ActorsL1AddQueue);
			
			IdleAnimation = new Support.AnimationAction(Sprite, 0, 1, 1, true);
			
			CollisionBounds = GetCollisionBounds(Sprite);
			
			Sprite.RunAction(IdleAnimation);

			// Every duration is its constant times 1/speed. With speed 2 the cycle is a 1.5 s
			// wait, 0.05 s fire, 0.5 s hold and 1.5 s retract.
			mTimeScale = speed == 0 ? 0 : 1/speed;
			mTimer = SPIKES_WAIT_TIME * mTimeScale;
			mRotation = rotation;
			mFirePosition = position;
			// The retracted point sits 80% of the unrotated bounds height behind the fired point,
			// along the rotated axis.
			Vector2 retractOffset = new Vector2(0, CollisionBounds.Max.Y - CollisionBounds.Max.Y * SPIKES_RETRACT_SCALE);
			mRetractPosition = position - (retractOffset.Rotate(rotation));
			Tiled.RotateSprite(rotation, ref Sprite);
			// The bounds are recomputed after rotation so that collision matches the rotated
			// sprite.
			CollisionBounds = GetCollisionBounds(Sprite);

			if (mTimeScale == 0)
			{
				Position = mFirePosition;
			}
			else
			{
				Position = mRetractPosition;
			}
		}
		
		public override void Tick (float dt)
		{
			mRenderOptimisation.UpdateESL(mEntitySpriteList, Sprite, CollisionBounds + Position);

			base.Tick(dt);
			
			mTimer -= dt;
			bool do_collision = false;
			if (mTimeScale == 0)
			{
				Position = mFirePosition;
				do_collision = true;
			}
			else
			{
				switch (mState)
				{
				case State.Waiting:
					if (mTimer < 0)
					{
						mTimer = SPIKES_FIRE_TIME * mTimeScale;
						mState = State.Fire;
					}
					break;
				case State.Fire:
					do_collision = true;
					if (mTimer < 0)
					{
						Position = mFirePosition;
						mTimer = SPIKES_AFTER_FIRE_TIME * mTimeScale;
						mState = State.AfterFireWait;
					}
					else
					{
						// Progress, 1 - timer/duration, runs from 0 to 1, sliding the spikes out
						// from the retracted point.
						Position = mRetractPosition.Lerp (mFirePosition, 1 - mTimer / (SPIKES_FIRE_TIME * mTimeScale));
					}
					break;
				case State.AfterFireWait:
					do_collision = true;
					if (mTimer < 0)
					{
						mTimer = SPIKES_RETRACT_TIME * mTimeScale;
						mState = State.Retract;
					}
					break;
				case State.Retract:
				{
					if (mTimer < 0)
					{
						Position = mRetractPosition;
						mTimer = SPIKES_WAIT_TIME * mTimeScale;
						mState = State.Waiting;
					}
					else
					{
						float inter = 1 - mTimer / (SPIKES_RETRACT_TIME * mTimeScale);
						Position = mFirePosition.Lerp(mRetractPosition, inter);
						// The spikes are deadly only for the first half of the retraction.
						do_collision = inter < SPIKES_NOT_DEADLY_DURING_RETRACT_THRESHOLD;
					}
					break;
				}
				default:
					break;
				}
			}
			if (do_collision)
			{
				EntityPlayer player = Game.Instance.Player;
				if (player != null && player.Health > 0)
				{
					Bounds2 bounds = CollisionBounds + Position;
					Bounds2 player_bounds = player.CollisionBounds;
					if (mRotation == 0 || mRotation == -FMath.PI)
					{
						// up or down
						player_bounds.Min.X += player_bounds.Max.X * 0.35f;
						player_bounds.Max.X -= player_bounds.Max.X * 0.35f;
						if (mState == State.Retract || mTimeScale == 0)
						{
							player_bounds.Min.Y -= player_bounds.Max.Y * 0.25f;
							player_bounds.Max.Y += player_bounds.Max.Y * 0.25f;
						}
					}
					else
					{
						// left or right
						if (mState == State.Retract || mTimeScale == 0)
						{
							player_bounds.Min.X -= player_bounds.Max.X * 0.25f;
							player_bounds.Max.X += player_bounds.Max.X * 0.25f;
						}
						player_bounds.Min.Y += player_bounds.Max.Y * 0.35f;
						player_bounds.Max.Y -= player_bounds.Max.Y * 0.35f;

					}
					player_bounds = player_bounds + player.Position;
					if (Support.Game_TextureLibrary.DoBoundsOverlap (bounds, player_bounds))
					{
						player.KillInstantly (Position);
					}
				}
			}
			// Copies the computed Position onto the separately held sprite.
			Sprite.Position = Position;
		}
	}
}
