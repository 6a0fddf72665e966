/*
 * Shows a dimmed yes/no overlay that asks the player to confirm an action that resets all
 * progress. The constructor makes the backdrop and button sprites once. Enter builds the labels,
 * lays out the buttons, records their touch bounds and attaches the overlay to Game.UI. Update
 * runs each frame, tracks which button the finger is over, and returns false once the finger lifts
 * over a button. Exit detaches everything and frees the fonts that Enter created, so each Enter is
 * paired with an Exit.
 */
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Imaging;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

namespace LifeOfPixel
{
	public class ScreenConfirm: Node
	{
		public SpriteTile BackgroundSprite{get;set;}
		public SpriteTile Button1{get;set;}
		public SpriteTile Button2{get;set;}
		public SpriteTile ButtonSelect{get;set;}
		/// <summary>
		/// Screen-space rectangle from a button's corner to corner plus texture size. Enter sets it
		/// and Update tests touches against it.
		/// </summary>
		public Bounds2 mButton1Bounds;
		public Bounds2 mButton2Bounds;
		public Label mAreYouSureLabel{get;set;}
		public Label mAllProgressWillBeLostLabel{get;set;}
		public Label mYesText;
		public Label mYesShadowText;
		public Label mNoText;
		public Label mNoShadowText;
		
		public Node TextNode{get;set;}
		
		/// <summary>
		/// Holds the button under the finger on the last frame a touch was active. These flags
		/// survive frames with no touch, which is how Update notices a release over a button.
		/// </summary>
		private bool mButton1Touched = false;
		private bool mButton2Touched = false;
		public ScreenConfirm ()
		{
			BackgroundSprite = Support.Menu_TextureLibrary.SpriteFromFile("/Application/assets/black.png");
			// Sized to twice the viewport and shifted back by half, so it spans from -0.5 to 1.5
			// viewports on each axis.
			BackgroundSprite.Scale = Constants.SCENE_VIEWPORT * 2;
			
			BackgroundSprite.Position = -Constants.SCENE_VIEWPORT*0.5f;
			
			// An alpha of 0.75 leaves the screen behind faintly visible.
			BackgroundSprite.Color = new Vector4(1.0f,1.0f,1.0f,0.75f);
			
			Button1 = Support.Menu_TextureLibrary.TiledSpriteFromFile("/Application/assets/Button.png",1,1);
			Button2 = Support.Menu_TextureLibrary.TiledSpriteFromFile("/Application/assets/Button.png",1,1);
			ButtonSelect = Support.Menu_TextureLibrary.TiledSpriteFromFile("/Application/assets/ButtonOn.png",1,1);
			
			AddChild(BackgroundSprite);
			
			// Created empty here; Enter fills it with labels on each visit.
			TextNode = new Node();
		}
		
