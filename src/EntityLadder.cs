/*
 * Decides each tick whether the player attaches to or leaves a ladder. Ladders register in the
 * static mLadderEntityList on OnEnter and leave it on OnExit, and the static lookups search that
 * list. Tick tests the player against narrowed bounds and attaches when up is pressed over a
 * ladder or while falling over an empty cell. Leaving this ladder hands off to an overlapping
 * neighbour, and pressing down just beyond the player's feet attaches from the ladder's top.
 */
using System.Collections.Generic;
using Sce.PlayStation.Core;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

namespace LifeOfPixel
{
	public class EntityLadder : GameEntity
	{
		public const float LADDER_ATTACHMENT_SCALAR = 0.75f;

		/// <summary>
		/// This sprite list is shared by all ladders, and Init queues each sprite through
		/// ActorsL2AddQueue.
		/// </summary>
		private static Support.EntitySpriteList mEntitySpriteList = new Support.EntitySpriteList();

		private Support.RenderOptimisation mRenderOptimisation = new Support.RenderOptimisation();


		public SpriteTile Sprite { get; set; }
		public Bounds2 CollisionBounds;
		/// <summary>
		/// The list order decides which ladder the lookups return first.
		/// </summary>
		public static List<EntityLadder> mLadderEntityList = new List<EntityLadder>();

		public override void OnEnter()
		{
			mLadderEntityList.Add(this);

			base.OnEnter();
		}

		public override void OnExit()
		{
			mEntitySpriteList.DeInit(Sprite);

			mLadderEntityList.Remove(this);

			base.OnExit();
		}


		public EntityLadder(string filename, Vector2 position)
		{
			Position = position;

			//once added to sprite list they cannot be removed , use update instead, the update function
			Sprite = mEntitySpriteList.Init( position, filename, 1, Game.Instance.ActorsL2AddQueue );
			
			CollisionBounds = GetCollisionBounds(Sprite);
		}
		public override void Tick(float dt)
		{
			//update the rendering
			mRenderOptimisation.UpdateESL( mEntitySpriteList, Sprite, CollisionBounds + Position );
		

			base.Tick(dt);

			Bounds2 ladderBounds = GetScaledBounds(CollisionBounds, Position, LADDER_ATTACHMENT_SCALAR);
			
			EntityPlayer player = Game.Instance.Player;

			Vector2 playerBasePos = player.GetBasePosition();
			
			Bounds2 playerBounds = GetScaledBounds(player.CollisionBounds, player.Position, LADDER_ATTACHMENT_SCALAR);
			if(Support.Game_TextureLibrary.DoBoundsOverlap( ladderBounds, playerBounds) )
			{
				if(player.mLadder == null)
				{
						
						// Under anti-gravity the axis is inverted, so climbing needs a negative
						// value.
						bool canMoveUp = player.IsAntiGravity() ? PlayerInput.UpDownAxis() < 0.0f : PlayerInput.UpDownAxis() > 0.0f;
				
					if(canMoveUp && IsPointInsideAnyLadder(player.Position + player.CollisionBounds.Center) != null)
					{
						player.OnLadderEnter(this);
					}
					else if(player.AirborneTime != 0.0f && WorldLayer.Instance.GetCollision(playerBasePos) == 0)
					{
						player.OnLadderEnter(this);
					}
				}
			}
			else if(player.mLadder == this)
			{
				player.OnLadderExit();

				// The search excludes this ladder, so moving between touching ladders keeps the
				// player attached without a gap.
				EntityLadder otherLadder = IsBoundsInsideAnyOtherLadder(playerBounds);
				
				if(otherLadder != null && otherLadder != this)
				{
					player.OnLadderEnter(otherLadder);
				}
			}

			if(player.mLadder == null)
			{
				if(player.IsAntiGravity())
				{
					float upDown = PlayerInput.UpDownAxis();
					if(upDown > 0.0f)
					{
						// The probe point sits EntityAttachRange beyond the player's base, on the
						// side their feet face, so pressing toward the floor while standing on a
						// ladder top attaches.
						Vector2 inputAtTopOfLadder = new Vector2(playerBasePos.X, playerBasePos.Y + PhysicsGameEntity.EntityAttachRange);
																
						if(ladderBounds.IsInside(inputAtTopOfLadder))
						{
							player.OnLadderEnter(this);
						}
					}
				}
				else
				{
					float upDown = PlayerInput.UpDownAxis();
					if(upDown < 0.0f)
					{	
						Vector2 inputAtTopOfLadder = new Vector2(playerBasePos.X, playerBasePos.Y - PhysicsGameEntity.EntityAttachRange);
																
						if(ladderBounds.IsInside(inputAtTopOfLadder))
						{
							player.OnLadderEnter(this);
						}
					}
				}
			}
		}

		/// <summary>
		/// The X range is derived from Max alone. With bounds 0..32 and scale 0.75, Min.X is 12 and
		/// Max.X is 20, a strip centred at 16. The Y range stays unchanged.
		/// </summary>
		public Bounds2 GetScaledBounds(Bounds2 bounds, Vector2 pos, float scale)
		{
			Bounds2 collideBounds = bounds;
			collideBounds.Min = bounds.Max * scale * 0.5f;
			collideBounds.Max = bounds.Max - collideBounds.Min;
			collideBounds.Min.Y = bounds.Min.Y;
			collideBounds.Max.Y = bounds.Max.Y;

			collideBounds += pos;

			return collideBounds;
		}
		
		public Bounds2 GetBounds()
		{
			Bounds2 ladderBounds = CollisionBounds;
			ladderBounds += Position;

			return ladderBounds;
		}

		/// <summary>
		/// This uses unscaled bounds and returns the first ladder containing the point, or null.
		/// </summary>
		public static EntityLadder IsPointInsideAnyLadder(Vector2 point)
		{
			foreach(EntityLadder ladder in mLadderEntityList)
			{
				Bounds2 bounds = ladder.GetBounds();
				
				if(bounds.IsInside(point))
				{
					return ladder;
				}
			}
			return null;
		}

		public static EntityLadder IsBoundsInsideAnyLadder(Bounds2 bounds)
		{
			foreach(EntityLadder ladder in mLadderEntityList)
			{
				Bounds2 ladderBounds = ladder.GetBounds();
				
				if (Support.Game_TextureLibrary.DoBoundsOverlap(ladderBounds, bounds))
				{
					return ladder;
				}
			}
			return null;
		}

		/// <summary>
		/// Unlike the static lookups, this one compares against the narrowed bounds used for
		/// attachment.
		/// </summary>
		public EntityLadder IsBoundsInsideAnyOtherLadder(Bounds2 bounds)
		{
			foreach(EntityLadder ladder in mLadderEntityList)
			{
				if(ladder == this)
					continue;
				Bounds2 ladderBounds = GetScaledBounds(ladder.CollisionBounds, ladder.Position, LADDER_ATTACHMENT_SCALAR);
				
				if (Support.Game_TextureLibrary.DoBoundsOverlap(ladderBounds, bounds))
				{
					return ladder;
				}
			}
			return null;
		}
	}
}
