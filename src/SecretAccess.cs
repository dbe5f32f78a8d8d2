/*
 * Draws an immediate-mode GUI column of buttons while its GameObject is active. Close is always
 * shown, and the progress buttons appear only while the menu is open. Each button sits 50 pixels
 * below the previous one, starting at boxTop. The progress buttons write through the shared
 * progression and level manager instances.
 */
using System;

using UnityEngine;

public class SecretAccess : MonoBehaviour
{
    public float boxTop = 20;
    void OnGUI()
    {
        float top = boxTop;
        if (GUI.Button(new Rect(20, top, 80, 30), "Close"))
        {
            Shapist.fpsManager.isShowingFpsCounter = false;
            Shapist.fpsManager.isShowingPhysicsSettings = false;
            // Deactivating the GameObject stops OnGUI calls, which hides the panel until something
            // reactivates it.
            this.gameObject.SetActive(false); 
        }
        top += 50;
        if(Shapist.menu.status == Menu.Status.Open)
        {
            if (GUI.Button(new Rect(20,top,80,30), "Unlock All"))
            {
                Shapist.progression.UnlockAllLevels();
                Shapist.progression.fullGameIsBought = true;
            }
            top += 50;
            if (GUI.Button(new Rect(20, top, 80, 30), "Set as Last"))
            {
                // Progress is erased before the current level is set, so the current level's
                // setter works out the new unlock point from scratch.
                Shapist.progression.EraseAllProgress();
                if (Shapist.levelManager.currentLevel != null)
                {
                    Shapist.progression.currentLevelName = Shapist.levelManager.currentLevel.name;
                    int firstLockedLevelIndex = Shapist.levelManager.levels.IndexOf(Shapist.levelManager.lastLevelForTrial);
                    int currentAllowedLevelIndex = Shapist.levelManager.levels.IndexOf(Shapist.levelManager.currentLevel);
                    // The full game counts as bought only when the current level comes after the
                    // last trial level in the list. Example: with the trial ending at index 5, a
                    // current level at 6 sets it true and one at 5 sets it false.
                    if (currentAllowedLevelIndex > firstLockedLevelIndex)
                        Shapist.progression.fullGameIsBought = true;
                    else
                        Shapist.progression.fullGameIsBought = false;
                }
            }
            top += 50;
        }
    }
}
