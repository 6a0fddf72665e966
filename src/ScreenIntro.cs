/*
 * ScreenBase gives screens an Enter, Update and Exit shape; ScreenIntro uses it for the start
 * screen. It shows either an intro page (Intro.png plus comma-separated text lines from Intro.txt)
 * or a level title page built from the level's own text file, both read from the current level
 * folder. Enter picks the intro only when the level path differs from the last one entered. While
 * the intro is up, a button press starts a ScreenTransition that swaps in the level title at its
 * halfway point. A press on the title page calls GotoGameScreen, and Exit removes every label and
 * sprite and then starts the game.
 */
using System;
using System.Collections.Generic;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Imaging;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.Core.Audio;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using Sce.PlayStation.HighLevel.UI;
using System.IO;
using System.Xml.Linq;
using static LifeOfPixel.Support;
using LifeOfPixel;

namespace LifeOfPixel
{
    public class ScreenBase : Node
    {
        public virtual void Enter()
        {
        }
		public override void Update (float dt)
		{
			base.Update (dt);
		}
        public virtual void Exit()
        {
        }
    }

    //====================================================================
    // ScreenIntro
    //====================================================================
    public class ScreenIntro : ScreenBase
    {
        public SpriteTile BackgroundSprite { get; set; }
        public SpriteTile LineSprite { get; set; }
        public SpriteTile IntroScreenSprite { get; set; }
        public Node TextNode { get; set; }
        /// <summary>
        /// Static and replaced each time a ScreenIntro is constructed. Every intro text line and
        /// its shadow use this one FontMap, which is why ClearScreen does not release them.
        /// </summary>
        public static Sce.PlayStation.Core.Imaging.Font Font { get; set; }
        public static FontMap FontMap { get; set; }
        
        /// <summary>
        /// Both lists hold labels for the page that is currently loaded; ClearScreen empties them
        /// before the next page is built.
        /// </summary>
        public List<Label> mTextLabel;
        public List<Label> mTextShadowLabel;
        public static string INTRO_FILE_NAME = "Intro";
        /// <summary>
        /// Compared in Enter to choose between the intro and the level title page.
        /// </summary>
        public string mLastLevelPath;

        public const int TEXT_START_X = 50;
        public const int TEXT_START_Y = 100;
        public const int TEXT_LINE_SPACE = 100;
        
        private ScreenTransition mCurrentTransition = null;
        public Label mTouchScreenToStartText;
        public Label mTouchScreenToStartShadowText;
        
        /// <summary>
        /// Set by SetupScreenFromFile; it decides whether a press starts a transition or goes to
        /// the game.
        /// </summary>
        bool mShowingIntro = false;
        
        public ScreenIntro()
        {
            BackgroundSprite = Menu_TextureLibrary.SpriteFromFile("/Application/assets/black.png");
            // The background is scaled by the viewport size and, of all the content, only it is
            // added in the constructor; TextNode is attached in Enter.
            BackgroundSprite.Scale = Constants.SCENE_VIEWPORT;
            BackgroundSprite.Position = new Vector2( 0, 0 );
            
            LineSprite = Menu_TextureLibrary.SpriteFromFile("/Application/assets/white.png");
			// Kept at unit scale here because SetupLevelScreen rescales it to the measured title
			// width.
			LineSprite.Scale = new Vector2( 1, 1 );
            LineSprite.Position = new Vector2( 0, 0 );

            Font = new Sce.PlayStation.Core.Imaging.Font( "/Application/assets/fonts/hoog0553.ttf", 32, FontStyle.Regular );
            FontMap = new FontMap( Font, 512 );
            
            TextNode = new Node();
            
            base.AddChild( BackgroundSprite );
        }
        
