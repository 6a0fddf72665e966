using System;
using System.Collections.Generic;

using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Audio;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Imaging;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

namespace LifeOfPixel
{
	/// <summary>
	/// Shared helpers for the screens and entities: texture caches, animation, particles, sound,
	/// music, shared entity sprite lists and on-screen culling.
	/// </summary>
	public static class Support
	{
		/// <summary>
		/// Level art. TilemapManager.Clear empties it at every level load.
		/// </summary>
		public static TextureLibrary Game_TextureLibrary = new TextureLibrary();

		/// <summary>
		/// Menus and overlays; never cleared.
		/// </summary>
		public static TextureLibrary Menu_TextureLibrary = new TextureLibrary();

		/// <summary>
		/// 0-255 channels to the 0-1 colour that sprites and particles take.
		/// </summary>
		public static Vector4 Color(int r, int g, int b, int a)
		{
			return new Vector4(r / 255.0f, g / 255.0f, b / 255.0f, a / 255.0f);
		}

		/// <summary>
		/// One flag per pixel, row after row from the top of the image, true where the pixel is
		/// not fully transparent.
		/// </summary>
		public static bool[] BuildCollisionMap(string imagePath)
		{
			Image image = new Image(imagePath);
			image.Decode();

			int width = image.Size.Width;
			int height = image.Size.Height;
			byte[] pixels = image.ToBuffer();

			bool[] map = new bool[width * height];
			for (int i = 0; i < map.Length; ++i)
			{
				// RGBA, so the alpha of pixel i is its fourth byte.
				map[i] = pixels[i * 4 + 3] != 0;
			}
			return map;
		}

		/// <summary>
		/// Frees a label's font map and the font it was built from, for a label that owns both; a
		/// label not built yet (null) is skipped.
		/// </summary>
		public static void ReleaseLabelFont(Label label)
		{
			if (label != null)
			{
				label.FontMap.Dispose();
				label.FontMap.Font.Dispose();
			}
		}

//----------------------------------------------Textures-------------------------------------------

		public class TextureLibrary
		{
			private Dictionary<string, TextureInfo> mCache = new Dictionary<string, TextureInfo>();

			/// <summary>
			/// The same file cut into a different grid gets its own entry.
			/// </summary>
			internal TextureInfo TextureInfoFromFile(string path, int columns, int rows)
			{
				string key = path + "#" + columns + "x" + rows;
				TextureInfo info;
				if (!mCache.TryGetValue(key, out info))
				{
					info = new TextureInfo(new Texture2D(path, false), new Vector2i(columns, rows));
					mCache.Add(key, info);
				}
				return info;
			}

			public SpriteTile SpriteFromFile(string path)
			{
				return TiledSpriteFromFile(path, 1, 1);
			}

			/// <summary>
			/// The sprite's quad is one tile in pixels, so at scale 1 it draws at the image's own
			/// size.
			/// </summary>
			public SpriteTile TiledSpriteFromFile(string path, int columns, int rows)
			{
				SpriteTile sprite = new SpriteTile(TextureInfoFromFile(path, columns, rows));
				SizeToTile(sprite);
				return sprite;
			}

			public void ClearCache()
			{
				mCache.Clear();
			}

			/// <summary>
			/// Touching edges count as overlapping.
			/// </summary>
			public bool DoBoundsOverlap(Bounds2 a, Bounds2 b)
			{
				return a.Min.X <= b.Max.X && b.Min.X <= a.Max.X &&
				       a.Min.Y <= b.Max.Y && b.Min.Y <= a.Max.Y;
			}

			internal static void SizeToTile(SpriteTile sprite)
			{
				sprite.Quad = new TRS(new Bounds2(Vector2.Zero, sprite.TextureInfo.TileSizeInPixelsf));
			}
		}

//----------------------------------------------Animation-------------------------------------------

