using Xunit;
using LifeOfPixel;

namespace LifeOfPixel.Tests
{
	public class SmokeTests
	{
		[Fact]
		public void Smoke()
		{
			GameRun.Start();
			GameRun.ToMainMenu();
			GameRun.ToLevel(0);
			GameRun.Frames("Right x400\n");
			System.IO.File.WriteAllLines("/tmp/screens.txt", GameRun.Screens);
			Assert.Same(Game.UI.mLevelComplete, Game.UI.mCurrentScreen);
		}
	}
}
