/*
 * Builds the drawable tile world and answers collision queries for one shared world, using a
 * CollisionLayer and a grid cell size that must be in mCollisionLayer and mGridTileSize before
 * Create runs. Create groups each non-empty map cell into sprite lists per tileset image. Each
 * group keeps a complete list and a draw list, and only the draw list joins the scene;
 * OptimizeLists fills it with the sprites now on screen. Collision queries turn a world point into
 * a cell index in the coarse grid or the HD grid (cHD_Definition sub-cells per tile side), then
 * read mCollision or mCollisionHD. Floor and ceiling queries search the coarse grid first, then
 * refine with HD data when the cell holds a map tile rather than a volume added by AddCollision.
 */
using System.Collections.Generic;
using System.Linq;
using Sce.PlayStation.Core;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;


namespace LifeOfPixel
{
	public partial class WorldLayer
	{
		/// <summary>
		/// Sub-cells per tile edge in the HD collision map, so each tile owns an 8x8 block of
		/// mCollisionHD and GetHDGridSize divides the cell size by it.
		/// </summary>
		public const int cHD_Definition = 8;
		
		//--------------------------------------------------------------------------
		
		public class Tile
		{
			public RawSpriteTile mSprite;
			public Vector2i mSize;
		}
		
		/// <summary>
		/// Pairs all sprites for one tileset image with the subset actually rendered; both lists
		/// are built on the same texture and only m_DrawList is added to the scene.
		/// </summary>
		public class DualRawSpriteList
		{
			public RawSpriteTileList	m_DrawList; 	//Tiles that are drawn (VisibleCheck())
			public RawSpriteTileList	m_CompleteList;	//Complete level data
		}
		
		/// <summary>
		/// Cache entry per tileset image path: the tileset used to locate source tiles and the
		/// complete sprite list that new tiles are appended to.
		/// </summary>
		public class SpriteLookup
		{
			public TileSet 				mTileSet;
			public RawSpriteTileList	mSpriteList;
		}
		
		//--------------------------------------------------------------------

		Dictionary<string, SpriteLookup> mTileGIDLookup;
		public List<DualRawSpriteList> mWorldSpriteList = new List<DualRawSpriteList>();
		public CollisionLayer 	mCollisionLayer;
		/// <summary>
		/// Pixel size of one coarse grid cell; every point-to-index conversion and returned height
		/// scales by it, and the CollisionLayer constructor reads it through Instance, so it must
		/// be set before a layer is built.
		/// </summary>
		public Vector2i 		mGridTileSize		= new Vector2i(0,0);
		public static WorldLayer Instance 			= new WorldLayer();
		/// <summary>
		/// Written by AddCollision into empty cells and the only value RemoveCollision clears;
		/// floor and ceiling queries treat it as a whole-tile solid with no HD refinement, so it
		/// must differ from every map GID.
		/// </summary>
		public uint 			cCustomCollisionRef = 0xC0FFEEEE; //could be set to anything
		
		//--------------------------------------------------------------------
		public WorldLayer()
		{
		}

