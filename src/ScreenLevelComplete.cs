/*
 * Shows the level-complete overlay and chooses the next screen. Enter records the level result
 * with the progression manager, clears the level, builds a centred title, an underline, a
 * completion percentage, the elapsed time and a player sprite, swaps the scheduled tick from game
 * play to title animation, and saves progress. Update waits for a button press (or a skip
 * setting), advances the current level, and branches to credits, end game, unlock, intro or
 * machine selection. Exit removes the screen from Game.UI and releases the label fonts.
 */
using System;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Imaging;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

namespace LifeOfPixel
{    
	public class ScreenLevelComplete : ScreenBase
	{
        public string TEXT = "LEVEL COMPLETE";
        public SpriteTile BackgroundSprite { get; set; }
        public SpriteTile LineSprite { get; set; }
        public SpriteTile PixelSprite { get; set; }

        public Label mLevelCompleteLabel { get; set; }
        public Label mLifeOfPixelLabel { get; set; }
        public Label mPercentCompleteLabel { get; set; }
        public Label mLevelTimerLabel { get; set; }
        public Label mCompletedLabel { get; set; }

        public Node TextNode { get; set; }
        /// <summary>
        /// Result of OnLevelComplete; Update treats any value of zero or more as a newly unlocked
        /// machine.
        /// </summary>
        public int mNewMachineUnlocked;
        /// <summary>
        /// Captured in Enter before OnLevelComplete records the result, so it reflects whether a
        /// best time already existed on entry.
        /// </summary>
        private bool m_levelPreviouslyCompleted;

        public ScreenLevelComplete()
        {
            //overlay
            BackgroundSprite = Support.Menu_TextureLibrary.TiledSpriteFromFile("/Application/assets/black.png", 1, 1);
            BackgroundSprite.Scale = Constants.SCENE_VIEWPORT;
            BackgroundSprite.Position = new Vector2(0, 0);
            
            LineSprite = Support.Menu_TextureLibrary.SpriteFromFile("/Application/assets/white.png");
            LineSprite.Scale = new Vector2(1,1);
            LineSprite.Position = new Vector2(0, 0);

            PixelSprite = Support.Menu_TextureLibrary.TiledSpriteFromFile("/Application/assets/Entities/Player.png", 2, 5);
            PixelSprite.Scale = new Vector2(1, 1);
            PixelSprite.Position = new Vector2(0, 0);

            TextNode = new Node();

            AddChild(BackgroundSprite);
        }