        /// <summary>
        /// Old prompt labels are detached and their fonts released before new ones are made, so
        /// calling this again does not pile up labels. Each label gets its own Font and FontMap.
        /// </summary>
        private void SetupTouchScreenText()
        {
            string text = "Touch Screen to Start";

            TextNode.RemoveChild( mTouchScreenToStartShadowText, true );
            TextNode.RemoveChild( mTouchScreenToStartText, true );
            ReleaseLabelFont( mTouchScreenToStartShadowText );
            ReleaseLabelFont( mTouchScreenToStartText );
            
            mTouchScreenToStartText = new Label();
            mTouchScreenToStartText.Text = String.Format( text );
            mTouchScreenToStartText.Position = Constants.SCENE_VIEWPORT * 0.5f;
            Sce.PlayStation.Core.Imaging.Font font = new Sce.PlayStation.Core.Imaging.Font( "/Application/assets/fonts/hoog0553.ttf", 32, FontStyle.Regular );
            int width = font.GetTextWidth( mTouchScreenToStartText.Text );    
            // Centred horizontally near the bottom. For example, a 300-pixel text width gives an X
            // of half the viewport width minus 150, with Y fixed at 3.
            mTouchScreenToStartText.Position = new Vector2( mTouchScreenToStartText.Position.X - width * 0.5f,3);
            mTouchScreenToStartText.FontMap = new FontMap( font, 512 );
            mTouchScreenToStartText.Color = new Vector4( 1, 1, 1, 1.0f );
            
            mTouchScreenToStartShadowText = new Label();
            mTouchScreenToStartShadowText.Text = mTouchScreenToStartText.Text;
            // The shadow is black, offset by (3,−3), and added before the main label so the main
            // label follows it in TextNode's child order.
            mTouchScreenToStartShadowText.Position = mTouchScreenToStartText.Position + new Vector2( 3, -3 );
            mTouchScreenToStartShadowText.FontMap = new FontMap( new Sce.PlayStation.Core.Imaging.Font( "/Application/assets/fonts/hoog0553.ttf", 32, FontStyle.Regular ), 512 );
            mTouchScreenToStartShadowText.Color = new Vector4( 0, 0, 0, 1.0f );
            TextNode.AddChild( mTouchScreenToStartShadowText );
            TextNode.AddChild( mTouchScreenToStartText );
        }

        /// <summary>
        /// For example, on the first Enter for a level path mLastLevelPath differs, so the prompt
        /// and intro are built. Entering again with the same path shows the level name page
        /// directly, with no prompt.
        /// </summary>
        public override void Enter()
        {
            string levelPath = Game.GetCurrentLevelPath();
            if( levelPath != mLastLevelPath )
            {
                SetupTouchScreenText();
                SetupScreenFromFile( INTRO_FILE_NAME );
            }
            else
            {
                SetupScreenFromFile( Game.GetCurrentLevelName() );
            }
            mLastLevelPath = levelPath;
            
            // The screen is attached to the UI on each Enter, and Exit detaches it.
            Game.UI.AddChild( this );
            AddChild( TextNode );
        }

        public override void Update( float dt )
        {
            if( mCurrentTransition != null )
            {
                bool halfway;
                // Once the transition reaches halfway, the prompt is removed and the level title
                // page is built, then ReaddScreen runs. When it completes the field is cleared, so
                // input is checked again on the next frame.
                bool complete = mCurrentTransition.UpdateTransition( dt, out halfway );
                if( halfway )
                {
                    TextNode.RemoveChild( mTouchScreenToStartShadowText, true );
                    TextNode.RemoveChild( mTouchScreenToStartText, true );
                    SetupScreenFromFile( Game.GetCurrentLevelName() );
                    mCurrentTransition.ReaddScreen();
                }
                if( complete )
                {
                    mCurrentTransition = null;
                }
            }
            else if( Constants.SKIP_START_SCREEN || PlayerInput.AnyButton() || Constants.CHEAT_AUTO_LEVEL_SKIP_ENABLE )
            {
                if( mShowingIntro )
                {
                    mCurrentTransition = new ScreenTransition();
                }
                else
                {
                    Game.UI.GotoGameScreen();
                }
            }
        }

