/*
 * Shows the name and picture of the machine just unlocked, picked by the index
 * Game.UI.mLevelComplete.mNewMachineUnlocked. The constructor attaches only the background. Enter
 * builds the labels and the machine sprite through CreateScreen, then attaches this screen to
 * Game.UI and its parts to this screen. Update waits for any button, or for one of the skip flags,
 * and then leaves for the intro screen or the machines screen. Exit detaches everything and
 * releases the fonts of both labels.
 */
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Imaging;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

namespace LifeOfPixel
{
    /// <summary>
    /// Screen shown when a new machine has been unlocked.
    /// </summary>
    public class ScreenUnlocked : ScreenBase
    {
        public SpriteTile BackgroundSprite { get; set; }
        public SpriteTile MachineSprite { get; set; }

        #region Build Screen..

        public Label mUnlockedLabel { get; set; }       // Added to node
        public Label mUnlockedLabelShadow { get; set; } // Added to node
        public Node TextNode { get; set; }              // Unlocked message appear this.

        /// <summary>
        /// Prefix for the message, which gets the machine's short name appended.
        /// </summary>
        public string TEXT = "You Unlocked the ";

        public ScreenUnlocked() : base()
        {
            this.BackgroundSprite = Support.Menu_TextureLibrary.SpriteFromFile("/Application/assets/UnlockedBackground.png");
            this.BackgroundSprite.Scale = new Vector2(1f, 1f);
            this.BackgroundSprite.Position = new Vector2(0, 0);
            this.TextNode = new Node();
            this.AddChild(this.BackgroundSprite);
        }

        public void CreateScreen()
        {
            #region Create Labels containing the unlocked message with drop shadow.

            this.mUnlockedLabel = new Label();

            this.mUnlockedLabel.Text = this.TEXT + Game.UI.mMachines.MachinesTextShort[Game.UI.mLevelComplete.mNewMachineUnlocked];
            // Starts at the viewport centre; the measured text width below then shifts it left.
            this.mUnlockedLabel.Position = Constants.SCENE_VIEWPORT * 0.5f;

            Font tempFont = new Font("/Application/assets/fonts/hoog0553.ttf", 48, FontStyle.Regular);
            int width;
            CharMetrics[] metrics = tempFont.GetTextMetrics(this.mUnlockedLabel.Text);
            int i;
            float fullhz = 0;

            // Adds up each character's advance to get the text's pixel width. With a total of 500,
            // width becomes 520, and the label moves 260 left and 50 up in Y.
            for (i = 0; i < metrics.Length; i++)
            {
                fullhz += metrics[i].HorizontalAdvance;
            }
            width = (int)(fullhz * 1.04f);
            this.mUnlockedLabel.Position = new Vector2(this.mUnlockedLabel.Position.X - (width * 0.5f), this.mUnlockedLabel.Position.Y + 50);

            this.mUnlockedLabel.FontMap = new FontMap(tempFont, 512);

            this.mUnlockedLabelShadow = new Label();
            this.mUnlockedLabelShadow.Text = this.mUnlockedLabel.Text;
            // The shadow is offset by (3, -3) from the main label.
            this.mUnlockedLabelShadow.Position = this.mUnlockedLabel.Position + new Vector2(3, -3);
            // The shadow gets a Font and FontMap of its own, matching the separate
            // ReleaseLabelFont call for each label in Exit.
            this.mUnlockedLabelShadow.FontMap = new FontMap(new Font("/Application/assets/fonts/hoog0553.ttf", 48, FontStyle.Regular), 512);
            this.mUnlockedLabelShadow.Color = new Vector4(0.0f, 0.0f, 0.0f, 1.0f);

            this.MachineSprite = Support.Menu_TextureLibrary.SpriteFromFile(Game.UI.mMachines.MachinesPath[Game.UI.mLevelComplete.mNewMachineUnlocked]);
            this.MachineSprite.Scale = new Vector2(1, 1);
            Vector2 textureSize;
            textureSize = this.MachineSprite.TextureInfo.TextureSizef;
            this.MachineSprite.Position = Constants.SCENE_VIEWPORT * 0.5f;
            // Centres the picture horizontally with a 4-pixel nudge and places it 125 below the
            // viewport centre. With a texture 200 wide, X is the centre minus 96.
            this.MachineSprite.Position = new Vector2(this.MachineSprite.Position.X - textureSize.X * 0.5f + 4, this.MachineSprite.Position.Y - 125);

            #endregion              // Create Labels containing the unlocked message with drop shadow..
        }
        #endregion              // Build Screen..


        public override void Enter()
        {
            // CreateScreen must run before the children are added, because it creates the labels
            // and the sprite those calls use.
            this.CreateScreen();

            Game.UI.AddChild(this);

            // The shadow is added first so the main label sits above it in child order.
            this.TextNode.AddChild(this.mUnlockedLabelShadow);
            this.TextNode.AddChild(this.mUnlockedLabel);
            this.AddChild(this.TextNode);

            this.AddChild(this.MachineSprite);
        }

        public override void Update(float dt)
        {
            if (Constants.SKIP_START_SCREEN || PlayerInput.AnyButton() || Constants.CHEAT_AUTO_LEVEL_SKIP_ENABLE)
            {
                // Moves on to the intro screen only when the current level is unlocked and below
                // 64, and to the machines screen otherwise.
                if(ProgressionManager.Instance.GetLevelUnlocked(Game.mCurrentLevel) && (Game.mCurrentLevel < 64))
                {
                    Game.UI.GotoIntroScreen();
                }
                else
                {
                    Game.UI.GotoMachinesScreen();
                }
                return;
            }
        }

        public override void Exit()
        {
            // Detaches from Game.UI first and then takes apart this screen's children, releasing
            // the label fonts only after the labels are removed.
            Game.UI.RemoveChild(this, true);
            this.RemoveChild(this.TextNode, true);
            this.RemoveChild(this.MachineSprite, true);
            this.TextNode.RemoveChild(this.mUnlockedLabel, true);
            this.TextNode.RemoveChild(this.mUnlockedLabelShadow, true);
            Support.ReleaseLabelFont(this.mUnlockedLabel);
            Support.ReleaseLabelFont(this.mUnlockedLabelShadow);
        }
    }
}
