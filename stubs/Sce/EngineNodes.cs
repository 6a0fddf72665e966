// Stand-in for the handheld runtime's 2D engine (scene graph part), written for this build from
// how the game calls it. It is not the real engine and draws nothing.
using System.Collections.Generic;
using System.IO;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Imaging;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

namespace Sce.PlayStation.HighLevel.GameEngine2D
{
	/// <summary>
	/// A scene graph node. OnEnter and OnExit run when the node joins or leaves the running scene;
	/// its scheduled functions and actions only run while it is in the running scene.
	/// </summary>
	public class Node
	{
		public delegate void DDraw();

		/// <summary>
		/// Called by Director.Render while the node is visible in the running scene.
		/// </summary>
		public event DDraw AdHocDraw;

		private List<Node> mChildren = new List<Node>();

		// True between joining and leaving the running scene.
		internal bool mInScene;

		public Node Parent { get; private set; }
		public Vector2 Position { get; set; }
		public Vector2 Scale { get; set; } = new Vector2(1.0f, 1.0f);
		public bool Visible { get; set; } = true;

		/// <summary>
		/// Adding a node that is already a child here does nothing; a node with another parent is
		/// taken from it first.
		/// </summary>
		public void AddChild(Node child)
		{
			if (child.Parent == this)
			{
				return;
			}
			if (child.Parent != null)
			{
				child.Parent.RemoveChild(child, false);
			}

			lock (mChildren)
			{
				mChildren.Add(child);
			}
			child.Parent = this;

			if (mInScene)
			{
				child.JoinRunningScene();
			}
		}

		/// <summary>
		/// Does nothing for null or a node that is not a child here. With doCleanup the child's
		/// actions and scheduled functions are stopped too (see Cleanup).
		/// </summary>
		public void RemoveChild(Node child, bool doCleanup)
		{
			if (child == null || child.Parent != this)
			{
				return;
			}

			lock (mChildren)
			{
				mChildren.Remove(child);
			}
			child.Parent = null;
			child.LeaveRunningScene();

			if (doCleanup)
			{
				child.Cleanup();
			}
		}

		public void RemoveAllChildren(bool doCleanup)
		{
			foreach (Node child in ChildrenSnapshot())
			{
				RemoveChild(child, doCleanup);
			}
		}

		/// <summary>
		/// Stops the actions and scheduled functions of this node and of all its descendants. The
		/// node stays where it is. Safe to call from another thread (a finalizer).
		/// </summary>
		public void Cleanup()
		{
			StopAllActions();
			Scheduler.Instance.UnscheduleAll(this);

			foreach (Node child in ChildrenSnapshot())
			{
				child.Cleanup();
			}
		}

		/// <summary>
		/// Not called by the engine.
		/// </summary>
		public virtual void Update(float dt)
		{
		}

		public virtual void OnEnter()
		{
		}

		public virtual void OnExit()
		{
		}

		/// <summary>
		/// Makes this node the action's target and starts it; it is updated every frame while this
		/// node is in the running scene, until it stops. Running an action again restarts it.
		/// </summary>
		public void RunAction(ActionBase action)
		{
			action.Target = this;
			action.Run();

			if (action.IsRunning)
			{
				ActionManager.Add(action);
			}
		}

		public void StopAction(ActionBase action)
		{
			if (action != null && action.Target == this)
			{
				ActionManager.Remove(action);
				action.Stop();
			}
		}

		public void StopAllActions()
		{
			foreach (ActionBase action in ActionManager.RemoveAll(this))
			{
				action.Stop();
			}
		}

		/// <summary>
		/// Local to parent space: scale, then move by Position.
		/// </summary>
		public Matrix3 GetTransform()
		{
			return new Matrix3(new Vector2(Scale.X, 0.0f), new Vector2(0.0f, Scale.Y), Position);
		}

		/// <summary>
		/// A point in this node's space, through its own and its parents' transforms.
		/// </summary>
		public Vector2 LocalToWorld(Vector2 point)
		{
			for (Node node = this; node != null; node = node.Parent)
			{
				point = node.GetTransform().TransformPoint(point);
			}
			return point;
		}

		internal Node[] ChildrenSnapshot()
		{
			lock (mChildren)
			{
				return mChildren.ToArray();
			}
		}

		internal void JoinRunningScene()
		{
			if (mInScene)
			{
				return;
			}
			mInScene = true;
			OnEnter();

			foreach (Node child in ChildrenSnapshot())
			{
				if (child.Parent == this)
				{
					child.JoinRunningScene();
				}
			}
		}

		internal void LeaveRunningScene()
		{
			if (!mInScene)
			{
				return;
			}
			mInScene = false;
			OnExit();

			foreach (Node child in ChildrenSnapshot())
			{
				child.LeaveRunningScene();
			}
		}

		internal void RaiseAdHocDraw()
		{
			DDraw handlers = AdHocDraw;
			if (handlers != null)
			{
				handlers();
			}
		}

		/// <summary>
		/// What this node puts on the screen line (an image file name or a text), or null.
		/// </summary>
		internal virtual string ScreenItem()
		{
			return null;
		}

		internal static string ImageName(TextureInfo info)
		{
			if (info == null || info.Texture == null || info.Texture.FileName == null)
			{
				return null;
			}
			return Path.GetFileName(info.Texture.FileName);
		}
	}

	public class Scene : Node
	{
		public Camera Camera { get; private set; }

		public Scene()
		{
			Camera = new Camera2D();
			Camera.SetViewFromViewport();
		}
	}

