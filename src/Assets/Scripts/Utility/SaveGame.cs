/*
 * Persists game progress in PlayerPrefs: the level to continue, the last completed and last
 * unlocked levels, per-level and per-world scores, and per-level coin maxima. Each setter calls
 * PlayerPrefs.Save at once, so every change is written immediately.
 */
using UnityEngine;

public static class SaveGame
{
    // continue level, go to the scene by itself
    public static string ContinueLevel
    {
        get { return PlayerPrefs.GetString("CurrentScene", "Level_1_1"); }
        set
        {
            PlayerPrefs.SetString("CurrentScene", value);
            PlayerPrefs.Save();
        }
    }

    public static string LastCompletedLevel
    {
        get { return PlayerPrefs.GetString("LastCompletedLevel"); }
        set
        {
            PlayerPrefs.SetString("LastCompletedLevel", value);
            PlayerPrefs.Save();
        }
    }

    public static string LastUnlock
    {
        // Only UnlockLevel changes this, through the private setter.
        get { return PlayerPrefs.GetString("LastUnlock", "Level_1_1"); }
        private set
        {
            PlayerPrefs.SetString("LastUnlock", value);
            PlayerPrefs.Save();
        }
    }

    // -1 = locked, 0 = unlocked but not completed, > 0 = completed with a score
    public static void SetLevelScore(string levelName, int score)
    {
        PlayerPrefs.SetInt(levelName, score);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// A level that was never stored reads as -1, meaning locked. Level and world scores are both
    /// keyed by the bare name.
    /// </summary>
    public static int GetLevelScore(string levelName)
    {
        return PlayerPrefs.GetInt(levelName, -1);
    }

    public static void SetWorldScore(string worldName, int score)
    {
        PlayerPrefs.SetInt(worldName, score);
        PlayerPrefs.Save();
    }

    public static int GetWorldScore(string worldName)
    {
        return PlayerPrefs.GetInt(worldName, -1);
    }

    // unlock the level if locked
    public static bool UnlockLevel(string LevelName)
    {
        // Returns true only for a locked level, which becomes unlocked with score 0 and is
        // recorded as LastUnlock. Calling again returns false and changes nothing.
        if (GetLevelScore(LevelName) == -1)
        {
            SetLevelScore(LevelName, 0);
            LastUnlock = LevelName;
            return true;
        }
        return false;
    }

    // Save the max number of coins in the level
    public static void SetMaxCoinsInLevel(string levelName, int maxCoins)
    {
        // Coin maxima are keyed by the level name plus "_Max", apart from the score key, and read
        // as -1 when never stored.
        PlayerPrefs.SetInt(levelName + "_Max", maxCoins);
        PlayerPrefs.Save();
    }

    public static int GetMaxCoinsInLevel(string levelName)
    {
        return PlayerPrefs.GetInt(levelName + "_Max", -1);
    }

    public static void ClearSaveGame()
    {
        // DeleteAll removes every PlayerPrefs key, including ones written outside this class,
        // before Settings.SaveAll runs.
        PlayerPrefs.DeleteAll();
        Settings.SaveAll();
    }
}
