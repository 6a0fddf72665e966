/*
 * Level-select screen for one machine: Enter builds eight thumbnail buttons for the block of
 * levels starting at mMachine * 8, with best times and collectible icons read from
 * ProgressionManager.Instance, and Exit removes the whole node tree, so each visit rebuilds it.
 * Update polls touch every frame; while a finger is down it marks the unlocked button or the Back
 * button under it, and on the first frame with no touch a still-marked button acts, starting the
 * level or returning to the machines screen. Labels live under TextNode, each with a black shadow
 * copy offset by (3, -3).
 */
using System;

using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Imaging;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;


namespace LifeOfPixel
{
    public partial class ScreenLevels : ScreenBase
    {
        /// <summary>
        /// Builds the parts reused across visits: background, select bar, back sprites and the
        /// centred Back label with its hit bounds; per-visit buttons and labels are made in Enter.
        /// </summary>
        public ScreenLevels()
        {            
            mMachine = Machines.Menu;
            //--Setup bg & buttons
            MenuBackground = Support.Menu_TextureLibrary.TiledSpriteFromFile("/Application/assets/MachineLevelSelect.png", 1, 1);
            MenuBackground.Scale = new Vector2(1.0f, 1.0f);
            MenuBackground.Position = new Vector2(0, 0);
            
            SelectBar = Support.Menu_TextureLibrary.SpriteFromFile("/Application/assets/SelectBar.png");
            SelectBar.Scale = new Vector2(1.0f, 1.0f);
            SelectBar.Position = new Vector2(0, 0);
            
            mButtonTouched = new bool[cLevelCount];
            mButtonBounds = new Bounds2[cLevelCount];
            
            QButton = Support.Menu_TextureLibrary.SpriteFromFile(QThumbPath);
            
            BackButton = Support.Menu_TextureLibrary.SpriteFromFile("/Application/assets/Back.png");            
            BackButtonSelect = Support.Menu_TextureLibrary.SpriteFromFile("/Application/assets/BackOn.png");            

            Vector2 back_size = BackButton.TextureInfo.TextureSizef;
            BackButton.Scale = new Vector2(1.0f, 1.0f);
            // Centres the back button horizontally (plus 2 units) at y 35; the bounds below use
            // texture size, which matches on-screen size because Scale is 1.
            BackButton.Position = new Vector2(Constants.SCENE_VIEWPORT.X * 0.5f - back_size.X * 0.5f + 2.0f, 35.0f);

            mBackButtonText = new Label();
            mBackButtonText.Text = string.Format("Back");
            Font back_text_font = new Font("/Application/assets/fonts/hoog0553.ttf", 32, FontStyle.Regular);
            float back_text_off = back_text_font.GetTextWidth(mBackButtonText.Text) * 0.5f;
            // Subtracting half the measured text width centres the label on the button; it also
            // sits 12 units below the button's middle.
            mBackButtonText.Position = BackButton.Position + back_size * 0.5f + new Vector2(-back_text_off, -12.0f);
            
            mBackButtonBounds  = new Bounds2(BackButton.Position, BackButton.Position + back_size);

            mBackButtonText.FontMap = new FontMap(back_text_font, 512);
            mBackButtonText.Color = new Vector4(1.0f, 1.0f, 1.0f, 1.0f);
            mBackButtonShadowText = new Label();
            mBackButtonShadowText.Text = mBackButtonText.Text;
            mBackButtonShadowText.Position = mBackButtonText.Position + new Vector2(3, -3);
            mBackButtonShadowText.FontMap = new FontMap(new Font("/Application/assets/fonts/hoog0553.ttf", 32, FontStyle.Regular), 512);
            mBackButtonShadowText.Color = new Vector4(0f, 0f, 0f, 1f);
            
            TextNode = new Node();
        }
        
