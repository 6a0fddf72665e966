/*
 * Runs the in-level overlay: a black bar that follows the camera and shows the level name, a
 * door-collectible count and a special-collectible total, plus a restart button and a pause
 * toggle. Enter resets the level timer, attaches the screen to Game.UI, builds the three labels
 * from the level's text file and creates the restart button once. Draw is hooked as an ad hoc draw
 * callback and repositions everything each frame, relying on the labels that Enter created. Update
 * counts time, opens or closes the pause screen, and fires a level reset when a touch on the
 * restart button is released. Exit detaches and releases what Enter and Draw added.
 */
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.Core.Imaging;

using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

namespace LifeOfPixel
{    
	public class ScreenGame : ScreenBase
	{
        public static float INFO_BAR_HEIGHT = 32;
        public static float BAR_EDGE_OFFSET_LEFT = 8;
        public static float BAR_EDGE_OFFSET_RIGHT = 16;
        public static float SPRITE_TEXT_GAP = 20;

        /// <summary>
        /// Also acts as a "button built" flag: Enter creates the button only while this is null,
        /// and Exit sets it back to null so the next Enter rebuilds it.
        /// </summary>
        public SpriteTile m_Button { get; set; }
        public SpriteTile m_ButtonSelect { get; set; }
        /// <summary>
        /// Touch hit area of the restart button, recomputed in Draw every frame so it follows the
        /// camera-relative bar.
        /// </summary>
        public Bounds2 m_Restart_ButtonBounds;
        /// <summary>
        /// Kept across frames so a release can be detected: it is set while a touch is inside the
        /// button and read on the next frame that has no touch.
        /// </summary>
        private bool m_Button_Restart_Touched;

        //overlay elements
        public ScreenPause mPauseScreen; //NULL if no pause screen
        public SpriteTile InfoBarSprite { get; set; }
        public SpriteTile CollDoorSprite { get; set; }
        public SpriteTile CollSpecSprite { get; set; }
        
        public Node TextNode { get; set; }
        private Label mLevelNameLabel;
        private Label mNumDoorCollsLabel;
        private Label mNumSpecCollsLabel;

        /// <summary>
        /// Half the pixel width of the level name, subtracted in Draw to centre the name on the
        /// bar.
        /// </summary>
        private float mLevelNameTextOffset;
        private float mSpecCollTextOffset;

        private Font mCalculationFont;

        /// <summary>
        /// Seconds accumulated by Update since the last Enter; the level-complete screen reads it
        /// for its time display.
        /// </summary>
        public float mLevelTimer;

        public ScreenGame()
        {
            //overlay
            InfoBarSprite = Support.Menu_TextureLibrary.SpriteFromFile("/Application/assets/black.png");
            // The black texture is stretched to the viewport width and INFO_BAR_HEIGHT pixels tall
            // to form the bar.
            InfoBarSprite.Scale = new Vector2(Constants.SCENE_VIEWPORT.X, INFO_BAR_HEIGHT);
            InfoBarSprite.Position = new Vector2(0,0);

            m_Button = null;

            TextNode = new Node();
            // Used only to measure text widths for layout; the labels get their own font instances
            // in SetupScreenFromFile.
            mCalculationFont = new Font("/Application/assets/fonts/hoog0553.ttf", 26, FontStyle.Regular);

            AddChild(InfoBarSprite);
            // Registers Draw as this node's ad hoc draw callback, so the bar and labels are
            // repositioned on every draw.
            AdHocDraw += new Node.DDraw(Draw);
        }

        public override void Enter()
        {
            mLevelTimer = 0;
            AddChild(TextNode);
            Game.UI.AddChild(this); 
            // Must run before the first Draw, because Draw writes to mLevelNameLabel and the count
            // labels that this call creates.
            SetupScreenFromFile();
            

            //Restart button
            if (m_Button == null)
            {
                m_Button = Support.Menu_TextureLibrary.TiledSpriteFromFile("/Application/assets/Replay.png", 1, 1);
                m_ButtonSelect = Support.Menu_TextureLibrary.TiledSpriteFromFile("/Application/assets/ReplayOn.png", 1, 1);         
                m_Button_Restart_Touched = false;
                Vector2 theButtonSize = m_Button.TextureInfo.TextureSizef;
                m_Button.Scale = new Vector2(1, 1);
                Vector2 theHud_Position = Game.UI.mGame.InfoBarSprite.Position;
                // Offsets the button from the viewport's far corner by the bar position, so it
                // lands inside the visible view; Draw later moves it again with different offsets.
                m_Button.Position = new Vector2(Constants.SCENE_VIEWPORT.X - (80 - theButtonSize.X), Constants.SCENE_VIEWPORT.Y - 80) + theHud_Position;
                m_Restart_ButtonBounds = new Bounds2(m_Button.Position, m_Button.Position + theButtonSize);
                AddChild(m_Button);
            }
        }