        /// <summary>
        /// Every label is centred horizontally by subtracting half its measured text width from the
        /// viewport centre, each measured with a font of the same size as the one it is drawn with.
        /// </summary>
        public void CreateScreen()
        {
            float l_LabelHeight = 32;
            float l_LabelGap = 85;
            mLevelCompleteLabel = new Label();
            mLevelCompleteLabel.Text = string.Format(TEXT);
            mLevelCompleteLabel.Position = Constants.SCENE_VIEWPORT * 0.5f;
            Font calculationFont = new Font("/Application/assets/fonts/hoog0553.ttf", 72, FontStyle.Regular);
            int textWidth = calculationFont.GetTextWidth(TEXT);
            // Places the title 117 pixels (85 plus 32) above the viewport centre, shifted left by
            // half its width.
            mLevelCompleteLabel.Position = new Vector2(mLevelCompleteLabel.Position.X - textWidth * 0.5f, mLevelCompleteLabel.Position.Y + l_LabelGap + l_LabelHeight);
            mLevelCompleteLabel.FontMap = new FontMap(calculationFont, 512);
            mLevelCompleteLabel.Color = new Vector4(255 / 255.0f, 180 / 255.0f, 0 / 255.0f, 1.0f); //colour it yellow

            int l_LineWidth = textWidth+16;
            LineSprite.Scale = new Vector2(l_LineWidth, 6);
            LineSprite.Position = Constants.SCENE_VIEWPORT * 0.5f;
            // The underline is 16 pixels wider than the title and shares its height offset,
            // shifted 4 pixels right of exact centring.
            LineSprite.Position = new Vector2(LineSprite.Position.X - l_LineWidth * 0.5f + 4, LineSprite.Position.Y + l_LabelGap + 32);

            mLifeOfPixelLabel = new Label();
            Font calcFont2 = new Font("/Application/assets/fonts/hoog0553.ttf", 48, FontStyle.Regular);
            mLifeOfPixelLabel.Text = string.Format("Life of Pixel");
            float textWidth2 = calcFont2.GetTextWidth(mLifeOfPixelLabel.Text)*0.5f;
            mLifeOfPixelLabel.FontMap = new FontMap(calcFont2, 512);
            mLifeOfPixelLabel.Position = new Vector2(Constants.SCENE_VIEWPORT.X * 0.5f - textWidth2, Constants.SCENE_VIEWPORT.Y * 0.333f + 80);
        
            mPercentCompleteLabel = new Label();
            Font calcFont3 = new Font("/Application/assets/fonts/hoog0553.ttf", 96, FontStyle.Regular);
            float percColl = ProgressionManager.Instance.GetTotalNumCollectibleObtained() / (float)Constants.TOTAL_SPECIAL_COLLECTIBLES;
            float percLevel = ProgressionManager.Instance.GetTotalNumLevelsPassed() / ((float)Constants.LEVEL_FLOW.Length);
            // Weights levels at 75% and collectibles at 25%, adds a small nudge, then truncates;
            // with levels at 0.5 and collectibles at 0.2 this gives 0.375 plus 0.05 plus 0.00999,
            // times 100, which is 43.499 and truncates to 43. The nudge lifts values that fall
            // just short of a whole percent.
            int roundedNum = (int)((percLevel * 0.75f + percColl * 0.25f + 0.00999f)*100);
            mPercentCompleteLabel.Text = string.Format("{0}%", roundedNum);
            float textWidth3 = calcFont3.GetTextWidth(mPercentCompleteLabel.Text) * 0.5f;
            mPercentCompleteLabel.FontMap = new FontMap(calcFont3, 512);
            mPercentCompleteLabel.Position = new Vector2(Constants.SCENE_VIEWPORT.X * 0.5f - textWidth3, Constants.SCENE_VIEWPORT.Y * 0.333f);
            mPercentCompleteLabel.Color = new Vector4(0 / 255.0f, 204 / 255.0f, 255 / 255.0f, 1.0f); //colour it blue

            mLevelTimerLabel = new Label();
            Font calcFont4 = new Font("/Application/assets/fonts/hoog0553.ttf", 28, FontStyle.Regular);
            TimeSpan time = TimeSpan.FromSeconds(Game.UI.mGame.mLevelTimer);
            string timerText;
            // Hours appear only for runs of an hour or more; 75 seconds shows as "TIME (01:15)".
            if (time.Hours > 0)
                timerText = string.Format("TIME ({0:D2}:{1:D2}:{2:D2})", time.Hours, time.Minutes, time.Seconds);
            else
                timerText = string.Format("TIME ({0:D2}:{1:D2})", time.Minutes, time.Seconds);
            mLevelTimerLabel.Text = timerText;
            float textWidth4 = calcFont4.GetTextWidth(mLevelTimerLabel.Text) * 0.5f;
            mLevelTimerLabel.FontMap = new FontMap(calcFont4, 512);
            mLevelTimerLabel.Position = new Vector2(Constants.SCENE_VIEWPORT.X * 0.5f - textWidth4, Constants.SCENE_VIEWPORT.Y * 0.333f + 150);
        
            mCompletedLabel = new Label();
            Font calcFont5 = new Font("/Application/assets/fonts/hoog0553.ttf", 32, FontStyle.Regular);
            mCompletedLabel.Text = string.Format("Completed");
            float textWidth5 = calcFont5.GetTextWidth(mCompletedLabel.Text) * 0.5f;
            mCompletedLabel.FontMap = new FontMap(calcFont5, 512);
            mCompletedLabel.Position = new Vector2(Constants.SCENE_VIEWPORT.X * 0.5f - textWidth5, Constants.SCENE_VIEWPORT.Y * 0.333f - 20);
            mCompletedLabel.Color = new Vector4(0 / 255.0f, 204 / 255.0f, 255 / 255.0f, 1.0f); //colour it blue

            // Selects a single fixed tile from the 2 by 5 sheet and places it above the
            // percentage.
            PixelSprite.TileIndex1D = 8;
            PixelSprite.Position = new Vector2(Constants.SCENE_VIEWPORT.X * 0.5f - 16, Constants.SCENE_VIEWPORT.Y * 0.333f - 110);
        }