        /// <summary>
        /// Places the button for local level levelNum and its decorations; the global index is
        /// machine * 8 + levelNum, e.g. machine value 2 and levelNum 3 give 19. Needs Enter to have
        /// filled LoadedButton, reset mButtonVisibleCount and created CollectibleIcon first.
        /// </summary>
        private void SetupButton(int levelNum, Vector2 position)
        {
            int level_index = (int)mMachine*cLevelCount + levelNum;
            bool level_unlocked = ProgressionManager.Instance.GetLevelUnlocked(level_index);
            if(level_unlocked)
            {
                Button[levelNum] = LoadedButton[levelNum];
            }
            else
            {
                // The first two locked buttons of a visit still show their real thumbnail, dimmed
                // by cLOCKED_COLOUR; later locked ones show the question thumbnail. Only locked
                // levels increase the count, so unlocked ones do not use up the two.
                if(mButtonVisibleCount < 2)
                {
                    Button[levelNum] = LoadedButton[levelNum];
                }
                else
                {
                    Button[levelNum] = Support.Menu_TextureLibrary.SpriteFromFile(QThumbPath);
                }

                mButtonVisibleCount++;
            }
            
            
            AddChild(Button[levelNum]);
            Vector2 button_texture_size = Button[levelNum].TextureInfo.TextureSizef;
            Button[levelNum].Scale = new Vector2(1.0f, 1.0f);
            Button[levelNum].Position = position;
            
            if(level_unlocked)
            {
                Button[levelNum].Color = cUNSELECTED_COLOUR;
            }
            else
            {
                Button[levelNum].Color = cLOCKED_COLOUR;
            }
            
            
            // Hit area read by Update; texture size is used because Scale is 1.
            mButtonBounds[levelNum] = new Bounds2(Button[levelNum].Position, Button[levelNum].Position + button_texture_size);

            if (ProgressionManager.Instance.GetLevelCollectibleObtained(level_index))
            {
                // Shares CollectibleIcon's texture and shows tile 1 of its six-tile strip, 4 units
                // above the button's position.
                SpriteTile collectibleIcon = new SpriteTile(CollectibleIcon.TextureInfo);
                collectibleIcon.Scale = new Vector2(32.0f, 32.0f);
                collectibleIcon.Position = position + new Vector2(0.0f, 4.0f);
                collectibleIcon.TileIndex1D = 1;
                AddChild(collectibleIcon);
            }

            float best_time = ProgressionManager.Instance.GetLevelBestTime(level_index);
            if(best_time != -1)
            {
                Label best_time_text = new Label();
                Font best_time_font = new Font("/Application/assets/fonts/hoog0553.ttf", 28, FontStyle.Regular);
                // Best time is stored in seconds and hours appear only when non-zero, e.g. 75.4
                // gives "01:15" and 3725 gives "01:02:05"; fractions of a second are dropped.
                TimeSpan t = TimeSpan.FromSeconds(best_time);
                string best_time_string;
                if (t.Hours > 0)
                {
                    best_time_string = string.Format("{0:D2}:{1:D2}:{2:D2}",
                        t.Hours,
                        t.Minutes,
                        t.Seconds);
                }
                else
                {
                    best_time_string = string.Format("{0:D2}:{1:D2}",
                        t.Minutes,
                        t.Seconds);
                }

                best_time_text.Text = best_time_string;
                float best_time_text_width = best_time_font.GetTextWidth(best_time_text.Text);
                best_time_text.FontMap = new FontMap(best_time_font, 512);
                // Right-aligns the label to end 8 units left of the button's Point10 corner (max
                // X, min Y).
                best_time_text.Position = mButtonBounds[levelNum].Point10 - new Vector2(best_time_text_width + 8.0f, 0.0f);
                best_time_text.Color = new Vector4(0.8f, 0.8f, 0.8f, 1.0f);
                
                Label best_time_shadow_text = new Label();
                best_time_shadow_text.Text = best_time_string;
                best_time_shadow_text.Position = best_time_text.Position + new Vector2(3, -3);
                best_time_shadow_text.FontMap = new FontMap(new Font("/Application/assets/fonts/hoog0553.ttf", 28, FontStyle.Regular), 512);
                best_time_shadow_text.Color = new Vector4(0f, 0f, 0f, 1f);
                
                // The shadow is added before the main label so the main label draws over it.
                TextNode.AddChild(best_time_shadow_text);
                TextNode.AddChild(best_time_text);
            }
        }
        
