/*
 * Base component for a draggable puzzle piece. It sets up its rigidbody, its mesh and the tile
 * mechanics attached to it, and switches between a live state and a dummy state in which physics,
 * touch and the mechanics are off. Each physics step copies the dragable's dragging flag into
 * isSelected. Each frame spreads an affected state through layer 9 contacts and fades the body's
 * saturation down while the tile is selected and back up otherwise. Install and Uninstall pass on
 * to every BaseTileMechanics component, and pool spawn events switch the tile into its dummy
 * state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using Stool;


[RequireComponent(typeof(MS_Dragable))]
[RequireComponent(typeof(Rigidbody))]
public class Tile : MonoBehaviour
{
    #region statics 

    public static Tile GetNewRawTile() {
        var tile = HComponent.Create<Tile>("Tile");
        tile.rigidbody.useGravity = false;
        // Y position and all rotations are frozen, so a fresh tile can only slide in the XZ plane.
        tile.rigidbody.constraints = RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezeRotationZ | RigidbodyConstraints.FreezeRotationX;
        return tile;
    }
    #endregion

    #region init

    bool isInitialized;

    bool isInstalled;

    List<BaseTileMechanics> mechanics = new List<BaseTileMechanics>();

    MS_Dragable dragableCached;

    MeshRenderer bodyMeshRenderer;

    public Transform aligningPoint;

    public Tile() {

    }

    void Awake() {
       
        if (poolObject!=null) {
            poolObject.stateChanged += OnPoolObjectStateChange;
        }


        // Without a defined level manager the tile installs itself at once; otherwise Install is
        // not called here.
        if (!Shapist.isDefined||Shapist.levelManager==null) {
            Install();
        }


    }

    void OnPoolObjectStateChange(object sender,Stool.PoolObjectStateChangeEventArgs e) {
        switch (e.state) {
            case PoolObject.SpawnState.BeganDespawning: //MAKE IT NON INTERACTIVE BECAUSE THE PARENT LEVEL OR OBJECT IS BEGINNING BE DESPAWNING. DO NOT BE AFFECTED BY ANYMANIPULATION ANYMORE
                isDummy = true;
                Uninstall();
                break;

            // A freshly spawned tile also starts as a dummy, and its triangle component, if any,
            // rechecks its shape.
            case PoolObject.SpawnState.Spawned:
                isDummy = true;
                if (triangle!=null) {
                    triangle.CheckIfNeedToCreateTrianlge();
                }
                break;
        }
    }

    void Initialize() {


        // Runs once. Both isDummy and Install call it, so whichever is used first sets the tile
        // up.
        if (isInitialized) return;
        isInitialized = true;
       
      
        if (centerOfMassTransform) {
            rigidbody.centerOfMass = centerOfMassTransform.localPosition;
        }
        
        relationship = GetComponent<Relationship>();

        // Tiles with a magnetic union skip the mesh lookup. Otherwise the mesh is this object when
        // it has a MeshFilter, or else the first child with one.
        if (magneticUnion == null) {

            if (GetComponent<MeshFilter>()) {
                meshTransform = transform;
            }
            if (!meshTransform) {
                if (!gameObject.GetComponentInChildren<MeshFilter>()) {
                    name = name + " WARNING";
                    Debug.LogWarning("A mesh hasn't been found");
                }
                meshTransform = gameObject.GetComponentInChildren<MeshFilter>().transform;
            }

            bodyMeshRenderer = meshTransform.GetComponent<MeshRenderer>();
        }
             
        // High drag and angular drag make a released tile stop almost at once.
        rigidbody.drag = 20;
        rigidbody.angularDrag = 20;
       
        // Mechanics are gathered once here, so components added later are neither installed nor
        // switched to dummy.
        mechanics = GetComponents<BaseTileMechanics>().ToList();
        dragable.Initialize(meshTransform);
      
    }

    #endregion

    #region physics 

    public List<Collision> collisions = new List<Collision>();

    /// <summary>
    /// Raised on each collision enter and lowered on each exit, so it tracks current contacts.
    /// RotationHandler reads it.
    /// </summary>
    public int collisionCount;

    public float springFree = 1000f, springInCollision = 200f;

    #endregion

    #region classic

    public Relationship relationship;

    public Level parentLevel;

    public Vector3 initPosition;

    public Quaternion initRotation;

    public bool isXAlligning = true;

    public bool isZAlligning = true;

    public Transform meshTransform;

    public Transform centerOfMassTransform;

    #endregion

    #region color transform

    bool isColorSaturationIsUp;

    #endregion

    #region dragging

    bool makeUnaffectedFlag;

    public bool _isSelected;

    public bool _isAffected;

    void Update() {

        if (isDummy)
            return;

        if (!isSelected) {
            // Layer 9 contacts pass the affected state along from an affected neighbour; the list
            // is cleared each frame and refilled by OnCollisionEnter and OnCollisionStay.
            if (collisions.Find((c) => c.gameObject.layer == 9) != null) {
                foreach (var collision in collisions) {
                    var tile = collision.gameObject.GetComponent<Tile>();
                    if (tile && tile.isAffected) {
                        isAffected = true;
                    }
                }
            } else {
                isAffected = false;
            }

            // Unselected tiles fade their saturation back up; selected tiles fade it down.
            SetSaturation(true);
        } else {
            SetSaturation(false);
        }
        collisions.Clear();
        
        // The rigidbody is kept awake because Unity stops sending collision-stay events to
        // sleeping bodies.
        if (rigidbody != null && rigidbody.IsSleeping()) {
            rigidbody.WakeUp();
        }
    }

    public bool isAffected {
        get {
            return _isAffected;
        }
        set {

            // Becoming affected takes effect at once and cancels a pending clear. Clearing waits
            // 0.1 s in MakeUnaffected, so a tile re-affected within that time never turns off.
            if (value == true && _isAffected == false) {
                _isAffected = true;
                makeUnaffectedFlag = false;
            } else if (value == false && _isAffected == true && makeUnaffectedFlag == false) {
                makeUnaffectedFlag = true;
                StartCoroutine(MakeUnaffected());
            }

        }
    }

    IEnumerator MakeUnaffected() {
        yield return new WaitForSeconds(0.1f);
        if (makeUnaffectedFlag) {
            _isAffected = false;
        }
        makeUnaffectedFlag = false;
    }

    public bool isSelected {
        get {
            return _isSelected;
        }
        set {
            _isSelected = value;
            // Selecting a tile marks it affected directly, without the delayed path.
            if (value == true) {
                _isAffected = true;
            }
        }
    }

    void FixedUpdate() {

        if (isDummy) {
            // A dummy tile is never selected.
            isSelected = false;
            return;
        }

        if (dragable != null) {
            isSelected = dragable.isDragging;
        }
    }

    public MS_Dragable dragable {
        get {
            if (dragableCached == null) {
                dragableCached = GetComponent<MS_Dragable>();
            }

            return dragableCached;
        }
    }

    void OnMouseDown() {
		
    }

    HSBColor hsbColor;
    float initSaturation;

#endregion

    #region collisions

    void OnCollisionEnter(Collision collision) {
        collisionCount++;
        
        // Collisions are compared by reference, so the same contact is listed only once per frame.
        if (collisions.Find((c) => c == collision) == null) {
            collisions.Add(collision);
        }
    }

    void OnCollisionStay(Collision collision) {
        if (collisions.Find((c) => c == collision) == null) {
            collisions.Add(collision);
        }
    }

    void OnCollisionExit(Collision collision) {
        collisionCount--;
    }

    #endregion

    #region install/uninstall

    bool _isDummy;

    public bool isDummy {
        get {
            return _isDummy;
        }
        set {
            if (!isInitialized) {
                Initialize();
            }
            // Leaving the dummy state first installs a tile that is not installed.
            if (!value && !isInstalled) {
                Install();
            }
            if (value != _isDummy) {
                // Unmovable tiles keep their kinematic setting. The other flags change only on a
                // real change of value, but the mechanics receive the value on every call.
                if (!dragable.isUnmovable) {
                    rigidbody.isKinematic = value;
                }
                
                rigidbody.detectCollisions = !value;
                dragable.isActive = !value;
                dragable.IsVulnerableForTouch = !value;
                _isDummy = value;
            }

            foreach (var mec in mechanics) {
                mec.isDummy = value;
            }
        }
    }


    public void Install() {

        Install(false);
    }


    public void Install(bool isSettingInitPosition) {

        if (isInstalled )
            return;
        isInstalled = true;

        
        Initialize();

        if (isSettingInitPosition) {
            SetInitialPosition();
        }

        foreach (var mec in mechanics) {
            mec.Install();
        }
        
    }

    

    #endregion

    #region CHANGE COLOR

    public Color BodyColor
    {
        get
        {
            Color c = Color.white;
            Renderer _renderer = meshTransform != null ? meshTransform.renderer : null;
            if (meshTransform != null && _renderer != null)
            {
                c = _renderer.sharedMaterial.color;
            }
            return c;
        }
        set
        {
            if (meshTransform == null) return;

            // A copy of the shared material is made, so recolouring this tile leaves other
            // renderers on the original material alone. The new colour's saturation becomes the
            // baseline that the fades return to.
            Material newMat = new Material(meshTransform.renderer.sharedMaterial);
            newMat.color = value;
            
            meshTransform.renderer.sharedMaterial = newMat;

            hsbColor = HSBColor.FromColor(newMat.color);

            initSaturation = hsbColor.s;
        }
    }

   
    public void SetSaturation(bool up) {

        // Tiles with a magnetic union never fade.
        if (magneticUnion != null) return;

            if (up) {
                // The flag starts one fade per change of direction. A running fade stops itself
                // once the flag no longer matches its direction.
                if (!isColorSaturationIsUp) {
                    isColorSaturationIsUp = true;
                    StartCoroutine(SetSaturationCo(true));
                }

            } else {
                if (isColorSaturationIsUp) {
                    isColorSaturationIsUp = false;
                    StartCoroutine(SetSaturationCo(false));
                }
            }
    }


   
    IEnumerator SetSaturationCo(bool up) {

        HSBColor hsbColorFinal = hsbColor;
        if (up) {
            // A rising fade ends at once when the saturation is already at the baseline.
            if (initSaturation == hsbColor.s) {
                yield break;
            }
            hsbColorFinal.s = initSaturation;
        } else {
            // The lowered target is 0.25 below the baseline.
            hsbColorFinal.s = initSaturation-0.25f; //НЕ ХОЧУ ЧТОБЫ ИНФА БЫЛА СОВСЕМ ПРОЗРАЧНОЙ
        }

        float alphaVal = 0;

        float duration = 1f;

        float startTime = Time.time;

        while (alphaVal<1) {

            yield return new WaitForEndOfFrame();
            if (up!= isColorSaturationIsUp) {
                yield break;
            }
            // Example: 0.4 s after the start alphaVal is 0.4. It is capped at 1, and the loop ends
            // after writing the final colour.
            alphaVal = (Time.time - startTime) / duration; // this will change the balance of the lerp over time
            alphaVal = alphaVal > 1 ? 1 : alphaVal;
            
            // Each step lerps from the colour reached on the previous step, not from the starting
            // colour, so the change slows as it nears the target.
            HSBColor hsbColorCurrent = HSBColor.Lerp(hsbColor, hsbColorFinal, alphaVal);

            Color colorCurrent = HSBColor.ToColor(hsbColorCurrent);

            // The renderer's own copy is made once and then reused, not a new material a frame.
            Material mat = meshTransform.renderer.material;

            mat.color = colorCurrent;

            meshTransform.renderer.sharedMaterial = mat;

            hsbColor = hsbColorCurrent;

        }

    }

    #endregion

    #region magnets

    MagneticUnion magneticUnionCached;

    public MagneticUnion magneticUnion {
        get {
            
            if (magneticUnionCached == null) {
                magneticUnionCached = GetComponent<MagneticUnion>();
            }

            return magneticUnionCached;
        }
    }

    Magnetic magneticCached;

    public Magnetic magnetic {
        get {

            if (magneticCached == null) {
                magneticCached = GetComponent<Magnetic>();
            }

            return magneticCached;
        }
    }

    #endregion

    #region spring

    Spring springCached;

    public Spring spring {
        get {

            if (springCached == null) {
                springCached = GetComponent<Spring>();
            }

            return springCached;
        }
    }

    #endregion

    #region triangle

    Triangle triangleCached;

    public Triangle triangle {
        get {

            if (triangleCached == null) {
                triangleCached = GetComponent<Triangle>();
            }

            return triangleCached;
        }
    }

    #endregion

    #region poolObject

    Stool.PoolObject poolObjectCached;
    public Stool.PoolObject poolObject {
        get {

            if (poolObjectCached == null) {
                poolObjectCached = GetComponent<Stool.PoolObject>();
            }

            return poolObjectCached;
        }
    }

    #endregion

    #region JUST

    public void SetInitialPosition() {

    }

    public void ResetToInitialPosition() {

        Vector3 position;
        if (aligningPoint == null) {
            position = initPosition;
        } else {
            // With an aligning point, that point's offset in tile-local space is subtracted, so
            // the point rather than the pivot lands on initPosition.
            position = initPosition - transform.InverseTransformPoint(aligningPoint.position);
        }

        transform.localPosition = position;
        transform.localRotation = initRotation;

    }

    public void Uninstall() {

        if (!isInstalled)
            return;
        isInstalled = false;
        foreach (var mec in mechanics) {
            mec.Uninstall();
        }

        // Velocity is written only on non-kinematic bodies.
        if (!rigidbody.isKinematic) {
            rigidbody.velocity = Vector3.zero;
        }

        dragable.IsVulnerableForTouch = true;

    }

    /// <summary>
    /// Mechanics are reinstalled after the reset, and the tile is marked installed again.
    /// </summary>
    public void ResetAndPlay() {

        Uninstall();
        ResetToInitialPosition();

        // The mechanics are installed directly, and the flag is then set by hand.
        foreach (var mec in mechanics) {
            mec.Install();
        }
        isInstalled = true;
    }

    #endregion
}
