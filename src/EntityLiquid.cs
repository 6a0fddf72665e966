/*
 * An animated liquid area that traps the player. Each tick it checks whether the centre of the
 * player's world bounds lies inside its own bounds. On that first entry it snaps a nearby player
 * to its X, stops them, sets mInLiquid and plays a sound. All liquid sprites come from one static
 * EntitySpriteList queued on the L4 actor layer, and OnExit returns them.
 */
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Imaging;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.Core.Audio;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using Sce.PlayStation.HighLevel.UI;
using System.Xml.Linq;
using static LifeOfPixel.Support;

namespace LifeOfPixel
{
	public class EntityLiquid : GameEntity
	{
		public SpriteTile Sprite { get; set; }
		public AnimationAction IdleAnimation { get; set; }
		public Bounds2 CollisionBounds;
		RenderOptimisation mRenderOptimisation = new RenderOptimisation();
		private static EntitySpriteList mEntitySpriteList = new EntitySpriteList();
        public const float SINK_SPEED = 0.2f;

		public EntityLiquid( Vector2 startPosition, string fileName, int numFrames, float animSpeed )
		{
			Position = startPosition;
			Sprite = mEntitySpriteList.Init( startPosition, fileName, numFrames, Game.Instance.ActorsL4AddQueue );
			IdleAnimation = new AnimationAction( Sprite, 0, numFrames, animSpeed, true );
			CollisionBounds = GetCollisionBounds( Sprite );
			Sprite.RunAction( IdleAnimation );
		}
		
		public override void Tick( float dt )
		{
			mRenderOptimisation.UpdateESL( mEntitySpriteList, Sprite, CollisionBounds + Position );
			
			base.Tick( dt );
			
			EntityPlayer player = Game.Instance.Player;

			Bounds2 playerBounds = player.CollisionBounds + player.Position;
			Bounds2 liquidBounds = CollisionBounds + Position;
			// The mInLiquid check makes this fire only once per entry, since the flag is set
			// inside the block.
			if( !player.mInLiquid && liquidBounds.IsInside( playerBounds.Center ) )
			{
				// The player is pulled to the liquid's X only when close. For example, if the
				// player's CollisionBounds.Max.X is 20, the snap happens within 12 units of the
				// liquid's position.
				if( ( player.Position - Position ).Length() < player.CollisionBounds.Max.X * 0.6f )
				{
					player.Position = new Vector2( Position.X, player.Position.Y );
				}
				player.Velocity = Vector2.Zero;
				player.mInLiquid = true;
				Support.SoundSystem.Instance.Play( "player_water_die.wav" );
			}
		}
        public override void OnExit()
        {
            Sprite.StopAllActions();
            IdleAnimation = null;
            // The sprite was taken from the shared list in the constructor, so it is handed back
            // here after the animation is stopped.
            mEntitySpriteList.DeInit( Sprite );
            base.OnExit();
        }
	}
}
