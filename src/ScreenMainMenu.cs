/*
 * Runs the title menu: a background strip scrolls left behind three buttons (new game, resume,
 * credits) that respond to touch or to the square and cross buttons. Update sends each frame
 * either to an open confirmation screen, which takes all input until its own Update returns false,
 * or to UpdateMainMenuScreen. That method scrolls the strip, tracks which button is touched, moves
 * the highlight sprite and starts the chosen action. Enter builds the node tree that Exit takes
 * down, and the resume button stays disabled while the progression manager reports a new game.
 */
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Environment;
using Sce.PlayStation.Core.Graphics;

namespace LifeOfPixel
{
	public class ScreenMainMenu : ScreenBase
	{
		public SpriteTile MenuBackground { get; set; }
		/// <summary>
		/// Three copies of one image laid side by side 544 units apart, so the strip keeps filling
		/// the view while it scrolls.
		/// </summary>
		public SpriteTile[] MenuScrollBackground { get; set; }
		public SpriteTile Button1 { get; set; }
		public SpriteTile Button2 { get; set; }
		public SpriteTile Button3 { get; set; }
		public SpriteTile ButtonSelect { get; set; }
		
		/// <summary>
		/// Left edge of the first scroll tile. Exit does not reset it, so the strip picks up where
		/// it stopped on the next Enter.
		/// </summary>
		private Vector2 m_menuScrollPos;
		
		/// <summary>
		/// Non-null while the confirmation screen is open; Update then gives all input to it
		/// instead of the menu.
		/// </summary>
		public ScreenConfirm mConfirmScreen = null;
		
		public Label mButton1Text;
		public Label mButton2Text;
		public Label mButton3Text;
		
		public Label mButton1ShadowText;
		public Label mButton2ShadowText;
		public Label mButton3ShadowText;
		
		public Node TextNode { get; set; }
		
		/// <summary>
		/// Hit rectangles for each button, from its position to its position plus the texture size.
		/// </summary>
		public Bounds2 mButton1Bounds;
		public Bounds2 mButton2Bounds;
		public Bounds2 mButton3Bounds;

		/// <summary>
		/// Touch flags stay set after the finger lifts, and that release is what fires the button's
		/// action.
		/// </summary>
		private bool mButton1Touched = false;
		private bool mButton2Touched = false;
		private bool mButton3Touched = false;
		