        /// <summary>
        /// Previous labels are detached and their fonts released before new ones are made, because
        /// Update calls this on every frame a button stays marked. The text is centred
        /// horizontally, 225 units above the viewport centre.
        /// </summary>
        private void SetupLevelInfoText(string levelInfoText)
        {
            TextNode.RemoveChild(mLevelInfoShadowText, true);
            TextNode.RemoveChild(mLevelInfoText, true);
            Support.ReleaseLabelFont(mLevelInfoShadowText);
            Support.ReleaseLabelFont(mLevelInfoText);
            
            mLevelInfoText = new Label();
            mLevelInfoText.Text = string.Format(levelInfoText);
            mLevelInfoText.Position = Constants.SCENE_VIEWPORT * 0.5f;
            Font level_info_font = new Font("/Application/assets/fonts/hoog0553.ttf", 32, FontStyle.Regular);
            int level_info_text_width = level_info_font.GetTextWidth(levelInfoText);
            mLevelInfoText.Position = new Vector2(mLevelInfoText.Position.X - level_info_text_width * 0.5f, mLevelInfoText.Position.Y + 225f);
            mLevelInfoText.FontMap = new FontMap(level_info_font, 512);
            mLevelInfoText.Color = new Vector4(1.0f, 1.0f, 1.0f, 1.0f);
            mLevelInfoShadowText = new Label();
            mLevelInfoShadowText.Text = mLevelInfoText.Text;
            mLevelInfoShadowText.Position = mLevelInfoText.Position + new Vector2(3, -3);
            mLevelInfoShadowText.FontMap = new FontMap(new Font("/Application/assets/fonts/hoog0553.ttf", 32, FontStyle.Regular), 512);
            mLevelInfoShadowText.Color = new Vector4(0f, 0f, 0f, 1f);
            
            TextNode.AddChild(mLevelInfoShadowText);
            TextNode.AddChild(mLevelInfoText);
        }
        
        public override void Enter()
        {            
            // Reset per visit so the two-thumbnail allowance in SetupButton starts over.
            mButtonVisibleCount = 0;
            SetupLevelInfoText("Select Level");
            
            TextNode.AddChild(mBackButtonShadowText);
            TextNode.AddChild(mBackButtonText);

            Button = new SpriteTile[cLevelCount];
            LoadedButton = new SpriteTile[cLevelCount];
            for (int i = 0; i < cLevelCount; ++i)
            {
                // Thumbnails are looked up by machine name and one-based level number, e.g.
                // Thumb01.png for local level 0.
                string textureName = Constants.LEVELS_PATH + mMachine.ToString() + "/Thumb0" + (i + 1) + ".png";
                LoadedButton[i] = Support.Menu_TextureLibrary.SpriteFromFile(textureName);
            }

            // Indexed by machine value, so CollectibleIconPath needs an entry for each machine
            // this screen is opened with.
            CollectibleIcon = Support.Menu_TextureLibrary.TiledSpriteFromFile(CollectibleIconPath[(int)mMachine], 6, 1);

            // Background goes in before the buttons and TextNode last, so buttons draw over the
            // background and text over everything.
            AddChild(MenuBackground);
            AddChild(BackButton);

            SetupButton(0, new Vector2(72.0f, 325.0f));
            SetupButton(1, new Vector2(294.0f, 325.0f));
            SetupButton(2, new Vector2(516.0f, 325.0f));
            SetupButton(3, new Vector2(738.0f, 325.0f));
            SetupButton(4, new Vector2(72.0f, 125.0f));
            SetupButton(5, new Vector2(294.0f, 125.0f));
            SetupButton(6, new Vector2(516.0f, 125.0f));
            SetupButton(7, new Vector2(738.0f, 125.0f));

            AddChild(TextNode);
            Game.UI.AddChild(this);

            {
                Vector2 touch_pos = Vector2.Zero;
                PlayerInput.GetTouchPosition(ref touch_pos);
            }

            // Clears marks left from the previous visit so a stale mark cannot start a level on
            // the first Update; BuildLevelInfoText runs after the lines are blanked.
            for(int i = 0; i < cLevelCount; ++i)
            {
                mLevelInfoTextLines[i] = "";
                mButtonTouched[i] = false;
            }
            mBackButtonTouched = false;
            BuildLevelInfoText();
        }
        
