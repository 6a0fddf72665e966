/*
 * Shows a pause overlay with two touch buttons, CONTINUE and QUIT, over a half-transparent black
 * background. Enter sets the shared pause flag and lays everything out relative to the game's info
 * bar position, so the overlay appears where the view currently is. Each frame, Update records
 * which button the touch is over and moves a highlight sprite onto it. When the touch is lifted,
 * it acts on that button and returns false. Exit clears the pause flag, detaches the nodes and
 * releases the label fonts that Enter created.
 */
using System;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Imaging;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.HighLevel.UI;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

namespace LifeOfPixel
{
	public class ScreenPause: Node 
	{
		
		/// <summary>
		/// Touch areas, rebuilt in Enter from each button's position and texture size.
		/// </summary>
		public Bounds2 mButton1Bounds;
		public Bounds2 mButton2Bounds;
		public Label mContinueGameText;
		public Label mContinueGameShadowText;
		public Label mQuitText;
		public Label mQuitShadowText;

		public SpriteTile BackgroundSprite { get; set; }
		public SpriteTile Button1 { get; set; }
		public SpriteTile Button2 { get; set; }
		public SpriteTile ButtonSelect { get; set; }
		
		
		public Node TextNode { get; set; }
		
		/// <summary>
		/// Hold the last touched button across frames, so the choice is acted on in the frame after
		/// the finger lifts.
		/// </summary>
		private bool mButton1Touched;
		private bool mButton2Touched;

		
		public ScreenPause ()
		{
			BackgroundSprite = Support.Menu_TextureLibrary.SpriteFromFile ("/Application/assets/black.png");
			// Scaled to twice the viewport and offset by half of it; Enter shifts it again by the
			// info bar position.
			BackgroundSprite.Scale = Constants.SCENE_VIEWPORT * 2.0f;
			BackgroundSprite.Position = -Constants.SCENE_VIEWPORT * 0.5f;
			BackgroundSprite.Color = new Vector4(1.0f,1.0f,1.0f,0.5f);		
			
			Button1 = Support.Menu_TextureLibrary.TiledSpriteFromFile("/Application/assets/Button.png", 1, 1);
			Button2 = Support.Menu_TextureLibrary.TiledSpriteFromFile("/Application/assets/Button.png", 1, 1);
			ButtonSelect = Support.Menu_TextureLibrary.TiledSpriteFromFile("/Application/assets/ButtonOn.png", 1, 1);
			
			AddChild (BackgroundSprite);
			
			TextNode = new Node();
		}
		
		public void Enter()
		{
			Vector2 p = Vector2.Zero;
			PlayerInput.GetTouchPosition(ref p);
			
			// Cleared so a selection left over from an earlier pause cannot fire immediately.
			mButton1Touched = false;
			mButton2Touched = false;
			
			DoPause();
			
			string continueText = "CONTINUE";
			string quitText = "QUIT";
			
			float width = Constants.SCENE_VIEWPORT.X;
			
			Vector2 infoBarPos = Game.UI.mGame.InfoBarSprite.Position;
			Vector2 buttonSize = Button1.TextureInfo.TextureSizef;
			
			BackgroundSprite.Position = infoBarPos - Constants.SCENE_VIEWPORT * 0.5f;
			
			// Button 1
			
			Button1.Scale = new Vector2(1.0f);
			// Centres the button horizontally, nudged 2 units right, at height 260 above the info
			// bar origin; Button2 uses the same x at 180, 80 units lower.
			Button1.Position = new Vector2(width * 0.5f - buttonSize.X * 0.5f + 2.0f, 260.0f) + infoBarPos;
			// Button 1 text
			mContinueGameText = new Label();
			mContinueGameText.Text = String.Format(continueText);
			Font continueFont = new Sce.PlayStation.Core.Imaging.Font("/Application/assets/fonts/hoog0553.ttf", 32, FontStyle.Regular);
			float continueHalfWidth = continueFont.GetTextWidth( mContinueGameText.Text ) * 0.5f;
			// Centres the text on the button. A text 160 wide gets x = button centre minus 80, and
			// the -12 drops it to sit vertically in the middle.
			mContinueGameText.Position = Button1.Position + buttonSize * 0.5f + new Vector2(-continueHalfWidth, -12);
			// Matches the drawn area only because Scale is 1.
			mButton1Bounds = new Bounds2(Button1.Position, Button1.Position + buttonSize);
			
			mContinueGameText.FontMap = new FontMap(continueFont, 512);
			
			mContinueGameText.Color = new Vector4(1.0f,1.0f,1.0f,1.0f);
			
			mContinueGameShadowText = new Label();
			mContinueGameShadowText.Text = mContinueGameText.Text;
			// The black shadow is offset by (3, -3); each shadow is added to TextNode before its
			// white label so it sits underneath.
			mContinueGameShadowText.Position = mContinueGameText.Position + new Vector2(3, -3);
			mContinueGameShadowText.FontMap = new FontMap(new Sce.PlayStation.Core.Imaging.Font("/Application/assets/fonts/hoog0553.ttf", 32, FontStyle.Regular), 512);
			mContinueGameShadowText.Color = new Vector4(0.0f, 0.0f, 0.0f, 1.0f);
			
			// Button 2
			
			Button2.Scale = new Vector2(1.0f);
			Button2.Position = new Vector2(width * 0.5f - buttonSize.X * 0.5f + 2.0f, 180.0f) + infoBarPos;
			// Button 2 text 
			mQuitText = new Label();
			mQuitText.Text = String.Format(quitText);
			Font quitFont = new Sce.PlayStation.Core.Imaging.Font("/Application/assets/fonts/hoog0553.ttf", 32, FontStyle.Regular);
			float quitHalfWidth = quitFont.GetTextWidth(mQuitText.Text) * 0.5f;
			mQuitText.Position = Button2.Position + buttonSize * 0.5f + new Vector2(-quitHalfWidth, -12);
			mButton2Bounds = new Bounds2(Button2.Position, Button2.Position + buttonSize);
			
			mQuitText.FontMap = new FontMap(quitFont, 512);
			
			mQuitText.Color = new Vector4(1.0f,1.0f,1.0f,1.0f);
			
			mQuitShadowText = new Label();
			mQuitShadowText.Text = mQuitText.Text;
			mQuitShadowText.Position = mQuitText.Position + new Vector2(3, -3);
			mQuitShadowText.FontMap = new FontMap(new Sce.PlayStation.Core.Imaging.Font("/Application/assets/fonts/hoog0553.ttf", 32, FontStyle.Regular), 512);
			mQuitShadowText.Color = new Vector4(0.0f, 0.0f, 0.0f, 1.0f);
			
			TextNode.AddChild ( mContinueGameShadowText );
			TextNode.AddChild ( mContinueGameText );
			TextNode.AddChild( mQuitShadowText );
			TextNode.AddChild ( mQuitText );
			
			Game.UI.AddChild( this );
			AddChild ( Button1 );
			AddChild ( Button2 );
			AddChild ( TextNode );
		}
		