        /// <summary>
        /// Labels and children are removed before StartGame runs, so the game starts with this
        /// screen's content gone.
        /// </summary>
        public override void Exit()
        {
            TextNode.RemoveChild( mTouchScreenToStartShadowText, true );
            TextNode.RemoveChild( mTouchScreenToStartText, true );

            Game.UI.RemoveChild( this, true );
            RemoveChild( TextNode, true );
            ClearScreen();
            Game.Instance.StartGame( false );
        }

        /// <summary>
        /// Shadow labels need no font release: only the intro builds them, and they use the shared
        /// static FontMap.
        /// </summary>
        public void ClearScreen()
        {
            RemoveChild( IntroScreenSprite, true );
            if( mTextLabel != null )
            {
                foreach( Label label in mTextLabel )
                {
                    TextNode.RemoveChild( label, true );
                    // Intro lines share the static FontMap; level title lines own theirs.
                    if( label.FontMap != FontMap )
                    {
                        ReleaseLabelFont( label );
                    }
                }
                mTextLabel.Clear();
            }

            if( mTextShadowLabel != null )
            {
                foreach( Label label in mTextShadowLabel )
                {
                    TextNode.RemoveChild( label, true );
                }
                mTextShadowLabel.Clear();
            }
        }
        
        public void SetupScreenFromFile( string filename )
        {
            ClearScreen();
            // The page type comes only from the file name, and it also decides what the next
            // button press does.
            if( filename == INTRO_FILE_NAME )
            {
                mShowingIntro = true;
            }
            else
            {
                mShowingIntro = false;
            }
            
            string filePath = Constants.LEVELS_PATH + Game.GetCurrentLevelPath() + "/" + filename + ".txt";
            
            List<string> lines = new List<string>();
            mTextLabel = new List<Label>();
            mTextShadowLabel = new List<Label>();
            // A missing file leaves the line list empty. The intro then shows only Intro.png if it
            // exists, and the level page shows nothing.
            if( File.Exists( filePath ) )
            {
                using( StreamReader infile = new StreamReader( filePath ) )
                {
                    string line;
                    while( ( line = infile.ReadLine() ) != null )
                    {
                        lines.Add( line );
                    }
                }
            }
            
            // The separator line is detached first so a line from an earlier title page does not
            // stay on screen.
            RemoveChild( LineSprite, true );
            if( mShowingIntro )
            {
                SetupIntroScreen( lines );
            }
            else
            {
                SetupLevelScreen( lines );
            }
        }
        
