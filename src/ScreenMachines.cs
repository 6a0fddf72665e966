/*
 * Runs the machine selection menu: a grid of machine thumbnails, a back button, a completion
 * percentage and a collectibles count. The constructor loads the sprites and the back button
 * labels that are reused on every visit. Enter builds the per-visit labels, places each button
 * according to its unlock state and attaches the screen to Game.UI. Update reads touch each frame
 * and acts only when the finger lifts, because the touched flags from the last frame with a touch
 * are kept until then. Enter must run before Update, since Button and mButtonBounds are filled
 * there; Exit detaches the screen and releases the label fonts.
 */
using System;
using System.Xml.Linq;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Imaging;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Environment;
using static LifeOfPixel.Support;

namespace LifeOfPixel
{
    public class ScreenMachines : ScreenBase
    {
        public SpriteTile       MenuBackground          {get; set;}
        /// <summary>
        /// Sprites actually shown, indexed by (int)Machines; SetupButton fills each slot with
        /// either the loaded thumbnail or a fresh question-mark sprite.
        /// </summary>
        public SpriteTile[]     Button                  ;
        public AnimationAction[]  m_ButtonAnimation ;
        /// <summary>
        /// Thumbnails loaded once in the constructor and indexed by (int)Machines, so they can be
        /// shown again on later visits without reloading.
        /// </summary>
        public SpriteTile[]     LoadedButton            ;
        public SpriteTile       BackButton              {get; set;}
		public SpriteTile       BackButtonSelect		{get; set;}
		public SpriteTile		QButton				;
        public SpriteTile       SelectBar               {get; set;}
        
        // UI Elements
        public Node             TextNode                {get; set;}
        public Label            mMachineInfoText        ;
        public Label            mMachineInfoShadowText  ;
        public Label            mBackButtonText         ;
        public Label            mBackButtonShadowText   ;
        public Label            mPercentCompleteLabel   ;
        public Label            mCompletedLabel         ;
        public Label            mNumSpecCollsLabel      ;
		
        /// <summary>
        /// Screen-space rectangles, one per button and indexed like Button, rebuilt by SetupButton
        /// on every Enter and hit-tested in Update.
        /// </summary>
        public Bounds2[]        mButtonBounds           ;
        public Bounds2          mBackButtonBounds       ;
        /// <summary>
        /// Replaced in the constructor by an array with one entry per Machines name; entries keep
        /// their value between frames so a release can be matched to the last touched button.
        /// </summary>
        private bool[]          mButtonTouched          = new bool[1];
        
        /// <summary>
        /// Display names indexed by (int)Machines; Update shows MachinesText[i] as the info caption
        /// while button i is touched.
        /// </summary>
        public string[] MachinesText = new string[]
		{
            "ZX81",			//0
		    "ATARI 2600", 	//1
            "ZX SPECTRUM",	//2
		    "BBC MICRO", 	//3
            "CPC64",		//4
		    "COMMODORE 64",	//5
            "GAME BOY",		//6
		    "NES", 			//7
            "MASTER SYSTEM"	//8
        };
		
		public string[] MachinesTextShort = new string[]
		{
            "ZX81",			//0
		    "ATARI 2600", 	//1
            "ZX SPECTRUM",	//2
		    "BBC MICRO", 	//3
            "CPC64",		//4
		    "C=64",			//5
            "GAME BOY",		//6
		    "NES", 			//7
            "MASTER SYSTEM"	//8
        };
		
		/// <summary>
		/// Thumbnail files per machine slot, paired index for index with MachineIconCount, which
		/// gives the number of horizontal tiles in each image.
		/// </summary>
		public string[] MachinesIconPath = new string[]
		{
			"/Application/assets/levels/ZX81/Thumb.png",
			"/Application/assets/levels/A2600/Thumb.png",
			"/Application/assets/levels/ZXSpec/Thumb.png",
			"/Application/assets/levels/BBC/Thumb.png",
			"/Application/assets/levels/CPC/Thumb.png",
			"/Application/assets/levels/C64/Thumb.png",
			"/Application/assets/levels/GBoy/Thumb.png",
			"/Application/assets/levels/NES/Thumb.png",
			"/Application/assets/SecretGem.png"
		};
		
