/*
 * A level that shows a treat and, once active, brings another level into view below it; a
 * recognized tap then moves play to that lower level. Update drives the treat's visibility from
 * the camera distance while Inactive or Locked, and calls ShowLevelBelow while Active. Construct,
 * ShowAsLocked and Deconstruct move the level between Unconstructed, Inactive and Locked, each
 * guarded so repeated calls do nothing. isShowingLevel and isTravelingToLevelBelow keep the show,
 * hide and travel coroutines from starting twice.
 */
using Stool;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TouchScript.Gestures;

public class TreatLevel : Level
{
    // shapes
    public Treat treat;
    public Transform hiddenTreat;
    // points
    public Transform cameraPoint;
    public bool isTreatOpenedOnConstruction;
    // states
    public Level levelBelow;
    public bool isShowingLevel;
    public bool isTravelingToLevelBelow = false;

    void Start()
    {
        // Start overwrites any assigned levelBelow with the level manager's first level.
        levelBelow = Shapist.levelManager.levels[0];
    }

    void Update()
    {
        // While travelling, Update leaves the treat and the lower level to the travel coroutine.
        if (isTravelingToLevelBelow)
            return;

        if (status == Status.Inactive || status == Status.Locked)
        {
            if (isTreatOpenedOnConstruction)
                treat.Show();
            
            // Within 10 units of its camera center the treat is shown; farther away the lower
            // level is hidden and the treat put away.
            if (Vector3.Distance(Shapist.cameraController.transform.position, cameraCenterPosition) < 10f)
            {
                if (!isTreatOpenedOnConstruction)
                    treat.Show();
            }
            else
            {
                HideLevelBelow();
                treat.Hide();
            }
        }
        else if (status == Status.Active)
        {
            // Called every frame, but the isShowingLevel guard runs the coroutine once.
            if (levelBelow != null)
                ShowLevelBelow();
        }
    }

    void OnTapTravelHandler(object sender, GestureStateChangeEventArgs e)
    {
        // Only a recognized tap counts; other state changes of the same gesture also reach this
        // handler.
        if (e.State != Gesture.GestureState.Recognized)
            return;
        
        // The select area is enabled only after the lower level has finished sliding in, so
        // earlier taps are dropped.
        if (Shapist.status != Shapist.Status.Running || !selectArea.enabled || Shapist.menu.status == Menu.Status.Open)
            return;

        if (levelBelow == null)
            return;

        // The flag and the disabled select area stop a second tap from starting another travel.
        isTravelingToLevelBelow = true;

        selectArea.enabled = false;

        StartCoroutine(TravelToLevelBelowCo());
    }

    IEnumerator TravelToLevelBelowCo()
    {
        // The lower level is made current first, so the camera tween below reads its camera
        // center.
        Shapist.levelManager.SetLevel(levelBelow);

        var optional = new Hashtable();
        // This level rises by cameraHeight (25 after Initialize) over 2 seconds before the camera
        // follows.
        LeanTween.move(gameObject, transform.position + Vector3.up * cameraHeight, 2f);

        yield return new WaitForSeconds(2f);

        optional.Clear();
        optional.Add("ease", LeanTweenType.easeInOutCubic);
        LeanTween.move(Shapist.cameraController.gameObject, Shapist.levelManager.currentLevel.cameraCenterPosition, 3f, optional);

        yield return new WaitForSeconds(3f);

        // After the 3-second move, the tween is cancelled, the lower level is set to the world
        // origin and the camera is snapped to its camera center.
        LeanTween.cancel(Shapist.cameraController.gameObject);
        Shapist.levelManager.currentLevel.centerPosition = Vector3.zero;
        Shapist.cameraController.transform.position = Shapist.levelManager.currentLevel.cameraCenterPosition;

        // Deconstruct clears isTravelingToLevelBelow and deactivates this level.
        Deconstruct();
    }

    public override void Initialize()
    {
        // Guarded so the gesture and its handlers are added only once.
        if (isInitialized)
            return;
        
        isInitialized = true;
        
        treat.transform.eulerAngles = treat.GetComponent<TreatCake>().initialRotation;
        treat.gameObject.SetActive(false);
        hiddenTreat.gameObject.SetActive(false);
        
        menuButton.gameObject.SetActive(false);

        selectArea.enabled = false;

        tapGesture = gameObject.AddComponent<TapGesture>();
        if (tapGesture != null)
        {
            // Both handlers stay on one gesture: the base handler and OnTapTravelHandler, which
            // starts the travel.
            tapGesture.StateChanged += OnTapHandler;
            tapGesture.StateChanged += OnTapTravelHandler;
        }

        // cameraHeight is the height added above cameraPoint and the distance this level rises
        // when travelling.
        cameraHeight = 25f;
    }