        /// <summary>
        /// Each usable line has exactly seven comma-separated fields: x, y, red, green, blue, alpha
        /// (0–255), then the text. Text that contains a comma gives more fields and the line is
        /// skipped, and a non-numeric field makes the parse throw. For example,
        /// "50,100,255,128,0,255,Hi" gives the colour (1, 0.502, 0, 1).
        /// </summary>
        public void SetupIntroScreen( List<string> textLines )
        {
            //The intro screen has a sprite with the text baked in, otherwise it interferes with level names and descriptions
            IntroScreenSprite = null;
            string introScreenName = Constants.LEVELS_PATH + Game.GetCurrentLevelPath() + "/Intro.png";
            if( File.Exists( introScreenName ) )
            {
                IntroScreenSprite = Game_TextureLibrary.SpriteFromFile( introScreenName );
                IntroScreenSprite.Scale = new Vector2( 1, 1 );
                IntroScreenSprite.Position = Vector2.Zero;
                AddChild( IntroScreenSprite );
            }
            
            int x = TEXT_START_X;
            int y = (int)Constants.SCENE_VIEWPORT.Y - TEXT_START_Y;

            foreach( string line in textLines )
            {
                string[] values = line.Split( ",".ToCharArray() );
                if( values.Length == 7 )
                {
                    x = int.Parse( values[0] );
                    y = int.Parse( values[1] );
                    Vector4 color = new Vector4( float.Parse( values[2] ) / 255.0f, float.Parse( values[3] ) / 255.0f, float.Parse( values[4] ) / 255.0f, float.Parse( values[5] ) / 255.0f );
                    
                    Label text = new Label();
                    // File Y counts down from the top, while scene Y counts up. With a viewport H
                    // pixels high, a file Y of 100 lands at H − 100.
                    text.Position = new Vector2( x, (int)Constants.SCENE_VIEWPORT.Y - y );
                    text.Text = values[6];
                    text.FontMap = FontMap;
                    text.Color = color;
                    mTextLabel.Add( text );

                    Label shadowText = new Label();
                    shadowText.Text = values[6];
                    // A grey shadow offset by (2,−2) is added to TextNode before its label, so the
                    // label follows it in child order.
                    shadowText.Position = text.Position + new Vector2( 2, -2 );
                    shadowText.FontMap = FontMap;
                    shadowText.Color = new Vector4( 0.498039f, 0.498039f, 0.498039f, 1.0f );
                    mTextShadowLabel.Add( shadowText );
                    TextNode.AddChild( shadowText );

                    TextNode.AddChild( text );

                    y -= TEXT_LINE_SPACE;
                }
            }
        }
        public void SetupLevelScreen( List<string> textLines )
        {
            if( textLines.Count >  1 )
            {
                float offset = 32;

                Sce.PlayStation.Core.Imaging.Font font0 = new Sce.PlayStation.Core.Imaging.Font( "/Application/assets/fonts/hoog0553.ttf", 72, FontStyle.Regular );
                Sce.PlayStation.Core.Imaging.Font font1 = new Sce.PlayStation.Core.Imaging.Font( "/Application/assets/fonts/hoog0553.ttf", 72, FontStyle.Regular );
                
                Label text1 = new Label();
                text1.Text = String.Format( textLines[0] );
                text1.Position = Constants.SCENE_VIEWPORT * 0.5f;
                int width0 = font0.GetTextWidth( textLines[0] );
                text1.Position = new Vector2( text1.Position.X - width0 * 0.5f, text1.Position.Y + offset );
                text1.FontMap = new FontMap( font0, 512 );
                text1.Color = new Vector4( 1, 0.705882f, 0, 1 );
                mTextLabel.Add(text1);
                
                TextNode.AddChild( text1 );

                Label text2 = new Label();
                text2.Text = String.Format( textLines[1] );
                text2.Position = Constants.SCENE_VIEWPORT * 0.5f;
                int width1 = font1.GetTextWidth( textLines[1] );
                text2.Position = new Vector2( text2.Position.X - width1 * 0.5f, text2.Position.Y - offset );
                text2.FontMap = new FontMap( font1, 512 );
                mTextLabel.Add(text2);
                TextNode.AddChild( text2 );
                
                int width2 = 0;
                if( textLines.Count > 2 )
                {
                    Sce.PlayStation.Core.Imaging.Font font2 = new Sce.PlayStation.Core.Imaging.Font( "/Application/assets/fonts/hoog0553.ttf", 72, FontStyle.Regular );
                    Label text3 = new Label();
                    text3.Text = String.Format( textLines[2] );
                    text3.Position = Constants.SCENE_VIEWPORT * 0.5f;
                    width2 = font2.GetTextWidth( textLines[2] );
                    text3.Position = new Vector2( text3.Position.X - width2 * 0.5f, text3.Position.Y - offset * 2.5f );
                    text3.FontMap = new FontMap( font2, 512 );
                    mTextLabel.Add(text3);
                    TextNode.AddChild( text3 );
                }
                
                //Line to separate level text and intro text
                int lineWidth = width0 > width1 ? width0 : width1;
                lineWidth = lineWidth > width2 ? lineWidth : width2;
                lineWidth += 16;

                LineSprite.Scale = new Vector2( lineWidth, 6 );
                LineSprite.Position = Constants.SCENE_VIEWPORT * 0.5f;
                LineSprite.Position = new Vector2( LineSprite.Position.X - lineWidth * 0.5f + 4, LineSprite.Position.Y + 32 );
                AddChild( LineSprite );
            }
        }

    }
}