		public void Enter()
		{			
			Vector2 TouchPosition = Vector2.Zero;
			PlayerInput.GetTouchPosition(ref TouchPosition);
			
			// Cleared so a selection from an earlier visit cannot fire a choice on the first
			// Update.
			mButton1Touched = false;
			mButton2Touched = false;
			
			string buttonYesText = "YES";
			string buttonNoText = "NO";
			string areYouSureText = "Are you sure?";
			string progressLostText = "ALL PROGESS WILL BE LOST";
			
			Vector2 buttonSize = Button1.TextureInfo.TextureSizef;
			
			BackgroundSprite.Position = -Constants.SCENE_VIEWPORT*0.5f;
			
			mAreYouSureLabel = new Label();
			mAreYouSureLabel.Text = string.Format(areYouSureText);
			
			mAreYouSureLabel.Position = Constants.SCENE_VIEWPORT*0.5f;
			Font areYouSureFont = new Font("/Application/assets/fonts/hoog0553.ttf", 72, FontStyle.Regular);
			
			int areYouSureWidth = areYouSureFont.GetTextWidth(areYouSureText);
			
			// Centres the text: x is the viewport centre minus half the text width. For a 400-wide
			// string on a 960-wide viewport that gives 480 - 200 = 280. The text is then raised
			// 125 above centre.
			mAreYouSureLabel.Position = new Vector2(mAreYouSureLabel.Position.X - areYouSureWidth*0.5f, mAreYouSureLabel.Position.Y + 125.0f);
			
			mAreYouSureLabel.FontMap = new FontMap(areYouSureFont, 512);
			mAreYouSureLabel.Color = new Vector4(1.0f,1.0f,1.0f,1.0f);
			
			mAllProgressWillBeLostLabel = new Label();
			mAllProgressWillBeLostLabel.Text = string.Format(progressLostText);
			
			mAllProgressWillBeLostLabel.Position = Constants.SCENE_VIEWPORT*0.5f;
			Font progressLostFont = new Font("/Application/assets/fonts/hoog0553.ttf", 28, FontStyle.Regular);
			
			int progressLostWidth = progressLostFont.GetTextWidth(progressLostText);
			
			mAllProgressWillBeLostLabel.Position = new Vector2(mAllProgressWillBeLostLabel.Position.X - progressLostWidth*0.5f, mAllProgressWillBeLostLabel.Position.Y + 75.0f);
			
			mAllProgressWillBeLostLabel.FontMap = new FontMap(progressLostFont, 512);
			mAllProgressWillBeLostLabel.Color = new Vector4(1.0f,1.0f,1.0f,1.0f);
			
			Button1.Scale = new Vector2(1.0f);
			// Centred horizontally with a 2-unit nudge; YES sits at y 238, above NO at 158.
			Button1.Position = new Vector2(Constants.SCENE_VIEWPORT.X*0.5f-buttonSize.X*0.5f+2,238);
			
			mYesText = new Label();
			mYesText.Text = string.Format(buttonYesText);
			Font yesFont = new Font("/Application/assets/fonts/hoog0553.ttf", 32, FontStyle.Regular);
			float yesHalfWidth = yesFont.GetTextWidth(mYesText.Text)*0.5f;
			// Places the text at the button centre, shifted left by half its width and down by 12.
			mYesText.Position = Button1.Position+buttonSize*0.5f + new Vector2(-yesHalfWidth,-12);
			// Using the raw texture size is valid because Scale was just set to 1.
			mButton1Bounds = new Bounds2(Button1.Position, Button1.Position+buttonSize);
			
			mYesText.FontMap = new FontMap(yesFont, 512);
			mYesText.Color = new Vector4(1.0f,1.0f,1.0f,1.0f);
			
			mYesShadowText = new Label();
			mYesShadowText.Text = mYesText.Text;
			// The black copy is offset by (3, -3) and added before the white text, so it reads as
			// a drop shadow.
			mYesShadowText.Position = mYesText.Position + new Vector2(3,-3);
			mYesShadowText.FontMap = new FontMap(new Font("/Application/assets/fonts/hoog0553.ttf", 32, FontStyle.Regular), 512);
			mYesShadowText.Color = new Vector4(0,0,0,1.0f);
			
			Button2.Scale = new Vector2(1.0f);
			Button2.Position = new Vector2(Constants.SCENE_VIEWPORT.X*0.5f-buttonSize.X*0.5f+2,158);
			
			mNoText = new Label();
			mNoText.Text = string.Format(buttonNoText);
			Font noFont = new Font("/Application/assets/fonts/hoog0553.ttf", 32, FontStyle.Regular);
			float noHalfWidth = noFont.GetTextWidth(mNoText.Text)*0.5f;
			mNoText.Position = Button2.Position+buttonSize*0.5f + new Vector2(-noHalfWidth,-12);
			mButton2Bounds = new Bounds2(Button2.Position, Button2.Position+buttonSize);
			
			mNoText.FontMap = new FontMap(noFont, 512);
			mNoText.Color = new Vector4(1.0f,1.0f,1.0f,1.0f);
			
			mNoShadowText = new Label();
			mNoShadowText.Text = mNoText.Text;
			mNoShadowText.Position = mNoText.Position + new Vector2(3,-3);
			mNoShadowText.FontMap = new FontMap(new Font("/Application/assets/fonts/hoog0553.ttf", 32, FontStyle.Regular), 512);
			mNoShadowText.Color = new Vector4(0,0,0,1.0f);
			
			TextNode.AddChild(mAreYouSureLabel);
			TextNode.AddChild(mAllProgressWillBeLostLabel);
			
			TextNode.AddChild(mYesShadowText);
			TextNode.AddChild(mYesText);
			
			TextNode.AddChild(mNoShadowText);
			TextNode.AddChild(mNoText);
			
			// Exit removes this node from Game.UI again.
			Game.UI.AddChild(this);
			
			
			AddChild(Button1);
			AddChild(Button2);
			// Added last so the labels draw over the buttons.
			AddChild(TextNode);
		}
		
		
		public bool Update()
		{
			bool bTouchActive = false;
			Vector2 TouchPosition = Vector2.Zero;
			if(PlayerInput.GetTouchPosition(ref TouchPosition))
			{
				bTouchActive = true;
				
				// Both flags are cleared first, so sliding off the buttons deselects. If the
				// bounds overlap, both can be true and the YES branch wins.
				mButton1Touched = false;
				mButton2Touched = false;
				
				if (mButton1Bounds.IsInside(TouchPosition)) 
				{
					mButton1Touched = true;
				}
				if (mButton2Bounds.IsInside(TouchPosition)) 
				{
					mButton2Touched = true;
				}
			}
			
			if(mButton1Touched == true)
			{
				// Removing and re-adding moves the node to the end of the child list. This keeps
				// the highlight above the buttons and the text above the highlight.
				RemoveChild(ButtonSelect,false);
				AddChild(ButtonSelect);
				
				RemoveChild(TextNode,false);
				AddChild(TextNode);
				
				ButtonSelect.Scale = Button1.Scale;
				ButtonSelect.Position = Button1.Position;
				
				// The flag is still set but no touch is active this frame, so the finger lifted
				// over YES.
				if(!bTouchActive)
				{
					// Confirms the reset: level 0, cleared progression, a jump to the machines
					// screen and a sound cue. False tells the caller the overlay is finished.
					Game.mCurrentLevel = 0;
					ProgressionManager.Instance.Reset();
					Game.UI.GotoMachinesScreen();
					
					Support.SoundSystem.Instance.Play("game_press_start.wav");
					Support.MusicSystem.Instance.Stop("game_title_screen.mp3");
					
					return false;
				}
			}
			else if(mButton2Touched == true)
			{
				RemoveChild(ButtonSelect,false);
				AddChild(ButtonSelect);
				
				RemoveChild(TextNode,false);
				AddChild(TextNode);
				
				ButtonSelect.Scale = Button2.Scale;
				ButtonSelect.Position = Button2.Position;
				
				if(!bTouchActive)
				{
					// NO closes the overlay without changing anything.
					return false;
				}
			}
			else
			{
				// No button is held, so the highlight is hidden.
				RemoveChild(ButtonSelect,false);
			}
			
			// True means keep showing the overlay and calling Update.
			return true;
		}
		
		public void Exit()
		{
			// Undoes Enter: detaches from Game.UI and removes children with cleanup.
			Game.UI.RemoveChild(this,true);
			
			RemoveChild(TextNode,true);
			
			
			RemoveChild(Button1, true);
			RemoveChild(Button2, true);
			RemoveChild(ButtonSelect, true);
			
			TextNode.RemoveChild(mYesText,true);
			TextNode.RemoveChild(mNoText,true);
			
			// Frees the fonts of all six labels, which Enter recreates on every visit.
			Support.ReleaseLabelFont(mAreYouSureLabel);
			Support.ReleaseLabelFont(mAllProgressWillBeLostLabel);
			Support.ReleaseLabelFont(mYesText);
			Support.ReleaseLabelFont(mYesShadowText);
			Support.ReleaseLabelFont(mNoText);
			Support.ReleaseLabelFont(mNoShadowText);
		}
	}
}