		/// <summary>
		/// Tile counts for TiledSpriteFromFile; a value above 1 makes the AnimationAction started
		/// in SetupButton cycle through that many frames.
		/// </summary>
		public int[] MachineIconCount = new int[]
		{
			1,
			1,
			1,
			1,
			1,
			1,
			1,
			1,
			9
		};
		
		public string[] MachinesPath = new string[]
		{
			"/Application/assets/levels/ZX81/Thumb.png",
			"/Application/assets/levels/A2600/Thumb.png",
			"/Application/assets/levels/ZXSpec/Thumb.png",
			"/Application/assets/levels/BBC/Thumb.png",
			"/Application/assets/levels/CPC/Thumb.png",
			"/Application/assets/levels/C64/Thumb.png",
			"/Application/assets/levels/GBoy/Thumb.png",
			"/Application/assets/levels/NES/Thumb.png",
			"/Application/assets/levels/MasterSystem/Thumb.png"
		};
		
		public int[] MachineImageCount = new int[]
		{
			1,
			1,
			1,
			1,
			1,
			1,
			1,
			1,
			1
		};
		
		public string QThumbPath = "/Application/assets/QThumb.png";
		
        /// <summary>
        /// Counts locked machines met so far during one Enter, so that only the first two locked
        /// ones show their real thumbnail; Enter resets it to zero.
        /// </summary>
        private int                                             mButtonVisibleCount     ;
        /// <summary>
        /// Set while the last frame with a touch was over the back button; stays set after release
        /// so Update can act on it.
        /// </summary>
        private bool                                            mBackButtonTouched      ;
        
        private static Vector4 cSELECTED_COLOUR =  new Vector4(1.0f, 1.0f, 1.0f, 1.0f);
        private static Vector4 cUNSELECTED_COLOUR =  new Vector4(1.0f, 1.0f, 1.0f, 1.0f);
        /// <summary>
        /// Same colour as unlocked but with alpha 0.333, which dims locked thumbnails to a third of
        /// their opacity.
        /// </summary>
        private static Vector4 cLOCKED_COLOUR =  new Vector4(1.0f, 1.0f, 1.0f, 0.333f);
        
        public ScreenMachines()
        {
            // Full-screen background as a single 1x1 tile set, anchored at the origin.
            MenuBackground = Menu_TextureLibrary.TiledSpriteFromFile("/Application/assets/MachineLevelSelect.png",1,1);
            MenuBackground.Scale = new Vector2(1.0f,1.0f);
            MenuBackground.Position = new Vector2(0,0);
            
            SelectBar = Menu_TextureLibrary.SpriteFromFile("/Application/assets/SelectBar.png");
            SelectBar.Scale = new Vector2(1.0f,1.0f);
            SelectBar.Position = new Vector2(0,0);
            
            // Every per-button array is sized by the number of Machines names, so one slot exists
            // per enum value even though the loops below stop one short of that count.
            mButtonTouched = new bool[Enum.GetNames(typeof(Machines)).Length];
            mButtonBounds = new Bounds2[Enum.GetNames(typeof(Machines)).Length];
            
            QButton = Menu_TextureLibrary.SpriteFromFile(QThumbPath);
            
            Button = new SpriteTile[Enum.GetNames(typeof(Machines)).Length];
            m_ButtonAnimation = new AnimationAction[Enum.GetNames(typeof(Machines)).Length];
            LoadedButton = new SpriteTile[Enum.GetNames(typeof(Machines)).Length];
			
			//Setup the buttons!
            int i;
            // Loads thumbnails only for indices below the name count minus one; the last enum slot
            // gets no LoadedButton here.
            for(i = 0; i < Enum.GetNames(typeof(Machines)).Length-1; i++)
            {
                LoadedButton[i] = Menu_TextureLibrary.TiledSpriteFromFile(MachinesIconPath[i], MachineIconCount[i], 1);
            }
            BackButton = Menu_TextureLibrary.SpriteFromFile("/Application/assets/Back.png");
            BackButtonSelect = Menu_TextureLibrary.SpriteFromFile("/Application/assets/BackOn.png");
            Vector2 lButtonSize = BackButton.TextureInfo.TextureSizef;
            BackButton.Scale = new Vector2(1.0f,1.0f);
            // Centres the back button horizontally (half viewport width minus half texture width,
            // plus 2) and sets it 35 units up from the bottom.
            BackButton.Position = new Vector2((Constants.SCENE_VIEWPORT.X*0.5f) - (lButtonSize.X*0.5f) + 2, 35.0f);
            mBackButtonText = new Label();
            mBackButtonText.Text = string.Format("Back"); 
            Font lSmallFont = new Font("/Application/assets/fonts/hoog0553.ttf" , 32, FontStyle.Regular);
            float backButtonLabelWidth = lSmallFont.GetTextWidth(mBackButtonText.Text)*0.5f;
            // Centres the label on the button: button origin plus half its size, then moved left
            // by half the text width and down by 12.
            mBackButtonText.Position = BackButton.Position + lButtonSize*0.5f + new Vector2(-backButtonLabelWidth, -12);
            // The hit box is the button's texture rectangle at its placed position.
            mBackButtonBounds = new Bounds2(BackButton.Position, BackButton.Position+lButtonSize);   
    
            mBackButtonText.FontMap = new FontMap(lSmallFont, 512);
            mBackButtonText.Color = new Vector4(1.0f, 1.0f, 1.0f, 1.0f);
            
            mBackButtonShadowText = new Label();
            mBackButtonShadowText.Text = mBackButtonText.Text; 
            // The shadow copy sits 3 right and 3 down in black; being added to TextNode first, it
            // draws underneath the white text.
            mBackButtonShadowText.Position = mBackButtonText.Position + new Vector2(3, -3); 
            mBackButtonShadowText.FontMap = new FontMap(new Font("/Application/assets/fonts/hoog0553.ttf" , 32, FontStyle.Regular), 512);
            mBackButtonShadowText.Color = new Vector4(0.0f, 0.0f, 0f, 1f);
            
            TextNode = new Node();
            TextNode.AddChild(mBackButtonShadowText);
            TextNode.AddChild(mBackButtonText);
        }