    // on show up
    public override void Construct()
    {
        // Only an unconstructed level is built; it becomes Inactive with the treat shown and the
        // hidden treat off.
        if (status != Status.Unconstructed)
            return;
        
        treat.Install();

        status = Status.Inactive;
        gameObject.SetActive(true);
        treat.gameObject.SetActive(true);
        hiddenTreat.gameObject.SetActive(false);
    }

    // on show up
    public override void ShowAsLocked()
    {
        // The locked state shows the hidden treat instead and keeps the select area off.
        if (status != Status.Unconstructed)
            return;

        status = Status.Locked;
        gameObject.SetActive(true);

        treat.gameObject.SetActive(false);
        hiddenTreat.gameObject.SetActive(true);

        selectArea.enabled = false;
    }


    // on hide
    public override void Deconstruct()
    {
        if (status == Status.Unconstructed)
            return;

        // The show and travel flags are reset so a later Construct starts from the initial state.
        status = Status.Unconstructed;
        
        isShowingLevel = false;
        treat.Uninstall();
        isTreatOpenedOnConstruction = false;
        
        isTravelingToLevelBelow = false;

        gameObject.SetActive(false);
    }

    public void ShowLevelBelow()
    {
        if (isShowingLevel)
            return;

        isShowingLevel = true;
        StartCoroutine(ShowLevelBelowCo());
    }

    IEnumerator ShowLevelBelowCo()
    {
        yield return new WaitForSeconds(2f);

        levelBelow.Construct();

        // The lower level is placed 250 below this camera center and starts 200 forward and 100
        // lower. For example, a camera center of (0, 25, 0) gives target (0, -225, 0) and start
        // (0, -325, 200).
        Vector3 targetPosition = cameraCenterPosition + Vector3.down * 250;
        Vector3 initPosition = targetPosition + Vector3.forward * 200 + Vector3.down * 100;
        // Subtracting centerLocalPosition makes the level's center, not its pivot, land on the
        // target.
        Vector3 targetCenterPosition = targetPosition - levelBelow.centerLocalPosition;

        levelBelow.centerPosition = initPosition;

        var options = new Hashtable();
        options.Add("ease", LeanTweenType.easeOutExpo);
        LeanTween.move(levelBelow.gameObject, targetCenterPosition, 2f, options);

        yield return new WaitForSeconds(2f);
        
        // Taps become possible only once the slide-in has finished.
        selectArea.enabled = true;
    }

    public void HideLevelBelow()
    {
        if (!isShowingLevel)
            return;

        isShowingLevel = false;

        // During the slide away, the menu cannot deconstruct the lower level and it sits in the
        // active zone; both are undone after 2 seconds.
        levelBelow.isDeconstractingWhenNotInViewAndMenuIsOpen = false;
        levelBelow.transform.parent = Shapist.levelManager.activeLevelZone;

        StartCoroutine(HideLevelBelowCo());
    }

    IEnumerator HideLevelBelowCo()
    {
        var options = new Hashtable();
        options.Add("ease", LeanTweenType.easeOutExpo);

        // Subtracting Vector3.back moves it 200 units along +z.
        Vector3 targetHidePosition = levelBelow.transform.position - Vector3.back * 200;
        LeanTween.move(levelBelow.gameObject, targetHidePosition, 2f, options);

        yield return new WaitForSeconds(2f);

        levelBelow.isDeconstractingWhenNotInViewAndMenuIsOpen = true;
        levelBelow.Deconstruct();

        // Returned to its chapter once deconstructed.
        levelBelow.transform.parent = levelBelow.chapter.transform;
    }

    public override Vector3 GetSize()
    {
        return new Vector3(10f, 1f, 10f);
    }

    public override Vector3 centerLocalPosition
    {
        get
        {
            return Vector3.zero;
        }
    }

    public override Vector3 cameraCenterLocalPosition
    {
        get
        {
            // The camera sits cameraHeight above cameraPoint; for example, a cameraPoint at local
            // (0, 0, 0) gives (0, 25, 0).
            return new Vector3(cameraPoint.localPosition.x, cameraPoint.localPosition.y + cameraHeight, cameraPoint.localPosition.z);
        }
    }
}