		/// <summary>
		/// Sprites go only into the complete lists, so the scene shows nothing until OptimizeLists
		/// fills the draw lists.
		/// </summary>
		public void Create(Layer world)
		{
			mTileGIDLookup = new Dictionary<string, SpriteLookup>();
			mWorldSpriteList.Clear();
			
			Vector2i gridTileSize = mGridTileSize;
			CollisionLayer collisionLayer = mCollisionLayer;	
			for (int yy = 0; yy < collisionLayer.mLayerHeight; yy++)
			{
				for (int xx = 0; xx < collisionLayer.mLayerWidth; xx++)
				{
					// Flip flags are stripped for the tileset lookup; the raw value is still used
					// below by RotateSprite.
					uint GID = Tiled.ClearFlags(collisionLayer.mGID[xx, yy]);
					if (GID == 0)
						continue;
					
					TileSet tileSet = collisionLayer.LookupTileSet(GID);					
					SpriteLookup spriteLookup;
					// The first tile from a new image creates its list pair; later tiles from that
					// image reuse it.
					if (mTileGIDLookup.ContainsKey(tileSet.mImagePath) == true)
					{
						spriteLookup = mTileGIDLookup[tileSet.mImagePath];
					}
					else
					{
						DualRawSpriteList worldList = new DualRawSpriteList();
						worldList.m_DrawList = new RawSpriteTileList(tileSet.mSprite.TextureInfo);
						worldList.m_CompleteList = new RawSpriteTileList(tileSet.mSprite.TextureInfo);
						mWorldSpriteList.Add(worldList);
						
						spriteLookup = new SpriteLookup();
						spriteLookup.mTileSet = tileSet;
						spriteLookup.mSpriteList = worldList.m_CompleteList;
						mTileGIDLookup.Add(tileSet.mImagePath, spriteLookup);
					}
					
					TileSet lookupTile = spriteLookup.mTileSet;
					// Converts the GID to a row and column of the tileset grid, e.g. with 10 tiles
					// per row and GID - mFirstGID = 23, srcY = 2 and srcX = 3.
					int srcGID = (int)(GID - lookupTile.mFirstGID);
					int srcY = srcGID / lookupTile.mTileGrid.X;
					int srcX = srcGID - (srcY * lookupTile.mTileGrid.X);
					
					// The row is mirrored because the texture counts tile rows from the other end;
					// with 8 rows, tileset row 2 becomes texture row 5.
					Vector2i src = new Vector2i(srcX, lookupTile.mSprite.TextureInfo.NumTiles.Y - 1 - srcY);
					// The quad takes the tileset's tile size, which can exceed the grid cell,
					// while its position snaps to the cell's corner.
					TRS quad = new TRS(new Bounds2(new Vector2(0.0f, 0.0f), new Vector2(lookupTile.mTileSize.X, lookupTile.mTileSize.Y)));
					quad.T  = new Vector2(xx * gridTileSize.X, yy  * gridTileSize.Y);
					quad.S  = new Vector2(lookupTile.mTileSize.X, lookupTile.mTileSize.Y);
					
					Tiled.RotateSprite(collisionLayer.mGID[xx, yy], ref quad);
					spriteLookup.mSpriteList.Sprites.Add(new RawSpriteTile(quad, src, false, false));
				}
			}
			
			foreach(DualRawSpriteList list in mWorldSpriteList)
			{
				world.AddChild(list.m_DrawList);
			}
		}
		
//----------------------------------------------Optimization-------------------------------------------		
		
		public void OptimizeLists()
		{
			// Rebuilds each draw list from scratch, keeping complete-list sprites whose bounds the
			// game reports as on screen; the draw lists change only here, so call it after the
			// view moves.
			foreach(DualRawSpriteList list in mWorldSpriteList)
			{
				list.m_DrawList.Sprites.Clear();
				
				foreach (RawSpriteTile sprite in list.m_CompleteList.Sprites)
				{
					TRS quad = sprite.Quad;
					if (Game.Instance.IsBoundOnScreen(quad.Bounds2()))
					{
						list.m_DrawList.Sprites.Add(sprite);
					}
				}
			}
		}
//----------------------------------------------Core-------------------------------------------		
		
		//-------------------------------------------------------------------
		public void Clear()
		{
			mCollisionLayer = null;
			foreach(DualRawSpriteList list in mWorldSpriteList)
			{
				// Draw lists are removed from Game.Instance.World, not from the layer given to
				// Create, so the two must be the same layer for removal to take effect.
				Game.Instance.World.RemoveChild(list.m_DrawList, true);
			}
			mWorldSpriteList.Clear();
			mGridTileSize	= new Vector2i(0,0);
		}
		
		//-------------------------------------------------------------------
		public Vector2i PointToDataIndex(Vector2 point, TileLayer tileLayer)
		{
			// Dividing by the world width and multiplying by the cell count equals point.X /
			// mGridTileSize.X, truncated: with 16-pixel cells, x = 40 gives cell 2.
			int xx = (int)((point.X / (tileLayer.mLayerWidth  * mGridTileSize.X)) * tileLayer.mLayerWidth );
			int yy = (int)((point.Y / (tileLayer.mLayerHeight * mGridTileSize.Y)) * tileLayer.mLayerHeight);
			
			// x is clamped into the layer on both sides, y only from above; a negative y returns
			// (0,0) and drops x.
			if (xx < 0) { xx = 0; }
			if (xx >= tileLayer.mLayerWidth ) { xx = tileLayer.mLayerWidth  - 1;}
			if (yy >= tileLayer.mLayerHeight) { yy = tileLayer.mLayerHeight - 1; }
			if (yy >= 0) 
			{
				return new Vector2i(xx, yy);
			}
			return new Vector2i(0, 0);
		}
		
		//-------------------------------------------------------------------
		public Vector2i GetHDGridSize()
		{
			// Integer division: 16-pixel cells give 2-pixel HD cells, and cells narrower than 8
			// give 0.
			return new Vector2i(mGridTileSize.X / cHD_Definition, mGridTileSize.Y / cHD_Definition);
		}
		
