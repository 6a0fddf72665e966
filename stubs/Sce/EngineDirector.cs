// Stand-in for the handheld runtime's 2D engine (director, scheduler and actions), written for
// this build from how the game calls it. It is not the real engine: it draws nothing, and Render
// prints what the screen would show instead.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

namespace Sce.PlayStation.HighLevel.GameEngine2D
{
	/// <summary>
	/// Functions called every frame (or every interval seconds) for a node, while that node is in
	/// the running scene. Lower priorities run first, then in the order scheduled.
	/// </summary>
	public class Scheduler
	{
		private class Entry
		{
			public Node mTarget;
			public Action<float> mFunc;
			public float mInterval;
			public bool mPaused;
			public int mPriority;
			public float mElapsed;
			public bool mRemoved;
		}

		public static Scheduler Instance { get; } = new Scheduler();

		private List<Entry> mEntries = new List<Entry>();

		/// <summary>
		/// Scheduling a function that is already scheduled for the node only updates its interval
		/// and paused state.
		/// </summary>
		public void Schedule(Node target, Action<float> func, float interval, bool paused, int priority = 0)
		{
			lock (mEntries)
			{
				Entry entry = Find(target, func);
				if (entry != null)
				{
					entry.mInterval = interval;
					entry.mPaused = paused;
					return;
				}

				entry = new Entry() { mTarget = target, mFunc = func, mInterval = interval, mPaused = paused, mPriority = priority };
				int index = mEntries.Count;
				while (index > 0 && mEntries[index - 1].mPriority > priority)
				{
					--index;
				}
				mEntries.Insert(index, entry);
			}
		}

		public void Unschedule(Node target, Action<float> func)
		{
			lock (mEntries)
			{
				Entry entry = Find(target, func);
				if (entry != null)
				{
					entry.mRemoved = true;
					mEntries.Remove(entry);
				}
			}
		}

		internal void UnscheduleAll(Node target)
		{
			lock (mEntries)
			{
				foreach (Entry entry in mEntries)
				{
					if (entry.mTarget == target)
					{
						entry.mRemoved = true;
					}
				}
				mEntries.RemoveAll(entry => entry.mTarget == target);
			}
		}

		internal void Tick(float dt)
		{
			Entry[] entries;
			lock (mEntries)
			{
				entries = mEntries.ToArray();
			}

			// Entries removed during this tick are skipped; entries added during it wait for the
			// next one.
			foreach (Entry entry in entries)
			{
				if (entry.mRemoved || entry.mPaused || !entry.mTarget.mInScene)
				{
					continue;
				}

				if (entry.mInterval > 0.0f)
				{
					entry.mElapsed += dt;
					if (entry.mElapsed < entry.mInterval)
					{
						continue;
					}
					float elapsed = entry.mElapsed;
					entry.mElapsed = 0.0f;
					entry.mFunc(elapsed);
				}
				else
				{
					entry.mFunc(dt);
				}
			}
		}

		private Entry Find(Node target, Action<float> func)
		{
			foreach (Entry entry in mEntries)
			{
				if (entry.mTarget == target && entry.mFunc == func)
				{
					return entry;
				}
			}
			return null;
		}
	}

	/// <summary>
	/// Something a node runs over time (Node.RunAction). It is updated once per frame while it is
	/// running and its target is in the running scene; it ends by calling Stop.
	/// </summary>
	public class ActionBase
	{
		// Held by ActionManager's list.
		internal bool mRegistered;

		public Node Target { get; set; }
		public bool IsRunning { get; protected set; }

		public virtual void Run()
		{
			IsRunning = true;
		}

		public virtual void Stop()
		{
			IsRunning = false;
		}

		public virtual void Update(float dt)
		{
		}
	}

	/// <summary>
	/// Runs its actions one after the other; an action without a target gets the sequence's.
	/// </summary>
	public class Sequence : ActionBase, IEnumerable<ActionBase>
	{
		private List<ActionBase> mActions = new List<ActionBase>();
		private int mIndex;

		public void Add(ActionBase action)
		{
			mActions.Add(action);
		}

		public override void Run()
		{
			base.Run();
			mIndex = 0;
			StartCurrent();
		}

		public override void Stop()
		{
			if (IsRunning && mIndex < mActions.Count && mActions[mIndex].IsRunning)
			{
				mActions[mIndex].Stop();
			}
			base.Stop();
		}

		public override void Update(float dt)
		{
			if (mIndex >= mActions.Count)
			{
				Stop();
				return;
			}

			ActionBase current = mActions[mIndex];
			current.Update(dt);
			if (!current.IsRunning && IsRunning)
			{
				++mIndex;
				StartCurrent();
			}
		}

		// Starts the action at mIndex; actions that finish as soon as they start (CallFunc) are
		// passed straight away.
		private void StartCurrent()
		{
			while (IsRunning && mIndex < mActions.Count)
			{
				ActionBase action = mActions[mIndex];
				if (action.Target == null)
				{
					action.Target = Target;
				}
				action.Run();
				if (action.IsRunning)
				{
					return;
				}
				++mIndex;
			}

			if (IsRunning)
			{
				Stop();
			}
		}

