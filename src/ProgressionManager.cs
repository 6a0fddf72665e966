/*
 * Keeps per-level progress for the whole game in one shared Instance: an array of LevelData sized
 * to Constants.LEVEL_FLOW, where a best time of -1 means the level has not been passed. Levels are
 * grouped in blocks of eight per machine, so global index = machine * 8 + local level, and a
 * machine counts as unlocked when the first level of its block is. OnLevelComplete records a
 * result and then runs UpdateUnlocks, whose return value reports any newly opened machine.
 */
using Sce.PlayStation.Core;

namespace LifeOfPixel
{
    public class ProgressionManager
    {
		public ProgressionManager.LevelData[] mLevel;
        /// <summary>
        /// Stays true after Reset until the first OnLevelComplete call.
        /// </summary>
        public bool mIsNewGame = true;
        public class LevelData
        {
            public bool mUnlocked;
            public float mBestTime = -1;
            public bool mCollectibleObtained = false;
            public LevelData()
            {
            }
        }
    	
        public ProgressionManager()
        {
            Reset();
        }
        
        public void Reset()
        {
            // Replaces every LevelData rather than clearing fields, then unlocks levels 0 and 8,
            // the first levels of the first two blocks; LEVEL_FLOW needs at least nine entries for
            // the index 8 write.
            mLevel = new LevelData[Constants.LEVEL_FLOW.Length];
            for(int l=0;l<Constants.LEVEL_FLOW.Length;l++)
            {
                mLevel[l] = new LevelData();
            }
            mIsNewGame = true;
            mLevel[0].mUnlocked = true;
            mLevel[8].mUnlocked = true;
        }
        
        public bool GetLevelUnlocked(int levelNum)
        {
            return mLevel[levelNum].mUnlocked || Constants.CHEAT_UNLOCK_ALL_LEVELS;
        }
        
        public bool GetMachineUnlocked(Machines machine)
        {
            // Checks the first level of the machine's block, e.g. machine value 3 reads
            // mLevel[24].
            return mLevel[((int)machine)*8].mUnlocked || Constants.CHEAT_UNLOCK_ALL_LEVELS;
        }
        
        public float GetLevelBestTime(int levelNum)
        {
            return mLevel[levelNum].mBestTime;
        }
        
        public bool GetLevelCollectibleObtained(int levelNum)
        {
            return mLevel[levelNum].mCollectibleObtained;
        }
        
        public int GetTotalNumCollectibleObtained()
        {
            int totalCollectiblesObtained = 0;
            for(int l=0;l<Constants.LEVEL_FLOW.Length;l++)
            {
                if (mLevel[l].mCollectibleObtained)
                {
                    totalCollectiblesObtained++;
                }
            }

            return totalCollectiblesObtained;
        }

        public bool GetAllStandardLevelsPassed()
        {
            // Scans the fixed range 0..63, eight blocks of eight, so index 64 does not count here.
            for (int l = 0; l < 64; l++)
            {
                if (mLevel[l].mBestTime == -1)
                {
                    return false;
                }
            }

            return true;
        }

        public int GetTotalNumLevelsPassed()
        {
            int totalLevelsPassed = 0;
            for(int l=0;l<Constants.LEVEL_FLOW.Length;l++)
            {
                if (mLevel[l].mBestTime != -1)
                {
                    totalLevelsPassed++;
                }
            }

            return totalLevelsPassed;
        }

        public int OnLevelComplete(int levelNum, float time, bool collectibleObtained)
        {
            mIsNewGame = false;
            // The -1 check lets the first completion set the time; afterwards only a lower time
            // replaces it, e.g. best 42.5 and new 40.1 gives 40.1, new 45 keeps 42.5.
            if(mLevel[levelNum].mBestTime == -1 || time < mLevel[levelNum].mBestTime)
            {
                mLevel[levelNum].mBestTime = time;
            }
            if (collectibleObtained)
            {
                mLevel[levelNum].mCollectibleObtained = true;
            }
            return UpdateUnlocks(levelNum);
        }

        private int UpdateUnlocks(int levelNumCompleted)
        {
            // Local level 7 is last in its block, so completing it opens no next level; e.g.
            // completing 13 (local 5) unlocks 14.
            int localLevelNum = levelNumCompleted % 8;
            if (localLevelNum < 7 && !mLevel[levelNumCompleted + 1].mUnlocked)
            {
                mLevel[levelNumCompleted + 1].mUnlocked = true;
            }

            int totalNumLevelsPassed = GetTotalNumLevelsPassed();
            int unlockedMachineNumber = -1;
            // One more machine per four passed levels on top of the first two, capped at the
            // enum's name count minus two; e.g. 10 passed gives 2 + 10/4 = 4, opening blocks at 0,
            // 8, 16 and 24.
            int maxNumMachines = System.Math.Min(2 + (totalNumLevelsPassed / 4), System.Enum.GetNames(typeof(Machines)).Length - 2);
            for (int i = 0; i < maxNumMachines; i++)
            {
                // i == 8 is skipped, so block 8 (level 64) never opens by pass count; if several
                // open at once the highest index is returned.
                if (!mLevel[i * 8].mUnlocked && i != 8)
                {
                    mLevel[i * 8].mUnlocked = true;
                    unlockedMachineNumber = i;
                }
            }

            // Level 64 opens when the collectible total on the shared Instance equals
            // TOTAL_SPECIAL_COLLECTIBLES, overriding any machine index found above with 8.
            if (!mLevel[64].mUnlocked && ProgressionManager.Instance.GetTotalNumCollectibleObtained() == Constants.TOTAL_SPECIAL_COLLECTIBLES)
            {
                mLevel[64].mUnlocked = true;
                unlockedMachineNumber = 8;
            }
            // -1 means no machine opened; a next-level unlock inside the block is not reported.
            return unlockedMachineNumber;
        }

        public static ProgressionManager Instance = new ProgressionManager();
    }
}
