/*
 * Plays a short intro of three full-screen images, one after another. Enter shows the first image,
 * attaches this screen to the UI and starts the title music. Each press in Update moves the screen
 * number up by one and starts a ScreenTransition. When that transition passes its threshold, the
 * current image is swapped for the next one. The third press goes straight to the title screen.
 * Exit detaches everything and resets the counter so the intro can be entered again.
 */
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Imaging;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.HighLevel.UI;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

using static LifeOfPixel.Support;

namespace LifeOfPixel
{
	public class ScreenGameIntro: ScreenBase 
	{
		public SpriteTile Screen1 { get; set; }
		public SpriteTile Screen2 { get; set; }
		public SpriteTile Screen3 { get; set; }
		/// <summary>
		/// Non-null only while a transition is running; button input is ignored until it ends.
		/// </summary>
		private ScreenTransition mCurrentTransition;
		
		/// <summary>
		/// Counts presses, not the image shown: it is one ahead of the visible image while a
		/// transition runs.
		/// </summary>
		private int mScreenNum;
		
		public ScreenGameIntro ()
		{
			Screen1 = Support.Menu_TextureLibrary.TiledSpriteFromFile("/Application/assets/Intro01.png",1,1);
			Screen1.Scale = new Vector2(1.0f,1.0f);
			Screen1.Position = new Vector2(0.0f,0.0f);
			
			Screen2 = Support.Menu_TextureLibrary.TiledSpriteFromFile("/Application/assets/Intro02.png",1,1);
			Screen2.Scale = new Vector2(1.0f,1.0f);
			Screen2.Position = new Vector2(0.0f,0.0f);

			Screen3 = Support.Menu_TextureLibrary.TiledSpriteFromFile("/Application/assets/Intro03.png",1,1);
			Screen3.Scale = new Vector2(1.0f,1.0f);
			Screen3.Position = new Vector2(0.0f,0.0f);

			mScreenNum = 0;
		}
		
		public override void Enter()
		{
			AddChild (Screen1);
			Game.UI.AddChild( this );
			MusicSystem.Instance.PlayNoClobber( "game_title_screen.mp3" );
		}

		public override void Update( float dt )
		{
			if( mCurrentTransition != null )
			{
				bool passThreshold;
				bool ended = mCurrentTransition.UpdateTransition( dt, out passThreshold );
				// The swap happens at the threshold rather than at the start, so the change is
				// hidden by the transition. For example, the first press sets mScreenNum to 1, and
				// at the threshold Screen1 is replaced by Screen2.
				if( passThreshold )
				{
					switch( mScreenNum )
					{
						case 1:
							RemoveChild(Screen1,true);
							AddChild( Screen2 );
							break;
						case 2:
							RemoveChild(Screen2,true);
							AddChild( Screen3 );
							break;							
					}
					
					mCurrentTransition.ReaddScreen();
				}
				
				if( ended )
				{
					mCurrentTransition = null;
				}
			}
			else if( Constants.SKIP_START_SCREEN || PlayerInput.AnyButton() )
			{
				mScreenNum += 1;
				
				// The third press leaves before creating a transition, so no fourth image is ever
				// needed.
				if(mScreenNum == 3)
				{
					Game.UI.GotoTitleScreen();
					return;
				}
				
				mCurrentTransition = new ScreenTransition();
			}
		}
		
		public override void Exit()
	    {
			Game.UI.RemoveChild ( this, true );
			RemoveChild(Screen1,true);
			RemoveChild(Screen2,true);
			RemoveChild(Screen3,true);
			// Reset so a later Enter starts again from Screen1.
			mScreenNum = 0;
		}
	}
}
