/*
 * Builds parallax background layers from comma-separated tile GID grids and scrolls them against
 * the camera. The shared Instance keeps a list of Layer objects, and each Layer turns its grid
 * into SpriteTiles grouped into one SpriteList per distinct GID, recorded in mListStorage. Create
 * attaches those lists to a scene layer and records its position. Update then repositions every
 * list from the camera each frame, Reset restores the recorded positions, and Clear removes the
 * lists from Game.Instance.Background and empties mLayers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sce.PlayStation.Core;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

namespace LifeOfPixel
{
	public class BackgroundLayer
	{
		/// <summary>
		/// Each AddNewLayer call appends one Layer, and Update, Reset, Clear and Create walk every
		/// entry.
		/// </summary>
		public List<Layer> mLayers = new List<Layer>();
		public static BackgroundLayer Instance = new BackgroundLayer();

		/// <summary>
		/// Pairs a tileset with the SpriteList that collects every sprite of one GID within one
		/// Layer.
		/// </summary>
		public class BackgroundLookup
		{
			public TileSet mTileSet;
			public SpriteList mSpriteList;
		}

		public class Tile
		{
			public SpriteTile mSprite;
			public Vector2i mSize;
		}

		public class Layer : TileLayer
		{
			//Width, Heght parallax speed, parallax origin
			public float mParallaxSpeed;
			public Sce.PlayStation.Core.Vector2 m_ParallaxOrigin;
			public Sce.PlayStation.Core.Vector2 mParallaxOffset;

			/// <summary>
			/// Holds one entry per distinct nonzero GID. These lists reach the scene only when
			/// Create runs.
			/// </summary>
			public List<ListStorage> mListStorage = new List<ListStorage>();

			public Layer(int layerWidth, int layerHeight, float parallaxSpeed, Sce.PlayStation.Core.Vector2 parallaxOrigin, string gidString) 
				: base(layerWidth, layerHeight) 
			{
				mParallaxSpeed = parallaxSpeed;
				m_ParallaxOrigin = parallaxOrigin;
				mParallaxOffset = Sce.PlayStation.Core.Vector2.Zero;							//DO NOT CHANGE
				BuildFromData(gidString);
			}

			public class ListStorage
			{
				public Sce.PlayStation.HighLevel.GameEngine2D.SpriteList	mSpriteList;
				public Sce.PlayStation.Core.Vector2						mOriginalPosition;
			}
			
			/// <summary>
			/// The grid needs at least mLayerWidth × mLayerHeight numeric entries, and any extra
			/// ones are ignored. Rows are read in string order while i counts down, so the first
			/// row of data lands at the highest Y.
			/// </summary>
			private void BuildFromData(string gidString) 
			{
				Vector2i gridSize = WorldLayer.Instance.mGridTileSize;
				var gidStrings = gidString.Split(',');
				uint[] grid = gidStrings.Select(x => uint.Parse(x)).ToArray();

				// The cache is keyed by the flag-cleared GID, so two GIDs from the same tileset
				// still get separate SpriteLists.
				Dictionary<uint, BackgroundLookup> tileLUT = new Dictionary<uint, BackgroundLookup>();

				int itr = 0;
				for (int i = mLayerHeight-1; i >= 0; --i) 
				{
					for (int j = 0; j < mLayerWidth; ++j) 
					{
						uint unclearedGid = grid[itr];
						uint gid = Tiled.ClearFlags(unclearedGid);

						// A GID of 0 is an empty cell, and itr still advances past it.
						if (gid != 0) 
						{
							BackgroundLookup bgLUT = null;
							if (tileLUT.ContainsKey(gid)) 
							{
								bgLUT = tileLUT[gid]; 
							} 
							else 
							{
								TileSet tileset = LookupTileSet(gid);

								SpriteList spriteList = new SpriteList(tileset.mSprite.TextureInfo);
								ListStorage store = new ListStorage() {mSpriteList = spriteList};
								mListStorage.Add(store);
								bgLUT = new BackgroundLookup(){mTileSet = tileset, mSpriteList = spriteList};
								tileLUT.Add(gid, bgLUT);
							}
		
							TileSet lookupTile = bgLUT.mTileSet;
							// Local index within the tileset, split into column and row. For
							// example, with 4 tiles across, srcGID 6 gives srcY 1 and srcX 2.
							int srcGID = (int)(gid - lookupTile.mFirstGID);
							int srcY = srcGID / lookupTile.mSprite.TextureInfo.NumTiles.X;
							int srcX = srcGID - (srcY * lookupTile.mSprite.TextureInfo.NumTiles.X);

							Tile bgTile = new Tile() {mSprite = new SpriteTile( lookupTile.mSprite.TextureInfo), mSize = lookupTile.mTileSize};
								
							// The row is counted from the opposite end of the texture. With 3
							// rows, srcY 0 becomes row 2 and srcY 2 becomes row 0.
							bgTile.mSprite.TileIndex2D = new Vector2i( srcX, (lookupTile.mSprite.TextureInfo.NumTiles.Y-1)-srcY );	
								
							// Placement uses the world grid size from WorldLayer, but scale uses
							// the tileset's own tile size, so the two may differ.
							bgTile.mSprite.Position = new Vector2(j * gridSize.X, i * gridSize.Y);
							bgTile.mSprite.Scale = new Vector2(bgTile.mSize.X, bgTile.mSize.Y);

							//get animation setup
							if (lookupTile.mDataPropertyList.Count > 0) 
							{
								// Only the first data property drives animation, looping frames
								// from 0 up to mNumFrames.
								TileSet.DataProperties dataProperty = lookupTile.mDataPropertyList[0];
								Support.AnimationAction anim = new Support.AnimationAction(bgTile.mSprite, 0, dataProperty.mNumFrames, dataProperty.mAnimSpeed, true);
								bgTile.mSprite.RunAction(anim);
							}

							// The raw GID, with its flags, is passed here, while lookup used the
							// cleared value.
							Tiled.RotateSprite(grid[itr], ref bgTile.mSprite);
							bgLUT.mSpriteList.AddChild(bgTile.mSprite);
							
						}
						++itr;
					}
				}
			}
		}
		
		/// <summary>
		/// The tiles are built at once, but they stay off screen until Create adds their lists to a
		/// layer.
		/// </summary>
		public void AddNewLayer(int layerWidth, int layerHeight, float parallaxSpeed, Sce.PlayStation.Core.Vector2 parallaxOrigin, string gidString)
		{
			Layer item = new Layer(layerWidth, layerHeight, parallaxSpeed, parallaxOrigin, gidString);
			mLayers.Add(item);
			//parse string to get tilemap and add to list
		}

		//reset means reset offset to 0!
		public void Reset()
		{
			foreach (Layer layer in mLayers)
			{
				layer.mParallaxOffset = Sce.PlayStation.Core.Vector2.Zero;
				foreach(Layer.ListStorage item in layer.mListStorage)
				{
					item.mSpriteList.Position = item.mOriginalPosition;
				}
			}
		}

		public void Update(Sce.PlayStation.Core.Vector2 cameraPosition)
		{
			//calculate offset here
			float worldWidth = WorldLayer.Instance.mCollisionLayer.mLayerWidth * WorldLayer.Instance.mGridTileSize.X;
			float worldHeight = WorldLayer.Instance.mCollisionLayer.mLayerHeight * WorldLayer.Instance.mGridTileSize.Y;

			float cameraWidth = Constants.SCENE_VIEWPORT.X;
			float cameraHeight = Constants.SCENE_VIEWPORT.Y;

			var worldXD = worldWidth - cameraWidth;
			var worldYD = worldHeight - cameraHeight;

			foreach (Layer layer in mLayers)
			{
				// With speed 0.5, origin.X 0 and camera X 100, the offset is 50. With origin.X 1
				// and worldXD 400, it becomes 50 − 200 = −150. Y adds its origin term instead of
				// subtracting it.
				layer.mParallaxOffset.X = cameraPosition.X * layer.mParallaxSpeed - 
					(worldXD * layer.mParallaxSpeed * layer.m_ParallaxOrigin.X);

				layer.mParallaxOffset.Y = cameraPosition.Y * layer.mParallaxSpeed +
					(worldYD * layer.mParallaxSpeed * layer.m_ParallaxOrigin.Y);

				// Truncating to int snaps the layer to whole pixels. The position is set outright,
				// replacing whatever Create recorded until Reset runs.
				Vector2 pos = new Vector2((int)layer.mParallaxOffset.X, (int)layer.mParallaxOffset.Y);
				foreach(Layer.ListStorage item in layer.mListStorage)
				{
					item.mSpriteList.Position = pos;	//base(-trans(layerWidth,layerHeight)) + layer trans(origPos + offset)
				}
			}
		}

		//this will remove the sprite lists from the background and clear mLayers completely
		public void Clear()
		{
			foreach (Layer layer in mLayers)
			{
				foreach(Layer.ListStorage item in layer.mListStorage)
				{
					// Passing true asks GameEngine2D to clean up the removed node as well.
					Game.Instance.Background.RemoveChild(item.mSpriteList, true);
				}
			}


			mLayers.Clear();
		}

		public void Create(LifeOfPixel.Layer background)
		{
			//add to the given layer here
			foreach (Layer layer in mLayers)
			{
				foreach(Layer.ListStorage item in layer.mListStorage)
				{
					// This stored position is what Reset later puts back.
					item.mOriginalPosition = background.Position;
					background.AddChild(item.mSpriteList);
				}
			}
		}

	}
}
