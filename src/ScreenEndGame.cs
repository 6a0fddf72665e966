/*
 * Shows three outro images in turn after the game ends and moves between them through a
 * ScreenTransition. A press raises mScreenNum and starts a transition. While the transition runs,
 * input is ignored, and when it reports its switch point the current image is swapped for the
 * next. The third press leaves for the unlocked-machine screen if a new machine was unlocked,
 * otherwise for the main menu.
 */
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.Core;

namespace LifeOfPixel
{
	public class ScreenEndGame : ScreenBase
	{
		public SpriteTile Screen1 { get; set; }
		public SpriteTile Screen2 { get; set; }
		public SpriteTile Screen3 { get; set; }
		
		/// <summary>
		/// Non-null only while a transition runs, and cleared once it reports done; Update takes no
		/// input while it is set.
		/// </summary>
		private ScreenTransition mCurrentTransition;
		private int mScreenNum;
		
		public ScreenEndGame () : base()
		{
			Screen1 = Support.Menu_TextureLibrary.TiledSpriteFromFile("/Application/assets/Outro01.png", 1, 1);

			Screen1.Scale = new Vector2(1.0f, 1.0f);
			Screen1.Position = new Vector2(0, 0);
			
			Screen2 = Support.Menu_TextureLibrary.TiledSpriteFromFile("/Application/assets/Outro02.png", 1, 1);

			Screen2.Scale = new Vector2(1.0f, 1.0f);
			Screen2.Position = new Vector2(0, 0);
			
			Screen3 = Support.Menu_TextureLibrary.TiledSpriteFromFile("/Application/assets/Outro03.png", 1, 1);

			Screen3.Scale = new Vector2(1.0f, 1.0f);
			Screen3.Position = new Vector2(0, 0);

			mScreenNum = 0;
		}
		
		public override void Enter ()
		{
			AddChild(Screen1);
			
			Game.UI.AddChild(this);
		}
		
		public override void Update (float dt)
		{			
			if(mCurrentTransition != null)
			{
				bool wasSwitched;
				bool isTransitionDone = mCurrentTransition.UpdateTransition(dt, out wasSwitched);
				if(wasSwitched)
				{
					// mScreenNum already holds the new index here: 1 swaps image 1 for image 2,
					// and 2 swaps image 2 for image 3.
					switch(mScreenNum)
					{
					case 1:
						RemoveChild(Screen1, true);
						AddChild(Screen2);
						break;
					case 2:
						RemoveChild(Screen2, true);
						AddChild(Screen3);
						break;
					}
					
					// Called after every swap at the switch point, before the transition goes on.
					mCurrentTransition.ReaddScreen();
				}
				
				if(isTransitionDone)
				{
					mCurrentTransition = null;
				}
			}
			else if(Constants.SKIP_START_SCREEN || (PlayerInput.AnyButton()))
			{
				mScreenNum++;
				if(mScreenNum == 3)
				{
					if(Game.UI.mLevelComplete.mNewMachineUnlocked > 0)
					{
						Game.UI.GotoUnlockedScreen();
					}
					else
					{
						Game.Instance.ReturnToMainMenu();
					}
				}
				else
				{
					mCurrentTransition = new ScreenTransition();
				}
			}
		}
		
		public override void Exit ()
		{
			Game.UI.RemoveChild(this, true);
			RemoveChild(Screen1, true);
			RemoveChild(Screen2, true);
			RemoveChild(Screen3, true);
			
			// Reset to 0 so the next visit starts again on the first image.
			mScreenNum = 0;
		}
	}
}
