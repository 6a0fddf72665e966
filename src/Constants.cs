/*
 * Holds global game settings as static members: cheat and debug switches, the scene viewport size,
 * camera scroll tuning, the collectible total, the root folder for level files and the ordered
 * list of level names. The class is static and every member is static, so any class reads them
 * directly. Fields that are neither const nor read-only can be reassigned at run time.
 */
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Imaging;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.HighLevel.GameEngine2D;

namespace LifeOfPixel
{
    public static class Constants
    {
		/// <summary>
		/// A read-only property fixed at false, so unlike the assignable cheat flags below it
		/// cannot be switched on at run time without changing this getter.
		/// </summary>
		public static bool CHEAT_AUTO_LEVEL_SKIP_ENABLE 
		{ 
			get 
			{ 
				return false; 
			} 
		}
		


		// -------------------------------
		// CHEATZ
		public static bool CHEAT_UNLOCK_ALL_LEVELS = false;
    	public static bool CHEAT_LEVEL_SKIP_ENABLE = false;
    	public static bool CHEAT_INVULNERABLE = false;
    	public static bool CHEAT_ENABLE_DEBUG_CAMERA = false;
		private static int m_cheatcount = 0;
		// -------------------------------



		// Debug skip
		// -------------------------------
    	public static bool SKIP_START_SCREEN = false;
    	
		// -------------------------------




        public static Vector2 SCENE_VIEWPORT = new Vector2(960,544);

    	public const float BORDER_THRESHOLD_TO_SCROLL_SCREEN = 200;
    	public const float CAMERA_MOVEMENT_SPEED = 0.33f;
    	/// <summary>
    	/// One special collectible in each of the 64 levels of the eight standard machines.
    	/// </summary>
    	public const int TOTAL_SPECIAL_COLLECTIBLES = 64;
    	
    	/// <summary>
    	/// Root folder for level files: LoadTilemap appends the current level's path, a slash, its
    	/// name and ".tmx", and resolves external tileset sources against the same folder.
    	/// </summary>
    	public const string LEVELS_PATH = "/Application/assets/levels/";

        /// <summary>
        /// Ordered level sequence as folder/file pairs, in runs of eight per folder, and the last
        /// run has no folder prefix in its file names. As a static array rather than a const, its
        /// entries can be replaced at run time.
        /// </summary>
        public static string[] LEVEL_FLOW = new string[]
        { "ZX81/ZX81_Level01",
        "ZX81/ZX81_Level02", "ZX81/ZX81_Level03", "ZX81/ZX81_Level04", "ZX81/ZX81_Level05", 
        "ZX81/ZX81_Level06", "ZX81/ZX81_Level07", "ZX81/ZX81_Level08", "A2600/A2600_Level01", 
		"A2600/A2600_Level02", "A2600/A2600_Level03", "A2600/A2600_Level04", "A2600/A2600_Level05", 
		"A2600/A2600_Level06", "A2600/A2600_Level07", "A2600/A2600_Level08", "ZXSpec/ZXSpec_Level01",
		"ZXSpec/ZXSpec_Level02", "ZXSpec/ZXSpec_Level03", "ZXSpec/ZXSpec_Level04", "ZXSpec/ZXSpec_Level05", 
		"ZXSpec/ZXSpec_Level06", "ZXSpec/ZXSpec_Level07", "ZXSpec/ZXSpec_Level08", "BBC/BBC_Level01", 
		"BBC/BBC_Level02", "BBC/BBC_Level03", "BBC/BBC_Level04", "BBC/BBC_Level05",
		"BBC/BBC_Level06", "BBC/BBC_Level07", "BBC/BBC_Level08", "CPC/CPC_Level01", "CPC/CPC_Level02",
		"CPC/CPC_Level03",  "CPC/CPC_Level04",  "CPC/CPC_Level05", "CPC/CPC_Level06", 
		"CPC/CPC_Level07", "CPC/CPC_Level08", "C64/C64_Level01", "C64/C64_Level02", "C64/C64_Level03",
		"C64/C64_Level04", "C64/C64_Level05", "C64/C64_Level06", "C64/C64_Level07", "C64/C64_Level08",
		"GBoy/GBoy_Level01", "GBoy/GBoy_Level02", "GBoy/GBoy_Level03", "GBoy/GBoy_Level04",
		"GBoy/GBoy_Level05", "GBoy/GBoy_Level06", "GBoy/GBoy_Level07", "GBoy/GBoy_Level08", 
		"NES/NES_Level01", "NES/NES_Level02", "NES/NES_Level03", "NES/NES_Level04", "NES/NES_Level05",
		"NES/NES_Level06", "NES/NES_Level07", "NES/NES_Level08",
		"MasterSystem/Level01",
		"MasterSystem/Level02",
		"MasterSystem/Level03",
		"MasterSystem/Level04",
		"MasterSystem/Level05",
		"MasterSystem/Level06",
		"MasterSystem/Level07",
		"MasterSystem/Level08"
        };
    }
}