        public override void Update(float dt)
        {
            PlayerInput.CrossButton();
            PlayerInput.SquareButton();
            bool touched = false;
            Vector2 touch_position = Vector2.Zero;
            // Marks are recomputed only while a finger is down and keep their last value on
            // release, which the release checks below rely on. Sliding off a button clears its
            // mark, so lifting the finger there does nothing.
            if(PlayerInput.GetTouchPosition(ref touch_position))
            {
                touched = true;
                for(int i = 0; i < cLevelCount; ++i)
                {
                    mButtonTouched[i] = false;
                    if(mButtonBounds[i].IsInside(touch_position))
                    {
                        // Locked levels are never marked, so they neither highlight nor start.
                        if(ProgressionManager.Instance.GetLevelUnlocked((int)mMachine*cLevelCount+i))
                        {
                            mButtonTouched[i] = true;
                        }
                    }
                }
                mBackButtonTouched = false;
                if(mBackButtonBounds.IsInside(touch_position))
                {
                    mBackButtonTouched = true;
                }
            }
            
            bool levelTouched = false;
            for(int i = 0; i < cLevelCount; ++i)
            {
                if(mButtonTouched[i])
                {
                    // Restores every button's unlocked or locked colour before highlighting the
                    // marked one.
                    for (int j = 0; j < cLevelCount; ++j)
                    {
                        if (ProgressionManager.Instance.GetLevelUnlocked((int)mMachine * cLevelCount + j))
                        {
                            Button[j].Color = cUNSELECTED_COLOUR;
                        }
                        else
                        {
                            Button[j].Color = cLOCKED_COLOUR;
                        }
                    }
                    Button[i].Color = cSELECTED_COLOUR;
                    Button[i].Color = cSELECTED_COLOUR;
                    
                    Vector2 select_bar_texture_size = SelectBar.TextureInfo.TextureSizef;
                    // Places the select bar directly under the button, its top at the button's
                    // bottom edge.
                    SelectBar.Position = Button[i].Position + new Vector2(0.0f, -select_bar_texture_size.Y);
                    
                    // Removing without cleanup and re-adding keeps a single parent and moves the
                    // bar to the end of the child list.
                    RemoveChild(SelectBar, false);
                    AddChild(SelectBar);
                    
                    levelTouched = true;
                    // Shows this level's info line, rebuilt each frame the mark is held.
                    SetupLevelInfoText(mLevelInfoTextLines[i]);
                }
            }
            // Release frame: a mark survives but no touch is present; Game.mCurrentLevel is set to
            // the global index before switching screens.
            if(levelTouched && !touched)
            {
                for(int levelNum = 0; levelNum < cLevelCount; ++levelNum)
                {
                    if(mButtonTouched[levelNum])
                    {
                        Game.mCurrentLevel = (int)mMachine*cLevelCount+levelNum;
                        Game.UI.GotoIntroScreen();
                        Support.MusicSystem.Instance.StopAll();
                        Support.SoundSystem.Instance.Play("coin_collect.wav");
                        break;
                    }
                }
            }
            // Back acts only when no level is marked; while held it shows BackButtonSelect over
            // the Back sprite and re-adds TextNode so the Back label stays above it.
            if(mBackButtonTouched && !levelTouched)
            {
                RemoveChild(BackButtonSelect, false);
                AddChild(BackButtonSelect);
                RemoveChild(TextNode, false);
                AddChild(TextNode);
                BackButtonSelect.Scale = BackButton.Scale;
                BackButtonSelect.Position = BackButton.Position;
                if(!touched)
                {
                    Game.UI.GotoMachinesScreen();
                    Support.SoundSystem.Instance.Play("Menu_Back.wav");
                }
            }
            else
            {
                // Hides the highlight once Back is unmarked or a level takes priority.
                RemoveChild(BackButtonSelect, false);
            }
        }
        
