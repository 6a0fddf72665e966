/*
 * Parses a Tiled layer's comma-separated GID list into three grids: raw GIDs with flip flags,
 * flag-free GIDs per coarse cell, and an HD boolean map with cHD_Definition sub-cells per tile
 * side. The first value fills the top row, so row 0 of each grid is the bottom of the map. Tiles
 * larger than the grid cell on both axes fill every cell they cover but get no HD data. Other
 * tiles fill one cell and sample their tileset's per-pixel collision map into HD, following the
 * horizontal, vertical and diagonal flip flags.
 */
using System;
using System.Linq;

using Sce.PlayStation.Core;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

using LifeOfPixel;


namespace LifeOfPixel
{
	public partial class WorldLayer
	{
		public class CollisionLayer : TileLayer
		{
			public uint[,] 		mGID; 			//raw draw gid -> All TiledUnits have to be of that format else it won't cast and fail!
			public uint[,] 		mCollision; 	//raw collision for the most part for anything that uses this data, hd is last resort (object permanence)
			public bool[,]		mCollisionHD; 	//HD data map for hd collisions (8x8 cells per tile)
			
			/// <summary>
			/// uint.Parse throws on any non-numeric entry, and the string needs at least width
			/// times height values. Reads WorldLayer.Instance.mGridTileSize, so that must be set
			/// first.
			/// </summary>
			public CollisionLayer(int layerWidth, int layerHeight, string gidString) : base(layerWidth, layerHeight)
			{
				string[] stringDecls = gidString.Split(',');
				uint[] layerData = stringDecls.Select(x => uint.Parse(x)).ToArray();
				mCollision = new uint[layerWidth, layerHeight];
				mCollisionHD = new bool[layerWidth * cHD_Definition, layerHeight * cHD_Definition];
				mGID = new uint[layerWidth, layerHeight];
				
				int linearCount = 0;
				for (int yy = layerHeight - 1; yy >= 0; yy--)
				{
					for (int xx = 0; xx < layerWidth; xx++)
					{
						uint GID = Tiled.ClearFlags(layerData[linearCount]);
						if (GID != 0)
						{
							mGID[xx,yy] = layerData[linearCount];
							TileSet tileSet = LookupTileSet(GID);
							Vector2i gridTileSize = Instance.mGridTileSize;
							// Example: a 32x32 tile on a 16-pixel grid covers a 2x2 block growing
							// right and up from its cell, clipped at the layer edge.
							if (tileSet.mTileSize.X > gridTileSize.X && tileSet.mTileSize.Y > gridTileSize.Y)
							{
								int xx2 = xx + tileSet.mTileSize.X / gridTileSize.X;
								int yy2 = yy + tileSet.mTileSize.Y / gridTileSize.Y;
								for (int yyy = yy; yyy < layerHeight && yyy < yy2; yyy++)
								{
									for (int xxx = xx; xxx < layerWidth && xxx < xx2; xxx++)
									{
										mCollision[xxx, yyy] = GID;
									}
								}
							}
							else
							{
								mCollision[xx, yy] = GID;
								FillHDCollision(layerData[linearCount], xx, yy);
							}
						}
						linearCount += 1;
					}
				}
			}
			