		/// <summary>
		/// Steps a sprite's tile through the frames [start, end), spread evenly over the given
		/// time. A looping one runs until stopped; a single run holds the last frame and stops, and
		/// running it again starts it over.
		/// </summary>
		public class AnimationAction : ActionBase
		{
			private SpriteTile mSprite;
			private int mStart;
			private int mCount;
			private float mTime;
			private bool mLoop;
			private float mElapsed;
			private bool mFinished;

			public AnimationAction(SpriteTile sprite, int start, int end, float time, bool loop)
			{
				mSprite = sprite;
				mStart = start;
				mCount = System.Math.Max(end - start, 1);
				mTime = time;
				mLoop = loop;
			}

			/// <summary>
			/// Runs through every tile of the sprite's texture.
			/// </summary>
			public AnimationAction(SpriteTile sprite, float time, bool loop)
				: this(sprite, 0, sprite.TextureInfo.NumTiles.X * sprite.TextureInfo.NumTiles.Y, time, loop)
			{
			}

			public void Reset()
			{
				mElapsed = 0.0f;
				mFinished = false;
				mSprite.TileIndex1D = mStart;
			}

			public override void Update(float dt)
			{
				// Updated again after finishing means it was run again.
				if (mFinished)
				{
					Reset();
				}

				mElapsed += dt;

				if (mTime <= 0.0f)
				{
					// No duration: the first frame is all there is.
					mSprite.TileIndex1D = mStart;
				}
				else if (mLoop)
				{
					mElapsed = mElapsed % mTime;
					mSprite.TileIndex1D = mStart + System.Math.Min((int)(mElapsed / mTime * mCount), mCount - 1);
					return;
				}
				else if (mElapsed < mTime)
				{
					mSprite.TileIndex1D = mStart + System.Math.Min((int)(mElapsed / mTime * mCount), mCount - 1);
					return;
				}
				else
				{
					mSprite.TileIndex1D = mStart + mCount - 1;
				}

				if (!mLoop)
				{
					mFinished = true;
					Stop();
				}
			}
		}

//----------------------------------------------Particles-------------------------------------------

		/// <summary>
		/// Particles of one texture. Each moves by its velocity (pixels per 1/60 s frame), slows
		/// and fades over its life, and is removed when the life is over.
		/// </summary>
		public class ParticleEffectsManager : SpriteList
		{
			public const string PARTICLE_PATH = "/Application/assets/";
			public const float PARTICLE_DRAG = 6.0f;				// velocity lost per second, as a share
			public const float PARTICLE_SPREAD = 1.0471976f;		// radians either side of the direction (60 degrees)

			private class Particle
			{
				public SpriteTile mSprite;
				public Vector2 mVelocity;
				public Vector4 mColour;
				public float mAge;
				public float mLife;
			}

			private List<Particle> mParticles = new List<Particle>();

			/// <summary>
			/// The texture is read from /Application/assets/; it is kept for the whole game, so it
			/// goes through the menu library, which levels do not clear.
			/// </summary>
			public ParticleEffectsManager(string textureName)
				: base(Menu_TextureLibrary.TextureInfoFromFile(PARTICLE_PATH + textureName, 1, 1))
			{
				Scheduler.Instance.Schedule(this, UpdateParticles, 0, false);
			}

			public void EnterLevel()
			{
				foreach (Particle particle in mParticles)
				{
					RemoveChild(particle.mSprite, true);
				}
				mParticles.Clear();
			}

			/// <summary>
			/// Each particle leaves within the spread around direction, at between half and all of
			/// power.
			/// </summary>
			public void AddParticlesBurst(int count, Vector2 position, Vector2 direction, Vector4 colour, float power, float life)
			{
				for (int i = 0; i < count; ++i)
				{
					float angle = Game.Instance.Random.NextSignedFloat() * PARTICLE_SPREAD;
					float speed = power * (0.5f + 0.5f * Game.Instance.Random.NextFloat());

					SpriteTile sprite = new SpriteTile(TextureInfo);
					Vector2 size = TextureInfo.TileSizeInPixelsf;
					// Centred on its position.
					sprite.Quad = new TRS(new Bounds2(size * -0.5f, size * 0.5f));
					sprite.Position = position;
					sprite.Color = colour;
					AddChild(sprite);

					mParticles.Add(new Particle() {
						mSprite = sprite,
						mVelocity = direction.Rotate(angle) * speed,
						mColour = colour,
						mAge = 0.0f,
						mLife = life
					});
				}
			}