        /// <summary>
        /// Shows the machine's thumbnail, or a question mark for the third and later locked
        /// machines, dims locked ones, starts the tile animation and records the hit box. Because
        /// mButtonVisibleCount grows in call order, the order of SetupButton calls in Enter decides
        /// which locked machines stay visible. For example, if ZX81 to BBC are unlocked, CPC and
        /// C64 show their dimmed thumbnails while GBoy and NES show question marks.
        /// </summary>
        private void SetupButton(Machines machine, Vector2 position)
        {
            bool machineUnlocked = ProgressionManager.Instance.GetMachineUnlocked(machine);
            if(machineUnlocked == true)
            {
                Button[(int)machine] = LoadedButton[(int)machine];
            }
            else
            {
                // Set up to two question marks at a time, no more.
                if(mButtonVisibleCount <2)
                {
                    Button[(int)machine] = LoadedButton[(int)machine];             
                }
                else
                {
                    // Each later locked slot gets its own new sprite, so a position can be set on
                    // it without moving the one shared by other slots.
                    Button[(int)machine] = Menu_TextureLibrary.SpriteFromFile(QThumbPath);
                }
                mButtonVisibleCount++;
            }
            // Loops the sprite's tiles every 0.75 seconds; for single-tile thumbnails this shows
            // one still frame.
            m_ButtonAnimation[(int)machine] = new AnimationAction(Button[(int)machine],0.75f, true);
            Button[(int)machine] .RunAction(m_ButtonAnimation[(int)machine]);
            
            Vector2 lButtonSize = Button[(int)machine].TextureInfo.TextureSizef;
            Button[(int)machine].Scale = new Vector2(1.0f,1.0f);
            Button[(int)machine].Position = position;

            if(machineUnlocked == true)
            {
                Button[(int)machine].Color = cUNSELECTED_COLOUR;
            }
            else
            {
                Button[(int)machine].Color = cLOCKED_COLOUR;
            }

            // The hit box uses the texture size taken before the position was set, which matches
            // the drawn area because the scale is 1.
            mButtonBounds[(int)machine] = new Bounds2(Button[(int)machine].Position, Button[(int)machine].Position+lButtonSize);       
        }
        