		//-------------------------------------------------------------------
		private static bool drawHDC = false;
		/// <summary>
		/// Outlines every non-zero coarse cell whose min or max corner is on screen.
		/// </summary>
		public void DrawCollisionLayer()
		{
			for (int yy = 0; yy < mCollisionLayer.mLayerHeight; yy++)
			{
				for (int xx = 0; xx < mCollisionLayer.mLayerWidth; xx++)
				{
					if (mCollisionLayer.mCollision[xx, yy] != 0)
					{
						Bounds2 cell;
						cell.Min = new Vector2(xx * mGridTileSize.X, yy * mGridTileSize.Y);
						cell.Max = new Vector2((xx + 1) * mGridTileSize.X, (yy + 1) * mGridTileSize.Y);
						if (Game.Instance.IsPointOnScreen(cell.Min) || Game.Instance.IsPointOnScreen(cell.Max))
						{
							Director.Instance.DrawHelpers.SetColor(new Vector4(0.5f, 0.25f, 0.25f ,1.0f));
							Director.Instance.DrawHelpers.DrawBounds2(cell);
						}
					}
				}
			}
		}
		
		//-------------------------------------------------------------------
		public void DrawHDCollisionLayer()
		{
			// Draws nothing unless the static drawHDC flag is true; otherwise fills each solid HD
			// cell, as DrawCollisionLayer outlines coarse cells.
			if (drawHDC)
			{
				Vector2i gridHDSize = GetHDGridSize();
				for (int yy = 0; yy < mCollisionLayer.mLayerHeight * cHD_Definition; yy++)
				{
					for (int xx = 0; xx < mCollisionLayer.mLayerWidth * cHD_Definition; xx++)
					{
						if (mCollisionLayer.mCollisionHD[xx, yy] == true)
						{
							Bounds2 cell;
							cell.Min = new Vector2(xx * gridHDSize.X, yy * gridHDSize.Y);
							cell.Max = new Vector2((xx + 1) * gridHDSize.X, (yy + 1) * gridHDSize.Y);
							//pulls from hd compatible hd collision map
							if (Game.Instance.IsPointOnScreen(cell.Min) || Game.Instance.IsPointOnScreen(cell.Max))
							{
								Director.Instance.DrawHelpers.SetColor(new Vector4(0.5f, 0.25f, 0.25f ,1.0f));
								Director.Instance.DrawHelpers.DrawBounds2Fill(cell);
							}
						}
					}
				}
			}
		}
		
		//-------------------------------------------------------------------
		public Vector2i PointToDataIndexHD(Vector2 point, TileLayer tileLayer)
		{
			// The HD index spans cHD_Definition times the coarse grid: with 16-pixel cells, x = 40
			// maps to HD column 20. Clamping matches PointToDataIndex.
			int arrayWidth = tileLayer.mLayerWidth * cHD_Definition;
			int arrayHeight = tileLayer.mLayerHeight * cHD_Definition;
			
			int xx = (int)((point.X / (tileLayer.mLayerWidth  * mGridTileSize.X)) * arrayWidth );
			int yy = (int)((point.Y / (tileLayer.mLayerHeight * mGridTileSize.Y)) * arrayHeight);
			
			if (xx < 0) { xx = 0; }
			if (xx >= arrayWidth ) { xx = arrayWidth  - 1;}
			if (yy >= arrayHeight) { yy = arrayHeight - 1; }
			if (yy >= 0) 
			{
				return new Vector2i(xx, yy);
			}
			return new Vector2i(0, 0);
		}
		
		//-------------------------------------------------------------------
		public uint GetCollision(TRS quad)
		{
			// Samples only the four corners, in the order 00, 11, 10, 01, and returns the first
			// non-zero cell value; a solid cell lying wholly between the corners is not seen.
			// Returns 0 when all four are empty.
			uint collision = 0;
			if ((collision = GetCollision(quad.Point00)) != 0)
				return collision;
			
			if ((collision = GetCollision(quad.Point11)) != 0)
				return collision;
			
			if ((collision = GetCollision(quad.Point10)) != 0)
				return collision;
			
			if ((collision = GetCollision(quad.Point01)) != 0)
				return collision;
			
			return collision;
		}
		
		//-------------------------------------------------------------------
		public uint GetCollision(Bounds2 clippingBounds)
		{
			uint collision = 0;
			if ((collision = GetCollision(clippingBounds.Point00)) != 0)
				return collision;
			
			if ((collision = GetCollision(clippingBounds.Point11)) != 0)
				return collision;
			
			if ((collision = GetCollision(clippingBounds.Point10)) != 0)
				return collision;
			
			if ((collision = GetCollision(clippingBounds.Point01)) != 0)
				return collision;
			
			return collision;
		}
		