			private void UpdateParticles(float dt)
			{
				float drag = FMath.Max(0.0f, 1.0f - PARTICLE_DRAG * dt);

				for (int i = mParticles.Count - 1; i >= 0; --i)
				{
					Particle particle = mParticles[i];
					particle.mAge += dt;

					if (particle.mAge >= particle.mLife)
					{
						RemoveChild(particle.mSprite, true);
						mParticles.RemoveAt(i);
						continue;
					}

					particle.mSprite.Position += particle.mVelocity * (dt * 60.0f);
					particle.mVelocity *= drag;

					float fade = 1.0f - particle.mAge / particle.mLife;
					Vector4 c = particle.mColour;
					particle.mSprite.Color = new Vector4(c.X, c.Y, c.Z, c.W * fade);
				}
			}
		}

//----------------------------------------------Sound-------------------------------------------

		/// <summary>
		/// Sound effects, from files under /Application/assets/sounds/; one player per sound.
		/// </summary>
		public class SoundSystem
		{
			public static SoundSystem Instance = new SoundSystem();

			public const string SOUND_PATH = "/Application/assets/sounds/";

			private Dictionary<string, SoundPlayer> mPlayers = new Dictionary<string, SoundPlayer>();

			private SoundPlayer GetPlayer(string name)
			{
				SoundPlayer player;
				if (!mPlayers.TryGetValue(name, out player))
				{
					player = new Sound(SOUND_PATH + name).CreatePlayer();
					mPlayers.Add(name, player);
				}
				return player;
			}

			/// <summary>
			/// Starts the sound from the beginning, even if it is playing.
			/// </summary>
			public void Play(string name)
			{
				SoundPlayer player = GetPlayer(name);
				player.Stop();
				player.Play();
			}

			/// <summary>
			/// Plays only when that sound is not playing already.
			/// </summary>
			public void PlayNoClobber(string name)
			{
				SoundPlayer player = GetPlayer(name);
				if (player.Status != SoundStatus.Playing)
				{
					player.Play();
				}
			}
		}

		/// <summary>
		/// Looping music, one track at a time, from files under /Application/assets/sounds/.
		/// </summary>
		public class MusicSystem
		{
			public static MusicSystem Instance = new MusicSystem();

			private BgmPlayer mPlayer;
			private string mCurrentName;

			/// <summary>
			/// Leaves the track alone if it is already playing; otherwise whatever plays is
			/// stopped and the track starts.
			/// </summary>
			public void PlayNoClobber(string name)
			{
				if (mPlayer != null && mCurrentName == name && mPlayer.Status == BgmStatus.Playing)
				{
					return;
				}

				StopAll();

				mPlayer = new Bgm(SoundSystem.SOUND_PATH + name).CreatePlayer();
				mPlayer.Loop = true;
				mPlayer.Play();
				mCurrentName = name;
			}

			public void Stop(string name)
			{
				if (mCurrentName == name)
				{
					StopAll();
				}
			}

			public void StopAll()
			{
				if (mPlayer != null)
				{
					mPlayer.Stop();
					mPlayer.Dispose();
					mPlayer = null;
				}
				mCurrentName = null;
			}
		}

//----------------------------------------------Shared sprite lists-------------------------------------------

		/// <summary>
		/// Holds a shared SpriteList in a layer, which only takes GameEntity.
		/// </summary>
		private class SpriteListEntity : GameEntity
		{
		}

