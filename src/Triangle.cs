/*
 * Runs a tile that changes between a non-triangle and a triangle shape through its child
 * CornerModificationHandlers. Each Update of an installed tile takes the first active handler and
 * sets the status from whether that handler is near its initial or end position, rebuilding the
 * mesh collider and switching handler raycasters when the state changes. A double press on a
 * triangle sends the active handler back to its initial position unless the box trigger holds
 * colliders. A starting shape is queued with MakeTriangleOnStart or MakeNonTriangleOnStart and
 * applied by CheckIfNeedToCreateTrianlge. Initialize gathers the handlers, and most other methods
 * call it first.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TouchScript.Gestures;
using System;

/// <summary>
/// States: 
/// - NonTriangle
/// - Triangle
/// - Changing
/// </summary>
public class Triangle : BaseTileMechanics
{

    #region Variables
    /// <summary>
    /// Spring can treat this variable setting it to false. (Because triangle uses springs for the opening operation.)
    /// </summary>
    public bool startWithIntroduction;
    /// <summary>
    /// Any collider inside this trigger blocks opening; it is switched off while the tile is dummy.
    /// </summary>
    public BasicTrigger boxTrigger;

    public CornerModificationHandler activeHandler;
    public List<CornerModificationHandler> handlers;

    public enum Status { NonTriangle, Triangle, Changing };
    public Status status;

    public float transformationTime = 20;
    /// <summary>
    /// Time of the last single press; set to -1 after a double press.
    /// </summary>
    private float doubleClickStart;

    // A nonSelected modifier's target is this position.
    public Vector3 handlerTarget;
    public Vector3 prevPosition;
    public Transform centerSquare;
    public TriangleAttentionIcon attentionIcon;
    public CornerModificationHandler introductionHandler;

    public MeshFilter meshFilter;
    public MeshCollider meshCollider;
    public BoxCollider boxCollider; 

    /// <summary>
    /// Handlers which are on corners of this circle on start.
    /// </summary>
    public CornerModificationHandler startWithActiveHandler;

    /// <summary>
    /// When start with triangle from the start.
    /// </summary>
    private CornerModificationHandler handlerFromWhichToCreateTriangle;

    #endregion Variables

    #region Functions

    #region Introduction
    /// <summary>
    /// Ends at once without doing anything.
    /// </summary>
    protected IEnumerator Introduce()
    {
        yield break;
    }
    #endregion Introduction

    #region TilePart

    void Update()
    {
        if (!isInstalled)
            return;
        // Find returns the first handler reporting active, or null.
        activeHandler = handlers.Find(handler => handler.IsActive == true);

        if (activeHandler == null)
        {
            // With no active handler, the status, collider and raycasters reset only on the frame
            // the state changes.
            if (status != Status.NonTriangle)
            {
                status = Status.NonTriangle;
                UpdateMeshCollider();
                foreach (CornerModificationHandler handler in handlers)
                {
                    handler.SetRaycastersActive(true);
                }
            }
        }else
        {
            activeHandler.SetRaycastersActive(false);

            // centerSquare is active only if the distance between the points of active handler is greater that 20% of zero to endpoint distance.
            if(activeHandler.distanceToInitPosAlpha < 0.2)
            {
                centerSquare.gameObject.SetActive(false);
            }
            else
            {
                centerSquare.gameObject.SetActive(true);
            }

            // If is close to initial position
            if (activeHandler.IsCloseToInitPosition)
            {
                if (status != Status.NonTriangle)
                {
                    status = Status.NonTriangle;
                    UpdateMeshCollider();
                }
            }
            else
            {
                // if is close to end position
                if(activeHandler.IsCloseToEndPosition)
                {
                    if (status != Status.Triangle)
                    {
                        status = Status.Triangle;
                        UpdateMeshCollider();
                        foreach (CornerModificationHandler handler in handlers)
                        {
                            // Each handler, the active one included, receives the active handler's
                            // raycasters when the triangle is reached.
                            handler.SetRaycastersActive(true, activeHandler.raycasters);
                        }
                    }
                }
                else
                {
                    // Unlike the other branches, this sets the status and rebuilds the collider on
                    // every frame between the two ends.
                    status = Status.Changing;
                    UpdateMeshCollider();
                }
            }
        }
    }
    #endregion TilePart

    #region Touch
    void OnEnable()
    {
        if (GetComponent<PressGesture>() == null)
        {
            gameObject.AddComponent<PressGesture>();
        }
        GetComponent<PressGesture>().Pressed += OnPressHandler;
    }

    void OnDisable()
    {
        // Tile can be destroyed, and dead objects do not need updates.
        if (GetComponent<PressGesture>() != null)
        {
            GetComponent<PressGesture>().Pressed -= OnPressHandler;
        }
    }

    #region PressGesture
    private void OnPressHandler(object sender, EventArgs e)
    {
        // Two presses less than 0.3 s apart count as a double press.
        if (Time.time - doubleClickStart < 0.3f)
        {
            OnDoublePressHandler();
            doubleClickStart = -1.0f;
        }
        else
        {
            doubleClickStart = Time.time;
        }
    }

    private void OnDoublePressHandler()
    {
        if (status == Status.Triangle)
        {
            MakeNonTriangle();
        }
    }
    #endregion PressGesture
    #endregion Touch

    #region IMechanics

    public override void Initialize()
    {
        if (isInitialized)
            return;
        isInitialized = true;
        prevPosition = transform.position;
        handlers = GetComponentsInChildren<CornerModificationHandler>().ToList();
        foreach (CornerModificationHandler handler in handlers)
        {
            // Each handler gets a list of every other handler before it is initialised.
            handler.neighbours = handlers.FindAll(h => h != handler);
            handler.Initialize();
        }
    }

    public override void Install()
    {
        Initialize();

        attentionIcon.Install(this);

        isInstalled = true;

        if(startWithActiveHandler != null)
        {
            Debug.Break();
        }
    }

    /// <summary>
    /// For being moved by hands but not expanded.
    /// </summary>
    public override bool isDummy
    {
        get { return base.isDummy; }
        set
        {
            if (value == _isDummy)
                return;

            _isDummy = value;
            // Dummy mode switches off both the trigger logic and its collider.
            boxTrigger.isActive = !value;
            boxTrigger.collider.enabled = !value;
        }
    }

    /// <summary>
    /// Gesture recognizers
    /// </summary>
    public void OnTap(TargetedTouch targetedTouch)
    {

    }

    public void OnDoubleTap(TargetedTouch targetedTouch)
    {

    }

    public void OnTouchMove(TargetedTouch targetedTouch)
    {
    }


    /// <summary>
    /// MAKES NonTriangle from the current form immediately.
    /// </summary>
    public override void Uninstall()
    {
        isInstalled = false;
        // Snaps every handler back to its initial position rather than moving it.
        MakeNonTriangleImmediately();
        attentionIcon.Uninstall();
    }
    #endregion

    #region MyPart
    /// <summary>
    /// Makes a hole. Acts like a starting point for rays of light.
    /// </summary>
    protected void MakeNonTriangle()
    {
        if (status == Status.Triangle && !isDummy)
        {
            // Opening is refused with a sound while anything is inside the box trigger.
            if (boxTrigger.colliders.Count > 0)
            {
                // sound
                if (Shapist.isDefined && Shapist.soundManager != null)
                {
                    SoundManager.Play("triangle_cant_open");
                }
                return;
            }

            // sound
            if (Shapist.isDefined && Shapist.soundManager != null)
            {
                SoundManager.Play("triangle_open");
            }

            // Close hole
            activeHandler = handlers.Find(handler => handler.IsActive == true);
            if (activeHandler != null)
            {
                // The active handler is sent back to its initial local position; Update then sees
                // it near its start and sets NonTriangle.
                activeHandler.ReachTargetPosition(activeHandler.initPointLocalPosition);
            }
            else
            {
                Debug.LogWarning("Tile should has an active handler when it's in a triangle state.");
            }
        }
    }


    /// <summary>
    /// MAKES NonTriangle firmly to initial position.
    /// When it's not deployed. 
    /// </summary>
    protected void MakeNonTriangleImmediately()
    {
        // Ensures the handler list exists even when called before Install.
        Initialize();

        foreach (CornerModificationHandler h in handlers)
        {
            // Every handler is moved to its initial position and reset.
            h.MovePointInstantly(h.initPointLocalPosition);
            h.Reset();
        }
    }

    public void MakeNonTriangleAfterSec(float time)
    {
        StartCoroutine(MakeNonTriangleAfterSecCo(time));
    }

    protected IEnumerator MakeNonTriangleAfterSecCo(float time)
    {
        yield return new WaitForSeconds(time);
        MakeNonTriangle();
    }

    protected void UpdateMeshCollider()
    {
        // The mesh is cleared first so the collider takes the current mesh even when it is the
        // same reference.
        meshCollider.sharedMesh = null;
        meshCollider.sharedMesh = meshFilter.mesh;
    }

    /// <summary>
    /// Call this at the end of Awake() at CornerModificationHandler
    /// </summary>
    public void CheckIfNeedToCreateTrianlge()
    {
        // Applies the queued start shape once and then clears it, so a later call opens the tile.
        if(handlerFromWhichToCreateTriangle == null)
        {
            MakeNonTriangleImmediately();
        }
        else
        {

            MakeInstantTriangle(handlerFromWhichToCreateTriangle);
        }
        handlerFromWhichToCreateTriangle = null;

    }

    public void MakeTriangleOnStart(CornerModificationHandler handler)
    {
        handlerFromWhichToCreateTriangle = handler;
    }

    public void MakeNonTriangleOnStart()
    {
        handlerFromWhichToCreateTriangle = null;
    }

    public void MakeInstantTriangle(CornerModificationHandler handler)
    {
        Initialize();
        foreach(CornerModificationHandler h in handlers)
        {
            // Only the given handler moves to its end position; the others are left as they are.
            if (h == handler)
            {
                h.MovePointInstantly(h.endPointLocalPosition);
            }
        }

        centerSquare.gameObject.SetActive(false);

        // The collider is rebuilt 0.1 s later instead of right away.
        StartCoroutine(UpdateMeshColliderCo(0.1f));
    }
    private IEnumerator UpdateMeshColliderCo(float afterSec)
    {
        yield return new WaitForSeconds(afterSec);
        UpdateMeshCollider();
    }

    #endregion MyPart

    #endregion Functions
}