		//-------------------------------------------------------------------
		public TileSet.DataProperties GetTileAtPoint(Vector2 point)
		{
			// The stored collision value is a map GID, so it leads back to its tileset; returns
			// null for empty cells or when the tileset's image got no entry from Create.
			uint collisionIndex = GetCollision(point);
			if (collisionIndex != 0)
			{
				TileSet tileSet = mCollisionLayer.LookupTileSet(collisionIndex);
				SpriteLookup spriteLookup = null;
				if (mTileGIDLookup.ContainsKey(tileSet.mImagePath) == true)
				{
					spriteLookup = mTileGIDLookup[tileSet.mImagePath];
				
					return spriteLookup.mTileSet.GetProperties((int)(collisionIndex - spriteLookup.mTileSet.mFirstGID));
				}
			}
			return null;
		}
		
		//-------------------------------------------------------------------
		public uint GetCollision(Vector2 point)
		{
			// Returns the raw cell value: a map GID without flip flags, cCustomCollisionRef, or 0
			// for empty; points outside the world read a clamped edge cell.
			Vector2i collisionPos = PointToDataIndex(point, mCollisionLayer);
			if (mCollisionLayer.mCollision[collisionPos.X, collisionPos.Y] != 0)
				return mCollisionLayer.mCollision[collisionPos.X, collisionPos.Y];

			return 0;
		}

		//-------------------------------------------------------------------
		public void GetWorldXBounds(ref float boundXMin, ref float boundXMax)
		{
			boundXMin = 0.0f;
			boundXMax = mCollisionLayer.mLayerWidth * mGridTileSize.X;
		}
		
		//-------------------------------------------------------------------
		public float GetFloorHeightPureHD(Vector2 point)
		{
			// y grows upward, so the search walks down from the point to solid ground, then up to
			// the first empty HD cell, whose bottom edge is the floor; if every cell above is
			// solid it returns the world top.
			Vector2i val = PointToDataIndexHD(point, mCollisionLayer);
			// A 32-pixel stride in HD cells, e.g. 16 with 2-pixel HD cells; a grid width under 8
			// makes the divisor 0 and throws.
			int yChange = 32 / (mGridTileSize.X / cHD_Definition);
			
			int yy = val.Y;
			while (yy > 0)
			{
				if (mCollisionLayer.mCollisionHD[val.X, yy] == true)
					break;
				yy -= yChange;
			}
			if (yy < 0) { yy = 0; }
			
			for (int d = yy; d < mCollisionLayer.mLayerHeight * cHD_Definition; d++ )
			{
				if (mCollisionLayer.mCollisionHD[val.X,d] == false)
				{
					return d * (mGridTileSize.Y / cHD_Definition);
				}
			}
			
			return mCollisionLayer.mLayerHeight * mGridTileSize.Y;
		}
		
		//-------------------------------------------------------------------
		public float GetFloorHeight(Vector2 point)
		{
			Vector2i val = PointToDataIndex(point, mCollisionLayer);
			
			// Steps 32 pixels in whole tiles, at least one tile for tiles above 32 pixels.
			int yChange = System.Math.Max(1, 32 / mGridTileSize.X);
			
			int yy = val.Y;
			while (yy > 0)
			{
				if (mCollisionLayer.mCollision[val.X, yy] != 0)
					break;
				yy -= yChange;
			}
			if (yy < 0) { yy = 0; }
			int i;
			// prev trails i by one tile; on the first pass it equals yy, so when the start tile is
			// already empty the HD scan begins from that tile.
			int prev = yy;
			for (i = yy; i < mCollisionLayer.mLayerHeight; i++)
			{
				if (mCollisionLayer.mCollision[val.X, i] == 0)
				{
					//normal collision
					if (mCollisionLayer.mCollision[val.X, prev] != cCustomCollisionRef) //Could also be an object... dynamic!
					{
						val = PointToDataIndexHD(point, mCollisionLayer);
						int xx2 = val.X;
						int startY = (prev * cHD_Definition);
						for (int yy2 = startY; yy2 < mCollisionLayer.mLayerHeight * cHD_Definition; yy2++)
						{
							if (mCollisionLayer.mCollisionHD[xx2,yy2] == false)
							{
								return yy2 * (mGridTileSize.Y / cHD_Definition);
							}
						}
					}
					
					// Reached for runtime volumes, or when the HD column has no empty cell above
					// prev.
					return i * mGridTileSize.Y;
				}
				prev = i;
				
			}
			
			return mCollisionLayer.mLayerHeight * mGridTileSize.Y;
		}
//----------------------------------------------Collision Helpers-------------------------------------------
		public void AddCollision(Bounds2 collisionVolume)
		{
			// Cells from min up to but not including the max cell are marked: with 16-pixel cells,
			// min (16,0) and max (48,32) cover columns 1 to 2 and rows 0 to 1, and a volume inside
			// one cell marks nothing. Cells holding a map GID are kept, and the HD map is not
			// touched.
			Vector2i min = PointToDataIndex(collisionVolume.Min, mCollisionLayer);
			Vector2i max = PointToDataIndex(collisionVolume.Max, mCollisionLayer);
			for (int yy = min.Y; yy < max.Y; yy++)
			{
				for (int xx = min.X; xx < max.X; xx++)
				{
					if (mCollisionLayer.mCollision[xx, yy] == 0)
					{
						mCollisionLayer.mCollision[xx, yy] = cCustomCollisionRef;
					}
				}
			}
		}
		
