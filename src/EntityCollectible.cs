/*
 * A pickup that plays a looping idle animation and is collected when it overlaps the player, after
 * which it plays a sound for its type and dies. The Type picks between two sprite sources: Door
 * collectibles draw through one static EntitySpriteList shared by every Door instance and queued
 * on the L2 actor layer, while Special collectibles each load their own tiled sprite. OnEnter and
 * OnExit keep public static counts per type and remember the first sprite seen for each.
 * StaticReset clears the maxima and the remembered sprites but leaves the current counts alone.
 */
#define USE_UPDATE_BATCHING
using System;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Imaging;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.Core.Audio;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using Sce.PlayStation.HighLevel.UI;
using static LifeOfPixel.Support;

namespace LifeOfPixel
{
    public class EntityCollectible : PhysicsGameEntity
    {
        public SpriteTile Sprite { get; set; }
        public AnimationAction IdleAnimation { get; set; }
		/// <summary>
		/// Each instance has its own optimiser; Door items update it through the shared sprite
		/// list, Special items through the entity itself.
		/// </summary>
		RenderOptimisation mRenderOptimisation = new RenderOptimisation();
		/// <summary>
		/// Static, so every Door collectible shares it: the constructor takes a sprite from it with
		/// Init and OnExit hands the sprite back with DeInit.
		/// </summary>
		private static EntitySpriteList mEntitySpriteList = new EntitySpriteList();
        /// <summary>
        /// Goes up once for each Door collectible that enters and down once for each that exits, so
        /// it holds how many are currently live.
        /// </summary>
        public static int mNumDoorCollectibles = 0;
        public static int mMaxDoorCollectibles = 0;
        public static int mNumSpecialCollectibles = 0;
        public static int mMaxSpecialCollectibles = 0;
        /// <summary>
        /// The first entered sprite of each type is kept here until StaticReset sets it back to
        /// null; later items do not replace it.
        /// </summary>
        public static SpriteTile mDoorSprite = null;
        public static SpriteTile mSpecialSprite = null;
        
        public enum Type
        {
                  Door,
                  Special,
        }
        Type mType;

        public static void StaticReset()
        {
            mMaxDoorCollectibles = 0;
            mMaxSpecialCollectibles = 0;
            mDoorSprite = null;
            mSpecialSprite = null;
        }

        /// <summary>
        /// Counts are raised before base.OnEnter runs, and the sprite is recorded only when none is
        /// set yet, so the first item of a type wins.
        /// </summary>
        public override void OnEnter()
        {
            if( mType == Type.Door )
            {
                ++mNumDoorCollectibles;
                if( mDoorSprite == null )
                {
                    mDoorSprite = Sprite;
                }
            }

            if( mType == Type.Special )
            {
                ++mNumSpecialCollectibles;
                if( mSpecialSprite == null )
                {
                    mSpecialSprite = Sprite;
                }
            }
            
            base.OnEnter();
        }

        /// <summary>
        /// The animation is stopped and released before the sprite is returned. Only Door sprites
        /// came from the shared list, so only they get DeInit; Special sprites were loaded on their
        /// own.
        /// </summary>
        public override void OnExit()
        {
            Sprite.StopAllActions();
            IdleAnimation = null;
			if( mType == Type.Door )
			{
            	mEntitySpriteList.DeInit( Sprite );
				--mNumDoorCollectibles;
			}
            if( mType == Type.Special )
			{
				--mNumSpecialCollectibles;
			}
            base.OnExit();
        }
        
        /// <summary>
        /// The sprite has to exist before the animation and the collision bounds, because both are
        /// built from it.
        /// </summary>
        public EntityCollectible( Type type, string fileName, Vector2 position, int numFrames, float animSpeed, float gravity )
        {
            Position = position;
            mType = type;
			if( mType == Type.Door )
			{
            	Sprite = mEntitySpriteList.Init( position, fileName, numFrames, Game.Instance.ActorsL2AddQueue );
			}

            if( mType == Type.Special )
            {
                Sprite = Game_TextureLibrary.TiledSpriteFromFile( fileName, numFrames, 1 );
            }
           
            IdleAnimation = new AnimationAction( Sprite, 0, numFrames, animSpeed, true );
            Sprite.RunAction( IdleAnimation );

            CollisionBounds = GameEntity.GetCollisionBounds( Sprite );
            GravityForce = gravity;
            // An exact zero gravity marks a floating item: collision is turned off and Tick skips
            // the physics step for it.
            if( GravityForce == 0 )
            {
                m_collisionEnabled = false;
            }
        }
        
        public override void Tick( float dt )
        {
            if( mType == Type.Door )
            {            
				// The visibility update runs before any movement, using world bounds made from the
				// local collision bounds plus the current position.
				mRenderOptimisation.UpdateESL( mEntitySpriteList, Sprite, CollisionBounds + Position );
            }
			if( mType == Type.Special )
			{
				mRenderOptimisation.Update( this, Sprite, CollisionBounds + Position );
			}
            
            // Physics moves Position but not the sprite, so the sprite is synced after each step.
            // Without gravity it is synced only while mAttachedToEntity is set.
            if( GravityForce != 0 )
            {
                base.Tick( dt );
                Sprite.Position = Position;
            }
            else if( mAttachedToEntity != null )
            {
                Sprite.Position = Position;
            }
            
            EntityPlayer player = Game.Instance.Player;
            // Both boxes are moved from local to world space by adding each entity's position
            // before the overlap test.
            Bounds2 collectibleBounds = CollisionBounds + Position;
            Bounds2 playerColBounds = player.CollisionBounds + player.Position;
            if( Game_TextureLibrary.DoBoundsOverlap( collectibleBounds, playerColBounds ) )
            {
                if( mType == Type.Door )
                {
                    Support.SoundSystem.Instance.Play( "coin_collect.wav" );
                }
                else if( mType == Type.Special )
                {
                    Support.SoundSystem.Instance.Play( "special_collect.wav" );
                }
                    
                // Die runs in the same tick as the sound, so an item can be collected once at
                // most.
                Die( null, 0 );
            }
        }
    }
}
