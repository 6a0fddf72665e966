/*
 * A full-viewport black sprite fades in and back out over half a second, drawn over the UI by an
 * AdHocDraw hook. A caller polls UpdateTransition each frame. Halfway through it reports
 * changeScreen, so the screen behind can be swapped via ChangeScreen while fully black. At the end
 * it detaches itself and reports completion.
 */
using Sce.PlayStation.Core;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

namespace LifeOfPixel
{
	public class ScreenTransition : Node
	{
		public SpriteTile FadeBlackSprite
		{
			get;
			set;
		}
		
		public const float SCREEN_TRANSITION_TIME = 0.5f;
		public float mFadeTime;
		private bool mFadeUp;
		
		public ScreenBase mNextScreen;
		
		public ScreenTransition ()
		{
			mNextScreen = null;		
			FadeBlackSprite = Support.Menu_TextureLibrary.SpriteFromFile("/Application/assets/black.png");
			FadeBlackSprite.Scale = Constants.SCENE_VIEWPORT;
			FadeBlackSprite.Position = new Vector2(0.0f, 0.0f);
			FadeBlackSprite.Color = new Vector4(1.0f, 1.0f, 1.0f, 0.0f);
			
			mFadeTime = 0.0f;
			mFadeUp = true;
			
			AddChild(FadeBlackSprite);
			Game.UI.AddChild(this);
			
			this.AdHocDraw += Draw;
		}
		
		public bool UpdateTransition(float dt, out bool changeScreen)
		{
			changeScreen = false;
			// Stop us from polling so much after we've already completed our transition
			if (Game.UI.mCurrentScreen == null)
			{
				// With no current screen, the transition reports both flags at once without
				// advancing the fade.
				changeScreen = true;
				return true;
			}
			
			mFadeTime += dt;
			
			if (mFadeUp == true)
			{
				if (mFadeTime >= SCREEN_TRANSITION_TIME * 0.5f)
				{
					mFadeUp = false;
					changeScreen = true;
				}
			}
			else
			{
				if (mFadeTime >= SCREEN_TRANSITION_TIME)
				{
					RemoveChild(FadeBlackSprite, true);
					Game.UI.RemoveChild(this, true);
				
					FadeBlackSprite.Color = new Vector4(1.0f, 1.0f, 1.0f, 0.0f);
					this.AdHocDraw -= Draw;
					return true;
				}
			}
			return false;
		}
		
		public void Draw()
		{
			float alpha = 0.0f;
			if (mFadeUp == true)
			{
				alpha = FMath.Clamp(mFadeTime / (SCREEN_TRANSITION_TIME * 0.5f), 0.0f, 1.0f);
			}
			else
			{
				// Example: at an mFadeTime of 0.375 the fade-out ratio is (0.375 - 0.25) / 0.25 =
				// 0.5, giving alpha 0.5.
				alpha = 1.0f - FMath.Clamp((mFadeTime - (SCREEN_TRANSITION_TIME * 0.5f)) / (SCREEN_TRANSITION_TIME * 0.5f), 0.0f, 1.0f);
			}
			FadeBlackSprite.Color = new Vector4(1.0f, 1.0f, 1.0f, alpha);
			Camera2D camera = (Camera2D)Director.Instance.CurrentScene.Camera;
			// Offsets by half the viewport from the camera center, so the sprite, scaled to the
			// viewport, covers the visible area wherever the camera is.
			FadeBlackSprite.Position = new Vector2(camera.Center.X - (Constants.SCENE_VIEWPORT.X * 0.5f), camera.Center.Y - (Constants.SCENE_VIEWPORT.Y * 0.5f));
		}
		public void ChangeScreen()
		{
			Game.UI.ChangeScreen(mNextScreen);
			ReaddScreen();
		}
		
		public void ReaddScreen()
		{
			// So we are always in front of the next page etc..
			Game.UI.RemoveChild(this, false);
			Game.UI.AddChild(this);
		}
			
	}
}