			/// <summary>
			/// Samples the tile's pixel collision map on an 8x8 lattice spaced tileSize /
			/// cHD_Definition apart and writes the results into the 8x8 HD block of cell (x, y);
			/// with 16-pixel tiles every second pixel is read.
			/// </summary>
			public void FillHDCollision(uint gidRaw, int x, int y)
			{
				uint GID = Tiled.ClearFlags(gidRaw);
				TileSet lookupTile = LookupTileSet(GID);
				int hdTileX = lookupTile.mTileSize.X / cHD_Definition;
				int hdTileY = lookupTile.mTileSize.Y / cHD_Definition;
				int srcGID = (int)(GID - lookupTile.mFirstGID);
				int srcY = srcGID / lookupTile.mTileGrid.X;
				int srcX = srcGID - (srcY * lookupTile.mTileGrid.X);
				
				int xStart = x * cHD_Definition;
				int yStart = y * cHD_Definition;
				int xEnd = xStart + cHD_Definition;
				int yEnd = yStart + cHD_Definition;
				
				// Top-left pixel of the source tile in the tileset image; mCollisionMap is read
				// row by row as tileY * image width + tileX.
				int mapPosX = srcX * lookupTile.mTileSize.X;
				int mapPosY = srcY * lookupTile.mTileSize.Y;
				
				bool HFlip = Tiled.IsFlippedHorizontally(gidRaw);
				bool VFlip = Tiled.IsFlippedVertically(gidRaw);
				bool DFlip = Tiled.IsFlippedDiagonally(gidRaw);
				bool[,] dgColMap = null;
				
				// Diagonal flips first copy the tile, mirrored horizontally, into a map of its
				// own, then rotate it a quarter turn, so later loops read dgColMap from 0,0;
				// RotateMatrix uses the X size for both sides, so this path assumes square tiles.
				if (DFlip == true)
				{
					mapPosX = 0;
					mapPosY = 0;
					
					dgColMap = new bool[lookupTile.mTileSize.X, lookupTile.mTileSize.Y];
					
					int tilePixelX = srcX * lookupTile.mTileSize.X;
					int tilePixelY = srcY * lookupTile.mTileSize.Y;
					for (int yy2 = 0, tileY = tilePixelY; yy2 < lookupTile.mTileSize.Y; yy2++, tileY++)
					{
						for (int rr = lookupTile.mTileSize.X - 1, tileX = tilePixelX; rr >= 0; rr--, tileX++)
						{
							dgColMap[rr, yy2] = lookupTile.mCollisionMap[(tileY * lookupTile.mImageSize.X + tileX)];
						}
					}
					dgColMap = RotateMatrix(dgColMap, lookupTile.mTileSize.X);
				}
								
				// Each branch picks the order in which HD rows and columns are written. Reading
				// image rows top-down while writing HD rows from yEnd - 1 downward is the
				// unflipped orientation, since HD rows grow upward. Starting rows from yStart
				// flips vertically, and starting columns from xEnd - 1 flips horizontally.
				if (HFlip == true && VFlip == false && DFlip == false)
				{
					for (int yy2 = yEnd - 1, tileY = mapPosY; yy2 >= yStart; yy2--, tileY += hdTileY)
					{
						for (int xx2 = xEnd - 1, tileX = mapPosX; xx2 >= xStart; xx2--, tileX += hdTileX)
						{
							mCollisionHD[xx2, yy2] = lookupTile.mCollisionMap[(tileY * lookupTile.mImageSize.X + tileX)];
						}
					}
				}
				else if (HFlip == false && VFlip == true && DFlip == false)
				{
					for (int yy2 = yStart, tileY = mapPosY; yy2 < yEnd; yy2++, tileY += hdTileY)
					{
						for (int xx2 = xStart, tileX = mapPosX; xx2 < xEnd; xx2++, tileX += hdTileX)
						{
							mCollisionHD[xx2, yy2] = lookupTile.mCollisionMap[(tileY * lookupTile.mImageSize.X + tileX)];
						}
					}
				}
				else if (HFlip == true && VFlip == true && DFlip == false) //NONE FOR NOW IN MAP
				{
					for (int yy2 = yStart, tileY = mapPosY; yy2 < yEnd; yy2++, tileY += hdTileY)
					{
						for (int xx2 = xEnd - 1, tileX = mapPosX; xx2 >= xStart; xx2--, tileX += hdTileX)
						{
							mCollisionHD[xx2, yy2] = lookupTile.mCollisionMap[(tileY * lookupTile.mImageSize.X + tileX)];
						}
					}
				}
				
				else if (HFlip == false && VFlip == false && DFlip == true)
				{
					for (int yy2 = yEnd - 1, tileY = mapPosY; yy2 >= yStart; yy2--, tileY += hdTileY)
					{
						for (int xx2 = xEnd - 1, tileX = mapPosX; xx2 >= xStart; xx2--, tileX += hdTileX)
						{
							mCollisionHD[xx2, yy2] = dgColMap[tileX, tileY];
						}
					}
				}
				else if (HFlip == false && VFlip == true && DFlip == true)
				{
					for (int yy2 = yStart, tileY = mapPosY; yy2 < yEnd; yy2++, tileY += hdTileY)
					{
						for (int xx2 = xEnd - 1, tileX = mapPosX; xx2 >= xStart; xx2--, tileX += hdTileX)
						{
							mCollisionHD[xx2, yy2] = dgColMap[tileX, tileY];
						}
					}
				}
				else if (HFlip == true && VFlip == false && DFlip == true)
				{
					for (int yy2 = yEnd - 1, tileY = mapPosY; yy2 >= yStart; yy2--, tileY += hdTileY)
					{
						for (int xx2 = xStart, tileX = mapPosX; xx2 < xEnd; xx2++, tileX += hdTileX)
						{
							mCollisionHD[xx2, yy2] = dgColMap[tileX, tileY];
						}
					}
				}
				else if (HFlip == true && VFlip == true && DFlip == true)
				{
					for (int yy2 = yStart, tileY = mapPosY; yy2 < yEnd; yy2++, tileY += hdTileY)
					{
						for (int xx2 = xEnd - 1, tileX = mapPosX; xx2 >= xStart; xx2--, tileX += hdTileX)
						{
							mCollisionHD[xx2, yy2] = dgColMap[tileX, tileY];
						}
					}
				}
				else
				{
					for (int yy2 = yEnd - 1, tileY = mapPosY; yy2 >= yStart; yy2--, tileY += hdTileY)
					{
						for (int xx2 = xStart, tileX = mapPosX; xx2 < xEnd; xx2++, tileX += hdTileX)
						{
							mCollisionHD[xx2, yy2] = lookupTile.mCollisionMap[(tileY * lookupTile.mImageSize.X + tileX)];
						}
					}
				}
			}
			/// <summary>
			/// Rotates an n by n matrix a quarter turn as ret[i, j] = matrix[n - j - 1, i]; for n =
			/// 2, ret[0,0] takes matrix[1,0] and ret[0,1] takes matrix[0,0].
			/// </summary>
			private static bool[,] RotateMatrix(bool[,] matrix, int n) {
			    bool[,] ret = new bool[n, n];
			
			    for (int i = 0; i < n; ++i) {
			        for (int j = 0; j < n; ++j) {
			            ret[i, j] = matrix[n - j - 1, i];
			        }
			    }
			    return ret;
			}
		}
	}
}
