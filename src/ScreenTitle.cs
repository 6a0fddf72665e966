/*
 * Builds and runs the title screen. The constructor loads the background, title and sparkle
 * sprites and builds the sparkle sequence once. Each Enter builds fresh text labels with black
 * shadows, attaches the screen under Game.UI, starts the sparkles and the title music. Update
 * tints the background each frame and asks UI for the main menu on input, and Exit detaches
 * everything Enter attached and releases the label fonts, so Enter and Exit are expected to
 * alternate, as UI.ChangeScreen calls them.
 */
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Imaging;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

namespace LifeOfPixel
{
	public class ScreenTitle:ScreenBase
	{
		public SpriteTile TitleSprite { get; set; }
		public SpriteTile TitleBackground { get; set; }
		public SpriteTile SparkleSprite { get; set; }
		public Sequence SparkleSequence { get; set; }
		
		public Label mMainText;
		public Label mMainTextShadow;
	
		public Label mSecondaryText;
		public Label mSecondaryTextShadow;
		
		public Label PressAnyKeyLabel { get; set; }
		
		public Bounds2 mMainTextBounds;
		public Bounds2 mSecondaryTextBounds;
		
		public Node TextNode { get; set; }
		
		public int mFrameCount { get; set; }
		
		public ScreenTitle()
		{
			TitleSprite = Support.Menu_TextureLibrary.TiledSpriteFromFile("/Application/assets/title.png", 1, 1);	
			TitleBackground = Support.Menu_TextureLibrary.TiledSpriteFromFile("/Application/assets/title_background.png", 1,1);
			// The sheet is cut into ten tiles across and one down, and the animation actions below
			// step through them.
			SparkleSprite = Support.Menu_TextureLibrary.TiledSpriteFromFile("/Application/assets/sparkle_frames.png", 10, 1);
			
			TitleSprite.Scale = new Vector2(1.0f);
			TitleSprite.Position = new Vector2(00, 0);
			
			TitleBackground.Scale = new Vector2(1.0f);
			TitleBackground.Position = new Vector2(00, 0);
			
			SparkleSprite.Scale = new Vector2(1f);

			// Four rounds of moving the sparkle to a random spot scaled across the viewport,
			// animating for 0.4 s and pausing. The first three pauses are 0.6 s and the last is
			// 3.0 s, so one run lasts 4 × 0.4 + 3 × 0.6 + 3.0 = 6.4 s. The sequence is built here
			// once and started again by each Enter.
			SparkleSequence = new Sequence();
			SparkleSequence.Add(new CallFunc(()=>{
				SparkleSprite.Position = new Vector2(Game.Instance.Random.NextFloat () 
				                                     * Constants.SCENE_VIEWPORT.X, 
				                                     Game.Instance.Random.NextFloat () 
				                                     * Constants.SCENE_VIEWPORT.Y);
			}));
			SparkleSequence.Add(new Support.AnimationAction(SparkleSprite, 0, 10, 0.4f,false));
			SparkleSequence.Add(new DelayTime{Duration = 0.6f});
			SparkleSequence.Add(new CallFunc(()=>{
				SparkleSprite.Position = new Vector2(Game.Instance.Random.NextFloat () 
				                                     * Constants.SCENE_VIEWPORT.X, 
				                                     Game.Instance.Random.NextFloat () 
				                                     * Constants.SCENE_VIEWPORT.Y);
			}));
			SparkleSequence.Add(new Support.AnimationAction(SparkleSprite, 0, 10, 0.4f,false));
			SparkleSequence.Add(new DelayTime{Duration = 0.6f});
			SparkleSequence.Add(new CallFunc(()=>{
				SparkleSprite.Position = new Vector2(Game.Instance.Random.NextFloat () 
				                                     * Constants.SCENE_VIEWPORT.X, 
				                                     Game.Instance.Random.NextFloat () 
				                                     * Constants.SCENE_VIEWPORT.Y);
			}));
			SparkleSequence.Add(new Support.AnimationAction(SparkleSprite, 0, 10, 0.4f,false));
			SparkleSequence.Add(new DelayTime{Duration = 0.6f});
			SparkleSequence.Add(new CallFunc(()=>{
				SparkleSprite.Position = new Vector2(Game.Instance.Random.NextFloat () 
				                                     * Constants.SCENE_VIEWPORT.X, 
				                                     Game.Instance.Random.NextFloat () 
				                                     * Constants.SCENE_VIEWPORT.Y);
			}));
			SparkleSequence.Add(new Support.AnimationAction(SparkleSprite, 0, 10, 0.4f,false));
			SparkleSequence.Add(new DelayTime{Duration = 3.0f});
			
			
			AddChild(TitleBackground);
			AddChild(TitleSprite);
			AddChild(SparkleSprite);
			
			
			// Built once and reused; Enter fills it with new labels and attaches it, and Exit
			// empties and detaches it.
			TextNode = new Node();
		}
		