        /// <summary>
        /// Replaces the caption above the grid: the old labels are removed with cleanup and their
        /// fonts released before new ones are built. The text is centred on the viewport's middle x
        /// and placed 225 units above its centre, with a black shadow 3 units right and 3 down.
        /// This runs on every frame a machine button is held, so the labels and fonts are rebuilt
        /// each frame.
        /// </summary>
        private void SetupMachineInfoText(string machineInfoText)
        {
            TextNode.RemoveChild(mMachineInfoShadowText, true);
            TextNode.RemoveChild(mMachineInfoText, true);
            ReleaseLabelFont(mMachineInfoShadowText);
            ReleaseLabelFont(mMachineInfoText);
            mMachineInfoText = new Label();
            mMachineInfoText.Text = string.Format(machineInfoText); 
            mMachineInfoText.Position = Constants.SCENE_VIEWPORT * 0.5f; 
            Font lSmallFont = new Font("/Application/assets/fonts/hoog0553.ttf" , 32, FontStyle.Regular);
            int width = lSmallFont.GetTextWidth(machineInfoText);
            mMachineInfoText.Position = new Vector2(mMachineInfoText.Position.X - (width*0.5f), mMachineInfoText.Position.Y+225); 
            mMachineInfoText.FontMap = new FontMap(lSmallFont, 512);
            mMachineInfoText.Color = new Vector4(1.0f, 1.0f, 1.0f, 1.0f);
            
            mMachineInfoShadowText = new Label();
            mMachineInfoShadowText.Text = mMachineInfoText.Text; 
            mMachineInfoShadowText.Position = mMachineInfoText.Position + new Vector2(3, -3); 
            mMachineInfoShadowText.FontMap = new FontMap(new Font("/Application/assets/fonts/hoog0553.ttf" , 32, FontStyle.Regular), 512);
            mMachineInfoShadowText.Color = new Vector4(0.0f, 0.0f, 0f, 1f);
            
            TextNode.AddChild(mMachineInfoShadowText);
            TextNode.AddChild(mMachineInfoText);
        }
        
