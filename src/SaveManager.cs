using System;
using System.IO;

namespace LifeOfPixel
{
	/// <summary>
	/// Save manager.
	/// 
	/// Stores the unlocked state, collectible state and best time of every level.
	/// Loading an existing save file marks the game as not being a new game.
	/// </summary>
	public class SaveManager
	{
		public SaveManager ()
		{
		}
		
		/// <summary>
		/// Each level is written as two bools then a float, in array order; Load reads the same
		/// layout, so both must change together.
		/// </summary>
		public void Save(ref ProgressionManager.LevelData[] level)
		{
			// FileMode.Create truncates any existing save before writing.
			using (FileStream fileStream = new FileStream(SAVE_FILE_NAME, FileMode.Create))
			{
				using (BinaryWriter binaryWriter = new BinaryWriter(fileStream))
				{
					foreach (ProgressionManager.LevelData lvl in level)
					{
						binaryWriter.Write(lvl.mUnlocked);
						binaryWriter.Write(lvl.mCollectibleObtained);
						
						binaryWriter.Write(lvl.mBestTime);
					}
				}
			}
		}
		public void Load(ref ProgressionManager.LevelData[] level)
		{
			if(File.Exists(SAVE_FILE_NAME))
			{
				try
				{
					using (FileStream fileStream = new FileStream(SAVE_FILE_NAME, FileMode.Open, FileAccess.Read))
					{
						using (BinaryReader binaryReader = new BinaryReader(fileStream))
						{
							// A short or corrupt file throws partway through, leaving earlier
							// levels already overwritten and the new-game flag unchanged.
							foreach (ProgressionManager.LevelData lvl in level)
							{
								lvl.mUnlocked = binaryReader.ReadBoolean();
								lvl.mCollectibleObtained = binaryReader.ReadBoolean();
								
								lvl.mBestTime = binaryReader.ReadSingle();
							}
						}
					}
					
					// Reached only when every level was read without an exception.
					ProgressionManager.Instance.mIsNewGame = false;
				}
				catch (Exception)
				{
				}
					
			}	
				
		}
		
		public const string SAVE_FILE_NAME = @"/Documents/save.bin";
		
		public static SaveManager Instance = new SaveManager();
		
}
}
