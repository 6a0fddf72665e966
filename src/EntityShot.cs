/*
 * A projectile that falls slowly under a small negative gravity and hurts the player on contact.
 * Its sprite is shot.png in the current level's folder, so each level supplies its own image. The
 * shot dies on its first contact with the player, a wall or a floor, or when it lands.
 */
#define USE_UPDATE_BATCHING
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
	public class EntityShot : PhysicsGameEntity
	{
		public SpriteTile Sprite { get; set; }
		static Vector2 SHOT_AIR_FRICTION = new Vector2( 1.0f, 1.0f );
		private const float SHOT_GRAVITY = -0.001f;
        private const float SHOT_DAMAGE = 5.0f;
        
		RenderOptimisation mRenderOptimisation = new RenderOptimisation();

		public EntityShot()
		{
			// The path is built from the level currently loaded, so a shot must be created while a
			// level is active.
			Sprite = Game_TextureLibrary.SpriteFromFile( Constants.LEVELS_PATH + Game.GetCurrentLevelPath() + "/shot.png" );
            CollisionBounds = GetCollisionBounds( Sprite );
			GravityForce = SHOT_GRAVITY;
			AirFriction = SHOT_AIR_FRICTION;
		}

        public override void Tick( float dt )
        {
			mRenderOptimisation.Update( this, Sprite, CollisionBounds + Position );
			
			base.Tick( dt );
			
			EntityPlayer player = Game.Instance.Player;
			Bounds2 shotBounds = CollisionBounds + Position;
			Bounds2 playerBounds = player.CollisionBounds + player.Position;
			// Damage goes first and the shot's position is passed as the source; Die follows right
			// away, so a shot hits the player once at most.
			if( Game_TextureLibrary.DoBoundsOverlap( playerBounds, shotBounds ) )
			{
				player.TakeDamage( SHOT_DAMAGE, Position );
				Die(null,0);
			}
		}
		public override void OnWallCollision()
		{
			Die(null,0);
		}
		public override void OnLanded ()
		{
			Die(null,0);
		}
		public override void OnFloorCollision ()
		{
			Die(null,0);
		}
		
		/// <summary>
		/// Forwards to the base Die unchanged.
		/// </summary>
		public override void Die( Vector2? source, float damage )
		{
			base.Die( source, damage );
		}
	}
}
