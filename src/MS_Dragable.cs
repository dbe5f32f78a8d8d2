/*
 * Turns touch gestures into a drag target for a tile and derives movement limits from neighbouring
 * solid meshes. MS_Dragable subscribes to pan, press and release gestures in OnEnable and adds
 * world-space pan deltas to targetPosition while isDragging is set. UpdateConstraints walks the
 * colliders reported by the trigger and, for each distinct MS_Solid, builds one MS_Constraint per
 * vertex of this object's own mesh. Each constraint stores world axes and coordinates taken from
 * the nearest edge of the neighbour, and GetNonIntersectingPosition clamps a proposed position to
 * them. When not dragging, FixedUpdate snaps the tile to the grid.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using TouchScript.Gestures;
using TouchScript.Gestures.Simple;

/// <summary>
/// Holds one recipient vertex matched to its nearest point on a giver mesh, plus the axis limits
/// that point imposes; directions and values are parallel lists filled together in the constructor.
/// </summary>
public struct MS_Constraint {
    /// <summary>
    /// One coordinate per entry in directions, at the same index; GetPointValue fills it from the
    /// giver point.
    /// </summary>
    List<float> values;

    /// <summary>
    /// Finds the point on the giver mesh nearest to the recipient vertex, then uses that point's
    /// triangle and nearest edge to decide which sides are blocked. The point must be given in the
    /// giver's local space, because the mesh vertices are compared in that space.
    /// </summary>
    public MS_Constraint(Vector3 targetPointGlobal, Vector3 targetPointLocalToGiver, MS_Dragable recipient, MS_Solid giver) : this() {
        this.recipient = recipient;

        this.giver = giver;
		
		directions = new List<World.Direction>();
        values = new List<float>();

        int[] triangleVerticesLocal;
        bool nearestPointFlag;

        Vector3 giverVertexLocal = HMesh.NearestPointOnMesh(targetPointLocalToGiver, giver.mesh, out triangleVerticesLocal, out nearestPointFlag);
        // A nearest point lying exactly on a giver vertex has no single edge, so the constraint is
        // left degenerate: one None direction and no values. That count mismatch makes
        // GetNonIntersectingPosition return its input unchanged, and position stays at its default
        // zero.
        if (HMesh.isPointIsOnVertex(giverVertexLocal, giver.mesh.vertices)) {
            this.points = new MS_TwoPoints(Vector3.zero, Vector3.zero);
            directions.Add(World.Direction.None);
            return;
        }

        Vector3[] points = new Vector3[3];
        for (int i = 0; i < 3; i++) {
            points[i] = giver.mesh.vertices[triangleVerticesLocal[i]];
        }

        // Returns the two endpoints of the triangle edge closest to the found point, still in the
        // giver's local space, which is why the comparisons against raw mesh vertices below work.
        Vector3[] nearestEdge = HMesh.GetNearestEdgeToAPoint(giverVertexLocal, points[0], points[1], points[2]);

        Vector3 giverVertexGlobal = giver.meshTransform.TransformPoint(giverVertexLocal);
        this.points = new MS_TwoPoints(targetPointGlobal, giverVertexGlobal);
        this.position = this.points.a;

        Vector3 edge1 = giver.meshTransform.TransformPoint(nearestEdge[0]);
        Vector3 edge2 = giver.meshTransform.TransformPoint(nearestEdge[1]);
        Vector3 edgeVector = Vector3.Normalize(edge1 - edge2);
        float angle = Mathf.Round(Vector3.Angle(edgeVector, Vector3.right));

        // The triangle vertex that is not on the nearest edge; it completes the triangle used to
        // find the centroid.
        Vector3 meshAngleVertex = Vector3.zero;
        foreach (int triangleIndex in triangleVerticesLocal) {
            Vector3 vertex = giver.mesh.vertices[triangleIndex];
            if (vertex != nearestEdge[0] && vertex != nearestEdge[1]) {
                meshAngleVertex = giver.meshTransform.TransformPoint(vertex);
            }
        }

        Vector3 center = (edge1 + edge2 + meshAngleVertex) / 3f;
        Vector3 triangleSide = Vector3.Lerp(edge1, edge2, 0.5f);
        // Points from the triangle's centroid to the midpoint of the nearest edge, so its sign
        // shows on which side of the triangle that edge lies.
        Vector3 drawAround = triangleSide - center;

        // Exact comparisons, so only edges lying perfectly on the x axis or z axis reach the first
        // two branches. Diagonal edges in the xz plane go to the last two and get two directions.
        // An edge with x and z both zero, such as a vertical one, matches none and adds nothing,
        // which gives an empty constraint.
        if (edgeVector == Vector3.left || edgeVector == Vector3.right) {
            if (drawAround.z > 0) {
                directions.Add(World.Direction.Back);
            }
            else {
                directions.Add(World.Direction.Front);
            }
        }
        else
        if (edgeVector == Vector3.forward || edgeVector == Vector3.back) {
            if (drawAround.x > 0) {
                directions.Add(World.Direction.Left);
            }
            else {
                directions.Add(World.Direction.Right);
            }
        }
        else
        if (edgeVector.x < 0 && edgeVector.z < 0 || (edgeVector.x > 0 && edgeVector.z > 0)) {
            if (drawAround.x > 0) {
                directions.Add(World.Direction.Left);
                directions.Add(World.Direction.Front);
            }
            else {
                directions.Add(World.Direction.Right);
                directions.Add(World.Direction.Back);
            }
        }
        else
        if (edgeVector.x < 0 && edgeVector.z > 0 || (edgeVector.x > 0 && edgeVector.z < 0)) {
            if (drawAround.x > 0) {
                directions.Add(World.Direction.Left);
                directions.Add(World.Direction.Back);
            }
            else {
                directions.Add(World.Direction.Right);
                directions.Add(World.Direction.Front);
            }
        }

        // Records the giver point's coordinate on the axis of each direction. For example, a Left
        // direction with the giver point at x 2.0 stores 2.0.
        for (int i = 0; i < directions.Count; i++) {
            values.Add(GetPointValue(this.points.b, directions[i]));
        }
    }

    public MS_TwoPoints points { get; private set; }
    public List<World.Direction> directions { get; private set; }
    public Vector3 position { get; private set; }
    public MS_Dragable recipient { get; private set; }
    public MS_Solid giver { get; private set; }

    public float distance {
        get {
            return points.distance;
        }
    }
    /// <summary>
    /// Constant false in the shown code; nothing here computes an overlap.
    /// </summary>
    public bool isOverlaping {
        get {
            return false;
        }
    }

    /// <summary>
    /// Left and Right read x, while Front and Back read z; any other direction yields 0.
    /// </summary>
    private float GetPointValue(Vector3 point, World.Direction direction) {
        float value = 0;
        switch (direction) {
            // Consider x
            case World.Direction.Left:
                value = point.x;
                break;
            // Consider z
            case World.Direction.Front:
                value = point.z;
                break;
            // Consider x
            case World.Direction.Right:
                value = point.x;
                break;
            // Consider z
            case World.Direction.Back:
                value = point.z;
                break;
        }
        return value;
    }

    /// <summary>
    /// Clamps each axis named by a direction. Left keeps x at or above the value and Right keeps it
    /// at or below. Back keeps z at or above and Front keeps it at or below. For example, Left with
    /// value 2 turns x 1.5 into 2. Every test reads the unclamped input, so two limits on one axis
    /// are applied in list order.
    /// </summary>
    public Vector3 GetNonIntersectingPosition(Vector3 position) {
        if (directions.Count != values.Count) {
            return position;
        }

        Vector3 result = position;

        for (int i = 0; i < directions.Count; i++) {
            World.Direction direction = directions[i];
            float value = values[i];
            switch (direction) {
                case World.Direction.Left:
                    if (position.x < value) {
                        result.x = value;
                    }
                    break;
                case World.Direction.Front:
                    if (position.z > value) {
                        result.z = value;
                    }
                    break;
                case World.Direction.Right:
                    if (position.x > value) {
                        result.x = value;
                    }
                    break;
                case World.Direction.Back:
                    if (position.z < value) {
                        result.z = value;
                    }
                    break;
            }
        }

        return result;
    }
    public bool IsConstrained(World.Direction direction) {
        return directions.FindIndex(
            (World.Direction d) => {
                return d == direction;
            }
        ) != -1;
    }
}
/// <summary>
/// Drag and constraint state of one tile, driven by TouchScript gestures and registered with
/// MS_MovementManager through isActive.
/// </summary>
public class MS_Dragable : MonoBehaviour {
    private Transform triggerTransform;
    [SerializeField]
    private bool _isDragging;
    private bool _isUnmovable;
    public PanGesture panGesture;
    public PressGesture pressGesture;
    public ReleaseGesture releaseGesture;
    public LegacyDragable legacyDragable;
    private Tile tile;
    public BasicTrigger trigger;
    public MS_MeshSlicer meshSlicer;
    public LayerMask triggerIgnoringMask;
    public Vector3 targetPosition;
    public Vector3 lastTargetPosition;
    public List<MS_Constraint> constraints { get; private set; }
    private List<MS_Solid> checkedObjectsForConstraints = new List<MS_Solid>();
    public List<World.Direction> activeConstraintDirections = new List<World.Direction>();
    public int constraintTextureWidth = 128;
    public int constraintTextureHeight = 128;
    public MS_Solid solid;
    private Texture arrowLeftTexture;
    private Texture arrowTopTexture;
    private Texture arrowRightTexture;
    private Texture arrowBottomTexture;

    /// <summary>
    /// Loads the four arrow textures by their Resources path; a path that does not resolve leaves
    /// the field null.
    /// </summary>
    void Start () {
        arrowLeftTexture = Resources.Load<Texture>("Editor/arrow-left");
        arrowTopTexture = Resources.Load<Texture>("Editor/arrow-top");
        arrowRightTexture = Resources.Load<Texture>("Editor/arrow-right");
        arrowBottomTexture = Resources.Load<Texture>("Editor/arrow-bottom");
    }
    private bool _isActive = true;

    public bool isRotating = false;

    private bool isVulnerableForTouch = true;

    private bool isInitialized;

    #region Initializing
    /// <summary>
    /// Runs only once. In legacy mode it attaches or reuses a LegacyDragable. Otherwise it ensures
    /// an MS_Solid exists and feeds it the given mesh filter. In both modes the trigger object is
    /// switched off.
    /// </summary>
    public void Initialize(Transform meshTransform) {
        if (isInitialized) {
            return;
        }
        isInitialized = true;
        tile = GetComponent<Tile>();
        if (MS_MovementManager.Instance.legacyIsOn) {
            // Reuses an existing LegacyDragable and adds one only when none is attached.
            this.legacyDragable = GetComponent<LegacyDragable>() == null ? gameObject.AddComponent<LegacyDragable>() : GetComponent<LegacyDragable>();
            if (trigger != null) {
                trigger.gameObject.SetActive(false);
            }
        }
        else {

            this.solid = GetComponent<MS_Solid>();
            if (solid == null) {
                solid = gameObject.AddComponent<MS_Solid>();
            }
            if (meshTransform != null && meshTransform.GetComponent<MeshFilter>() != null) {
                solid.Initialize(meshTransform.GetComponent<MeshFilter>());
            }

            if (trigger != null) {
                trigger.gameObject.SetActive(false);
                // Only the non-legacy path gives the trigger the ignoring layer mask.
                trigger.cullingMask = triggerIgnoringMask;
            }
        }
    }
    #endregion

    #region Events
    /// <summary>
    /// Creates any missing gesture before subscribing, so the handlers below always attach to a
    /// component. The target positions are reset so a new drag starts from where the object
    /// currently is.
    /// </summary>
    void OnEnable() {
        if (panGesture == null) {
            panGesture = GetComponent<PanGesture>();
        }
        if (panGesture == null) {
            panGesture = gameObject.AddComponent<PanGesture>();
            panGesture.MovementThreshold = 0.01f;
        }
        if (pressGesture == null) {
            pressGesture = gameObject.AddComponent<PressGesture>();
        }
        if (releaseGesture == null) {
            releaseGesture = gameObject.AddComponent<ReleaseGesture>();
        }
        panGesture.StateChanged += OnPanHandler;
        pressGesture.Pressed += OnPressHandler;
        releaseGesture.Released += OnReleaseHandler;

        lastTargetPosition = targetPosition = transform.position;
    }
    /// <summary>
    /// Removes exactly the handlers added in OnEnable, so a disable followed by an enable does not
    /// register them twice.
    /// </summary>
    void OnDisable() {
        panGesture.StateChanged -= OnPanHandler;
        pressGesture.Pressed -= OnPressHandler;
        releaseGesture.Released -= OnReleaseHandler;
    }
    #endregion

    #region UpdateConstraints
    void OnGUI() {
    }
    void OnDrawGizmosSelected() {
        #region paint target position
        if (isDragging) {
            Gizmos.color = Color.red;
            Gizmos.DrawSphere(targetPosition, 0.1f);
        }
        #endregion
    }


    #endregion
    #region FixedUpdate
    void FixedUpdate() {
        // Snapping runs only while nothing is dragging the tile, so the grid does not pull against
        // the finger.
        if (MS_Grid.Instance != null && tile != null && MS_Grid.Instance.isAligning && isActive && !isDragging) {
            MS_Grid.AlignTileToGrid(tile);
        }
    }
    #endregion
    #region Update
    // We need to find objects, colliders etc. that know that this level
    // is placed near and calculate all constraints
    public void UpdateConstraints() {
        // Rebuilds the list from scratch each call. It is created on first use, so the constraints
        // property stays null until this method has run once.
        if (constraints == null) {
            constraints = new List<MS_Constraint>();
        }
        else {
            constraints.Clear();
        }
        activeConstraintDirections.Clear();
        checkedObjectsForConstraints.Clear();
        foreach (Collider colliderInTrigger in trigger.colliders) {

            var goInTrigger = colliderInTrigger.gameObject;
            MS_Solid solid = goInTrigger.GetComponent<MS_Solid>();

            // Colliders may sit on a child, so the solid is also looked up on the parent, if any.
            if (solid == null && goInTrigger.transform.parent != null) {
                solid = goInTrigger.transform.parent.GetComponent<MS_Solid>();
            }
            // A solid is handled once even when several of its colliders are inside the trigger.
            if (solid != null && checkedObjectsForConstraints.FindIndex((MS_Solid s) => s == solid) == -1) {
                CheckForConstraintsWith(solid);
                checkedObjectsForConstraints.Add(solid);
            }
        }
    }
    /// <summary>
    /// Uses this object's own mesh and pairs each of its vertices, in world space, with the giver.
    /// A 24-vertex mesh next to two solids yields 48 constraints.
    /// </summary>
    private void CheckForConstraintsWith(MS_Solid giverSolid) {
        Mesh mesh = solid.mesh;
        Vector3[] vertices = mesh.vertices;

        for (int i = 0; i < mesh.vertexCount; i++) {
            Vector3 vertex = solid.meshTransform.TransformPoint(vertices[i]);
            // Marks each tested vertex with a short red line in the Scene view for 0.05 seconds.
            Debug.DrawLine(vertex, vertex + Vector3.up, Color.red, 0.05f);

            // MS_Constraint needs the vertex both in world space and in the giver's local space.
            Vector3 vertexLocalToGiver = giverSolid.meshTransform.InverseTransformPoint(vertex);
            var constraint = new MS_Constraint(vertex, vertexLocalToGiver, this, giverSolid);
            constraints.Add(constraint);
        }
    }
    #endregion

	#region Dragging
	public bool isDragging {
		get {
			return _isDragging;
		}
		// Every change of drag state zeroes targetPosition, so callers that need a real target
		// must assign it after setting the flag.
		set {
			if(_isDragging != value){
				targetPosition = Vector3.zero;
				_isDragging = value;
			}
		}
	}
    void OnPanHandler(object sender, GestureStateChangeEventArgs e) {
        SimpleGesture gesture = sender as SimpleGesture;

        Vector3 delta;

        // If the pan begins without a prior press, setting isDragging here zeroes the target
        // first, so the first delta is added to zero rather than to the object's position.
        switch (e.State) {
            case Gesture.GestureState.Began:
            case Gesture.GestureState.Changed:
                isDragging = true;
                // The cast assumes the sender is a SimplePanGesture; any other sender type throws
                // here.
                delta = ((SimplePanGesture)gesture).WorldDeltaPosition;
                if (delta != Vector3.zero) {
                    targetPosition += delta;
                }
                break;
            case Gesture.GestureState.Ended:
                isDragging = false;
                break;

        }
    }
    /// <summary>
    /// The target must be set after isDragging. The setter zeroes it on a change, so the reverse
    /// order would leave the target at the origin.
    /// </summary>
    void OnPressHandler(object sender, EventArgs e) {
        isDragging = true;
        targetPosition = transform.position;
    }
    void OnReleaseHandler(object sender, EventArgs e) {
        isDragging = false;
    }
	#endregion
    #region isActive
    public bool isActive {
        get {
            return _isActive;
        }
        // Keeps the component's enabled flag and the manager's dragables list in step. A dragable
        // is added only if it is not already listed, and is removed when deactivated.
        set {
            if (value == _isActive) {
                return;
            }
            _isActive = value;
            this.enabled = _isActive;
            var dragables = MS_MovementManager.Instance.dragables;
            if (_isActive && dragables.FindIndex((MS_Dragable d) => d == this) == -1) {
                dragables.Add(this);
            }
            else
            if (_isActive == false) {
                dragables.Remove(this);
            }
        }
    }
    #endregion

    #region isVulnerableForTouch
    /// <summary>
    /// Reads false for an inactive dragable, whatever the stored flag. The setter switches all
    /// three gestures on or off together.
    /// </summary>
    public bool IsVulnerableForTouch {
        get {
            if (!isActive) {
                return false;
            }

            return isVulnerableForTouch;
        }
        set {
            isVulnerableForTouch = value;

            if (panGesture != null) {
                panGesture.enabled = isVulnerableForTouch;
            }
            if (pressGesture != null) {
                pressGesture.enabled = isVulnerableForTouch;
            }
            if (releaseGesture != null) {
                releaseGesture.enabled = isVulnerableForTouch;
            }

        }
    }
    #endregion
    #region isUnmovable
    public bool isUnmovable {
        get {
            return _isUnmovable;
        }
        // Switches the Rigidbody between kinematic and physics-driven; this requires a Rigidbody
        // on the same object.
        set {
            if (value == _isUnmovable) {
                return;
            }
            _isUnmovable = value;

            if (_isUnmovable) {
                GetComponent<Rigidbody>().isKinematic = true;
            }
            else {
                GetComponent<Rigidbody>().isKinematic = false;
            }


        }
    }
    #endregion


    /// <summary>
    /// Forwards only to the legacy component and does nothing when there is none.
    /// </summary>
    public void SetNewConstraints() {
        if (legacyDragable != null) legacyDragable.SetNewConstraints();
    }
}