		public override void Enter()
		{			
			string mainStr = "Touch Screen to Start";
			string secondaryStr = "(C)2012 Example Studio";
			
			float mainOffY = Constants.SCENE_VIEWPORT.Y * 0.09f;
			float secondaryOffY = Constants.SCENE_VIEWPORT.Y * 0.02f;
			
			float size = 32f;
	
			// The bounds below are 1.5 times the text's half width to each side and 2 times the
			// font size tall.
			float sizeMultBias = 1.50f;
			float sizeMult = 2.0f;
			
			mMainText = new Label();
			mMainText.Text = string.Format (mainStr);
			
			Font currentFont = new Font ("/Application/assets/fonts/hoog0553.ttf",(int)size, FontStyle.Regular);
			
			// Half the text's width at size 32, measured with the same font the label uses.
			// Subtracting it from the viewport centre centres the label: a 400-wide text on a
			// 960-wide viewport gives farLeft 200 and x = 480 − 200 = 280.
			float farLeft = currentFont.GetTextWidth(mMainText.Text) * 0.5f;
			mMainText.Position = new Vector2(Constants.SCENE_VIEWPORT.X * 0.5f - farLeft , mainOffY); 
			
			Vector2 textPos = new Vector2(Constants.SCENE_VIEWPORT.X * 0.5f, mainOffY + size * 0.5f);
			
			// With farLeft 200 and a centre x of 480, the box spans x 180 to 780 and y from
			// mainOffY − 16 to mainOffY + 48, because the centre is mainOffY + 16 and the half
			// height is 32.
			Vector2 textTopLeft = new Vector2(textPos.X - farLeft * sizeMultBias, textPos.Y - size * 0.5f * sizeMult);
			Vector2 textBottomRight = new Vector2(textPos.X + farLeft * sizeMultBias, textPos.Y + size * 0.5f * sizeMult);	
			
			mMainTextBounds = new Bounds2(textTopLeft, textBottomRight);
			
			mMainText.FontMap = new FontMap(currentFont, 512);
			mMainText.Color = new Sce.PlayStation.Core.Vector4(1f, 1f, 1f, 1f);
			
			mMainTextShadow = new Label();
			mMainTextShadow.Text = mMainText.Text;
			// The shadow is the same text shifted by (3, −3). It gets its own Font, so that each
			// of the four labels has a font of its own for Exit to release.
			mMainTextShadow.Position = mMainText.Position + new Vector2(3, -3f);
			
			mMainTextShadow.FontMap = new FontMap(new Font("/Application/assets/fonts/hoog0553.ttf",(int)size, FontStyle.Regular), 512);
			mMainTextShadow.Color = new Sce.PlayStation.Core.Vector4(0f, 0f, 0f, 1f);
			
			mSecondaryText = new Label();
			mSecondaryText.Text = string.Format (secondaryStr);
			
			// A new Font for the secondary label, so it does not share the main label's font.
			currentFont = new Font ("/Application/assets/fonts/hoog0553.ttf",(int)size, FontStyle.Regular);
			
			float secondaryFarLeft = currentFont.GetTextWidth(mSecondaryText.Text) * 0.5f;
			mSecondaryText.Position = new Vector2(Constants.SCENE_VIEWPORT.X * 0.5f - secondaryFarLeft , secondaryOffY); 
			
			textPos = new Vector2(Constants.SCENE_VIEWPORT.X * 0.5f, secondaryOffY + size * 0.5f);
			
			textTopLeft = new Vector2(textPos.X - secondaryFarLeft * sizeMultBias, textPos.Y - size * 0.5f * sizeMult);
			textBottomRight = new Vector2(textPos.X + secondaryFarLeft * sizeMultBias, textPos.Y + size * 0.5f * sizeMult);	
			
			mSecondaryTextBounds = new Bounds2(textTopLeft, textBottomRight);
			
			mSecondaryText.FontMap = new FontMap(currentFont, 512);
			mSecondaryText.Color = new Sce.PlayStation.Core.Vector4(1f, 1f, 1f, 1f);
			
			mSecondaryTextShadow = new Label();
			mSecondaryTextShadow.Text = mSecondaryText.Text;
			mSecondaryTextShadow.Position = mSecondaryText.Position + new Vector2(3, -3f);
			
			mSecondaryTextShadow.FontMap = new FontMap(new Font("/Application/assets/fonts/hoog0553.ttf",(int)size, FontStyle.Regular), 512);
			mSecondaryTextShadow.Color = new Sce.PlayStation.Core.Vector4(0f, 0f, 0f, 1f);
			
			// The shadows are added before their labels, so the white text is drawn over the
			// black.
			TextNode.AddChild(mMainTextShadow);
			TextNode.AddChild(mSecondaryTextShadow);
			
			TextNode.AddChild(mMainText);
			TextNode.AddChild(mSecondaryText);
			
			// This attaches the screen under UI on every Enter; Exit removes it again.
			Game.UI.AddChild(this);
			
			AddChild(TextNode);
			SparkleSprite.RunAction(SparkleSequence);
			
			Support.MusicSystem.Instance.PlayNoClobber("game_title_screen.mp3");
		}
		