        /// <summary>
        /// Start toggles the pause screen; otherwise an open pause screen closes itself when its
        /// Update returns false. The restart button fires on release: touching inside its bounds
        /// sets the flag, and the first frame with no touch while the flag is still set plays a
        /// sound and asks Game to reset the level.
        /// </summary>
        public override void Update(float dt)
        {
            mLevelTimer += dt;
            if (PlayerInput.StartButton())
            {
                if (mPauseScreen is ScreenPause)
                {
                    mPauseScreen.Exit();
                    mPauseScreen = null;
                }
                else
                {   
                    mPauseScreen = new ScreenPause();
                    mPauseScreen.Enter();
                }
            }
            else if (mPauseScreen is ScreenPause && !mPauseScreen.Update())
            {
                mPauseScreen.Exit();
                mPauseScreen = null;
            }

            Vector2 TouchPosition = Vector2.Zero;
            bool theTouch = false;
            
            
            if (PlayerInput.GetTouchPosition(ref TouchPosition))
            {
                theTouch = true;
                // Clearing on every touch means dragging outside the button cancels the press
                // before release.
                m_Button_Restart_Touched = false;
                //TRestart button
                if (m_Restart_ButtonBounds.IsInside(TouchPosition))
                {
                    m_Button_Restart_Touched = true;
                }
            }

            if (m_Button_Restart_Touched == true)
            {
                // Removing before adding keeps the highlight sprite from being attached twice
                // while the press is held.
                RemoveChild(m_ButtonSelect, false);
                AddChild(m_ButtonSelect);
                m_ButtonSelect.Scale = m_Button.Scale;
                m_ButtonSelect.Position = m_Button.Position;

                if (theTouch == false)
                {
                    Support.SoundSystem.Instance.Play("game_press_start.wav");
                    Game.Instance.ResetLevel = true;
                    m_Button_Restart_Touched = false;
                    // Returning skips nothing else here, but ends the frame's input handling right
                    // after the reset request.
                    return;
                }

            }
            else
            {
                RemoveChild(m_ButtonSelect, false);
            }
        }

        /// <summary>
        /// Every position is derived from the bar, which is pinned to the camera each frame, so the
        /// overlay stays fixed on screen while the camera moves.
        /// </summary>
        public void Draw()
        { 
            Camera2D l_Camera = (Camera2D)Director.Instance.CurrentScene.Camera;
            // Camera centre minus half the viewport gives the view's corner at minimum X and Y,
            // where the bar is anchored.
            InfoBarSprite.Position = new Vector2(l_Camera.Center.X - Constants.SCENE_VIEWPORT.X * 0.5f, l_Camera.Center.Y - Constants.SCENE_VIEWPORT.Y * 0.5f);
            
            // - - L E V E L   T E X T   H A N D L I N G

            mLevelNameLabel.Position = new Vector2(InfoBarSprite.Position.X + Constants.SCENE_VIEWPORT.X * 0.5f - mLevelNameTextOffset, InfoBarSprite.Position.Y + 3);

            
            // - - E N T I T Y   O I N T   H A N D L I N G
            if (CollDoorSprite == null && EntityCollectible.mDoorSprite != null)
            {
                // Created lazily on the first draw after EntityCollectible has a door sprite,
                // reusing its texture scaled to 16 by 16.
                CollDoorSprite = new SpriteTile(EntityCollectible.mDoorSprite.TextureInfo);
                CollDoorSprite.Scale = new Vector2(16, 16);
                AddChild(CollDoorSprite);
            }
            if (CollDoorSprite != null)
            {                
                CollDoorSprite.Position = new Vector2(InfoBarSprite.Position.X + BAR_EDGE_OFFSET_LEFT, InfoBarSprite.Position.Y + 9);
                // Shows max minus the current count over max; with a maximum of 5 and
                // mNumDoorCollectibles at 2 it reads "3/5".
                mNumDoorCollsLabel.Text = string.Format("{0}/{1}", EntityCollectible.mMaxDoorCollectibles - EntityCollectible.mNumDoorCollectibles, EntityCollectible.mMaxDoorCollectibles);
                mNumDoorCollsLabel.Position = new Vector2(CollDoorSprite.Position.X + SPRITE_TEXT_GAP, InfoBarSprite.Position.Y + 3);
            }
            if (CollSpecSprite == null && EntityCollectible.mSpecialSprite != null)
            {
                CollSpecSprite = new SpriteTile(EntityCollectible.mSpecialSprite.TextureInfo);
                CollSpecSprite.Scale = new Vector2(16, 16);
            }
            if (CollSpecSprite != null)
            {
                // The total is the progression manager's stored count plus the same
                // max-minus-count term for this level, shown over the game-wide total.
                mNumSpecCollsLabel.Text = string.Format("{0}/{1}", ProgressionManager.Instance.GetTotalNumCollectibleObtained() + (EntityCollectible.mMaxSpecialCollectibles - EntityCollectible.mNumSpecialCollectibles), Constants.TOTAL_SPECIAL_COLLECTIBLES);
                mSpecCollTextOffset = mCalculationFont.GetTextWidth(mNumSpecCollsLabel.Text);
                // Right-aligns the label: its left edge is the bar's right end minus
                // BAR_EDGE_OFFSET_RIGHT and the measured text width, so with a text width of 40 it
                // starts 56 pixels left of the bar's right end.
                mNumSpecCollsLabel.Position = new Vector2(InfoBarSprite.Position.X + Constants.SCENE_VIEWPORT.X - (BAR_EDGE_OFFSET_RIGHT + mSpecCollTextOffset), InfoBarSprite.Position.Y + 3);

                // The icon sits SPRITE_TEXT_GAP plus 4 pixels left of the right-aligned text, so
                // it shifts as the number grows wider.
                CollSpecSprite.Position = new Vector2(mNumSpecCollsLabel.Position.X - (SPRITE_TEXT_GAP + 4), InfoBarSprite.Position.Y + 9);
            }

            if (m_Button != null)
            {
                Vector2 theButtonSize = m_Button.TextureInfo.TextureSizef;
                Vector2 theHud_Position = Game.UI.mGame.InfoBarSprite.Position;
                m_Button.Position = new Vector2(Constants.SCENE_VIEWPORT.X - (70 - theButtonSize.X), Constants.SCENE_VIEWPORT.Y - 40) + theHud_Position;
                m_Restart_ButtonBounds = new Bounds2(m_Button.Position, m_Button.Position + theButtonSize);
            }
        }

