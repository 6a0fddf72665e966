using System.IO;

namespace LifeOfPixel
{
	public partial class ScreenLevels : ScreenBase
	{
		/// <summary>
		/// Fills the caption of each of this console's levels with the level's name, read the way
		/// the in-game info bar reads it: the second and third lines of the level's text file,
		/// joined with a space (the first line is the level's heading). A level without the file,
		/// or with only its heading, gets an empty caption.
		/// </summary>
		private void BuildLevelInfoText()
		{
			for (int i = 0; i < cLevelCount; ++i)
			{
				// Same flat index as the progress: 8 levels per console, in LEVEL_FLOW order.
				string path = Constants.LEVELS_PATH + Constants.LEVEL_FLOW[(int)mMachine * cLevelCount + i] + ".txt";
				string caption = "";

				if (File.Exists(path))
				{
					string[] lines = File.ReadAllLines(path);
					if (lines.Length > 1)
					{
						caption = lines[1];
						if (lines.Length > 2)
						{
							caption = caption + " " + lines[2];
						}
					}
				}

				mLevelInfoTextLines[i] = caption;
			}
		}
	}
}
