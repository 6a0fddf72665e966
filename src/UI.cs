/*
 * The root node that owns one prebuilt instance of every screen and switches between them. The
 * Goto methods only record a ScreenTransition aimed at a screen. Tick, scheduled every frame,
 * advances that transition, swaps screens when it reports so, and updates the current screen only
 * while no transition is pending. ChangeScreen calls Exit on the old screen before Enter on the
 * new one.
 */
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Imaging;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

namespace LifeOfPixel
{
	public class UI : Node
	{
		public ScreenTitle mTitle;
		public ScreenMainMenu mMainMenu;
		public ScreenMachines mMachines;
		public ScreenLevels mLevels;
		public ScreenCredits mCredits;
		public ScreenIntro mIntro;
		public ScreenGameIntro mGameIntro;
		public ScreenGame mGame;
		public ScreenEndGame mEndGame;
		public ScreenLevelComplete mLevelComplete;
		public ScreenUnlocked mUnlocked;
		
		ScreenTransition mCurrentTransition;
		
		/// <summary>
		/// This is null until the first screen change; ChangeScreen accepts null as the old or the
		/// new screen.
		/// </summary>
		public ScreenBase mCurrentScreen;
		
		/// <summary>
		/// The static font is built at type load and built again by the constructor, which disposes
		/// the one it replaces.
		/// </summary>
		public static Font m_FontR32 = 
			new Font("/Application/assets/fonts/hoog0553.ttf",32, FontStyle.Regular);
		
		public static Font FontR32
		{
			get { return m_FontR32; }
		}
		
		/// <summary>
		/// Passing the current screen runs its Exit and then its Enter, which rebuilds its
		/// per-visit state; passing null leaves no active screen.
		/// </summary>
		public void ChangeScreen(ScreenBase newScreen)
		{
			if(mCurrentScreen != null)
			{
				mCurrentScreen.Exit();
			}

			mCurrentScreen = newScreen;
			
			if(mCurrentScreen != null)
			{
				mCurrentScreen.Enter();
			}
		}
		
		public UI ()
		{
			// Any reference to the earlier font taken before this point is left pointing at a
			// disposed Font.
			m_FontR32.Dispose();
			m_FontR32 = 
				new Font("/Application/assets/fonts/hoog0553.ttf",32, FontStyle.Regular);
			
			AdHocDraw += new DDraw(Draw);
	
			mTitle = new ScreenTitle();
			mMainMenu = new ScreenMainMenu();
			mMachines = new ScreenMachines();
			mLevels = new ScreenLevels();
			mIntro = new ScreenIntro();
			mGameIntro = new ScreenGameIntro();
			mCredits = new ScreenCredits();
			mGame = new ScreenGame();
			mEndGame = new ScreenEndGame();
			mLevelComplete = new ScreenLevelComplete();
			mUnlocked = new ScreenUnlocked();
			
			// With interval 0 and not paused, Tick runs every frame.
			Scheduler.Instance.Schedule(this, Tick, 0, false, 0);
		}
		
		public void GotoTitleScreen()
		{
			// Each Goto replaces any pending transition, so a second call before the first
			// finishes discards the first.
			mCurrentTransition = new ScreenTransition{
				mNextScreen = mTitle,
			};
		}
		
		public void GotoMainMenuScreen()
		{		
			mCurrentTransition = new ScreenTransition{
				mNextScreen = mMainMenu,
			};
		}
		
		public void GotoMachinesScreen()
		{
			mCurrentTransition = new ScreenTransition{
				mNextScreen = mMachines,
			};
		}
		
		public void GotoLevelsScreen(Machines machine)
		{
			// The machine is set before the transition, so it is in place when mLevels.Enter later
			// runs.
			mLevels.mMachine = machine;
			
			mCurrentTransition = new ScreenTransition{
				mNextScreen = mLevels,
			};
		}
		
		public void GotoIntroScreen()
		{
			mCurrentTransition = new ScreenTransition{
				mNextScreen = mIntro,
			};
		}
		
		public void GotoGameIntroScreen()
		{
			mCurrentTransition = new ScreenTransition{
				mNextScreen = mGameIntro,
			};
		}
		
		public void GotoCreditsScreen()
		{
			mCurrentTransition = new ScreenTransition{
				mNextScreen = mCredits,
			};
		}
		
		public void GotoGameScreen()
		{
			mCurrentTransition = new ScreenTransition{
				mNextScreen = mGame,
			};
		}
		
		public void GotoLevelCompleteScreen()
		{
			mCurrentTransition = new ScreenTransition{
				mNextScreen = mLevelComplete,
			};
		}
		
		public void GotoUnlockedScreen()
		{
			mCurrentTransition = new ScreenTransition{
				mNextScreen = mUnlocked,
			};
		}
		
		public void GotoEndGameScreen()
		{
			mCurrentTransition = new ScreenTransition{
				mNextScreen = mEndGame,
			};
		}
		
		public void Tick(float dt)
		{	
			if(mCurrentTransition != null)
			{
				bool changeScreen;
				// The transition reports two things: whether to swap screens now, through
				// changeScreen, and whether it has finished. Both can happen on the same frame;
				// the swap runs first, then the transition is cleared. No screen Update runs on
				// any frame a transition is pending.
				bool transitionDone = mCurrentTransition.UpdateTransition(dt, out changeScreen);
				
				if(changeScreen == true)
				{
					mCurrentTransition.ChangeScreen();
				}
				
				if(transitionDone == true)
				{
					mCurrentTransition = null;
				}
			}
			else if(mCurrentScreen != null)
			{
				mCurrentScreen.Update(dt);
			}
		}
		
		public void Draw()
		{
		}

	}
}