	/// <summary>
	/// One tile of a texture drawn on Quad (a unit square by default) in the node's space.
	/// </summary>
	public class SpriteTile : Node
	{
		public TextureInfo TextureInfo { get; set; }
		public Vector4 Color = new Vector4(1.0f, 1.0f, 1.0f, 1.0f);
		public TRS Quad = new TRS(new Bounds2(new Vector2(0.0f, 0.0f), new Vector2(1.0f, 1.0f)));
		public bool FlipU;
		public bool FlipV;

		private int mTileIndex1D;

		public SpriteTile(TextureInfo textureInfo)
		{
			TextureInfo = textureInfo;
		}

		/// <summary>
		/// Tiles count along each row of the texture, row after row.
		/// </summary>
		public int TileIndex1D
		{
			get { return mTileIndex1D; }
			set { mTileIndex1D = value; }
		}

		public Vector2i TileIndex2D
		{
			get { return new Vector2i(mTileIndex1D % Columns, mTileIndex1D / Columns); }
			set { mTileIndex1D = value.X + value.Y * Columns; }
		}

		private int Columns
		{
			get { return (TextureInfo != null && TextureInfo.NumTiles.X > 0) ? TextureInfo.NumTiles.X : 1; }
		}

		internal override string ScreenItem()
		{
			// A fully transparent sprite is not seen.
			return Color.W > 0.0f ? ImageName(TextureInfo) : null;
		}
	}

	/// <summary>
	/// Sprites sharing one texture, held as children.
	/// </summary>
	public class SpriteList : Node
	{
		public TextureInfo TextureInfo { get; set; }

		public SpriteList(TextureInfo textureInfo)
		{
			TextureInfo = textureInfo;
		}
	}

	public class RawSpriteTile
	{
		public TRS Quad;
		public Vector2i TileIndex2D;
		public bool FlipU;
		public bool FlipV;

		public RawSpriteTile(TRS quad, Vector2i tileIndex2D, bool flipU, bool flipV)
		{
			Quad = quad;
			TileIndex2D = tileIndex2D;
			FlipU = flipU;
			FlipV = flipV;
		}
	}

	/// <summary>
	/// Tiles of one texture kept as plain data rather than nodes.
	/// </summary>
	public class RawSpriteTileList : Node
	{
		public List<RawSpriteTile> Sprites = new List<RawSpriteTile>();
		public TextureInfo TextureInfo { get; set; }

		public RawSpriteTileList(TextureInfo textureInfo)
		{
			TextureInfo = textureInfo;
		}

		internal override string ScreenItem()
		{
			return Sprites.Count > 0 ? ImageName(TextureInfo) : null;
		}
	}

	public class Label : Node
	{
		public string Text { get; set; }
		public FontMap FontMap { get; set; }
		public Vector4 Color = new Vector4(1.0f, 1.0f, 1.0f, 1.0f);

		internal override string ScreenItem()
		{
			return (Color.W > 0.0f && !string.IsNullOrEmpty(Text)) ? Text : null;
		}
	}
}

namespace Sce.PlayStation.HighLevel.GameEngine2D.Base
{
	/// <summary>
	/// A texture cut into NumTiles columns and rows.
	/// </summary>
	public class TextureInfo
	{
		public Texture2D Texture { get; private set; }
		public Vector2i NumTiles { get; private set; }

		public TextureInfo(Texture2D texture)
			: this(texture, new Vector2i(1, 1))
		{
		}

		public TextureInfo(Texture2D texture, Vector2i numTiles)
		{
			Texture = texture;
			NumTiles = numTiles;
		}

		public Vector2 TextureSizef
		{
			get { return new Vector2(Texture.Width, Texture.Height); }
		}

		public Vector2 TileSizeInPixelsf
		{
			get { return new Vector2(Texture.Width / (float)NumTiles.X, Texture.Height / (float)NumTiles.Y); }
		}
	}

	public class FontMap : System.IDisposable
	{
		public Font Font { get; private set; }

		public FontMap(Font font, int fontMapWidth)
		{
			Font = font;
		}

		public void Dispose()
		{
		}
	}

	public class Camera
	{
		// The screen, in pixels.
		internal const float ViewportWidth = 960.0f;
		internal const float ViewportHeight = 544.0f;

		public virtual void SetViewFromViewport()
		{
		}

		/// <summary>
		/// A screen point given from -1 to 1 on each axis ((0,0) the centre, Y up) to world space.
		/// </summary>
		public virtual Vector2 NormalizedToWorld(Vector2 point)
		{
			return point;
		}
	}

	public class Camera2D : Camera
	{
		// Half the width and height of the view, in world units.
		private Vector2 mHalfSize = new Vector2(ViewportWidth * 0.5f, ViewportHeight * 0.5f);

		public Vector2 Center { get; set; }

		/// <summary>
		/// One world unit per pixel, centred on the world origin.
		/// </summary>
		public override void SetViewFromViewport()
		{
			mHalfSize = new Vector2(ViewportWidth * 0.5f, ViewportHeight * 0.5f);
			Center = new Vector2(0.0f, 0.0f);
		}

		/// <summary>
		/// A view of the given height, as wide as the screen's aspect makes it.
		/// </summary>
		public void SetViewFromHeightAndCenter(float height, Vector2 center)
		{
			mHalfSize = new Vector2(height * 0.5f * ViewportWidth / ViewportHeight, height * 0.5f);
			Center = center;
		}

		public override Vector2 NormalizedToWorld(Vector2 point)
		{
			return Center + new Vector2(point.X * mHalfSize.X, point.Y * mHalfSize.Y);
		}
	}
}