        //inherited
        public override void Enter() {
            m_levelPreviouslyCompleted = (ProgressionManager.Instance.GetLevelBestTime(Game.mCurrentLevel) != -1.0f);
            // True exactly when mNumSpecialCollectibles is zero, since max minus count equals max
            // only then; it is passed on only when the level has special collectibles at all.
            bool l_noCollectiblesUsed = (EntityCollectible.mMaxSpecialCollectibles - EntityCollectible.mNumSpecialCollectibles == EntityCollectible.mMaxSpecialCollectibles);
            mNewMachineUnlocked = ProgressionManager.Instance.OnLevelComplete(Game.mCurrentLevel, Game.UI.mGame.mLevelTimer, (l_noCollectiblesUsed && EntityCollectible.mMaxSpecialCollectibles > 0));

            // Runs after the result is recorded, and CreateScreen still reads the timer from
            // Game.UI.mGame, which this call does not touch.
            Game.Instance.ClearLevel();

            CreateScreen();

            Game.UI.AddChild(this);

            TextNode.AddChild(mLevelCompleteLabel);
            TextNode.AddChild(mLifeOfPixelLabel);
            TextNode.AddChild(mPercentCompleteLabel);
            TextNode.AddChild(mLevelTimerLabel);
            TextNode.AddChild(mCompletedLabel);

            AddChild(TextNode);
            AddChild(LineSprite);
            AddChild(PixelSprite);

            //so game stops doing stuf
            Scheduler.Instance.Unschedule(Game.Instance.Scene, Game.Instance.TickGame);

            //but lets keep animating the UI
            Scheduler.Instance.Schedule(Game.Instance.Scene, Game.Instance.TickTitle, 0, false);
            // Saves once per completion, after the progression manager has recorded the result.
            SaveManager.Instance.Save(ref ProgressionManager.Instance.mLevel);
        }
        public override void Update(float dt)
        {
            // Either configuration flag skips waiting for input, so the screen advances on its
            // first update.
            if (Constants.SKIP_START_SCREEN || PlayerInput.AnyButton() || Constants.CHEAT_AUTO_LEVEL_SKIP_ENABLE)
            {   
                Game.mCurrentLevel++;
                // Eight levels per machine, so level 17 maps to machine 2.
                Game.UI.mLevels.mMachine = (Machines)(Game.mCurrentLevel / 8);
                //move to next screen in chain
                if (Game.mCurrentLevel > 71)
                {
                    Game.UI.GotoCreditsScreen();
                }
                else if (!m_levelPreviouslyCompleted && Game.mCurrentLevel <= 64 && ProgressionManager.Instance.GetAllStandardLevelsPassed())
                {
                    Game.UI.GotoEndGameScreen();
                }
                else if(mNewMachineUnlocked >= 0)
                {
                    Game.UI.GotoUnlockedScreen();
                }
                else if (ProgressionManager.Instance.GetLevelUnlocked(Game.mCurrentLevel) && Game.mCurrentLevel != 64)
                {
                    Game.UI.GotoIntroScreen();
                }
                else
                {
                    Game.UI.GotoMachinesScreen();
                }
            }
        }
        public override void Exit()
        {
            // The screen is removed from Game.UI before its own children are detached and their
            // label fonts released.
            Game.UI.RemoveChild(this, true);
            RemoveChild(TextNode, true);
            RemoveChild(PixelSprite, true);
            RemoveChild(LineSprite, true);

            TextNode.RemoveChild(mLevelCompleteLabel, true);
            TextNode.RemoveChild(mLifeOfPixelLabel, true);
            TextNode.RemoveChild(mPercentCompleteLabel, true);
            TextNode.RemoveChild(mLevelTimerLabel, true);
            TextNode.RemoveChild(mCompletedLabel, true);
            Support.ReleaseLabelFont(mLevelCompleteLabel);
            Support.ReleaseLabelFont(mLifeOfPixelLabel);
            Support.ReleaseLabelFont(mPercentCompleteLabel);
            Support.ReleaseLabelFont(mLevelTimerLabel);
            Support.ReleaseLabelFont(mCompletedLabel);
        }
	}
}