		public IEnumerator<ActionBase> GetEnumerator()
		{
			return mActions.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	/// <summary>
	/// Waits Duration seconds. It ends on an update, never when it starts, even with Duration 0.
	/// </summary>
	public class DelayTime : ActionBase
	{
		private float mElapsed;

		public float Duration { get; set; }

		public override void Run()
		{
			base.Run();
			mElapsed = 0.0f;
		}

		public override void Update(float dt)
		{
			mElapsed += dt;
			if (mElapsed >= Duration)
			{
				Stop();
			}
		}
	}

	/// <summary>
	/// Calls its function when it starts, and ends there.
	/// </summary>
	public class CallFunc : ActionBase
	{
		public Action Func { get; set; }

		public CallFunc(Action func)
		{
			Func = func;
		}

		public override void Run()
		{
			base.Run();
			if (Func != null)
			{
				Func();
			}
			Stop();
		}
	}

	/// <summary>
	/// The running actions. Safe to change from another thread (a finalizer).
	/// </summary>
	internal static class ActionManager
	{
		private static List<ActionBase> mActions = new List<ActionBase>();

		public static void Add(ActionBase action)
		{
			lock (mActions)
			{
				if (!action.mRegistered)
				{
					action.mRegistered = true;
					mActions.Add(action);
				}
			}
		}

		public static void Remove(ActionBase action)
		{
			lock (mActions)
			{
				if (action.mRegistered)
				{
					action.mRegistered = false;
					mActions.Remove(action);
				}
			}
		}

		public static List<ActionBase> RemoveAll(Node target)
		{
			lock (mActions)
			{
				List<ActionBase> removed = mActions.FindAll(action => action.Target == target);
				foreach (ActionBase action in removed)
				{
					action.mRegistered = false;
				}
				mActions.RemoveAll(action => action.Target == target);
				return removed;
			}
		}

		public static void Tick(float dt)
		{
			ActionBase[] actions;
			lock (mActions)
			{
				actions = mActions.ToArray();
			}

			foreach (ActionBase action in actions)
			{
				if (!action.mRegistered)
				{
					continue;
				}
				if (action.IsRunning && action.Target != null && action.Target.mInScene)
				{
					action.Update(dt);
				}
				if (!action.IsRunning)
				{
					Remove(action);
				}
			}
		}
	}

	public class Director
	{
		// Every Update advances the game by one frame of this many seconds.
		private const float FrameTime = 1.0f / 60.0f;

		private static Director mInstance;

		private int mFrameCount;
		private List<string> mLastScreen;

		public static Director Instance
		{
			get
			{
				if (mInstance == null)
				{
					mInstance = new Director();
				}
				return mInstance;
			}
		}

		/// <summary>
		/// The capacities are for the device's sprite and line buffers; nothing is drawn here.
		/// </summary>
		public static void Initialize(int spriteCapacity, int drawHelpersCapacity)
		{
			mInstance = new Director();
		}

		public Scene CurrentScene { get; private set; }
		public GraphicsState GL { get; } = new GraphicsState();
		public DrawHelpers DrawHelpers { get; } = new DrawHelpers();

		/// <summary>
		/// The scene joins as the running one (its nodes get OnEnter); a scene running before
		/// leaves.
		/// </summary>
		public void RunWithScene(Scene scene, bool manualLoop)
		{
			if (CurrentScene != null)
			{
				CurrentScene.LeaveRunningScene();
			}
			CurrentScene = scene;
			scene.JoinRunningScene();
		}

		/// <summary>
		/// One frame: the scheduled functions, then the actions.
		/// </summary>
		public void Update()
		{
			Scheduler.Instance.Tick(FrameTime);
			ActionManager.Tick(FrameTime);
		}

		/// <summary>
		/// Walks the visible nodes of the running scene in draw order, calling their AdHocDraw
		/// handlers, and prints what the screen shows whenever that changes: the frame number,
		/// then the image file names of the sprites and the texts of the labels, each once, in
		/// draw order, separated by " | ".
		/// </summary>
		public void Render()
		{
			++mFrameCount;

			List<string> screen = new List<string>();
			if (CurrentScene != null)
			{
				Visit(CurrentScene, screen, new HashSet<string>());
			}

			if (mLastScreen == null || !screen.SequenceEqual(mLastScreen))
			{
				mLastScreen = screen;
				Console.WriteLine(string.Join(" | ", new string[] { mFrameCount.ToString() }.Concat(screen)));
			}
		}

		private static void Visit(Node node, List<string> screen, HashSet<string> seen)
		{
			if (!node.Visible)
			{
				return;
			}

			node.RaiseAdHocDraw();

			string item = node.ScreenItem();
			if (item != null && seen.Add(item))
			{
				screen.Add(item);
			}

			foreach (Node child in node.ChildrenSnapshot())
			{
				Visit(child, screen, seen);
			}
		}

		public void PostSwap()
		{
		}
	}
}

namespace Sce.PlayStation.HighLevel.GameEngine2D.Base
{
	public class GraphicsState
	{
		public ScreenContext Context { get; } = new ScreenContext();

		public void SetBlendMode(BlendMode mode)
		{
		}
	}

	public class ScreenContext
	{
		public void SwapBuffers()
		{
		}
	}

	/// <summary>
	/// Debug shapes; nothing is drawn.
	/// </summary>
	public class DrawHelpers
	{
		public void SetColor(Vector4 color)
		{
		}

		public void DrawBounds2(Bounds2 bounds)
		{
		}

		public void DrawBounds2Fill(Bounds2 bounds)
		{
		}
	}
}