        /// <summary>
        /// Builds everything for one visit. The caption, completion labels and button placement all
        /// depend on ProgressionManager state read at this point. SetupButton calls must come after
        /// mButtonVisibleCount is reset so that question-mark numbering starts afresh.
        /// </summary>
        public override void Enter()
        {
            Game.UI.mLevels.mMachine = Machines.Menu;
            mButtonVisibleCount = 0;
            SetupMachineInfoText("Select Machine");

     
            // Set up completion labels
            mPercentCompleteLabel = new Label();
            Font lLargeFont = new Font("/Application/assets/fonts/hoog0553.ttf" , 96, FontStyle.Regular);
            
            // Share of special collectibles obtained, from 0 to 1 when the count does not exceed
            // the constant.
            float collFraction = ((float)ProgressionManager.Instance.GetTotalNumCollectibleObtained())/Constants.TOTAL_SPECIAL_COLLECTIBLES;
            float levelFraction = ((float)ProgressionManager.Instance.GetTotalNumLevelsPassed())/((float)Constants.LEVEL_FLOW.Length);
            // Levels weigh 75% and collectibles 25%; the added 0.00999 lifts float results sitting
            // just below a whole percent before truncation. For example, 20 of 40 levels and 4 of
            // 16 collectibles give 0.375 + 0.0625 + 0.00999 = 0.44749, shown as 44%.
            int percentComplete = (int)((levelFraction*0.75f + collFraction*0.25f + 0.00999f)*100) ;
            mPercentCompleteLabel.Text = string.Format("{0}%",  percentComplete); 
            mPercentCompleteLabel.FontMap = new FontMap(lLargeFont, 512);
            mPercentCompleteLabel.Position = new Vector2(58, 32); 
            mPercentCompleteLabel.Color = new Vector4(1.0f, 1.0f, 1.0f, 1.0f);
            
            mNumSpecCollsLabel = new Label();
            Font lMediumFont = new Font("/Application/assets/fonts/hoog0553.ttf" , 48, FontStyle.Regular);
            mNumSpecCollsLabel.Text = string.Format("{0}/{1}",  ProgressionManager.Instance.GetTotalNumCollectibleObtained(), Constants.TOTAL_SPECIAL_COLLECTIBLES);
            float width = lMediumFont.GetTextWidth(mNumSpecCollsLabel.Text);
            mNumSpecCollsLabel.FontMap = new FontMap(lMediumFont, 512);
            // Right-aligns the count so its text ends at x = 900 whatever its width.
            mNumSpecCollsLabel.Position = new Vector2(900-width, 35); 
            mNumSpecCollsLabel.Color = new Vector4(1.0f, 1.0f, 1.0f, 1.0f);
            
            mCompletedLabel = new Label();
            Font lSmallFont = new Font("/Application/assets/fonts/hoog0553.ttf" , 32, FontStyle.Regular);
            mCompletedLabel.Text = string.Format("Completed");
            mCompletedLabel.FontMap = new FontMap(lSmallFont, 512);
            // The caption sits 20 units below the percentage figure.
            mCompletedLabel.Position = mPercentCompleteLabel.Position + new Vector2(0, -20); 
            mCompletedLabel.Color = new Vector4(1.0f, 1.0f, 1.0f, 1.0f);
            
            TextNode.AddChild(mPercentCompleteLabel);
            TextNode.AddChild(mCompletedLabel);
            
            // PlayNoClobber is used so the menu tune can carry on across menu screens rather than
            // being restarted.
            MusicSystem.Instance.PlayNoClobber("game_menus.mp3");
            
            // Set up each button
            SetupButton(Machines.ZX81, new Vector2(72 ,325.0f));
            SetupButton(Machines.A2600, new Vector2(294 ,325.0f));
            SetupButton(Machines.ZXSpec, new Vector2(516 ,325.0f));
            SetupButton(Machines.BBC, new Vector2(738,325.0f)); 
            SetupButton(Machines.CPC, new Vector2(72 ,125.0f));
            SetupButton(Machines.C64, new Vector2(294 ,125.0f));
            SetupButton(Machines.GBoy, new Vector2(516 ,125.0f));
            SetupButton(Machines.NES, new Vector2(738,125.0f));            
            // An unlocked MasterSystem gets a visible button in the lower right and the
            // collectibles count is hidden; otherwise its button is parked at (-200,-200), off
            // screen and out of reach of touch, and the count is shown.
            if(ProgressionManager.Instance.GetMachineUnlocked(Machines.MasterSystem) == true )
            {
                SetupButton(Machines.MasterSystem, new Vector2(858,25.0f)); 
                mNumSpecCollsLabel.Visible = false;
            }
            else
            {
                SetupButton(Machines.MasterSystem, new Vector2(-200,-200.0f)); 
                TextNode.AddChild(mNumSpecCollsLabel);
            }

            // Setup touch states
            Vector2 lTouchPos = new Vector2();
            PlayerInput.GetTouchPosition(ref lTouchPos);
            
            // Clears selection state left from the previous visit so that no release is acted on
            // before a new touch.
            for(int i = 0; i < Enum.GetNames(typeof(Machines)).Length-1; i++) 
            {
                mButtonTouched[i] = false;
            }
            mBackButtonTouched = false;
            
            // Add sprites to the node
            base.AddChild(MenuBackground);
            base.AddChild(BackButton);
            // Buttons are added after the background so they draw over it; TextNode goes last so
            // the labels are on top.
            for(int i = 0; i < Enum.GetNames(typeof(Machines)).Length-1; i++)
            {
                base.AddChild(Button[i]);
            }
            base.AddChild(TextNode);

            Game.UI.AddChild(this);
        }
        
