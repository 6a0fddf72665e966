using System.Collections.Generic;
using Sce.PlayStation.Core;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

namespace LifeOfPixel
{
	/// <summary>
	/// Base of every actor in the ActorsL1 to ActorsL4 layers. It ticks while it is in the running
	/// scene, hands its collision entries to the collider each tick, takes damage and leaves its
	/// layer when it dies.
	/// </summary>
	public class GameEntity : Node
	{
		/// <summary>
		/// Speed, in pixels per frame, of the fastest damage particles, and how long they live in
		/// seconds.
		/// </summary>
		public const float DAMAGE_PARTICLE_POWER = 5.0f;
		public const float DAMAGE_PARTICLE_LIFE = 1.0f;

		public float Health { get; set; }

		/// <summary>
		/// Seconds left during which enemies skip their steering; counts down in Tick.
		/// </summary>
		public float InvincibleTime { get; set; }

		/// <summary>
		/// Ticks run since the entity entered the scene.
		/// </summary>
		public int FrameCount { get; set; }

		/// <summary>
		/// Filled by the constructors. The collider forgets its entries after every pass, so Tick
		/// adds these again each frame.
		/// </summary>
		public List<PhysicsCollider.CollisionEntry> CollisionDatas = new List<PhysicsCollider.CollisionEntry>();

		public override void OnEnter()
		{
			Scheduler.Instance.Schedule(this, Tick, 0, false);

			base.OnEnter();
		}

		public override void OnExit()
		{
			Scheduler.Instance.Unschedule(this, Tick);

			base.OnExit();
		}

		public virtual void Tick(float dt)
		{
			++FrameCount;

			if (InvincibleTime > 0.0f)
			{
				InvincibleTime = FMath.Max(InvincibleTime - dt, 0.0f);
			}

			foreach (PhysicsCollider.CollisionEntry entry in CollisionDatas)
			{
				Game.Instance.Collider.Add(entry);
			}
		}

		/// <summary>
		/// Called by the collider when this entity's entry overlaps owner's; collider is owner's
		/// node.
		/// </summary>
		public virtual void CollideTo(GameEntity owner, Node collider)
		{
		}

		/// <summary>
		/// Called by the collider on the other side of the same overlap.
		/// </summary>
		public virtual void CollideFrom(GameEntity owner, Node collider)
		{
		}

		public virtual void TakeDamage(float damage, Vector2? source)
		{
			Health -= damage;

			if (Health <= 0.0f)
			{
				Die(source, damage);
			}
		}

		/// <summary>
		/// Queues the entity for removal from the layer it is in; Game.UpdateSceneActors removes
		/// it, which runs OnExit. Dying again before that queues nothing more.
		/// </summary>
		public virtual void Die(Vector2? source, float damage)
		{
			Game game = Game.Instance;
			List<GameEntity> removeQueue = null;

			if (Parent == game.ActorsL1)
			{
				removeQueue = game.ActorsL1RemoveQueue;
			}
			else if (Parent == game.ActorsL2)
			{
				removeQueue = game.ActorsL2RemoveQueue;
			}
			else if (Parent == game.ActorsL3)
			{
				removeQueue = game.ActorsL3RemoveQueue;
			}
			else if (Parent == game.ActorsL4)
			{
				removeQueue = game.ActorsL4RemoveQueue;
			}

			if (removeQueue != null && !removeQueue.Contains(this))
			{
				removeQueue.Add(this);
			}
		}

		/// <summary>
		/// A burst of amount death particles from position, heading away from source.
		/// </summary>
		public void SpawnDamageParticles(Vector2 position, Vector2 source, float amount, Vector4 colour)
		{
			Vector2 away = position - source;
			// A source right on the position gives no direction, so the burst goes up.
			away = away.LengthSquared() > 0.0f ? away.Normalize() : Vector2.UnitY;

			Game.Instance.ParticleEffectsDeath.AddParticlesBurst((int)amount, position, away, colour, DAMAGE_PARTICLE_POWER, DAMAGE_PARTICLE_LIFE);
		}

		/// <summary>
		/// One tile of the sprite, from 0,0 in the entity's space.
		/// </summary>
		public static Bounds2 GetCollisionBounds(SpriteTile sprite)
		{
			return new Bounds2(Vector2.Zero, sprite.TextureInfo.TileSizeInPixelsf);
		}

		/// <summary>
		/// World centre of the collision box of a sprite node (the colliders are sprites), through
		/// its own and its parents' transforms.
		/// </summary>
		public static Vector2 GetCollisionCenter(Node node)
		{
			return node.LocalToWorld(GetCollisionBounds((SpriteTile)node).Center);
		}
	}
}