		//----------------------------------------------------
		public void RemoveCollision(Bounds2 collisionVolume)
		{
			Vector2i min = PointToDataIndex(collisionVolume.Min, mCollisionLayer);
			Vector2i max = PointToDataIndex(collisionVolume.Max, mCollisionLayer);
			for (int yy = min.Y; yy < max.Y; yy++)
			{
				for (int xx = min.X; xx < max.X; xx++)
				{
					// Only runtime markers are cleared, so map collision under the volume
					// survives.
					if (mCollisionLayer.mCollision[xx, yy] == cCustomCollisionRef)
					{
						mCollisionLayer.mCollision[xx, yy] = 0;
					}
				}
			}
		}
	
		//-------------------------------------------------------------------
		public float GetCeilingHeightPureHD(Vector2 point)
		{
			// Mirror of the floor search: walks down while HD cells are solid to reach open space,
			// then up to the first solid HD cell, whose bottom edge is the ceiling; returns the
			// world top when there is none.
			Vector2i val = PointToDataIndexHD(point, mCollisionLayer);
			int yChange = 32 / (mGridTileSize.X / cHD_Definition);
			
			int yy = val.Y;
			while (yy > 0)
			{
				if (mCollisionLayer.mCollisionHD[val.X, yy] == false)
					break;
				yy -= yChange;
			}
			if (yy < 0) { yy = 0; }
			
			for (int d = yy; d < mCollisionLayer.mLayerHeight * cHD_Definition; d++ )
			{
				if (mCollisionLayer.mCollisionHD[val.X,d] == true)
				{
					return d * (mGridTileSize.Y / cHD_Definition);
				}
			}
			
			return mCollisionLayer.mLayerHeight * mGridTileSize.Y;
		}
		
		//-------------------------------------------------------------------
		public float GetCeilingHeight(Vector2 point)
		{
			// Walks down out of any solid tiles, then up to the first non-zero tile d; a map tile
			// is refined to its lowest solid HD cell, and a runtime volume gives its bottom edge d
			// * mGridTileSize.Y.
			Vector2i val = PointToDataIndex(point, mCollisionLayer);
			
			// Same 32-pixel stride as in GetFloorHeight.
			int yChange = System.Math.Max(1, 32 / mGridTileSize.X);
			
			int yy = val.Y;
			while (yy > 0)
			{
				if (mCollisionLayer.mCollision[val.X, yy] == 0)
					break;
				yy -= yChange;
			}
			if (yy < 0) { yy = 0; }
			
			for (int d = yy; d < mCollisionLayer.mLayerHeight; d++)
			{
				if (mCollisionLayer.mCollision[val.X, d] != 0)
				{
					//normal collision
					if (mCollisionLayer.mCollision[val.X, d] != cCustomCollisionRef) //Could also be an object... dynamic!
					{
						val = PointToDataIndexHD(point, mCollisionLayer);
						int xx2 = val.X;
						int startY = (d * cHD_Definition);
						for (int yy2 = startY; yy2 < mCollisionLayer.mLayerHeight * cHD_Definition; yy2++)
						{
							if (mCollisionLayer.mCollisionHD[xx2,yy2] == true)
							{
								return yy2 * (mGridTileSize.Y / cHD_Definition);
							}
						}
					}
					
					return d * mGridTileSize.Y;
				}
			}
			
			return mCollisionLayer.mLayerHeight * mGridTileSize.Y;
		}
	}
}