		public bool Update()
		{
			bool touchCheck = false;
	
			Vector2 p = Vector2.Zero;
			if(PlayerInput.GetTouchPosition(ref p))
			{
				touchCheck = true;
				mButton1Touched = false;
				mButton2Touched = false;
				
				// If both areas contained the point, Button1 wins because of the if/else below.
				if(mButton1Bounds.IsInside(p) == true)
				{
					mButton1Touched = true;
				}

				if(mButton2Bounds.IsInside(p) == true)
				{
					mButton2Touched = true;
				}
				
			}

			if(mButton1Touched == true)
			{
				// Removing and re-adding puts the highlight after the buttons and the text after
				// the highlight, so the highlight covers the plain button but not its label. False
				// keeps the nodes intact for reuse.
				RemoveChild(ButtonSelect, false);
				AddChild(ButtonSelect);
				
				RemoveChild(TextNode,false);
				AddChild(TextNode);

				ButtonSelect.Scale = Button1.Scale;
				ButtonSelect.Position = Button1.Position;
				
				// No touch this frame while a flag is still set means the finger was lifted on the
				// button. Dragging off both buttons first clears the flags and cancels the press.
				if(touchCheck == false)
				{
					Support.SoundSystem.Instance.Play( "Menu_Back.wav" );
					// False tells the caller the overlay has finished with a continue choice.
					return false;
				}
			}
			else if(mButton2Touched == true)
			{
				RemoveChild(ButtonSelect, false);
				AddChild(ButtonSelect);
				
				RemoveChild(TextNode,false);
				AddChild(TextNode);
				
				ButtonSelect.Scale = Button2.Scale;
				ButtonSelect.Position = Button2.Position;
				
				if(touchCheck == false)
				{
					Support.SoundSystem.Instance.Play( "Menu_Back.wav" );
					// Quit goes the same way as continue, except it also asks the game to return
					// to the main menu.
					Game.Instance.ReturnToMainMenu();
					return false;
				}
			}
			else
			{
				// Nothing is held, so the highlight is hidden.
				RemoveChild(ButtonSelect, false);
			}

			
			
	        // True keeps the overlay open.
	        return true;
	    }
		
		public void Exit()
	    {
	        // Unpaused first, so the game resumes as soon as the overlay is gone.
	        DoUnPause();
			
			Game.UI.RemoveChild ( this, true );
			RemoveChild ( TextNode, true );
			RemoveChild ( Button1, true );
			RemoveChild ( Button2, true );
			RemoveChild (ButtonSelect, true);
			
			TextNode.RemoveChild(mContinueGameShadowText, true);
			TextNode.RemoveChild(mContinueGameText, true);
			TextNode.RemoveChild(mQuitShadowText, true);
			TextNode.RemoveChild(mQuitText, true);
			
			// Enter builds new Font and FontMap objects each time, so they are released here on
			// every exit.
			Support.ReleaseLabelFont(mContinueGameShadowText);
			Support.ReleaseLabelFont(mContinueGameText);
			Support.ReleaseLabelFont(mQuitShadowText);
			Support.ReleaseLabelFont(mQuitText);
		}
		
		public void DoPause()
		{
			// Static flag on EntryPoint, shared with the rest of the game.
			EntryPoint.mPaused = true;
		}
		public void DoUnPause()
		{
			EntryPoint.mPaused = false;
		}
		
	}
}