		/// <summary>
		/// One SpriteList per texture, shared by all entities of a kind. A new list is handed to
		/// the layer through the add queue given to Init; once every sprite has been taken back
		/// out (the level's entities have left), the next Init starts a new list.
		/// Sprites sit in the list at world positions, so their owners move them.
		/// </summary>
		public class EntitySpriteList
		{
			private class Entry
			{
				public SpriteList mList;
				public int mCount;
			}

			private Dictionary<string, Entry> mEntries = new Dictionary<string, Entry>();
			private Dictionary<SpriteTile, string> mSpriteFiles = new Dictionary<SpriteTile, string>();

			protected virtual SpriteTile CreateSprite(TextureInfo info)
			{
				return new SpriteTile(info);
			}

			public SpriteTile Init(Vector2 position, string file, int frames, List<GameEntity> addQueue)
			{
				Entry entry;
				if (!mEntries.TryGetValue(file, out entry))
				{
					TextureInfo info = Game_TextureLibrary.TextureInfoFromFile(file, frames, 1);
					entry = new Entry() { mList = new SpriteList(info), mCount = 0 };
					mEntries.Add(file, entry);

					SpriteListEntity holder = new SpriteListEntity();
					holder.AddChild(entry.mList);
					addQueue.Add(holder);
				}

				SpriteTile sprite = CreateSprite(entry.mList.TextureInfo);
				TextureLibrary.SizeToTile(sprite);
				sprite.Position = position;
				entry.mList.AddChild(sprite);
				++entry.mCount;
				mSpriteFiles.Add(sprite, file);

				return sprite;
			}

			public void DeInit(SpriteTile sprite)
			{
				string file;
				if (!mSpriteFiles.TryGetValue(sprite, out file))
				{
					return;
				}
				mSpriteFiles.Remove(sprite);

				Entry entry = mEntries[file];
				entry.mList.RemoveChild(sprite, true);
				--entry.mCount;
				if (entry.mCount == 0)
				{
					mEntries.Remove(file);
				}
			}
		}

		/// <summary>
		/// EntitySpriteList whose sprites know their list.
		/// </summary>
		public class EntitySpriteListD : EntitySpriteList
		{
			protected override SpriteTile CreateSprite(TextureInfo info)
			{
				return new SpriteD(info, this);
			}

			public new SpriteD Init(Vector2 position, string file, int frames, List<GameEntity> addQueue)
			{
				return (SpriteD)base.Init(position, file, frames, addQueue);
			}
		}

		/// <summary>
		/// A sprite of an EntitySpriteListD.
		/// </summary>
		public class SpriteD : SpriteTile
		{
			private EntitySpriteListD mEntitySpriteList;

			public SpriteD(TextureInfo info, EntitySpriteListD entitySpriteList) : base(info)
			{
				mEntitySpriteList = entitySpriteList;
			}

			public void DeInit()
			{
				mEntitySpriteList.DeInit(this);
			}

			public void UpdateESL(RenderOptimisation renderOptimisation, Bounds2 bounds)
			{
				renderOptimisation.UpdateESL(mEntitySpriteList, this, bounds);
			}
		}

//----------------------------------------------Culling-------------------------------------------

		/// <summary>
		/// Shows a sprite only while its bounds are on screen. One per entity.
		/// </summary>
		public class RenderOptimisation
		{
			private SpriteTile mAttachedSprite;

			/// <summary>
			/// For a sprite of the entity's own: the first call makes it the entity's child.
			/// </summary>
			public void Update(GameEntity entity, SpriteTile sprite, Bounds2 bounds)
			{
				if (mAttachedSprite != sprite)
				{
					entity.AddChild(sprite);
					mAttachedSprite = sprite;
				}
				sprite.Visible = Game.Instance.IsBoundOnScreen(bounds);
			}

			/// <summary>
			/// For a sprite that lives in a shared EntitySpriteList.
			/// </summary>
			public void UpdateESL(EntitySpriteList list, SpriteTile sprite, Bounds2 bounds)
			{
				sprite.Visible = Game.Instance.IsBoundOnScreen(bounds);
			}
		}
	}
}
