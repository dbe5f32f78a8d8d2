/*
 * Keeps player progress and purchase flags in PlayerPrefs, so each property reads and writes its
 * own key directly with no in-memory copy. Setting the current level can also advance the latest
 * unlocked level by comparing positions in the level manager's list. Marking the full game bought
 * clears the pre-bought flag. Context-menu methods reset progress or unlock everything up to the
 * final level.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

/*
 *  What declares progress of the player 
 */

public class Progression : MonoBehaviour
{
    #region Version
    public int version 
    { 
        get {

            // An unset key reads as 0, the PlayerPrefs default.
            return PlayerPrefs.GetInt("version");
        } 
        set 
        {
            PlayerPrefs.SetInt("version", value);
        }
    }
    #endregion

    #region CurrentLevel
    public string currentLevelName
    {
        get
        {
            return PlayerPrefs.GetString("currentLevel");
        }
        set
        {
            PlayerPrefs.SetString("currentLevel", value);

            // An unset key reads as the empty string, so on first play the first current level
            // also becomes the latest unlocked one.
            if(latestUnlockedLevelName == string.Empty)
            {
                latestUnlockedLevelName = value;
                return;
            }

            List<Level> levels = Shapist.levelManager.levels;
            // Indices follow the order of the level list, and a name not in the list gives -1.
            // Example: current at index 4 with latest unlocked at 2 moves the unlock point to the
            // current name; current at 1 leaves it at 2.
            int currentLevelIndex = levels.IndexOf(levels.Find(delegate(Level l) { return l.name == value; }));
            int latestUnlockedLevelIndex = levels.IndexOf(levels.Find(delegate(Level l) { return l.name == latestUnlockedLevelName; }));

            if (currentLevelIndex > latestUnlockedLevelIndex)
                latestUnlockedLevelName = value;
        }
    }
    #endregion

    #region CurrentLevelProgress
    public string currentLevelProgress
    {
        get
        {
            return PlayerPrefs.GetString("currentLevelProgress");
        }
        set
        {
            PlayerPrefs.SetString("currentLevelProgress", value);
        }
    }
    #endregion

    #region LatestUnlockedLevel
    public string latestUnlockedLevelName
    {
        get
        {
            return PlayerPrefs.GetString("latestUnlockedLevel");
        }
        // Only this class moves the unlock point, through currentLevelName or the context-menu
        // methods.
        private set
        {
            PlayerPrefs.SetString("latestUnlockedLevel", value);
        }
    }
    #endregion

    [ContextMenu("Erase All Progress")]
    public void EraseAllProgress()
    {
        // The current level is cleared first because its setter can write the latest unlocked
        // level. Clearing that key afterwards ensures it ends up cleared.
        currentLevelName = null;
        latestUnlockedLevelName = null;
    }

    [ContextMenu("UnlockA All Levels")]
    public void UnlockAllLevels()
    {
        // Takes the last entry of the level manager's list as the final level; with an empty list
        // the index is -1 and this throws.
        Level lastLevel = Shapist.levelManager.levels[Shapist.levelManager.levels.Count - 1];
        latestUnlockedLevelName = lastLevel.name;
    }
    #region CheckingIfPlayerHasPaid
    // Flag user has paid
    public bool fullGameIsBought
    {
        get
        {
            // Booleans are stored as int 1 or 0, and any other stored value reads as false.
            return PlayerPrefs.GetInt("fullGameIsBought") == 1;
        }
        set
        {
            int v = value ? 1 : 0;
            PlayerPrefs.SetInt("fullGameIsBought", v);

            // Setting true also clears the pre-bought flag; setting false leaves that flag as it
            // was.
            if(value)
                fullGameIsPreBought = false;
        }
    }

    public bool fullGameIsPreBought
    {
        get
        {
            return PlayerPrefs.GetInt("fullGameIsPreBought") == 1;
        }
        set
        {
            int v = value ? 1 : 0;
            PlayerPrefs.SetInt("fullGameIsPreBought", v);
        }
    }

    public bool fullGamePurchaseIsSavedOnServer
    {
        get
        {
            return PlayerPrefs.GetInt("fullGamePurchaseIsSavedOnServer") == 1;
        }
        set
        {
            int v = value ? 1 : 0;
            PlayerPrefs.SetInt("fullGamePurchaseIsSavedOnServer", v);
        }
    }

    public void SavePurchaseOnServer()
    {
    }

    public void CheckIfGameWasPurchased()
    {
    }

    #endregion
}
