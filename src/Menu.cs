/*
 * Runs the level-select menu. It spawns the floating buttons once, then each frame installs or
 * removes them based on the current level's status, the menu status and the purchase state. While
 * the menu is open it also builds or locks the levels inside the camera's visible area. Open and
 * Close run coroutines that release or prepare the current level, tween the camera between the
 * level and menu views, and move status through Closed, Openning and Open. startLevelFlag limits
 * StartLevel to one call between menu transitions.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using Stool;
using UnityEngine;

public class Menu : MonoBehaviour
{
    /// <summary>
    /// Openning is used both during the OpenCo transition and while a purchase runs. Levels in view
    /// are still updated in this state, but the purchase buttons are not installed.
    /// </summary>
    public enum Status
    {
        Closed = 0,
        Open,
        Openning
    }

    /// <summary>
    /// Set by StartLevel and cleared by OpenCo, OpenCoWithColumns and CloseCo, so StartLevel acts
    /// once between them.
    /// </summary>
    private bool startLevelFlag = false;
    public Status status;
    public Camera menuCamera;
    public FloatingButton menuButton;
    public FloatingButton resetButton;
    public FloatingButton buyTextButton;
    public FloatingButton restoreTextButton;
    public FloatingButton noSignalButton;
    /// <summary>
    /// Height above a level's center that the camera zooms out to when the menu opens.
    /// </summary>
    public float heightAboveLevels = 45f;
    
    Level lastUnlockedLevel;

    // Use this for initialization
    void Start()
    {
        // preload
        GameObject resetButtonObject = PoolManager.Spawn("reset_button");
        GameObject menuButtonObject = PoolManager.Spawn("menu_button");
        GameObject buyTextButtonObject = PoolManager.Spawn("buy_text_button");
        GameObject restoreTextButtonObject = PoolManager.Spawn("restore_text_button");
        GameObject noSignalButtonObject = PoolManager.Spawn("no_signal_button");

        // The spawned buttons are parked far away at (999, 999, 999) and parented to the menu
        // camera until Install places them.
        resetButtonObject.transform.position = new Vector3(999f, 999f, 999f);
        menuButtonObject.transform.position = new Vector3(999f, 999f, 999f);
        buyTextButtonObject.transform.position = new Vector3(999f, 999f, 999f);
        restoreTextButtonObject.transform.position = new Vector3(999f, 999f, 999f);
        noSignalButtonObject.transform.position = new Vector3(999f, 999f, 999f);
        
        resetButtonObject.transform.parent = menuCamera.transform;
        menuButtonObject.transform.parent = menuCamera.transform;
        buyTextButtonObject.transform.parent = menuCamera.transform;
        restoreTextButtonObject.transform.parent = menuCamera.transform;
        noSignalButtonObject.transform.parent = menuCamera.transform;
        
        // FloatingButton is added at runtime, so the settings below are its starting values; the
        // reset and menu buttons use half size.
        resetButton = resetButtonObject.AddComponent<FloatingButton>();
        resetButton.size = 0.5f;
        
        menuButton = menuButtonObject.AddComponent<FloatingButton>();
        menuButton.size = 0.5f;

        buyTextButton = buyTextButtonObject.AddComponent<FloatingButton>();
        restoreTextButton = restoreTextButtonObject.AddComponent<FloatingButton>();
        noSignalButton = noSignalButtonObject.AddComponent<FloatingButton>();

        // The three text buttons fade in one after another, at 2.0, 2.25 and 2.5 seconds.
        buyTextButton.typeOfAnimation = FloatingButton.TypeOfAnimation.Fade;
        buyTextButton.appearsAfterTime = 2.00f;
        
        restoreTextButton.typeOfAnimation = FloatingButton.TypeOfAnimation.Fade;
        restoreTextButton.appearsAfterTime = 2.25f;

        noSignalButton.appearsAfterTime = 2.5f;
        noSignalButton.typeOfAnimation = FloatingButton.TypeOfAnimation.Fade;
    }

    // Update is called once per frame
    void Update()
    {
        // Nothing runs until the level manager exists.
        if (Shapist.levelManager == null)
            return;

        /* Update buttons */
        if (Shapist.levelManager.currentLevel != null && Shapist.levelManager.currentLevel.status == Level.Status.Active)
        {
            // While a level is active, the menu and reset buttons are installed and the buy button
            // is removed.
            if (menuButton != null)
            {
                if (!menuButton.isSet)
                    menuButton.Install(FloatingButton.TypeOfPosition.TopLeft);
            }

            if (resetButton != null)
            {
                // The last level never gets a reset button. The reset button is pointed at the
                // current level before it is shown.
                if (!resetButton.isSet && Shapist.levelManager.currentLevel != Shapist.levelManager.levels.Last())
                {
                    resetButton.GetComponent<ResetButton>().level = Shapist.levelManager.currentLevel;
                    resetButton.Install(FloatingButton.TypeOfPosition.BottomRight);
                }
            }

            if (buyTextButton != null)
            {
                if (buyTextButton.isSet)
                {
                    buyTextButton.Uninstall();
                }
            }
        }
        else
        {
            if (menuButton != null)
            {
                if (menuButton.isSet)
                    menuButton.Uninstall();
            }

            if (resetButton != null)
            {
                if (resetButton.isSet)
                    resetButton.Uninstall();
            }

            // Outside play, purchase buttons appear only when the menu is fully Open and the game
            // is neither bought nor pre-bought. The no-signal button is added only while the
            // connection is off.
            if (status == Status.Open)
            {
                if (!Shapist.progression.fullGameIsBought && !Shapist.progression.fullGameIsPreBought)
                {
                    if (buyTextButton != null)
                    {
                        if (!buyTextButton.isSet)
                            buyTextButton.Install(FloatingButton.TypeOfPosition.TopRight);
                    }

                    if (restoreTextButton != null && !restoreTextButton.isSet)
                        restoreTextButton.Install(FloatingButton.TypeOfPosition.BottomRight);

                    if (noSignalButton != null)
                    {
                        if (!Shapist.connectionIsOn && !noSignalButton.isSet)
                            noSignalButton.Install(FloatingButton.TypeOfPosition.TopRight);
                    }
                }
                else
                {
                    if (buyTextButton != null)
                    {
                        if (buyTextButton.isSet)
                            buyTextButton.Uninstall();
                    }

                    if (restoreTextButton != null && restoreTextButton.isSet)
                        restoreTextButton.Uninstall();

                    if (noSignalButton != null)
                    {
                        if (noSignalButton.isSet)
                            noSignalButton.Uninstall();
                    }
                }
            }
            else if (status == Status.Closed || status == Status.Openning)
            {
                // During Closed or Openning, the buy and restore buttons are kept while
                // Shapist.purchase.activeButton is set.
                if (buyTextButton != null && buyTextButton.isSet && Shapist.purchase.activeButton == null)
                    buyTextButton.Uninstall();

                if (restoreTextButton != null && restoreTextButton.isSet && Shapist.purchase.activeButton == null)
                    restoreTextButton.Uninstall();
                
                if (noSignalButton != null && noSignalButton.isSet)
                    noSignalButton.Uninstall();
            }
        }

        /* Update levels */
        if (status == Status.Open || status == Status.Openning)
        {
            // Levels are only updated while the visible area is enabled; OpenCoWithColumns
            // disables it while it repositions levels.
            if (Shapist.cameraController.visibleArea.enabled)
            {
                foreach (var item in Shapist.levelManager.levels)
                {
                    // A played level in view is built if the full game is bought or the level is
                    // in the free set, and shown locked otherwise. An unplayed level is always
                    // shown locked. Out-of-view levels are deconstructed only when their flag
                    // allows it, which TreatLevel clears while sliding its lower level away.
                    if (Shapist.cameraController.visibleArea.bounds.Contains(item.centerPosition))
                    {
                        if (item.hasBeenPlayedBefore)
                        {
                            if (!Shapist.progression.fullGameIsBought)
                            {
                                if (item.isIncludedInAFreeVersion)
                                {
                                    item.Construct();
                                }
                                else
                                {
                                    item.ShowAsLocked();
                                }
                            }
                            else
                            {
                                item.Construct();
                            }
                        }
                        else
                        {
                            item.ShowAsLocked();
                        }
                    }
                    else if (item.isDeconstractingWhenNotInViewAndMenuIsOpen)
                    {
                        item.Deconstruct();
                    }
                }
            }
        }
    }

    void OnGUI()
    {
    }

    public List<Level> relevantLevels
    {
        get
        {
            return null;
        }
    }

    public void Open()
    {
        StartCoroutine(OpenCo());
    }

    IEnumerator OpenCo()
    {
        // Progress is saved before currentLevel is cleared below, when a level is current.
        if (Shapist.levelManager.currentLevel != null)
        {
            Shapist.levelManager.currentLevel.SaveProgress();
        }

        // Fixed framerate is switched off for the menu and back on at the end of CloseCo.
        Shapist.fpsManager.fixedFramerateIsOff = true;
        status = Status.Openning;
        startLevelFlag = false;
        
        World.Instance.cameraPerspectiveOn = true;

        var cameraController = Shapist.cameraController;

        // The previous level is captured before currentLevel is cleared, so it alone stays built
        // while every other level is deconstructed.
        var prevOpenedLevel = Shapist.levelManager.currentLevel;

        Shapist.levelManager.ConstructChapters();

        foreach (var level in Shapist.levelManager.levels)
        {   
            if (level != prevOpenedLevel)
            {
                level.Deconstruct();
            }
        }

        if (DebrisManager.isDefined)
        {
            DebrisManager.DeconstructAll();
        }

        if (prevOpenedLevel != null)
        {
            // The old level becomes Inactive and currentLevel is cleared, so Update switches to
            // the menu's button set.
            Shapist.levelManager.currentLevel.status = Level.Status.Inactive;
            Shapist.levelManager.currentLevel = null;

            // Any running camera tween is cancelled first so it cannot compete with the zoom-out.
            LeanTween.cancel(Shapist.cameraController.gameObject);

            var optional = new Hashtable();
            optional.Add("ease", LeanTweenType.easeInOutQuad);
            if (Shapist.isDefined && Shapist.soundManager != null) SoundManager.Play("menu_goto_menu");
            float zoomoutFromLevelTime = 0.8f;

            // The 0.8-second tween targets a point heightAboveLevels (45 by default) above the
            // level center. The camera is placed at the level's camera center right after the
            // tween is created.
            LeanTween.move(cameraController.gameObject, prevOpenedLevel.centerPosition + Vector3.up * heightAboveLevels, zoomoutFromLevelTime, optional);
            cameraController.transform.position = prevOpenedLevel.cameraCenterPosition;

            yield return new WaitForSeconds(zoomoutFromLevelTime);
        }

        // Open is reached at once when no level was current, or after the 0.8-second zoom-out.
        status = Status.Open;
    }

    IEnumerator OpenCoWithColumns()
    {
        status = Status.Openning;
        startLevelFlag = false;

        World.Instance.cameraPerspectiveOn = true;

        var cameraController = Shapist.cameraController;
        cameraController.visibleArea.enabled = false;

        var prevOpenedLevel = Shapist.levelManager.currentLevel;
        var prevChapter = Shapist.levelManager.currentChapter;

        // Index of the current chapter, or -1 when it is not found; chapters at index minus one
        // and plus one count as adjacent.
        int indexCurrentChapter = Shapist.levelManager.chapters.IndexOf(prevChapter);

        LeanTween.cancel(Shapist.cameraController.gameObject);

        var optional = new Hashtable();
        optional.Add("ease", LeanTweenType.easeInOutQuad);

        if (prevOpenedLevel != null)
        {
            if (Shapist.isDefined && Shapist.soundManager != null) SoundManager.Play("menu_goto_menu");

            float zoomoutFromLevelTime = 0.8f;

            LeanTween.move(cameraController.gameObject, Shapist.levelManager.currentLevel.centerPosition + Vector3.up * heightAboveLevels, zoomoutFromLevelTime, optional);
        
            Shapist.levelManager.currentLevel.status = Level.Status.Inactive;
            Shapist.levelManager.currentLevel = null;

            yield return new WaitForSeconds(zoomoutFromLevelTime);
        }


        // The visible area is centered under the camera and sized to twice each edge distance plus
        // 16. For example, distances 20 and 12 give 56 by 40 by 30.
        float hDistance = cameraController.GetDistanceFromCenterToHorizontalEdge(45f);
        float vDistance = cameraController.GetDistanceFromCenterToVerticalEdge(45f);
        cameraController.visibleArea.transform.position = new Vector3(cameraController.transform.position.x, 0, cameraController.transform.position.z);
        cameraController.visibleArea.size = new Vector3(hDistance * 2 + 16, vDistance * 2 + 16, 30);

        Chapter leftAdjacentChapter = null;
        Chapter rightAdjacentChapter = null;

        foreach (var chapter in Shapist.levelManager.chapters)
        {
            chapter.AvatarSetActive(true);

            int indexChapter = Shapist.levelManager.chapters.IndexOf(chapter);

            if (indexChapter == indexCurrentChapter - 1)
                leftAdjacentChapter = chapter;
            else if (indexChapter == indexCurrentChapter + 1)
                rightAdjacentChapter = chapter;

            foreach (var level in chapter.levels)
            {
                level.selectArea.enabled = true;

                int indexTargetLevel = chapter.levels.IndexOf(level);

                // Levels are laid out in columns: x is the chapter index times hDistance, and z
                // steps down by distanceBetweenLevels per level. For example, chapter 2, level 3,
                // hDistance 20 and spacing 15 give (40, 0, -45).
                var levelPosition = new Vector3(indexChapter * hDistance, 0, indexTargetLevel * chapter.distanceBetweenLevels * -1);
                level.centerPosition = levelPosition;
            }
        }

        // The visible area is re-enabled only after every level has its new position, so Update
        // builds them at the new layout.
        cameraController.visibleArea.enabled = true;

        if (prevOpenedLevel != null)
        {
            // The camera is put above the previous level's new center.
            cameraController.transform.position = prevOpenedLevel.centerPosition + Vector3.up * heightAboveLevels;
        }

        status = Status.Open;
    }

    public void StartLevel(Level level)
    {
        // Repeated calls before the next menu open or close are ignored.
        if (startLevelFlag)
            return;
        
        Shapist.levelManager.SetLevelImmediately(level);
        startLevelFlag = true;
    }

    public void ChooseLevel(Level level)
    {
        // currentLevel must be set before Close, because CloseCo moves the camera to it and
        // prepares it for play.
        Shapist.levelManager.currentLevel = level;
        Close();
        Shapist.progression.currentLevelName = level.name;
    }

    public void Close()
    {
        StartCoroutine(CloseCo());
    }

    public float verticalAxisTopBorder
    {
        // The top border is the z of the first chapter's first level, so at least one chapter with
        // one level is required.
        get { return Shapist.levelManager.chapters[0].levels[0].centerPosition.z; }
    }

    public float verticalAxisBottomBorder
    {
        get 
        {
            // The bottom border is the last chapter's bottom z.
            var lastChapter = Shapist.levelManager.chapters[Shapist.levelManager.chapters.Count - 1]; 
            return lastChapter.bottomPosition.z;
        }
    }

    public Chapter GetClosestChapterToCamera()
    {
        // Chapters are compared only along x, by giving each head the camera's y and z. The best
        // distance starts at the world origin, and null is returned when no head is nearer than
        // that.
        Vector3 cameraPosition = Shapist.cameraController.transform.position;
        Vector3 targetPosition = Vector3.zero;
        Chapter resChapter = null;

        foreach (var chapter in Shapist.levelManager.chapters)
        {
            Vector3 position = new Vector3(chapter.headPosition.x, cameraPosition.y, cameraPosition.z);

            if (Vector3.Distance(cameraPosition, position) < Vector3.Distance(cameraPosition, targetPosition))
            {
                targetPosition = position;
                resChapter = chapter;
            }
        }

        return resChapter;
    }

    IEnumerator CloseCo()
    {
        // Closed is set first, so Update removes the menu buttons and stops updating levels at
        // once.
        status = Status.Closed;

        if (Shapist.isDefined && Shapist.soundManager != null) SoundManager.Play("menu_goto_level");

        LeanTween.cancel(Shapist.cameraController.gameObject);

        foreach (var level in Shapist.levelManager.levels)
        {
            // Level selection is turned off during the move.
            level.selectArea.enabled = false;
        }

        Shapist.cameraController.followDoorwayPosition = false;

        startLevelFlag = false;



        var optional = new Hashtable();
        optional.Add("ease", LeanTweenType.easeInOutQuad);
        // Needs currentLevel set. The camera tweens to its camera center over 1 second while the
        // level is Locked.
        LeanTween.move(Shapist.cameraController.transform.gameObject, Shapist.levelManager.currentLevel.cameraCenterPosition, 1f, optional);
        
        Shapist.levelManager.currentLevel.status = Level.Status.Locked;
        yield return new WaitForSeconds(1f);
        
        // After the move, every other level is deconstructed and the chapter avatars are hidden.
        foreach (var level in Shapist.levelManager.levels)
        {
            if (level == Shapist.levelManager.currentLevel)
                continue;
            
            level.Deconstruct();
        }

        foreach (var chapter in Shapist.levelManager.chapters)
        {
            chapter.AvatarSetActive(false);
        }

        yield return new WaitForSeconds(0.1f);

        // After a 0.1-second pause the level is made ready and the fixed framerate is turned back
        // on.
        Shapist.levelManager.currentLevel.SetAsReadyForPlaying();

        Shapist.fpsManager.fixedFramerateIsOff = false;
    }

    void UpdateCameraPositionTemp(Vector3 position, float smooth)
    {
        // The lerp factor is fixedDeltaTime times smooth. For example, 0.02 and 5 move the camera
        // 10% of the way per call.
        float fixedTime = Time.fixedDeltaTime * smooth;
        Shapist.cameraController.transform.position = Vector3.Lerp (Shapist.cameraController.transform.position, position, fixedTime);
    }
}