		public ScreenMainMenu () : base()
		{
			MenuBackground = Support.Menu_TextureLibrary.TiledSpriteFromFile("/Application/assets/MainMenu.png", 1, 1);
			
			MenuScrollBackground = new SpriteTile[3];
			for(int m = 0; m < 3; m++)
			{
				MenuScrollBackground[m] = Support.Menu_TextureLibrary.TiledSpriteFromFile("/Application/assets/MainMenuScroll.png", 1, 1);
				MenuScrollBackground[m].Scale = new Vector2(1.0f, 1.0f);
			}			
			
			Button1 = Support.Menu_TextureLibrary.TiledSpriteFromFile("/Application/assets/Button.png", 1, 1);
			Button2 = Support.Menu_TextureLibrary.TiledSpriteFromFile("/Application/assets/Button.png", 1, 1);
			Button3 = Support.Menu_TextureLibrary.TiledSpriteFromFile("/Application/assets/Button.png", 1, 1);
			ButtonSelect = Support.Menu_TextureLibrary.TiledSpriteFromFile("/Application/assets/ButtonOn.png", 1, 1);

			MenuBackground.Scale = new Vector2(1.0f, 1.0f);
			MenuBackground.Position = new Vector2(0, 0);
			
			// All three buttons share one texture, so this size serves for every layout and hit
			// rectangle below.
			Vector2 buttonSize = Button1.TextureInfo.TextureSizef;
			//BUTTON 1
			Button1.Scale = new Vector2(1.0f, 1.0f);
			// Centres the button across the viewport with a 2-unit shift; the buttons stack
			// downward 80 units apart, at y 238, 158 and 78.
			Button1.Position = new Vector2(Constants.SCENE_VIEWPORT.X * 0.5f - buttonSize.X * 0.5f + 2, 238);
			
			mButton1Text = new Label();
			
			mButton1Text.Text = (string.Format("New game"));
			
			float halfTextWidth = UI.FontR32.GetTextWidth(mButton1Text.Text) * 0.5f;
			
			// Centres the label on the button: for a button at (100,238) of size 200x60 and text
			// 120 wide, the label lands at (100+100-60, 238+30-12) = (140,256).
			mButton1Text.Position = (Button1.Position + (buttonSize * 0.5f) + new Vector2(-halfTextWidth, -12));
			
			mButton1Bounds = new Bounds2(Button1.Position, Button1.Position + buttonSize);
			
			mButton1Text.FontMap = new FontMap(UI.FontR32, 512);
			mButton1Text.Color = new Vector4(1.0f,1.0f,1.0f,1.0f);
			
			mButton1ShadowText = new Label();
			
			mButton1ShadowText.Text = (mButton1Text.Text);
			// A black copy offset 3 right and 3 down forms a drop shadow.
			mButton1ShadowText.Position = (mButton1Text.Position + new Vector2(3, -3));
			
			mButton1ShadowText.FontMap = new FontMap(new Sce.PlayStation.Core.Imaging.Font("/Application/assets/fonts/hoog0553.ttf", 32, Sce.PlayStation.Core.Imaging.FontStyle.Regular), 512);
			mButton1ShadowText.Color = new Vector4(0.0f,0.0f,0.0f,1.0f);
			
			//BUTTON 2
			Button2.Scale = new Vector2(1.0f, 1.0f);
			Button2.Position = new Vector2(Constants.SCENE_VIEWPORT.X * 0.5f - buttonSize.X * 0.5f + 2, 158);
			
			mButton2Text = new Label();
			
			mButton2Text.Text = (string.Format("Resume Game"));
			Sce.PlayStation.Core.Imaging.Font resumeFont = new Sce.PlayStation.Core.Imaging.Font("/Application/assets/fonts/hoog0553.ttf", 32, Sce.PlayStation.Core.Imaging.FontStyle.Regular);
			halfTextWidth = resumeFont.GetTextWidth(mButton2Text.Text) * 0.5f;
			
			mButton2Text.Position = (Button2.Position + (buttonSize * 0.5f) + new Vector2(-halfTextWidth, -12));
			
			mButton2Bounds = new Bounds2(Button2.Position, Button2.Position + buttonSize);
			
			mButton2Text.FontMap = new FontMap(resumeFont, 512);
			mButton2Text.Color = new Vector4(1.0f,1.0f,1.0f,1.0f);
			
			mButton2ShadowText = new Label();
			
			mButton2ShadowText.Text = (mButton2Text.Text);
			mButton2ShadowText.Position = (mButton2Text.Position + new Vector2(3, -3));
			
			mButton2ShadowText.FontMap = new FontMap(new Sce.PlayStation.Core.Imaging.Font("/Application/assets/fonts/hoog0553.ttf", 32, Sce.PlayStation.Core.Imaging.FontStyle.Regular), 512);
			mButton2ShadowText.Color = new Vector4(0.0f,0.0f,0.0f,1.0f);
			
			//BUTTON 3
			Button3.Scale = new Vector2(1.0f, 1.0f);
			Button3.Position = new Vector2(Constants.SCENE_VIEWPORT.X * 0.5f - buttonSize.X * 0.5f + 2, 78);
			
			mButton3Text = new Label();
			
			mButton3Text.Text = (string.Format("Credits"));
			Sce.PlayStation.Core.Imaging.Font creditsFont = new Sce.PlayStation.Core.Imaging.Font("/Application/assets/fonts/hoog0553.ttf", 32, Sce.PlayStation.Core.Imaging.FontStyle.Regular);
			halfTextWidth = creditsFont.GetTextWidth(mButton3Text.Text) * 0.5f;
			
			mButton3Text.Position = (Button3.Position + (buttonSize * 0.5f) + new Vector2(-halfTextWidth, -12));
			
			mButton3Bounds = new Bounds2(Button3.Position, Button3.Position + buttonSize);
			
			mButton3Text.FontMap = new FontMap(creditsFont, 512);
			mButton3Text.Color = new Vector4(1.0f,1.0f,1.0f,1.0f);
			
			mButton3ShadowText = new Label();
			
			mButton3ShadowText.Text = (mButton3Text.Text);
			mButton3ShadowText.Position = (mButton3Text.Position + new Vector2(3, -3));
			
			mButton3ShadowText.FontMap = new FontMap(new Sce.PlayStation.Core.Imaging.Font("/Application/assets/fonts/hoog0553.ttf", 32, Sce.PlayStation.Core.Imaging.FontStyle.Regular), 512);
			mButton3ShadowText.Color = new Vector4(0.0f,0.0f,0.0f,1.0f);

			
			// Each shadow is added ahead of its white label, so the text is drawn over it.
			TextNode = new Node();
			TextNode.AddChild(mButton1ShadowText);
			TextNode.AddChild(mButton1Text);
			TextNode.AddChild(mButton2ShadowText);
			TextNode.AddChild(mButton2Text);
			TextNode.AddChild(mButton3ShadowText);
			TextNode.AddChild(mButton3Text);
		}
		