        /// <summary>
        /// Clears the sprite references so Draw and Enter recreate them on the next entry into a
        /// level.
        /// </summary>
        public override void Exit()
        {
            RemoveChild(CollSpecSprite, true);
            RemoveChild(CollDoorSprite, true);
            RemoveChild(m_Button, true);

            CollSpecSprite = null;
            CollDoorSprite = null;
            m_Button = null;

            TextNode.RemoveChild(mLevelNameLabel, true);
            TextNode.RemoveChild(mNumDoorCollsLabel, true);
            TextNode.RemoveChild(mNumSpecCollsLabel, true);
            // The label fonts are released through Support after the labels are detached from
            // TextNode.
            Support.ReleaseLabelFont(mLevelNameLabel);
            Support.ReleaseLabelFont(mNumDoorCollsLabel);
            Support.ReleaseLabelFont(mNumSpecCollsLabel);
            RemoveChild(TextNode, true);
            Game.UI.RemoveChild(this, true);
        }

        /// <summary>
        /// Reads the level's text file: the first line is skipped, the second is the name, and a
        /// third line, when present, is appended after a space. A missing file or a file under two
        /// lines leaves the name empty.
        /// </summary>
        public void SetupScreenFromFile()
        {
            string l_lvlName = "";
            string l_path = Constants.LEVELS_PATH + Game.GetCurrentLevelPath() + "/" + Game.GetCurrentLevelName() + ".txt";
            if (System.IO.File.Exists(l_path))
            {
                using (System.IO.StreamReader file = new System.IO.StreamReader(l_path))
                {
                    string l_Line = null;
                    if ((l_Line = file.ReadLine()) != null)
                    {
                        if ((l_Line = file.ReadLine()) != null)
                        {
                            l_lvlName = l_Line;
                            if ((l_Line = file.ReadLine()) != null)
                            {
                                l_lvlName = l_lvlName + " " + l_Line;
                            }
                        }
                    }
                }
            }
            // Measured with mCalculationFont, which has the same file and size as the label's own
            // font, so the centring matches what is drawn.
            mLevelNameTextOffset = mCalculationFont.GetTextWidth(l_lvlName) * 0.5f;

            mLevelNameLabel = new Label();
            mLevelNameLabel.Text = string.Format(l_lvlName);
            mLevelNameLabel.Position = Vector2.Zero;
            mLevelNameLabel.FontMap = new FontMap(new Font("/Application/assets/fonts/hoog0553.ttf", 26, FontStyle.Regular), 512);
            TextNode.AddChild(mLevelNameLabel);

            mNumDoorCollsLabel = new Label();
            mNumDoorCollsLabel.Position = Vector2.Zero;
            mNumDoorCollsLabel.FontMap = new FontMap(new Font("/Application/assets/fonts/hoog0553.ttf", 26, FontStyle.Regular), 512);
            // RGB 255, 180, 0 scaled into the 0 to 1 range.
            mNumDoorCollsLabel.Color = new Vector4(255 / 255.0f, 180 / 255.0f, 0 / 255.0f, 1.0f); //colour it yellow
            TextNode.AddChild(mNumDoorCollsLabel);

            mNumSpecCollsLabel = new Label();
            mNumSpecCollsLabel.Position = Vector2.Zero;
            mNumSpecCollsLabel.FontMap = new FontMap( new Font("/Application/assets/fonts/hoog0553.ttf", 26, FontStyle.Regular), 512);
            mNumSpecCollsLabel.Color = new Vector4(255 / 255.0f, 180 / 255.0f, 0 / 255.0f, 1.0f); //colour it yellow
            TextNode.AddChild(mNumSpecCollsLabel);
        }
	}
}