        /// <summary>
        /// Handles one frame of input. While a finger is down, the touched flags are recomputed,
        /// and only unlocked machines can be marked. On the first frame without a touch the flags
        /// from the last touched frame remain, so buttonTouched with no current touch means a
        /// release over a button, which opens that machine's levels. The back button works the same
        /// way, highlighting while held and returning to the main menu on release.
        /// </summary>
        public override void Update(float dt)
        {
            // Grab inputs
            PlayerInput.CrossButton();
            PlayerInput.SquareButton();
            
            bool currTouchFound = false;
            Vector2 lTouchPos = Vector2.Zero;
            if(PlayerInput.GetTouchPosition(ref lTouchPos))
            {
                currTouchFound = true;
                
                for(int i = 0; i < Enum.GetNames(typeof(Machines)).Length-1; i++) 
                {
                    mButtonTouched[i] = false;   
                    // Locked machines are never marked, so touching them neither highlights nor
                    // starts anything.
                    if(mButtonBounds[i].IsInside(lTouchPos) && ProgressionManager.Instance.GetMachineUnlocked((Machines)i) == true) 
                    {
                        mButtonTouched[i] = true;
                    }
                }                
                mBackButtonTouched = false;
                if(mBackButtonBounds.IsInside(lTouchPos))
                {
                    mBackButtonTouched = true;
                }
            }    				
			
            bool buttonTouched = false;			
		    for(int i = 0; i < Enum.GetNames(typeof(Machines)).Length-1; i++)   
            {          
                if(mButtonTouched[i] == true)
                {
                    // Resets every button's colour to its unlocked or locked state before the
                    // touched one is set to the selected colour.
                    for(int j = 0; j < Enum.GetNames(typeof(Machines)).Length-1; j++)
                    {
                        if(ProgressionManager.Instance.GetMachineUnlocked((Machines)j) == true)
                        {
                            Button[j].Color = cUNSELECTED_COLOUR;
                        }
                        else
                        {
                            Button[j].Color = cLOCKED_COLOUR;
                        }
                    }
                    
                    Button[i].Color = cSELECTED_COLOUR;
                    Vector2 size = SelectBar.TextureInfo.TextureSizef;
                    // Puts the select bar directly below the button by subtracting the bar's
                    // height from the button origin.
                    SelectBar.Position = Button[i].Position + new Vector2(0, -size.Y);
                    
                    // Removed first so the bar is never added twice; it is not shown under the
                    // MasterSystem button.
                    RemoveChild(SelectBar, false);
                    if((Machines)i != Machines.MasterSystem)
                    {
                        AddChild(SelectBar);
                    }
                    buttonTouched = true;
                    SetupMachineInfoText(MachinesText[i]);
                }
            }       
            
            // Click Start
            bool startPressed = buttonTouched == true && currTouchFound == false; 
            if(startPressed == true)
            {
                for(int i = 0; i < Enum.GetNames(typeof(Machines)).Length-1; i++)   
                {                      
                    if(mButtonTouched[i] == true)
                    {
                        Game.UI.GotoLevelsScreen((Machines)i);
                        SoundSystem.Instance.Play("game_press_start.wav");
                        // Returns at once so nothing more runs on this screen after the change of
                        // screen has been requested.
                        return;
                    }
                }
            }
			
            // The back button acts only when no machine button is marked, so one release cannot
            // trigger both actions.
            if(mBackButtonTouched == true && buttonTouched == false && startPressed == false)
            {
                RemoveChild(BackButtonSelect, false);
                AddChild(BackButtonSelect);

                // Removing and re-adding TextNode keeps the Back label drawn above the highlight
                // sprite that was just added.
                RemoveChild(TextNode, false);
                AddChild(TextNode);

                BackButtonSelect.Scale = BackButton.Scale;
                BackButtonSelect.Position = BackButton.Position;
                // While the finger is still down, only the highlight shows; the return to the main
                // menu happens on release.
                if(currTouchFound == false)
                {
                    Game.UI.GotoMainMenuScreen();
                    SoundSystem.Instance.Play("Menu_Back.wav");
                    return;
                }
            }
            else
            {
                // Clears the highlight on any frame where the back button is not the active
                // target.
                RemoveChild(BackButtonSelect, false);
            }
            
        }
        
        /// <summary>
        /// Detaches the screen from Game.UI and removes its labels and sprites with cleanup. The
        /// completion label fonts are released here, while the info caption fonts are released by
        /// the next SetupMachineInfoText call during a later Enter.
        /// </summary>
        public override void Exit()
        {
            Game.UI.RemoveChild(this, true);
            
            TextNode.RemoveChild(mMachineInfoShadowText, true);
            TextNode.RemoveChild(mMachineInfoText, true);
            TextNode.RemoveChild(mPercentCompleteLabel, true);
            TextNode.RemoveChild(mCompletedLabel, true);
            TextNode.RemoveChild(mNumSpecCollsLabel, true);
            ReleaseLabelFont(mPercentCompleteLabel);
            ReleaseLabelFont(mCompletedLabel);
            ReleaseLabelFont(mNumSpecCollsLabel);
            
            RemoveChild(MenuBackground, true);
            RemoveChild(SelectBar, true);
            RemoveChild(BackButton, true);
            for(int i = 0; i < Enum.GetNames(typeof(Machines)).Length-1; i++)
            {
                RemoveChild(Button[i], true);
            }
            RemoveChild(TextNode, true);
        }
    }
}
