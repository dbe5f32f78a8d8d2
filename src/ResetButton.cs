/*
 * Resets the current level on a tap, either directly or in the middle of a camera turn around the
 * level.
 */
using UnityEngine;
using TouchScript.Gestures;

public class ResetButton : MonoBehaviour {


    public Level level;
    bool isReseting = false;

    void OnEnable() {
        if (GetComponent<TapGesture>() != null) {
            GetComponent<TapGesture>().Tapped += OnTapHandler;

        }
    }
    void OnDisable() {
        if (GetComponent<TapGesture>() != null) {
            GetComponent<TapGesture>().Tapped -= OnTapHandler;
        }
    }
    void OnTapHandler(object sender, System.EventArgs e) {
        if (Shapist.status != Shapist.Status.Running) {
            return;
        }
        if (!Shapist.levelManager.currentLevel || Shapist.levelManager.currentLevel.status != Level.Status.Active) {
            return;
        }
        // The isReseting flag blocks repeat taps until the reset finishes. The Openning menu state
        // is also set by the restore button during a purchase.
        if (isReseting || Shapist.menu.status == Menu.Status.Openning) {
            return;
        }
        isReseting = true;
        // Locks the level before resetting so no other input acts on it during the reset.
        Shapist.levelManager.currentLevel.status = Level.Status.Locked;
        if (Shapist.cameraController == null) {
            level.Reset();
            isReseting = false;
        }
        else {
            // The first callback resets and keeps the level locked. The second clears the flag and
            // reactivates the level.
            Shapist.cameraController.RotateCameraAroundLevel(
                () => {
                    level.Reset();
                    level.status = Level.Status.Locked;
                },
                () => {
                    isReseting = false;
                    Shapist.levelManager.currentLevel.status = Level.Status.Active;
                }
            );
        }
        if (Shapist.isDefined && Shapist.soundManager != null) {
            SoundManager.Play("level_wallhit");
        }
    }


}