		public override void Enter ()
		{
			// Marks the menu as the current machine in the level state.
			Game.UI.mLevels.mMachine = Machines.Menu;
			
			Vector2 touchPos = Vector2.Zero;
			PlayerInput.GetTouchPosition(ref touchPos);
			
			// Clears selections left from the last visit so a stale flag can't fire on the first
			// update.
			mButton1Touched = false;
			mButton2Touched = false;
			mButton3Touched = false;
				
			// Lays the tiles out from the saved scroll offset, 544 apart, in the same layout
			// UpdateMainMenuScreen keeps.
			Vector2 posIterator = m_menuScrollPos;
			for(int i = 0; i < 3; i++)
			{
				AddChild(MenuScrollBackground[i]);
				MenuScrollBackground[i].Position = posIterator;
				posIterator.X += 544;
			}
			// Added after the scroll tiles, so the menu image is drawn over the strip.
			AddChild(MenuBackground);
			
			AddChild(Button1);
			AddChild(Button2);
			AddChild(Button3);
			
			AddChild(TextNode);
			
			Game.UI.AddChild(this);
			
			Support.MusicSystem.Instance.PlayNoClobber("game_title_screen.mp3");
			
			// Dims the resume label and its shadow to 0.2 alpha when there is no game to resume;
			// UpdateMainMenuScreen also refuses to select that button in this case.
			if(ProgressionManager.Instance.mIsNewGame)
			{
				mButton2Text.Color.A = 0.2f;
				mButton2ShadowText.Color.A = 0.2f;
			}
			else
			{
				mButton2Text.Color.A = 1.0f;
				mButton2ShadowText.Color.A = 1.0f;
			}
			
		}
		
		public void UpdateConfirmScreen()
		{
			// The confirmation screen stays open while its Update returns true. Once it returns
			// false, it is exited and dropped, so the next update goes back to the menu.
			if(!mConfirmScreen.Update())
			{
				mConfirmScreen.Exit();
				mConfirmScreen = null;
			}
		}
		