		public override void Update(float dt)
		{
			// Three sine waves over a 255-frame cycle, with green and blue shifted by 85 and 170
			// frames, a third of a cycle apart. Each channel stays between 0.6 and 1.0. At frame
			// 0, red is 0.6 + 0.4 × 0.5 = 0.8, green is about 0.973 and blue about 0.627.
			float redBrightness = 0.6f + 0.40f * (Sce.PlayStation.Core.FMath.Sin(mFrameCount % 255 / 255.0f * FMath.PI * 2.0f) + 1.0f) * 0.5f;
			float greenBrightness = 0.6f + 0.40f * (Sce.PlayStation.Core.FMath.Sin((mFrameCount + 0x55)% 255 / 255.0f * FMath.PI * 2.0f) + 1.0f) * 0.5f;
			float blueBrightness = 0.6f + 0.40f *  (Sce.PlayStation.Core.FMath.Sin((mFrameCount + 0xaa)% 255 / 255.0f * FMath.PI * 2.0f) + 1.0f) * 0.5f;
			
			TitleBackground.Color = new Sce.PlayStation.Core.Vector4(redBrightness, greenBrightness, blueBrightness, 1.0f);
			
			 
			// GotoMainMenuScreen only records a transition. UI.Tick stops calling Update while a
			// transition is pending, so the sound plays once per press, not on every frame.
			if((Constants.SKIP_START_SCREEN)
			   || (PlayerInput.AnyButton())
			   || (Constants.CHEAT_AUTO_LEVEL_SKIP_ENABLE))
			{
				Support.SoundSystem.Instance.Play("game_press_start.wav");
			
				Game.UI.GotoMainMenuScreen();
			}		
			
			// This counts Update calls rather than elapsed time, so the tint cycles faster at
			// higher frame rates.
			mFrameCount++;
		}
		
		public override void Exit()
		{	
			// Detaching is done in the reverse order of Enter's attaching. The labels' fonts are
			// released only after the labels are off the tree, and they are not reused, because
			// the next Enter builds new ones.
			Game.UI.RemoveChild(this, true);
		
			RemoveChild(TextNode, true);
			
			TextNode.RemoveChild(mMainText, true);
			TextNode.RemoveChild(mMainTextShadow, true);
			
			TextNode.RemoveChild(mSecondaryText, true);
			TextNode.RemoveChild(mSecondaryTextShadow, true);
			
			Support.ReleaseLabelFont(mMainText);
			Support.ReleaseLabelFont(mMainTextShadow);
			Support.ReleaseLabelFont(mSecondaryText);
			Support.ReleaseLabelFont(mSecondaryTextShadow);
		}
		
	}
}
