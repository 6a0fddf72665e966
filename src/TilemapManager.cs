/*
 * Loads a level's tile map file into shared game state and turns its object layer into actors.
 * LoadTilemap first clears the previous level, then reads tilesets, tile properties and layers. It
 * fills mTileSets, the WorldLayer and BackgroundLayer singletons, mEntitiesLayer and the static
 * Game scroll type. SpawnEntities must run after a load that found an Entities layer: it routes
 * each spawn entry by tileset name into Game's per-layer add queues and then calls
 * UpdateSceneActors. DataIndexToPoint converts grid cells to world positions using the tile size
 * the load records.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Globalization;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

namespace LifeOfPixel
{
	public class TilemapManager
	{
		/// <summary>
		/// Single shared instance; EntitiesLayer calls into it while it is being built to convert
		/// grid cells, so the grid tile size must be set before then.
		/// </summary>
		public static TilemapManager Instance = new TilemapManager();

		public EntitiesLayer mEntitiesLayer;
		public string mBackgroundFilename;
		
		/// <summary>
		/// Drops cached textures, tilesets, the spawn list and the world and background layer
		/// contents. LoadTilemap calls this first so data from the previous level does not mix into
		/// the next.
		/// </summary>
		public void Clear()
		{
			Support.Game_TextureLibrary.ClearCache();
	
			mTileSets.Clear();
			mEntitiesLayer = null;
			
			WorldLayer.Instance.Clear();
			BackgroundLayer.Instance.Clear();
		}
		
		public List<TileSet> mTileSets = new List<TileSet>();
		
		/// <summary>
		/// Walks the spawn list twice: the first pass handles every kind except Liquid and the
		/// second queues only Liquid, so liquids are added after all other actors. Names compare
		/// case-insensitively and unmatched names are skipped. Throws if no Entities layer was
		/// loaded.
		/// </summary>
		public void SpawnEntities()
		{
			for(int i = 0 ; i < mEntitiesLayer.mSpawnEntities.Count ; ++i)
			{
				if (string.Compare(mEntitiesLayer.mSpawnEntities[i].mName, "Spikes", true) == 0)
				{
					Game.Instance.ActorsL1AddQueue.Add(new EntitySpikes(mEntitiesLayer.mSpawnEntities[i].mFileName,
							mEntitiesLayer.mSpawnEntities[i].mPosition,
							mEntitiesLayer.mSpawnEntities[i].mRotation,
							mEntitiesLayer.mSpawnEntities[i].mProperties.mSpeed));
				}
				else if (string.Compare(mEntitiesLayer.mSpawnEntities[i].mName, "Platform", true) == 0)
				{
					// Platforms also take movement, speed and the destructible flag from the
					// tile's properties, with the spawn point as mMovementStart.
					Game.Instance.ActorsL2AddQueue.Add(new EntityPlatform(mEntitiesLayer.mSpawnEntities[i].mPosition,
							mEntitiesLayer.mSpawnEntities[i].mFileName, mEntitiesLayer.mSpawnEntities[i].mProperties.mNumFrames,
							mEntitiesLayer.mSpawnEntities[i].mProperties.mAnimSpeed)
					{
						mMovement = mEntitiesLayer.mSpawnEntities[i].mProperties.mMovement,
						mSpeed = mEntitiesLayer.mSpawnEntities[i].mProperties.mSpeed,
						mMovementStart = mEntitiesLayer.mSpawnEntities[i].mPosition,
						mDestructible = mEntitiesLayer.mSpawnEntities[i].mProperties.mDestructible
					});
				}
				else if (string.Compare(mEntitiesLayer.mSpawnEntities[i].mName, "Ladder", true) == 0)
				{
					Game.Instance.ActorsL2AddQueue.Add(new EntityLadder(mEntitiesLayer.mSpawnEntities[i].mFileName,
							mEntitiesLayer.mSpawnEntities[i].mPosition));
				}
				else if (string.Compare(mEntitiesLayer.mSpawnEntities[i].mName, "Exit", true) == 0)
				{
					Game.Instance.ActorsL2AddQueue.Add(new EntityExit(mEntitiesLayer.mSpawnEntities[i].mFileName)
					{
						Position = mEntitiesLayer.mSpawnEntities[i].mPosition
					});
				}
				else if (string.Compare(mEntitiesLayer.mSpawnEntities[i].mName, "CollDoor", true) == 0)
				{
					Game.Instance.ActorsL2AddQueue.Add(new EntityCollectible(EntityCollectible.Type.Door, mEntitiesLayer.mSpawnEntities[i].mFileName, 
							mEntitiesLayer.mSpawnEntities[i].mPosition,mEntitiesLayer.mSpawnEntities[i].mProperties.mNumFrames,
							mEntitiesLayer.mSpawnEntities[i].mProperties.mAnimSpeed, mEntitiesLayer.mSpawnEntities[i].mProperties.mGravity));									
				}
				else if (string.Compare(mEntitiesLayer.mSpawnEntities[i].mName, "CollSpec", true) == 0)
				{
					// The special collectible is queued only while the current level's collectible
					// has not been obtained, so a collected one does not come back when the level
					// is replayed.
					if(!ProgressionManager.Instance.GetLevelCollectibleObtained(Game.mCurrentLevel))
					{
						Game.Instance.ActorsL2AddQueue.Add(new EntityCollectible(EntityCollectible.Type.Special, mEntitiesLayer.mSpawnEntities[i].mFileName, 
						mEntitiesLayer.mSpawnEntities[i].mPosition, mEntitiesLayer.mSpawnEntities[i].mProperties.mNumFrames,
						mEntitiesLayer.mSpawnEntities[i].mProperties.mAnimSpeed, mEntitiesLayer.mSpawnEntities[i].mProperties.mGravity));	
					}
					
				}
				else if (string.Compare(mEntitiesLayer.mSpawnEntities[i].mName, "GravPad", true) == 0)
				{
					Game.Instance.ActorsL2AddQueue.Add(new EntityGravPad(mEntitiesLayer.mSpawnEntities[i].mFileName, mEntitiesLayer.mSpawnEntities[i].mGidRotation)
					{
						Position = mEntitiesLayer.mSpawnEntities[i].mPosition
					});
				}
				else if (string.Compare(mEntitiesLayer.mSpawnEntities[i].mName, "Bat", true) == 0)
				{
					// Bat, Ghost and Robot keep the spawn point as HoverArea but start 0.1 units
					// off it on both axes: a spawn at (64, 96) starts at (64.1, 96.1).
					Game.Instance.ActorsL3AddQueue.Add(new EntityBat(mEntitiesLayer.mSpawnEntities[i].mFileName, 
							mEntitiesLayer.mSpawnEntities[i].mProperties.mNumFrames, mEntitiesLayer.mSpawnEntities[i].mProperties.mAnimSpeed)
					{
						HoverArea= mEntitiesLayer.mSpawnEntities[i].mPosition, Position= new Vector2(mEntitiesLayer.mSpawnEntities[i].mPosition.X + 0.1f, 
						mEntitiesLayer.mSpawnEntities[i].mPosition.Y + 0.1f)
					});
				}
				else if (string.Compare(mEntitiesLayer.mSpawnEntities[i].mName, "Blob", true) == 0)
				{
					Game.Instance.ActorsL3AddQueue.Add(new EntityBlob(mEntitiesLayer.mSpawnEntities[i].mFileName, mEntitiesLayer.mSpawnEntities[i].mProperties.mNumFrames,
							mEntitiesLayer.mSpawnEntities[i].mProperties.mAnimSpeed)
					{
						Position = mEntitiesLayer.mSpawnEntities[i].mPosition
					});
				}
				else if (string.Compare(mEntitiesLayer.mSpawnEntities[i].mName, "Bob", true) == 0)
				{
					Game.Instance.ActorsL3AddQueue.Add(new EntityBob(mEntitiesLayer.mSpawnEntities[i].mFileName, mEntitiesLayer.mSpawnEntities[i].mProperties.mNumFrames,
							mEntitiesLayer.mSpawnEntities[i].mProperties.mAnimSpeed)
					{
						Position = mEntitiesLayer.mSpawnEntities[i].mPosition
					});
				}
				else if (string.Compare(mEntitiesLayer.mSpawnEntities[i].mName, "Ghost", true) == 0)
				{
					Game.Instance.ActorsL3AddQueue.Add(new EntityGhost(mEntitiesLayer.mSpawnEntities[i].mFileName,
							mEntitiesLayer.mSpawnEntities[i].mProperties.mNumFrames, mEntitiesLayer.mSpawnEntities[i].mProperties.mAnimSpeed)
					{
						HoverArea= mEntitiesLayer.mSpawnEntities[i].mPosition,
						Position= new Vector2(mEntitiesLayer.mSpawnEntities[i].mPosition.X + 0.1f, mEntitiesLayer.mSpawnEntities[i].mPosition.Y + 0.1f)
					});
				}
				else if (string.Compare(mEntitiesLayer.mSpawnEntities[i].mName, "GunWalker", true) == 0)
				{
					Game.Instance.ActorsL3AddQueue.Add(new EntityGunWalker(mEntitiesLayer.mSpawnEntities[i].mFileName,
							mEntitiesLayer.mSpawnEntities[i].mProperties.mNumFrames, mEntitiesLayer.mSpawnEntities[i].mProperties.mAnimSpeed)
					{
						Position = mEntitiesLayer.mSpawnEntities[i].mPosition
					});
				}
				else if (string.Compare(mEntitiesLayer.mSpawnEntities[i].mName, "Mud", true) == 0)
				{
					Game.Instance.ActorsL3AddQueue.Add(new EntityMud(mEntitiesLayer.mSpawnEntities[i].mFileName,
							mEntitiesLayer.mSpawnEntities[i].mProperties.mNumFrames, mEntitiesLayer.mSpawnEntities[i].mProperties.mAnimSpeed)
					{
						Position = mEntitiesLayer.mSpawnEntities[i].mPosition
					});
				}
				else if (string.Compare(mEntitiesLayer.mSpawnEntities[i].mName, "Robot", true) == 0)
				{
					Game.Instance.ActorsL3AddQueue.Add(new EntityRobot(mEntitiesLayer.mSpawnEntities[i].mFileName, mEntitiesLayer.mSpawnEntities[i].mProperties.mNumFrames,
							mEntitiesLayer.mSpawnEntities[i].mProperties.mAnimSpeed)
					{
						HoverArea = mEntitiesLayer.mSpawnEntities[i].mPosition,
						Position = new Vector2(mEntitiesLayer.mSpawnEntities[i].mPosition.X + 0.1f,
						mEntitiesLayer.mSpawnEntities[i].mPosition.Y + 0.1f)
					});
				}
				else if (string.Compare(mEntitiesLayer.mSpawnEntities[i].mName, "Slime", true) == 0)
				{
					Game.Instance.ActorsL3AddQueue.Add(new EntitySlime(mEntitiesLayer.mSpawnEntities[i].mFileName,
							mEntitiesLayer.mSpawnEntities[i].mProperties.mNumFrames, mEntitiesLayer.mSpawnEntities[i].mProperties.mAnimSpeed)
					{
						Position = mEntitiesLayer.mSpawnEntities[i].mPosition
					});
				}
				else if (string.Compare(mEntitiesLayer.mSpawnEntities[i].mName, "SquareHead", true) == 0)
				{
					Game.Instance.ActorsL3AddQueue.Add(new EntitySquareHead(mEntitiesLayer.mSpawnEntities[i].mFileName,
							mEntitiesLayer.mSpawnEntities[i].mProperties.mNumFrames, mEntitiesLayer.mSpawnEntities[i].mProperties.mAnimSpeed)
					{
						Position = mEntitiesLayer.mSpawnEntities[i].mPosition
					});
				}
				else if (string.Compare(mEntitiesLayer.mSpawnEntities[i].mName, "Teeth", true) == 0)
				{
					Game.Instance.ActorsL3AddQueue.Add(new EntityTeeth(mEntitiesLayer.mSpawnEntities[i].mFileName, mEntitiesLayer.mSpawnEntities[i].mProperties.mNumFrames,
							mEntitiesLayer.mSpawnEntities[i].mProperties.mAnimSpeed)
					{
						Position = mEntitiesLayer.mSpawnEntities[i].mPosition
					});
				}
				else if (string.Compare(mEntitiesLayer.mSpawnEntities[i].mName, "Spare1", true) == 0)
				{
					Game.Instance.ActorsL3AddQueue.Add(new EntitySpare1(mEntitiesLayer.mSpawnEntities[i].mFileName,
							mEntitiesLayer.mSpawnEntities[i].mProperties.mNumFrames, mEntitiesLayer.mSpawnEntities[i].mProperties.mAnimSpeed)
					{
						Position = mEntitiesLayer.mSpawnEntities[i].mPosition
					});
				}
				else if (string.Compare(mEntitiesLayer.mSpawnEntities[i].mName, "Spare2", true) == 0)
				{
					Game.Instance.ActorsL3AddQueue.Add(new EntitySpare2(mEntitiesLayer.mSpawnEntities[i].mFileName,
							mEntitiesLayer.mSpawnEntities[i].mProperties.mNumFrames, mEntitiesLayer.mSpawnEntities[i].mProperties.mAnimSpeed)
					{
						Position = mEntitiesLayer.mSpawnEntities[i].mPosition
					});
				}
				else if (string.Compare(mEntitiesLayer.mSpawnEntities[i].mName, "Player", true) == 0)
				{
					// The player skips the queues and is attached straight to ActorsL4. If several
					// Player entries exist, each one is attached and the last becomes
					// Game.Instance.Player.
					Game.Instance.Player = new EntityPlayer(mEntitiesLayer.mSpawnEntities[i].mPosition, mEntitiesLayer.mSpawnEntities[i].mFileName,
							mEntitiesLayer.mSpawnEntities[i].mProperties.mNumFrames, mEntitiesLayer.mSpawnEntities[i].mProperties.mAnimSpeed);
					Game.Instance.ActorsL4.AddChild(Game.Instance.Player);
				}
			}
			
			for(int i = 0 ; i < mEntitiesLayer.mSpawnEntities.Count ; ++i)
			{
				if (string.Compare(mEntitiesLayer.mSpawnEntities[i].mName, "Liquid", true) == 0)
				{
					Game.Instance.ActorsL4AddQueue.Add(new EntityLiquid(mEntitiesLayer.mSpawnEntities[i].mPosition, mEntitiesLayer.mSpawnEntities[i].mFileName,
							mEntitiesLayer.mSpawnEntities[i].mProperties.mNumFrames, mEntitiesLayer.mSpawnEntities[i].mProperties.mAnimSpeed));									
				}
			}
			
			// Runs after both passes, when every queue holds this level's actors.
			Game.Instance.UpdateSceneActors();
		}
		
        /// <summary>
        /// Parses the current level's .tmx file. A missing file or malformed XML throws after Clear
        /// has already emptied the old state, and reading .Value from a missing required attribute
        /// throws a NullReferenceException.
        /// </summary>
        public void LoadTilemap()
		{
			Clear();
			
		    // Scroll is the default, and a layer's ScrollType property can override it below.
		    // Resetting it here stops the previous level's type from carrying over.
		    Game.mScrollType = Game.ScrollType.Scroll;
			
			// For a level path P and name N this reads LEVELS_PATH + P + "/" + N + ".tmx".
			string filename = Constants.LEVELS_PATH+Game.GetCurrentLevelPath()+"/" + Game.GetCurrentLevelName()+".tmx";

			String xmlDataString = System.IO.File.ReadAllText(filename);
			
			XDocument xmlDoc = XDocument.Parse(xmlDataString);
			
			foreach (XElement map in xmlDoc.Elements("map"))
			{
				// The grid tile size is set before any layer is built, because EntitiesLayer
				// converts cells to positions through DataIndexToPoint, which reads this value.
				WorldLayer.Instance.mGridTileSize = new Vector2i(int.Parse(map.Attribute("tilewidth").Value), int.Parse(map.Attribute("tileheight").Value));

				// Load tile sets
				foreach (XElement ts in map.Elements("tileset"))
				{					
					XElement tsElem = ts;
					// Collision defaults to true for the whole tileset. A Collision property on
					// any of its tiles overrides it, and the last such property read wins.
					bool collision = true;
					string rootPath = "";						
					XAttribute att = tsElem.Attribute("source");
					
					//Check whether we are dealing with an attribute to load from external file
					if(att != null)
					{
						// External tileset files are found relative to the level folder. rootPath
						// keeps the source's directory so that the image path inside that file,
						// which is relative to it, gets this directory as a prefix.
						string tileSetXML = System.IO.File.ReadAllText(Constants.LEVELS_PATH+Game.GetCurrentLevelPath()+"/" + att.Value);
						XDocument tileSetXMLDoc = XDocument.Parse(tileSetXML);
						tsElem = tileSetXMLDoc.Elements("tileset").First();
						rootPath = Path.GetDirectoryName(att.Value)+"/";							
					}
					
					XElement im = tsElem.Element("image");
 					XAttribute nam = tsElem.Attribute("name");
					XAttribute src = im.Attribute("source");
					// firstgid comes from the map's own tileset element, not from the external
					// file, because in the TMX format the map's reference carries it.
					XAttribute firstGid = ts.Attribute("firstgid");
					XAttribute width = im.Attribute("width");
					XAttribute height = im.Attribute("height");
					XAttribute tilewidth = tsElem.Attribute("tilewidth");
					XAttribute tileheight = tsElem.Attribute("tileheight");

					// Missing optional attributes fall back to an empty string or zero instead of
					// failing.
					TileSet tset = new TileSet(nam != null ? nam.Value : "", src != null ? rootPath + src.Value : "", firstGid != null ? uint.Parse(firstGid.Value) : 0,
						width != null ? int.Parse(width.Value) : 0, height != null ? int.Parse(height.Value) : 0,
						tilewidth != null ? int.Parse(tilewidth.Value) : 0, tileheight != null ? int.Parse(tileheight.Value) : 0);
					
					foreach (XElement tile in tsElem.Elements("tile"))
					{
						// Defaults for tiles that omit a property: no movement, one frame, not
						// destructible, and zero speeds and gravity.
						float moveX = 0.0f;
						float moveY = 0.0f;
						float moveSpeed = 0.0f;
						float animSpeed = 0.0f;
						int numFrames = 1;
						bool destructible = false;
						float slideSpeed = 0.0f;
						float gravity = 0.0f;
						
						// Only tiles that have a tile element get an entry, appended in document
						// order. EntitiesLayer indexes this list by gid minus firstgid, so list
						// positions match tile ids only when the tiles are listed from id 0
						// without gaps.
						uint tileId = uint.Parse(tile.Attribute("id").Value);
													
						foreach (XElement p in tile.Elements("properties"))
						{
							foreach (XElement prop in p.Elements("property"))
							{
								// Each property name is checked against every key with no else, so
								// unknown names are ignored and a repeated name keeps its last
								// value. Floats use the invariant culture so "0.5" parses the same
								// in any locale.
								if(String.Compare(prop.Attribute("name").Value, "MoveX", true) == 0)
								{
									moveX = float.Parse(prop.Attribute("value").Value, CultureInfo.InvariantCulture);
								}
								
								if(String.Compare(prop.Attribute("name").Value, "MoveY", true) == 0)
								{
									moveY = float.Parse(prop.Attribute("value").Value, CultureInfo.InvariantCulture);
								}
								
								if(String.Compare(prop.Attribute("name").Value, "MoveSpeed", true) == 0)
								{
									moveSpeed = float.Parse(prop.Attribute("value").Value, CultureInfo.InvariantCulture);
								}
								
								if(String.Compare(prop.Attribute("name").Value, "Destruct", true) == 0)
								{
									// bool.Parse accepts true or false in any letter case and
									// throws on anything else.
									destructible = bool.Parse(prop.Attribute("value").Value);
								}
								
								if(String.Compare(prop.Attribute("name").Value, "Collision", true) == 0)
								{
									collision = bool.Parse(prop.Attribute("value").Value);
								}

								if(String.Compare(prop.Attribute("name").Value, "AnimSpeed", true) == 0)
								{
									animSpeed = float.Parse(prop.Attribute("value").Value, CultureInfo.InvariantCulture);
								}
								
								if(String.Compare(prop.Attribute("name").Value, "Frames", true) == 0)
								{
									numFrames = int.Parse(prop.Attribute("value").Value);
								}
								
								if(String.Compare(prop.Attribute("name").Value, "SlideSpeed", true) == 0)
								{
									slideSpeed = float.Parse(prop.Attribute("value").Value, CultureInfo.InvariantCulture);
								}
								
								if(String.Compare(prop.Attribute("name").Value, "Gravity", true) == 0)
								{
									gravity = float.Parse(prop.Attribute("value").Value, CultureInfo.InvariantCulture);
								}
								
							}
						}
						
						tset.mDataPropertyList.Add(new TileSet.DataProperties(tileId, new Vector2(moveX, moveY), moveSpeed, animSpeed, 
							numFrames, destructible, slideSpeed, gravity));																
					}
				
					// The sprite is created only after all tiles are read, because the collision
					// flag is final only then.
					tset.CreateSprite(collision);

					mTileSets.Add(tset);
				}

			
				// Layers are dispatched by name. Parallax and scroll properties are parsed for
				// every layer, but only Background layers use the parallax values, and names other
				// than World, Entities and Background are skipped.
				foreach (XElement layer in map.Elements("layer"))
				{
					XElement data = layer.Element("data");
					float parallaxSpeed = 0.0f;
					Vector2 parallaxOrigin = new Vector2(0,0);						
					
					foreach (XElement p in layer.Elements("properties"))
					{
						foreach (XElement prop in p.Elements("property"))
						{
							if(String.Compare(prop.Attribute("name").Value, "ParallaxSpeed", true) == 0)
							{
								parallaxSpeed = float.Parse(prop.Attribute("value").Value, CultureInfo.InvariantCulture);
							}
							
							if(String.Compare(prop.Attribute("name").Value, "ParallaxOrigin", true) == 0)
							{
								// ParallaxOrigin must be exactly two comma-separated numbers, so
								// "120,40" gives (120, 40); any other count leaves (0, 0).
								string[] coords = prop.Attribute("value").Value.Split(",".ToCharArray());
								if(coords.Length == 2)
								{
									parallaxOrigin.X = float.Parse(coords[0], CultureInfo.InvariantCulture);
									parallaxOrigin.Y = float.Parse(coords[1], CultureInfo.InvariantCulture);
								}
							}
							
							// Any layer can set the global scroll type, later layers override
							// earlier ones, and an unrecognised value leaves the current type
							// unchanged.
							if(String.Compare(prop.Attribute("name").Value, "ScrollType", true) == 0)
							{
								string scrollType = prop.Attribute("value").Value;
								if(String.Compare(scrollType, "Static", true) == 0)
								{
									Game.mScrollType = Game.ScrollType.Static;
									
								}
								else if(String.Compare(scrollType, "Flick", true) == 0)
								{
									Game.mScrollType = Game.ScrollType.Flick;
									
								}
								else if(String.Compare(scrollType, "Scroll", true) == 0)
								{
								
									Game.mScrollType = Game.ScrollType.Scroll;
								}
							}
						}
					}
					
					// A second World or Entities layer replaces the first, while each Background
					// layer is added alongside the others.
					if(String.Compare(layer.Attribute("name").Value, "World", true) == 0)
					{
						WorldLayer.Instance.mCollisionLayer = new WorldLayer.CollisionLayer(int.Parse(layer.Attribute("width").Value), int.Parse(layer.Attribute("height").Value), data.Value);
					}
					else if(String.Compare(layer.Attribute("name").Value, "Entities", true) == 0)
					{
						mEntitiesLayer = new EntitiesLayer(int.Parse(layer.Attribute("width").Value), int.Parse(layer.Attribute("height").Value), data.Value);
					}
					else if(String.Compare(layer.Attribute("name").Value, "Background", true) == 0)
					{						
						BackgroundLayer.Instance.AddNewLayer(int.Parse(layer.Attribute("width").Value), int.Parse(layer.Attribute("height").Value), parallaxSpeed, parallaxOrigin, data.Value);
					}
				}
			}
		}
		
		
		/// <summary>
		/// Hands the scene's world and background layers to the matching singletons, world first.
		/// </summary>
		public void CreateScene(Layer background, Layer world)
		{
			
			WorldLayer.Instance.Create(world);
			BackgroundLayer.Instance.Create(background);
		}
		
		
		
		public void DebugDraw()
		{
		}
		
		/// <summary>
		/// Multiplies cell indices by the grid tile size: with 16 by 16 tiles, cell (3, 5) gives
		/// (48, 80).
		/// </summary>
		public Vector2 DataIndexToPoint(Vector2i dataIndex)
		{
			return new Vector2(dataIndex.X * WorldLayer.Instance.mGridTileSize.X, dataIndex.Y * WorldLayer.Instance.mGridTileSize.Y);
		}
	}
}
