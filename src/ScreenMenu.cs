/*
 * Runs a touch menu laid out as a grid of buttons. The sized constructor allocates the grid, and
 * SetButton fills one cell at a time, collecting every button's labels under the single
 * m_TextNode. Enter attaches the normal button sprites and that node. Update turns touching and
 * releasing into grid coordinates: m_currentHighlighted follows the finger, and m_Selected is set
 * when the touch ends on a button. Enter and Update visit every cell, so every cell needs a
 * SetButton call before either one runs.
 */
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Environment;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Imaging;
using Sce.PlayStation.Core.Input;

using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

namespace LifeOfPixel
{
    /// <summary>
    /// Menu screen holding a grid of touchable buttons.
    /// </summary>
    public class ScreenMenu : ScreenBase
    {
        public Node m_TextNode { get; set; }
        /// <summary>
        /// Holds one grid cell's sprites, its labels and the rectangle used to test whether a touch
        /// lands on it.
        /// </summary>
        private class ButtonDef
        {
            public SpriteTile m_Button;                     // Normal button sprite
            public SpriteTile m_ButtonSelect;               // Selected button sprite - Highlighted
            public Label m_ButtonText;                      // Text placed on button
            public Label m_ButtonShadowText;                // Shadow text placed on button
            public Bounds2 m_ButtonBounds;                  // used for hit test

            private int m_id;

            public void Set(int id, SpriteTile sprite, SpriteTile selectsprite, Label ButtonText, Label ButtonShadowText)
            {
                m_id = id;
                m_Button = sprite;
                m_ButtonSelect = selectsprite;
                m_ButtonText = ButtonText;
                m_ButtonShadowText = ButtonShadowText;
                Vector2 textureSize;
                textureSize = sprite.TextureInfo.TextureSizef;
                // The hit rectangle spans the texture size from the sprite's position at this
                // call, so the sprite must already be placed; moving it later leaves the hit area
                // behind.
                m_ButtonBounds = new Bounds2(sprite.Position, sprite.Position + textureSize);
            }

            public bool IsInside(Vector2 touchPos)
            {
                return m_ButtonBounds.IsInside(touchPos);
            }
        }

        private ButtonDef[,] m_Buttons;
        /// <summary>
        /// Stays (-1, -1) until the first release over a button, and then keeps the last selected
        /// cell.
        /// </summary>
        protected Vector2i m_Selected;
        protected Vector2i m_currentHighlighted;
        /// <summary>
        /// Holds (-1, -1) while no button is under the finger.
        /// </summary>
        protected Vector2i m_currentTouched;
        /// <summary>
        /// Stores the grid's width and height in X and Y.
        /// </summary>
        protected Vector2i m_SelectionSize;


        public ScreenMenu(int hzElements, int vtElements) : base()
        {
            m_Buttons = new ButtonDef[hzElements, vtElements];
            m_Selected = new Vector2i(-1, -1);
            m_currentHighlighted = new Vector2i(0, 0);
            m_currentTouched = new Vector2i(-1, -1);
            m_SelectionSize = new Vector2i(hzElements, vtElements);
            m_TextNode = new Node();
        }

        /// <summary>
        /// Leaves m_Buttons and the coordinates unset, so SetButton, Enter and Update depend on the
        /// sized constructor.
        /// </summary>
        public ScreenMenu()
        {
        }

        public void SetButton(int gridx, int gridy, SpriteTile sprite, SpriteTile selectsprite, Label ButtonText, Label ButtonShadowText)
        {
            // For example, in a grid 3 cells wide, the cell (1, y) gets id 4 for every y.
            int id = gridx + m_Buttons.GetLength(0);          // Store normal button id based on selector offset.
            // Reuses an existing definition, so calling this again for the same cell replaces its
            // sprites and labels.
            if (m_Buttons[gridx, gridy] == null)
            {
                m_Buttons[gridx, gridy] = new ButtonDef();
            }
            m_Buttons[gridx, gridy].Set(id, sprite, selectsprite, ButtonText, ButtonShadowText);
            this.m_TextNode.AddChild(ButtonText);
            this.m_TextNode.AddChild(ButtonShadowText);
        }

        public override void Enter()
        {
            int i, j;
            for (i = 0; i < m_Buttons.GetLength(0); i++)
            {
                for (j = 0; j < m_Buttons.GetLength(1); j++)
                {
                    // Only the normal sprite is attached here, and an unset cell would throw at
                    // this point.
                    this.AddChild(m_Buttons[i, j].m_Button);
                }
            }

            this.AddChild(m_TextNode);                      // Add All text for buttons to a single node.

        }

        public void Update(float dt)
        {
            int i, j;
            Vector2 tp = Vector2.Zero;
            // While a touch is held, the whole grid is rescanned. If hit areas overlap, the last
            // matching cell in scan order wins.
            if (PlayerInput.GetTouchPosition(ref tp))
            {
                // Cleared first, so a finger moved off every button leaves nothing to select on
                // release, while m_currentHighlighted keeps the last button hit.
                m_currentTouched = new Vector2i(-1, -1);
                for (i = 0; i < m_Buttons.GetLength(0); i++)
                {
                    for (j = 0; j < m_Buttons.GetLength(1); j++)
                    {
                        if (m_Buttons[i, j].IsInside(tp))
                        {
                            m_currentHighlighted = new Vector2i(i, j);
                            m_currentTouched = m_currentHighlighted;
                        }
                    }
                }
            }
            else if (m_currentTouched.X != -1)
            {
                // released..
                m_Selected = m_currentTouched;
                // Reset so that a single release produces only one selection.
                m_currentTouched = new Vector2i(-1, -1);
            }

            for (i = 0; i < m_Buttons.GetLength(0); i++)
            {
                for (j = 0; j < m_Buttons.GetLength(1); j++)
                {
                    // Reattaches any button sprite whose parent has been cleared since Enter.
                    if (m_Buttons[i, j].m_Button.Parent == null)
                        this.AddChild(m_Buttons[i, j].m_Button);
                }
            }
        }

    }
}