        public override void Exit()
        {
            // Removes the screen from Game.UI and every child from TextNode and the screen, with
            // cleanup true; Enter re-adds the constructor's sprites and TextNode and builds new
            // buttons and labels.
            Game.UI.RemoveChild(this, true);
            
            {
                //----UI
                TextNode.RemoveChild(mLevelInfoShadowText, true);
                TextNode.RemoveChild(mLevelInfoText, true);
                TextNode.RemoveAllChildren(true);
            }
            
            RemoveChild(MenuBackground, true);
            RemoveChild(SelectBar, true);
            RemoveChild(BackButton, true);

            for (int i = 0; i < cLevelCount; ++i)
            {
                RemoveChild(Button[i], true);
            }
            RemoveChild(CollectibleIcon, true);

            RemoveChild(TextNode, true);
            
            RemoveAllChildren(true);
        }
        
        public SpriteTile MenuBackground { get; set; }
        public SpriteTile BackButton { get; set; }
        public SpriteTile BackButtonSelect { get; set; }
        public SpriteTile SelectBar { get; set; }
        public SpriteTile[] Button;
        public SpriteTile[] LoadedButton;
        public SpriteTile QButton;
        
        /// <summary>
        /// One sprite-sheet path per machine value, read by Enter.
        /// </summary>
        private string[] CollectibleIconPath = { "/Application/assets/levels/ZX81/CollectibleSpecial.png"
                                         ,"/Application/assets/levels/A2600/CollSpecial.png"
                                         ,"/Application/assets/levels/ZXSpec/CollectibleSpecial.png"
                                         ,"/Application/assets/levels/BBC/CollSpecial.png"
                                         ,"/Application/assets/levels/CPC/CollSpecial.png"
                                         ,"/Application/assets/levels/C64/CollectibleSpecial.png"
                                         ,"/Application/assets/levels/GBoy/CollSpecial.png"
                                         ,"/Application/assets/levels/NES/CollSpecial.png"
                                         ,"/Application/assets/levels/MasterSystem/CollSpecial.png"};
        public SpriteTile CollectibleIcon;
        
        /// <summary>
        /// Selected and unselected are the same white; locked differs only by alpha 0.333, which
        /// dims locked thumbnails.
        /// </summary>
        private static Vector4 cSELECTED_COLOUR = new Vector4(1.0f, 1.0f, 1.0f, 1.0f);
        private static Vector4 cUNSELECTED_COLOUR = new Vector4(1.0f, 1.0f, 1.0f, 1.0f);
        private static Vector4 cLOCKED_COLOUR = new Vector4(1.0f, 1.0f, 1.0f, 0.333f);
        
        /// <summary>
        /// Levels per machine; SetupButton's index math uses it, and it must match the blocks of
        /// eight in ProgressionManager.
        /// </summary>
        private const int cLevelCount = 8;
        
        /// <summary>
        /// Per-button mark kept across frames; see Update.
        /// </summary>
        private bool[] mButtonTouched = new bool[cLevelCount];
        public Label mLevelInfoText;
        public Label mLevelInfoShadowText;
        private string[] mLevelInfoTextLines = new string[cLevelCount];
        public Label mBackButtonText;
        public Label mBackButtonShadowText;

        public Bounds2[] mButtonBounds;
        public Bounds2 mBackButtonBounds;
        private bool mBackButtonTouched = false;
        public Node TextNode { get; set; }

        /// <summary>
        /// Number of locked buttons set up in the current visit.
        /// </summary>
        private int mButtonVisibleCount;
        /// <summary>
        /// Selects which block of eight levels is shown; the constructor starts it at
        /// Machines.Menu.
        /// </summary>
        public Machines mMachine;
        
        public string QThumbPath = "/Application/assets/QThumb.png";
    }
}
