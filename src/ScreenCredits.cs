/*
 * Shows one full-screen credits image that Enter puts under the UI and Exit removes, with cleanup.
 * Each update, any button press, or the skip constant being set, sends the game back to the main
 * menu.
 */
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.Core;

namespace LifeOfPixel
{
	public class ScreenCredits : ScreenBase
	{
		public SpriteTile CreditsScreen { get; set; }
		
		public ScreenCredits () : base()
		{
			CreditsScreen = Support.Menu_TextureLibrary.TiledSpriteFromFile("/Application/assets/Credits.png", 1, 1);
			CreditsScreen.Scale = new Vector2(1.0f, 1.0f);
			CreditsScreen.Position = new Vector2(0, 0);
		}
		
		public override void Enter ()
		{
			AddChild(CreditsScreen);
			Game.UI.AddChild(this);
		}
		
		public override void Update (float dt)
		{			
			if(Constants.SKIP_START_SCREEN || PlayerInput.AnyButton())
			{
				Game.Instance.ReturnToMainMenu();
			}
		}
		
		public override void Exit ()
		{
			Game.UI.RemoveChild(this, true);
			RemoveChild(CreditsScreen, true);
		}
	}
}