		public void UpdateMainMenuScreen()
		{
			bool wasCrossTapped = PlayerInput.CrossButton();
			bool wasSquareTapped = PlayerInput.SquareButton();
			
			// Scrolls one unit per update and wraps by one tile width, from x -544 back to 0. The
			// jump can't be seen because the tiles are identical.
			m_menuScrollPos.X -= 1;
			if(m_menuScrollPos.X <= -544)
			{
				m_menuScrollPos.X += 544;
			}
			Vector2 posIterator = m_menuScrollPos;
			for(int i = 0; i < 3; i++)
			{
				MenuScrollBackground[i].Position = posIterator;
				posIterator.X += 544;
			}
			
			bool wasTouchDown = false;
				
			Vector2 touchPos = Vector2.Zero;
			// The flags are recomputed only while a touch is down, so sliding off a button clears
			// its selection, and lifting the finger keeps the last one.
			if (PlayerInput.GetTouchPosition(ref touchPos))
			{
				wasTouchDown = true;
				
				mButton1Touched = false;
				mButton2Touched = false;
				mButton3Touched = false;
				
				if (mButton1Bounds.IsInside(touchPos))
				{
					mButton1Touched = true;
				}
				// The resume button can't be selected while the progression manager reports a new
				// game.
				if (mButton2Bounds.IsInside(touchPos) && !ProgressionManager.Instance.mIsNewGame)
				{
					mButton2Touched = true;
				}
				if (mButton3Bounds.IsInside(touchPos))
				{
					mButton3Touched = true;
				}
			}
			
			// Square selects the first button and cross the second. The highlight is re-added,
			// then the text node is re-added above it, so the highlight covers the button but
			// stays under the labels.
			if(mButton1Touched || wasSquareTapped)
			{
				RemoveChild(ButtonSelect, false);
				AddChild(ButtonSelect);
				
				RemoveChild(TextNode, false);
				AddChild(TextNode);
				
				ButtonSelect.Scale = Button1.Scale;
				ButtonSelect.Position = Button1.Position;
				
			}
			else if(mButton2Touched || wasCrossTapped)
			{
				if(!ProgressionManager.Instance.mIsNewGame)
				{
					RemoveChild(ButtonSelect, false);
					AddChild(ButtonSelect);
					
					RemoveChild(TextNode, false);
					AddChild(TextNode);
					
					ButtonSelect.Scale = Button2.Scale;
					ButtonSelect.Position = Button2.Position;
				}
			}
			else if(mButton3Touched)
			{
				RemoveChild(ButtonSelect, false);
				AddChild(ButtonSelect);
				
				RemoveChild(TextNode, false);
				AddChild(TextNode);
				
				ButtonSelect.Scale = Button3.Scale;
				ButtonSelect.Position = Button3.Position;
			}
			else
			{
				// With nothing selected, the highlight is removed without cleanup so it can be
				// added again later.
				RemoveChild(ButtonSelect, false);
			}
			
			
			// Cross or square act immediately, without waiting for a touch release.
			bool skipToButtons = wasCrossTapped ? true : wasSquareTapped;
			
			// True on the first update after the finger lifts with a button still flagged, so a
			// touch that ends on a button acts on release.
			bool wasButtonTouchPosted = (mButton1Touched || mButton2Touched || mButton3Touched) && !wasTouchDown;
			
			
			
			if(Constants.SKIP_START_SCREEN || skipToButtons || wasButtonTouchPosted)
			{
				// Starting over when progress exists goes through the confirmation screen. The
				// touch flags are cleared so the same released touch doesn't fire again once the
				// screen closes.
				if(wasSquareTapped || mButton1Touched)
				{
					if(!ProgressionManager.Instance.mIsNewGame)
					{					
						mConfirmScreen = new ScreenConfirm();
						mConfirmScreen.Enter();
						
						mButton1Touched = false;
						mButton2Touched = false;
						mButton3Touched = false;
					}
					else
					{
						// Start the game?
						Game.mCurrentLevel = 0;
						// With no saved progress, the game starts at level 0 with progression
						// reset, then goes to the machines screen.
						ProgressionManager.Instance.Reset();
						Game.UI.GotoMachinesScreen();
						
						Support.SoundSystem.Instance.Play("game_press_start.wav");
						Support.MusicSystem.Instance.Stop("game_title_screen.mp3");
					}
				}
				else if(mButton3Touched && !wasCrossTapped)
				{
					// Credits can only be reached by touch; a cross press in the same update takes
					// the resume path instead.
					Game.UI.GotoCreditsScreen();
					Support.SoundSystem.Instance.Play("game_press_start.wav");
				}
				else if(!ProgressionManager.Instance.mIsNewGame)
				{
					// Start the game?
					Game.UI.GotoMachinesScreen();
					// Resume path, reached by cross, by a released touch on resume or by the skip
					// constant. It does nothing while a new game is reported.
					Support.SoundSystem.Instance.Play("game_press_start.wav");
					Support.MusicSystem.Instance.Stop("game_title_screen.mp3");
				}
			}
		}
		
		public override void Update (float dt)
		{
			if(mConfirmScreen != null)
			{
				UpdateConfirmScreen();
			}
			else
			{
				UpdateMainMenuScreen();
			}
		}
		
		public override void Exit ()
		{
			// Detaches the menu from the UI and each child with cleanup; Enter adds back the same
			// sprites and labels that the constructor built once.
			Game.UI.RemoveChild(this, true);
			RemoveChild(MenuBackground, true);
			
			for(int i = 0; i < 3; i++)
			{
				RemoveChild(MenuScrollBackground[i], true);
			}
			
			RemoveChild(Button1, true);
			RemoveChild(Button2, true);
			RemoveChild(Button3, true);
			RemoveChild(ButtonSelect, true);
			RemoveChild(TextNode, true);
		}
	}
}
