/*
 * Runs a spring tile that keeps its sides lined up on one axis, tracks whether they have been
 * pushed together and drives compression and decompression. Each physics step of an installed,
 * non-dummy spring stretches the box collider between two points, recomputes the centre point from
 * the side distance, snaps the sides onto that centre line and flags compression when the sides
 * come close enough. Compressing starts a timer coroutine that decompresses once the time has
 * passed and fewer than two sides are constrained; a double press can also decompress. While dummy
 * or uninstalled, setting isCompressed snaps the second side to a fixed distance instead.
 * Initialize must run first, since Install, Uninstall and isDummy rely on the joint and collider
 * state it caches.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;
using TouchScript.Gestures;

/// <summary>
/// Spring. One side has a collider that covers the middle of this Spring. Other side has a box collider at the center which is bigger tahn the collider at the middle of this spring.
/// </summary>
[ExecuteInEditMode]
public class Spring : BaseTileMechanics
{
    private MeshFilter meshFilter;

    /// <summary>
    /// Copied to every side on each Update, so inspector changes reach the sides while installed.
    /// </summary>
    public float springForce = 50;
    /// <summary>
    /// Seconds handed to TryDecompressAfterSecCo whenever the spring becomes compressed.
    /// </summary>
    public float compressionTime = 5;
    public bool isInitiallyCompressed = false;

    /// <summary>
    /// Backing field for isCompressed; coroutines and Uninstall write it directly to skip the
    /// setter's sound, joint and dummy steps.
    /// </summary>
    private bool _isCompressed = false;

    public ExpandingAxis expandingAxis = ExpandingAxis.None;
    public enum ExpandingAxis { None, z, x };
    public List<SpringSide> sides = new List<SpringSide>();

    /// <summary>
    /// Target distances used by SetCompressedAsDummy (balanced when uncompressed, min when
    /// compressed) and CompressAtInstall (min) to place sides[1] relative to sides[0].
    /// </summary>
    public float balancedDistanceBetweenSides;
    public float minDistanceBetweenSides;

    /// <summary>
    /// To decide how to expand itself and whether it can do that. 
    /// </summary>
    public BoxCollider boxCollider;
    public BoxCollider minBoxCollider;

    /// <summary>
    /// The list of colliders which form a box collider.
    /// </summary>
    public List<Transform> colliderPoints = new List<Transform>();
    public Transform originTransform;
    public Transform centerJointTransform;
    /// <summary>
    /// Recomputed by UpdateCenterJoint each physics step; positions minBoxCollider and the joint,
    /// and is the line the sides are snapped onto.
    /// </summary>
    public Vector3 springCenterPoint;

    /// <summary>
    /// Both captured in Initialize and restored in Uninstall, so a pooled spring returns to its
    /// starting layout.
    /// </summary>
    private Vector3 boxColliderInitLocalPosition;
    private Vector3 initCenterJointLocalPosition;
    
    private FixedJoint centerJoint;

    /// <summary>
    /// Counts elapsed seconds upward from zero inside TryDecompressAfterSecCo and is reset to 0
    /// when that loop finishes or exits early.
    /// </summary>
    private float remainingTimeUntilDecompression = 0;

    // if double press is on remain at the compressed condition after time hs passed since last press.
    private float doubleClickStart;
    /// <summary>
    /// Set at the start of TryDecompressAfterSecCo and cleared only on its final line.
    /// </summary>
    public bool decompressionAfrerSecIsOn = false;

    #region TilePart

    /// <summary>
    /// Subscribes to the pool object's state changes only when the tile has a pool object.
    /// </summary>
    private void Awake()
    {
        Stool.PoolObject poolObject = GetTile().poolObject;
        if (poolObject != null)
        {
            poolObject.stateChanged += OnPoolObjectStateChange;
        }
    }

    void OnPoolObjectStateChange(object sender, Stool.PoolObjectStateChangeEventArgs e)
    {
        switch (e.state)
        {
            // Despawning puts the sides back at the balanced distance through the dummy path,
            // which also marks the tile dummy.
            case Stool.PoolObject.SpawnState.BeganDespawning:
                SetCompressedAsDummy (false);
                break;
            case Stool.PoolObject.SpawnState.Spawned:
                // On spawn the setter runs; if the spring is dummy or uninstalled, this only snaps
                // the sides to the min distance.
                if (isInitiallyCompressed)
                {
                    isCompressed = true;
                }
                break;
            default:
                break;
        }
    }

    private void Update()
    {
        if (!isInstalled)
            return;
        foreach (SpringSide side in sides)
        {
            side.SpringForce = springForce;
        }
    }

    /// <summary>
    /// Order matters: the centre is computed from the sides after the collider is stretched, and
    /// UpdateSides then aligns the sides to the centre just computed.
    /// </summary>
    private void FixedUpdate()
    {
        if(!isInstalled || isDummy)
            return;
        UpdateBoxCollider();
        UpdateCenterJoint();
        UpdateSides();
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.blue;
        Gizmos.DrawSphere(springCenterPoint, 0.1f);
    }

    /// <summary>
    /// Writes the backing field, so only the flag changes, with no sound or joint reset.
    /// </summary>
    private IEnumerator SetAsUncompressedAfterSecCo(float value)
    {
        yield return new WaitForSeconds(value);
        _isCompressed = false;
    }

    /// <summary>
    /// Elapsed time grows only on non-dummy frames; if the spring is decompressed meanwhile the
    /// coroutine ends. Then it waits frame by frame until IsPossibleToDecompres allows
    /// decompression.
    /// </summary>
    private IEnumerator TryDecompressAfterSecCo(float value)
    {
        decompressionAfrerSecIsOn = true;
        remainingTimeUntilDecompression = 0;

        // Uses <=, so with value 5 the loop ends on the first frame the total exceeds 5 seconds.
        while (remainingTimeUntilDecompression <= value)
        {
            yield return new WaitForEndOfFrame();
            if (isDummy)
                continue;
            remainingTimeUntilDecompression += Time.deltaTime;

            if (!isCompressed)
            {
                remainingTimeUntilDecompression = 0;
                yield break;
            }
        }
        remainingTimeUntilDecompression = 0;

        while (!IsPossibleToDecompres)
        {
            yield return new WaitForEndOfFrame();
        }

        // Skipped while dummy, where the setter would take the dummy path and move the sides.
        if(!isDummy)
            isCompressed = false;
        decompressionAfrerSecIsOn = false;
    }

    private IEnumerator DecompressAfterSecCo(float time)
    {
        yield return new WaitForSeconds(time);
        // Goes through the setter, so the dummy, installed and constraint checks still apply.
        isCompressed = false;
    }

    private void UpdateBoxCollider()
    {
        // stretching collider
        float distance = Vector3.Distance(colliderPoints[0].position, colliderPoints[1].position);
        // The box sits at the first point and is scaled on local x to the point distance; points 3
        // units apart give scale (3, 1, 1).
        boxCollider.transform.position = colliderPoints[0].position;
        boxCollider.transform.localScale = new Vector3(distance, 1, 1);
        if (minBoxCollider != null)
        {
            minBoxCollider.transform.position = springCenterPoint;
        }
    }

    private void UpdateCenterJoint()
    {
        // update spring center position
        float distanceBetweenSides = Vector3.Distance(sides[0].transform.position, sides[1].transform.position);
        // The centre is half the side distance from the origin: with sides 4 apart and origin x =
        // 2, the x axis gives centre x = 4; the z axis subtracts, giving origin z − 2. With axis
        // None the centre is not updated.
        float distanceFromSpringSideToCenter = distanceBetweenSides * 0.5f;
        if (expandingAxis == ExpandingAxis.x)
        {
            springCenterPoint = new Vector3(originTransform.position.x + distanceFromSpringSideToCenter, boxCollider.transform.position.y, boxCollider.transform.position.z);
        }
        else if (expandingAxis == ExpandingAxis.z)
        {
            springCenterPoint = new Vector3(boxCollider.transform.position.x, boxCollider.transform.position.y, originTransform.position.z - distanceFromSpringSideToCenter);
        }
    }

    /// <summary>
    /// Update sides when it's not compressed.
    /// </summary>
    private void UpdateSides()
    {
        // Update bool is Compressed
        float distanceBetweenSides = GetDistanceBetweenSides();
        // A 0.05 margin applies: with min distance 1.0, compression triggers at 1.05 or less. This
        // step only sets compression; clearing it happens elsewhere.
        if (distanceBetweenSides <= minDistanceBetweenSides+0.05f && !isCompressed)
        {
            isCompressed = true;
        }

        // Update side positions
        foreach (SpringSide side in sides)
        {
            // On the x axis each side's z is snapped to the centre; in every other case, None
            // included, its x is snapped.
            if (expandingAxis == ExpandingAxis.x)
            {
                side.transform.position = new Vector3(side.transform.position.x, side.transform.position.y, springCenterPoint.z);
            }
            else
            {
                side.transform.position = new Vector3(springCenterPoint.x, side.transform.position.y, side.transform.position.z);
            }
        }
    }

    #endregion TilePart

    #region Touch
    private void OnEnable()
    {
        // Adds a PressGesture if the object has none, so the subscription below always finds one.
        if (GetComponent<PressGesture>() == null)
        {
            gameObject.AddComponent<PressGesture>();
        }
        GetComponent<PressGesture>().Pressed += OnPressHandler;
    }

    private void OnDisable()
    {
        // Tile can be destroyed, and dead objects do not need updates.
        if (GetComponent<PressGesture>() != null)
        {
            GetComponent<PressGesture>().Pressed -= OnPressHandler;
        }
    }

    private void OnPressHandler(object sender, EventArgs e)
    {
        // Two presses less than 0.3 s apart count as a double press, e.g. at 10.0 s and 10.2 s.
        if(Time.time - doubleClickStart < 0.3f)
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
        // Only a compressed, non-dummy spring reacts; SetCompressed may still refuse if both sides
        // are constrained.
        if(!isCompressed || isDummy)
            return;
        isCompressed = false;
    }
    #endregion Touch

    #region IMechanics
    /// <summary>
    /// Initialize this mechanics. 
    /// </summary>
    public override void Initialize()
    {
        // Guarded so repeat calls from Install and the isDummy setter do nothing.
        if(isInitialized)
            return;
        isInitialized = true;
        // Cached for Uninstall, which resets the joint's position.
        centerJoint = centerJointTransform.GetComponent<FixedJoint>();
        initCenterJointLocalPosition = centerJointTransform.localPosition;

        /// Box collider of spring
        boxCollider.isTrigger = true;
        // Recorded before any movement so Uninstall can put the box collider back.
        boxColliderInitLocalPosition = boxCollider.transform.localPosition;
        foreach (SpringSide side in sides)
        {
            // Box colliders ignore the side meshes, so the stretched collider does not collide
            // with its own sides.
            Physics.IgnoreCollision(boxCollider, side.meshTransform.collider);
            if(minBoxCollider != null)
            {
                Physics.IgnoreCollision(minBoxCollider, side.meshTransform.collider);
            }
        }

        foreach (SpringSide side in sides)
        {
            side.Initialize();
        }

        // Runs after the sides are initialised because the axis is read from their expanding
        // directions.
        UpdateExpandingAxis();
    }

    /// <summary>
    /// Uninstall this tile's mechanics.
    /// </summary>
    public override void Uninstall()
    {
        isInstalled = false;
        // Cleared directly, without the setter, so no sound, repositioning or dummy change happens
        // during uninstall.
        _isCompressed = false;

        // fix bug of spring teleportation after despawn of spring.
        if (
            rigidbody && !rigidbody.isKinematic
            )
        {
            rigidbody.velocity = Vector3.zero;
        }

        // reset the box collider properties.
        boxCollider.isTrigger = true;
        boxCollider.transform.localPosition = boxColliderInitLocalPosition;

        foreach (var side in sides)
        {
            side.Uninstall();
        }

        // The joint is detached, moved back to its initial local position, then reattached to the
        // spring body.
        centerJoint.connectedBody = null;
        centerJoint.transform.localPosition = initCenterJointLocalPosition;
        centerJoint.connectedBody = rigidbody;
    }

    /// <summary>
    /// Install this tile's mechanics
    /// </summary>
    public override void Install()
    {
        Initialize();

        if (isInstalled)
            return;

        // Unity runs the coroutine up to its first yield right away, so side installs, axis and
        // centre updates and the raycaster clear happen before the next line.
        StartCoroutine(InstallCo());
        // Rebuilds the raycaster list that InstallCo just cleared, with side raycasters only.
        SetRaycasters(false);
        isInstalled = true;
    }

    private IEnumerator InstallCo()
    {
        // Setup side positions
        foreach (SpringSide side in sides)
        {
            side.Install();
        }

        UpdateExpandingAxis();
        UpdateCenterJoint();
        if (isInitiallyCompressed)
        {
            CompressAtInstall();
        }

        // Only a spring not starting compressed unlocks its sides here; the raycasters added are
        // removed by the clear below.
        foreach (SpringSide side in sides)
        {
            if (!isInitiallyCompressed)
            {
                side.isLocked = false;
                if (GetTile().dragable.legacyDragable)
                    GetTile().dragable.legacyDragable.raycasters.AddRange(side.sideRaycasters);
            }
        }

        // Workaround to avoid grabbing hand tiles at the middle. 
        if (GetTile().dragable.legacyDragable)
            GetTile().dragable.legacyDragable.raycasters.Clear();

        // The box collider stays a trigger for three end-of-frame waits before turning solid.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        boxCollider.isTrigger = false;
    }

    /// <summary>
    /// Updates expanding axis.
    /// </summary>
    private void UpdateExpandingAxis()
    {
        // update the direction of loose side from constraint one. 
        // This info is used to update expanding axis - x or y.
        foreach (SpringSide side in sides)
        {
            side.UpdateExpandingDirection();
        }

        // Reads only the last side. x is rounded to 2 decimals, so 0.004 counts as 0; z is rounded
        // to a whole number, so its magnitude must exceed 0.5 to count. If neither matches, the
        // axis stays as it was.
        if (
            Math.Round(sides.Last().directionFromOtherSide.x, 2) != 0
            )
        {
            expandingAxis = ExpandingAxis.x;
        }
        else if(
            Math.Round(sides.Last().directionFromOtherSide.z) != 0
        )
        {
            expandingAxis = ExpandingAxis.z;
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
            // Also installs the spring when dummy is switched off before installation; both happen
            // even if the value is unchanged.
            if (!isInitialized)
            {
                Initialize();
            }
            if (!value && !isInstalled)
            {
                Install();
            }

            if (value == _isDummy)
                return;

            _isDummy = value;

            // Dummy sides become kinematic and their mesh box colliders become triggers, so they
            // move with the tile without physics pushing them.
            foreach (var side in sides)
            {
                if (side.rigidbody != null)
                {
                    side.rigidbody.isKinematic = _isDummy;
                }
                side.meshTransform.GetComponent<BoxCollider>().isTrigger = _isDummy;
            }
        }
    }

    public float GetDistanceBetweenSides()
    {
        // Distance between the first two sides' transforms; the code assumes at least two sides.
        return Vector3.Distance(sides[0].transform.position, sides[1].transform.position);
    }

    /// <summary>
    /// For determining when the spring is completely compressed.
    /// </summary>
    public float GetDistanceBetweenSidesInner()
    {
        // Uses each side's first point rather than its transform.
        return Vector3.Distance(sides[0].points[0].position, sides[1].points[0].position);
    }

    #endregion
    #region ICompression

    /// <summary>
    /// Connects to tile's to be moved.
    /// </summary>
    public bool Locked { get; set; }

    /// <summary>
    /// For collision according to collider free space...(Not Compressed) 
    /// Collider box triggers when spring is not compressed
    /// </summary>
    /// <returns>True - When spring is compressed. False - When spring is not comppressed</returns>
    public bool isCompressed
    {
        get { return _isCompressed; }

        set
        {
            // While dummy or uninstalled the sides are repositioned every time, even if the value
            // is unchanged.
            if(isDummy || !isInstalled)
            {
                SetCompressedAsDummy(value);
                return;
            }
            if (_isCompressed == value)
            {
                return;
            }

            // Always true here, because the dummy case returned above.
            if (!isDummy)
            {
                SetCompressed(value);
                return;
            }
        }
    }

    /// <summary>
    /// Marks the tile dummy, then places sides[1] at the chosen distance from sides[0]: on x it is
    /// added, on z subtracted, so side0 z = 5 with distance 1 gives side1 z = 4. The joint's local
    /// offset is set to half that distance.
    /// </summary>
    private void SetCompressedAsDummy(bool value)
    {
        UpdateExpandingAxis();

        if(!GetTile().isDummy)
            GetTile().isDummy = true;

        Vector3 posSide0 = sides[0].transform.position;
        Vector3 posSide1 = sides[1].transform.position;

        Vector3 resultPosition = Vector3.zero;

        float distance;
        if (value)
        {
            distance = minDistanceBetweenSides;
        }else{
            distance = balancedDistanceBetweenSides;
        }

        // update the joint position
        if (expandingAxis == ExpandingAxis.x)
        {
            centerJointTransform.localPosition = new Vector3(distance/2, centerJointTransform.localPosition.y, centerJointTransform.localPosition.z);
            resultPosition = new Vector3(posSide0.x + distance, posSide1.y, posSide1.z);
        }
        else if (expandingAxis == ExpandingAxis.z)
        {
            centerJointTransform.localPosition = new Vector3(centerJointTransform.localPosition.x, centerJointTransform.localPosition.y, distance/2);
            resultPosition = new Vector3(posSide1.x, posSide1.y, posSide0.z - distance);
        }

        sides[1].transform.position = resultPosition ;
    }

    private void SetCompressed(bool value)
    {
        if (isDummy)
            return;

        if (!isInstalled)
        {
            Install();
        }

        // Compression sets the flag at once, plays a sound and starts the decompression timer.
        if (value)
        {
            _isCompressed = value;

            // sound
            if (Shapist.isDefined && Shapist.soundManager != null)
            {
                SoundManager.Play("spring_compress");
            }

            StartCoroutine(TryDecompressAfterSecCo(compressionTime));
        }
        else
        {
            // do not decompress if a side has a box trigger.
            if (!IsPossibleToDecompres)
            {
                return;
            }

            // sound
            if (Shapist.isDefined && Shapist.soundManager != null)
            {
                SoundManager.Play("spring_decompress");
            }

            // used to avoid collisions when it's becoming uncompressed.
            StartCoroutine(SetAsUncompressedAfterSecCo(0.25f));

            // The joint is detached, moved to the current centre point and reattached.
            FixedJoint joint = centerJointTransform.GetComponent<FixedJoint>();
            joint.connectedBody = null;
            joint.transform.position = springCenterPoint;
            joint.connectedBody = rigidbody;
        }

        foreach (SpringSide side in sides)
        {
            // Sides are locked while compressed and unlocked on decompression.
            side.isLocked = value;
        }

        // A compressed spring also exposes its front raycasters.
        SetRaycasters(value);
    }

    public void SetRaycasters(bool isCompressed = false)
    {
        if(!GetTile().dragable.legacyDragable)
            return;
        // Rebuilds the list from scratch: side raycasters always, front raycasters only when
        // compressed.
        GetTile().dragable.legacyDragable.raycasters.Clear();
        foreach (SpringSide side in sides)
        {
            GetTile().dragable.legacyDragable.raycasters.AddRange(side.sideRaycasters);
                if(isCompressed)
                    GetTile().dragable.legacyDragable.raycasters.AddRange(side.frontRaycasters);
        }
    }

    public void DecompressAfterSec(float time)
    {
        // Ignored when uninstalled or inactive, because Unity cannot run a coroutine on an
        // inactive object.
        if (!isInstalled || !gameObject.activeSelf)
            return;
        StartCoroutine(TryDecompressAfterSecCo(time));
    }

    public bool IsPossibleToDecompres
    {
        get
        {
            if (!isInstalled || !gameObject.activeSelf)
                return false;
            int counter = 0;
            foreach (SpringSide side in sides)
            {
                if (side.IsExpandingDirectionIsConstrained)
                {
                    ++counter;
                }
            }

            // One constrained side allows decompression; two or more block it.
            if(counter < 2)
            {
                return true;
            }

            return false;
        }
    }

    public float GetRemainingTimeUntilDecompression()
    {
        // Elapsed seconds of the running timer, or 0 when no timer is counting.
        return remainingTimeUntilDecompression;
    }

    /// <summary>
    /// Compresses spring instantly before spring create
    /// </summary>
    public void CompressAtInstall()
    {
        // Locks the sides and detaches the joint before moving anything, then reattaches it after
        // the centre is recomputed.
        foreach (SpringSide side in sides)
        {
            side.isLocked = true;
        }

        FixedJoint joint = centerJointTransform.GetComponent<FixedJoint>();
        joint.connectedBody = null;

        /*
         * Compress
         * 
         */

        /// Update position of side

        sides[0].transform.localPosition = sides[0].initLocalPosition;

        // posSide1 holds sides[0] and posSide2 holds sides[1]; the offset is added on x and
        // subtracted on z, as in SetCompressedAsDummy.
        Vector3 posSide1 = sides[0].transform.position;
        Vector3 posSide2 = sides[1].transform.position;
        Vector3 resultPosition = Vector3.zero;

        if (expandingAxis == ExpandingAxis.x)
        {
            centerJointTransform.localPosition = new Vector3(minDistanceBetweenSides/2, centerJointTransform.localPosition.y, centerJointTransform.localPosition.z);
            resultPosition = new Vector3(posSide1.x + minDistanceBetweenSides, posSide2.y, posSide2.z);
        }
        else if (expandingAxis == ExpandingAxis.z)
        {
            centerJointTransform.localPosition = new Vector3(centerJointTransform.localPosition.x, centerJointTransform.localPosition.y, minDistanceBetweenSides/2);
            resultPosition = new Vector3(posSide2.x, posSide2.y, posSide1.z - minDistanceBetweenSides);
        }

        sides[1].transform.position = resultPosition;

        // The centre is recomputed after sides[1] has moved, so it reflects the compressed layout.
        UpdateCenterJoint();

        joint.connectedBody = rigidbody;

        /// Turn on box colliders.

        boxCollider.isTrigger = true;

        // Side mesh colliders become triggers along with the box collider.
        foreach (SpringSide side in sides)
        {
            side.meshTransform.GetComponent<BoxCollider>().isTrigger = true;
        }
    }

    /// <summary>
    /// Compressed before the creation and state is immidiately changed.
    /// </summary>
    public void DecompressImmidiatley()
    {
        // Goes through the setter, so the dummy, installed and constraint checks apply.
        isCompressed = false;
    }
    #endregion ICompression

}
