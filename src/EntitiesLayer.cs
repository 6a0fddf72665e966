/*
 * Reads an object layer of a tile map, given as comma-separated tile ids, and records one spawn
 * entry for each non-empty cell. Each entry holds the tileset name and image, a world position,
 * the raw id for rotation and the tile's properties. TilemapManager builds this while loading a
 * level and later turns each entry into an actor, chosen by tileset name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LifeOfPixel
{
	public class EntitiesLayer : TileLayer
	{
		public class SpawnEntity
		{
			public string mName;
			public Sce.PlayStation.Core.Vector2 mPosition;
			public TileSet.DataProperties mProperties;
			public string mFileName;
			public float mRotation;
			public uint mGidRotation;

			public SpawnEntity(string name, string fileName, Sce.PlayStation.Core.Vector2 position, uint gidRotation, TileSet.DataProperties properties)
			{
				mName = name;
				mFileName = fileName;
				mPosition = position;
				mRotation = Tiled.GetRotation(gidRotation);
				mGidRotation = gidRotation;
				mProperties = properties;
			}
		}
	
		public List<SpawnEntity> mSpawnEntities = new List<SpawnEntity>();
		public EntitiesLayer(int layerWidth, int layerHeight, string gidString) : base(layerWidth, layerHeight)
		{
			string[] gids = gidString.Split(',');
			uint[] gidsI = gids.Select(x => uint.Parse(x)).ToArray();
		
			int index = 0;
			for (int h = 0 ; h < mLayerHeight ; ++h)
			{
				for (int w = 0 ; w < mLayerWidth ; ++w)
				{
					uint gid = Tiled.ClearFlags(gidsI[index]);
                    if (gid != 0)
                    {
						TileSet tileSet = LookupTileSet(gid);
					
						// Rows arrive top row first, so y is flipped: with a height of 10, h = 0
						// becomes grid row 9. The cleared id picks the tileset, while the raw
						// value goes to the entry for rotation.
						Sce.PlayStation.Core.Vector2 position = TilemapManager.Instance.DataIndexToPoint(new Sce.PlayStation.HighLevel.GameEngine2D.Base.Vector2i(w, mLayerHeight - 1 - h));
						
						var properties = new TileSet.DataProperties();					
						int dataIndex = (int)(gid - tileSet.mFirstGID);
	                    // A tile with no property entry at this index keeps a default
	                    // DataProperties.
	                    if(dataIndex < tileSet.mDataPropertyList.Count)
	                    {
		                    properties = tileSet.mDataPropertyList[dataIndex];
	                    }
						
						mSpawnEntities.Add(new SpawnEntity(tileSet.mName, tileSet.mImagePath, position, gidsI[index], properties));
                    }
					++index;
				}
			}
		}
	}
}
