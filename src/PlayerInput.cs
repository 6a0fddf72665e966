/*
 * Wraps pad 0 and touch 0 in static queries. Buttons report presses from Input2, and the axes
 * report d-pad directions, which override the analog stick read from data that Update polls.
 */
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using Sce.PlayStation.HighLevel.GameEngine2D;

namespace LifeOfPixel
{
	public class PlayerInput
	{
		static GamePadData data;

		/// <summary>
		/// Removes the deadzone and rescales the rest to the full range: 0.54 with deadzone 0.08
		/// becomes 0.46/0.92 = 0.5. Zero falls inside the deadzone and returns 0.
		/// </summary>
		private static float FilterAnalogValue(float value, float deadzone)
		{
			var sign = value > 0.0f ? 1.0f : -1.0f;
			value *= sign;
			
			if(value < deadzone)
			{
				return 0.0f;
			}
			
			return sign * (value - deadzone) / (1.0f - deadzone);
		}
		
		/// <summary>
		/// Each test uses Press, so it reports buttons or a touch that went down this frame, not
		/// held ones.
		/// </summary>
		public static bool AnyButton()
		{
			return SquareButton () || CrossButton () || CircleButton () || StartButton() || Input2.Touch00.Press;
		}
		
		public static void Start()
		{
		}
		
		public static void Update()
		{
			// Only the analog axes read this; until the first call it holds default values.
			data = GamePad.GetData(0);
		}
		
		public static float LeftRightAxis()
		{
			// Left is checked first, so holding both directions gives -1.
			if(Input2.GamePad0.Left.Down)
			{
				return -1.0f;
			}
			
			if(Input2.GamePad0.Right.Down)
			{
				return 1.0f;
			}
			
			return FilterAnalogValue(data.AnalogLeftX, 0.08f);
		}
		
		public static float UpDownAxis()
		{
			if(Input2.GamePad0.Up.Down)
			{
				return 1.0f;
			}
			
			if(Input2.GamePad0.Down.Down)
			{
				return -1.0f;
			}
			
			return FilterAnalogValue(data.AnalogLeftY, 0.08f);
		}
		
		
		/// <summary>
		/// Converts the touch's normalized position to world space through the current game scene's
		/// camera, so Game.Instance must already be set.
		/// </summary>
		public static bool GetTouchPosition(ref Vector2 pos)
		{
			if(Input2.Touch00.Down)
			{
				pos = Game.Instance.Scene.Camera.NormalizedToWorld(Input2.Touch00.Pos);
				return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// Press is true only on the frame the button goes down.
		/// </summary>
		public static bool StartButton()
		{
			if(Input2.GamePad0.Start.Press)
			{
				return true;
			}
			
			return false;
		}
		
		public static bool CrossButton()
		{
			if(Input2.GamePad0.Cross.Press)
			{
				return true;
			}
			
			return false;
		}
		
		public static bool SquareButton()
		{
			if(Input2.GamePad0.Square.Press)
			{
				return true;
			}
			
			return false;
		}
		
		public static bool CircleButton()
		{
			if(Input2.GamePad0.Circle.Press)
			{
				return true;
			}
			
			return false;
		}

		public static bool TriangleButton()
		{
			if(Input2.GamePad0.Triangle.Press)
			{
				return true;
			}
			
			return false;
		}
		
		public static bool LeftShoulderButton()
		{
			if(Input2.GamePad0.L.Press)
			{
				return true;
			}
			
			return false;
		}
	}
}
