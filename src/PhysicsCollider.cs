/*
 * Gathers collision entries in lists indexed by their type and tests every entry against the
 * entries of every other list, never within one list. A pair first passes a circle check with the
 * summed radii scaled by 0.8, then an overlap test of bounds shrunk by GetScaledCollisionBounds;
 * on a hit the first entity gets CollideTo and the second gets CollideFrom. Both orders of each
 * list pair are visited, so each hit is reported in both directions. Collide ends by clearing all
 * entries, so they must be added again before the next call.
 */
using System.Collections.Generic;
using Sce.PlayStation.Core;
using GameEngine2D = Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

namespace LifeOfPixel
{
	public class PhysicsCollider
	{
		public enum CollisionEntityType
		{
			EntityPlayer,
			Enemy,
			Platform,
			Laddder,
		}
		
		public delegate Vector2 GetCenterDelegate();
		public delegate float GetRadiusDelegate();

		public struct CollisionEntry
		{
			public CollisionEntityType type;
			
			public GameEntity owner;
			public GameEngine2D.Node collider;
			public GetCenterDelegate center;
			public GetRadiusDelegate radius;
			public Bounds2 bounds;
		}

		List< List< CollisionEntry > > typed_entries;

		public PhysicsCollider()
		{
			// Lists exist only for the first two enum values, EntityPlayer and Enemy, which Add
			// uses as indexes.
			typed_entries = new List< List < CollisionEntry >>();
			typed_entries.Add(new List< CollisionEntry >());
			typed_entries.Add(new List< CollisionEntry >());
		}
		
		public void Add(CollisionEntityType type, GameEntity owner, GameEngine2D.Node collider, GetCenterDelegate center, GetRadiusDelegate radius, Bounds2 bounds)
		{
			CollisionEntry entry = new CollisionEntry { type = type, owner = owner, collider = collider, center = center, radius = radius, bounds = bounds };
			
			List< CollisionEntry > entries = typed_entries[(int)type];
			entries.Add(entry);
		}
		
		public void Add(CollisionEntry entry)
		{
			List< CollisionEntry > entries = typed_entries[(int)entry.type];
			entries.Add(entry);
		}
		
		public void Collide()
		{
			foreach (var typeset1 in typed_entries)
			{
				foreach (var typeset2 in typed_entries)
				{
					// Reference comparison skips a list against itself.
					if (typeset2 == typeset1)
						continue;
					
					for (int lIdx = 0; lIdx < typeset1.Count; ++lIdx)
					{
						GameEntity l = typeset1[lIdx].owner;
						GameEngine2D.Node lcollider = typeset1[lIdx].collider;
						Vector2 lCenter = typeset1[lIdx].center();
						float lRadius = typeset1[lIdx].radius();

						for (int rIdx = 0; rIdx < typeset2.Count; ++rIdx)
						{
							GameEntity r = typeset2[rIdx].owner;
							GameEngine2D.Node rcollider = typeset2[rIdx].collider;
							
							// Skips an owner that has entries in both lists.
							if (l != r)
							{
								Vector2 rCenter = typeset2[rIdx].center();
								float rRadius = typeset2[rIdx].radius();
								float scale = 0.8f;
								// For example, radii 20 and 30 give a minDist of 40, so the
								// centres must be under 40 apart (1600 squared).
								float minDist = (lRadius + rRadius) * scale;
								Vector2 secondToFirst = rCenter - lCenter;
								float secondToFirstDistSq = secondToFirst.LengthSquared();

								if (secondToFirstDistSq < (minDist * minDist))
								{
									Bounds2 lBounds = GetScaledCollisionBounds(typeset1[lIdx].bounds, l.Position, 0.875f);
									Bounds2 rBounds = GetScaledCollisionBounds(typeset2[rIdx].bounds, r.Position, 0.875f);

									// Overlap is checked with each box passed first.
									if (Support.Game_TextureLibrary.DoBoundsOverlap(lBounds, rBounds) || Support.Game_TextureLibrary.DoBoundsOverlap(rBounds, lBounds))
									{
										l.CollideTo(r, rcollider);
										r.CollideFrom(l, lcollider);
									}
								}
							}
						}
					}
				}
			}
			
			Clear();
		}
		
		public Bounds2 GetScaledCollisionBounds(Bounds2 bounds, Vector2 pos, float scale)
		{
			Bounds2 newBounds = bounds;
			// Only Max is read: a bounds Max of (40, 60) with scale 0.875 becomes (5, 7.5) to (35,
			// 52.5) before being moved by pos.
			newBounds.Min.X = bounds.Max.X * (1.0f - scale);
			newBounds.Max.X = bounds.Max.X - newBounds.Min.X;
			newBounds.Min.Y = bounds.Max.Y * (1.0f - scale);
			newBounds.Max.Y -= newBounds.Min.Y;
			newBounds += pos;
			
			return newBounds;
			
		}
		
		public void Clear()
		{
			foreach (var typeset in typed_entries)
			{
				typeset.Clear();
			}
		}
	}

}
