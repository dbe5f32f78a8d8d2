/*
 * Builds, shows and tears down one puzzle level from its LevelData, spawning doors, blocks and
 * tiles from pools and returning them to the pools in Deconstruct. The Status field drives the
 * lifecycle. Initialize creates the empty layer structure, selection collider and tap gesture.
 * ShowAsLocked turns Unconstructed into Locked, Construct turns Unconstructed into Inactive, and
 * Deconstruct returns the level to Unconstructed. Active is never set in this class. Update does
 * nothing until the level is constructed; when the door of the Active level is free, it starts
 * UnlockDoor. While Active, progress is saved every five seconds to Shapist.progression and
 * tilesProgress, which the next Construct reads back by index to restore tile poses.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using TouchScript.Gestures;
using Stool;

public class Level : MonoBehaviour {

    /// <summary>
    /// Construct sets this to the top layer's right-top block position, in level-local space.
    /// </summary>
    protected Vector3 localMenuPosition = Vector3.zero;
    public bool isDeconstractingWhenNotInViewAndMenuIsOpen = true;

    /// <summary>
    /// Makes Initialize run only once per instance.
    /// </summary>
    protected bool isInitialized = false;

    /// <summary>
    /// True while an UnlockDoor coroutine is pending, so Update does not start a second one. The
    /// coroutine clears it when it ends, and Deconstruct and Reset clear it too.
    /// </summary>
    protected bool isWaitingForNewLevel = false;
    /// <summary>
    /// Set when the door stops being free during the unlock wait. UnlockDoor then leaves the door
    /// locked.
    /// </summary>
    protected bool freeHoleWasInterrupted = false;

    /// <summary>
    /// True once CreateEmptyStructure has built layers, collider and gesture. Clear resets it, so
    /// the next Construct or Initialize rebuilds the structure.
    /// </summary>
    protected bool hasEmptyStructure = false;
    /// <summary>
    /// Zero until Initialize runs, so camera positions read before that sit at the level's own
    /// height.
    /// </summary>
    protected float cameraHeight = 0;

    /// <summary>
    /// Backing field for levelData. While it is null, the property loads it on the next read.
    /// </summary>
    protected LevelData _levelData;

    [SerializeField] protected Gesture tapGesture;

    /// <summary>
    /// Spawned only for TwoByTwo doors and despawned in Deconstruct.
    /// </summary>
    protected GameObject levelDot;

    /// <summary>
    /// Unconstructed means nothing is spawned. Locked shows only the locked block. Inactive and
    /// Active both have tiles, but only Active tiles are live.
    /// </summary>
    public enum Status {
        Unconstructed,
        Locked,
        Inactive,
        Active
    }

    /// <summary>
    /// Set only on the first level after the trial's last level, when the full game is not bought.
    /// </summary>
    public BuyButton buyButton;

    /// <summary>
    /// Vector3.zero means not yet computed. A level whose true centre is the local origin is
    /// recomputed on every read.
    /// </summary>
    Vector3 localCenterCached = Vector3.zero;


    /// <summary>
    /// Pooled block shown while Locked. ConstructAsUnlockingCo or Deconstruct despawns it.
    /// </summary>
    Transform lockedLevelBlock;

    public Status status;
    public int index;
    public Door door;
    public ResetButton resetButton;
    public MenuButton menuButton;
    /// <summary>
    /// Every tile across all layers. Update prunes destroyed entries each frame.
    /// </summary>
    public List<Tile> tiles;
    /// <summary>
    /// Snapshot of tiles taken at the end of Construct. SaveProgress walks it so the saved order
    /// matches construction order.
    /// </summary>
    public List<Tile> tilesInitial;
    public LayerManager layerManager;
    /// <summary>
    /// Construct looks layers up by LayerData.index, so a layer's position in this list must equal
    /// that index.
    /// </summary>
    public List<Layer> layers;

    /// <summary>
    /// Trigger box that receives taps for choosing the level from the menu. It is enabled only
    /// while the level is selectable.
    /// </summary>
    public BoxCollider selectArea;

    public Whoosh doorwayWhoosh;

    public bool isFlippedDown = false;

    public Chapter chapter;
    
    // Update is called once per frame
    void Update() {

        // Nothing is spawned yet, so there are no tiles or door to update.
        if (status == Status.Unconstructed)
            return;

        // Unity's overloaded == makes destroyed tiles compare equal to null, so this drops them
        // before they are used below.
        tiles.RemoveAll(t => t == null);

        // Only the Active level's tiles are live; tiles of every other state are marked dummy.
        bool isDummy = status != Status.Active;
        foreach (var t in tiles) {
            t.isDummy = isDummy;
        }

        // Locked has no case and does nothing here.
        switch (status) {
            case Status.Inactive:
                SetFree(false);
                break;
            case Status.Active:
                // When the door is free, tiles are set not free and one unlock wait is started.
                if (door.isFree) {
                    SetFree(false);

                    if (!isWaitingForNewLevel) {
                        isWaitingForNewLevel = true;
                        StartCoroutine(UnlockDoor());
                    }
                } else {
                    
                    // When the door is not free, tiles are set free again. If an unlock wait is
                    // pending, it is marked so that it ends without unlocking.
                    SetFree(true);

                    if (isWaitingForNewLevel) {
                        freeHoleWasInterrupted = true;
                    }
                }
                break;
        }

    }

    /// <summary>
    /// Last value passed to SetFree, so SetFree reacts only to changes.
    /// </summary>
    protected bool isFree = false;

    void OnApplicationQuit() {
    }

    void OnDrawGizmos() {
        Gizmos.color = Color.green;
        // Draws a half-unit cube at the cached centre, in the Scene view only.
        Gizmos.DrawCube(centerPosition, new Vector3(0.5f, 0.5f, 0.5f));
    }

    void FixedUpdate() {
        if (status != Status.Active)
            return;
    }
    
    /// <summary>
    /// Releases every spring, waits door.unlockTime, plus one second if any tile has a spring, then
    /// unlocks the door only if it is still free and was never interrupted. Example: unlockTime 2
    /// with one spring gives a 3 second wait.
    /// </summary>
    IEnumerator UnlockDoor() {

        bool levelHasSprings = false;
        foreach (var tile in tiles) {
            var spring = tile.spring;
            if (spring != null) {
                spring.Locked = false;
                spring.isCompressed = false;
                levelHasSprings = true;
            }
        }

        var unlockTime = door.unlockTime;

        if (levelHasSprings) unlockTime += 1;

        yield return new WaitForSeconds(unlockTime);

        // The result is -1 when no tile is selected.
        int selectedTileIndex = tiles.FindIndex(t => t.isSelected == true);

        if (door.isFree && !freeHoleWasInterrupted) {
            // Reduces to: there are no springs, or no tile is selected.
            if (!levelHasSprings || levelHasSprings && selectedTileIndex == -1) {
                door.Locked = false;
            }
        }

        // Clearing both flags lets the next free state start a fresh wait.
        isWaitingForNewLevel = false;
        freeHoleWasInterrupted = false;
        
    }
    
    IEnumerator SaveProgressPeriodicallyCo(float periodTimeSec) {
        yield return new WaitForSeconds(periodTimeSec);

        if (status != Status.Unconstructed || status == Status.Locked) yield return 0;

        // Loops until the coroutine stops, which Unity does when Deconstruct deactivates the
        // GameObject. It saves only while the level is Active and has tiles.
        while (true) {
            if (status == Status.Active && tiles != null && tiles.Count > 0) {
                SaveProgress();
            }

            yield return new WaitForSeconds(periodTimeSec);
        }
    }

    /// <summary>
    /// Waits the given seconds, then calls Deconstruct.
    /// </summary>
    protected IEnumerator DeconstructInSecCo(float time) {
        yield return new WaitForSeconds(time);
        this.Deconstruct();
    }

    protected void OnTapHandler(object sender, GestureStateChangeEventArgs e) {

        // Acts only on a recognized tap, while the game is running, the select area is enabled and
        // the menu is open.
        if (e.State == Gesture.GestureState.Recognized) {
            if (Shapist.status != Shapist.Status.Running || !selectArea.enabled || Shapist.menu.status != Menu.Status.Open)
                return;

            Shapist.menu.ChooseLevel(this);

        }
    }

    
    /// <summary>
    /// Runs once. It sets up the perspective switcher, derives the camera height, builds the empty
    /// structure if it is missing, and hides the level until ShowAsLocked or Construct shows it
    /// again.
    /// </summary>
    public virtual void Initialize() {
        if (isInitialized) {
            return;
        }

        isDeconstractingWhenNotInViewAndMenuIsOpen = true;
        Shapist.cameraController.perspectiveSwitcher.Initialize();
        // Camera height scales with the orthographic size. Example: a size of 5 gives about 14.19.
        cameraHeight = 2.8387f * Shapist.cameraController.perspectiveSwitcher.orthographicSize;
        isInitialized = true;

        
        if (!hasEmptyStructure) {
            CreateEmptyStructure();
        }

        // Assigning the property to itself forces the lazy load through the getter.
        this.levelData = levelData;

        this.gameObject.SetActive(false);

    }

    

    /// <summary>
    /// Takes the extreme blocks of the top layer from the data, finds their midpoint, and adds half
    /// a block in x and z to reach the block centre. Example: lb (0,4,0) and rt (4,4,6) give
    /// (2,4,3) + (0.5,0,0.5) = (2.5,4,3.5).
    /// </summary>
    public virtual Vector3 centerLocalPosition {
        get {
            if (localCenterCached == Vector3.zero) {
                int topLayerIndex = levelData.layers.Count - 1;
                Vector3 rt = this.GetRightTopBlockLocalPosition(topLayerIndex);
                Vector3 lb = this.GetLeftBottomLocalPosition(topLayerIndex);
                localCenterCached = lb + (rt - lb) * 0.5f + new Vector3(0.5f, 0f, 0.5f);
            }
            return localCenterCached;
        }
    }

    public Vector3 centerPosition {
        get {
            // Reads the cached value without filling it. CreateEmptyStructure reads
            // centerLocalPosition first, so the cache is filled after Initialize.
            return transform.TransformPoint(localCenterCached);
        }
        set {
            // Moves the level so that its centre lands on value. The local centre is used as a
            // world offset, which matches TransformPoint only while the level is unrotated and
            // unscaled.
            transform.position = value - centerLocalPosition;
        }
    }

    public virtual Vector3 cameraCenterLocalPosition {
        get {
            // Centre in x and z, raised to cameraHeight.
            return new Vector3(centerLocalPosition.x, cameraHeight, centerLocalPosition.z);
        }
    }

    public Vector3 cameraCenterPosition {
        get {
            return transform.TransformPoint(cameraCenterLocalPosition);
        }
    }
    
    public Vector3 cameraDoorwayPosition {
        get {
            // Point cameraHeight above the doorway centre.
            return doorwayCenterPosition + (Vector3.up * cameraHeight);
        }
    }
    


    public virtual Vector3 doorwayCenterPosition {
        get {
            // The position and rotation come from the data, but doorType is read from the spawned
            // door, so Construct must have run before this getter is read.
            Vector3 doorPosition = levelData.door.transform.position;
            Vector3 center = transform.position + doorPosition;
            Quaternion rotation = levelData.door.transform.rotation;
            // A TwoByThree door's doorway sits 1.5 units along its local z; other door types sit 1
            // unit along it. Both are 1 unit along x after the door's rotation is applied.
            var offset = door.doorType == Door.DoorType.TwoByThree ? 1.5f : 1f;
            Vector3 doorwayPosition = center + (rotation * new Vector3(1f, 0f, offset));
            // Keeps the doorway's x and z at the level centre's height.
            return new Vector3(doorwayPosition.x, centerPosition.y, doorwayPosition.z);
        }
        set {
            // Shifts the level by the difference between the target and the current doorway point.
            transform.position = value + (transform.position - doorwayCenterPosition);
        }
    }



    /// <summary>
    /// Acts only on change. On becoming not free, tiles ignore touch for half a second, but only if
    /// no tile has a spring.
    /// </summary>
    public void SetFree(bool value) {
        if (value == isFree)
            return;

        isFree = value;
        

        if (!value) {
            // By Unity's null rule destroyed springs count as absent. Touch is suspended only when
            // no tile has a spring.
            var noSprings = tiles.FindIndex(t => t.spring != null) == -1;
            if (noSprings) {
                MakeTilesUnaffectedByTouchForSec(0.5f);
                
            }
                
        }
    }

    /// <summary>
    /// Stops any drag and disables touch on every tile, then re-enables touch after the wait on the
    /// tiles listed at that moment.
    /// </summary>
    IEnumerator MakeTilesUnaffectedByTouchForSecCo(float seconds) {
        foreach (var t in tiles) {
            t.dragable.isDragging = false;
            t.dragable.IsVulnerableForTouch = false;
        }
            
        yield return new WaitForSeconds(seconds);

        foreach (var t in tiles) {
            t.dragable.IsVulnerableForTouch = true;
        }
            
    }

    public void MakeTilesUnaffectedByTouchForSec(float seconds) {
        StartCoroutine(MakeTilesUnaffectedByTouchForSecCo(seconds));
    }

    /// <summary>
    /// Loads the data by the GameObject's name, falls back to "default", and caches the result
    /// until Clear or the setter replaces it.
    /// </summary>
    public LevelData levelData {
        get {
            if (_levelData == null) {
                _levelData = LevelSerializer.LoadData(this.name);
                if (_levelData == null) {
                    _levelData = LevelSerializer.LoadData("default");
                }
            }
            
            return _levelData;
        }
        protected set {
            _levelData = value;
        }
    }

    //Clear the level for cleaning it before serialized back
    public void Clear() {
        // Only drops references and makes new lists. Nothing is despawned or destroyed here.
        _levelData = null;
        door = null;
        layerManager = null;
        tiles = new List<Tile>();
        layers = new List<Layer>();
        hasEmptyStructure = false;
    }
    
    /// <summary>
    /// An empty progression name gives false and a matching name gives true. Otherwise the levels'
    /// order in levelManager.levels decides. Example: with levels A, B, C and C latest, A gives
    /// index 0 &lt; 2, so true. If the latest name is not found, latestIndex is -1 and the result
    /// is false.
    /// </summary>
    public bool hasBeenPlayedBefore {
        get {
            var latestUnlockedLevelName = Shapist.progression.latestUnlockedLevelName;
            if (latestUnlockedLevelName == string.Empty)
                return false;
            if (latestUnlockedLevelName == this.name)
                return true;

            var levels = Shapist.levelManager.levels;

            var index = levels.IndexOf(levels.Find(l => l == this));
            var latestIndex = levels.IndexOf(levels.Find(l => l.name == latestUnlockedLevelName));

            if (index < latestIndex)
                return true;


            return false;
        }
    }


    /// <summary>
    /// Clear runs first so the rebuild starts from freshly loaded data. It builds a LayerManager
    /// child, one Layer per LayerData with its baked mesh, and then the selection collider and tap
    /// gesture.
    /// </summary>
    public void CreateEmptyStructure() {
        Clear();

        //layers
        var layerManager = HComponent.Create<LayerManager>("layers");
        layerManager.transform.parent = this.transform;
        layerManager.transform.localPosition = Vector3.zero;

        
        layerManager.Initialize();

        foreach (LayerData layerData in levelData.layers) {
            //Layer
            var layer = HComponent.Create<Layer>("layer" + layerData.index);
            layer.index = layerData.index;
            layer.transform.parent = layerManager.transform;
            // One unit per layer, so layer 3 sits at y = 3.
            int tempLyaerHeight = 1;
            float height = layer.index * tempLyaerHeight;
            layer.transform.localPosition = new Vector3(0f, height, 0f);
            layer.Initialize();

            // Only non-empty layers outside LevelEditor load a baked mesh. Example path for level
            // "x", layer 2: Levels/Models/level-x-layer-2.
            if (layerData.blocks.Count > 0 && !(this is LevelEditor)) {
                var path = "Levels/Models/level-" + levelData.name + "-layer-" + layerData.index;
                layer.sharedMesh = Resources.Load(path) as Mesh;

                // A pooled block of the layer's first basic or solid type supplies the material
                // for the merged mesh. If the layer has neither type, there is no material.
                var block = layerData.blocks.Find(b => b.type == 0 || b.type == 1);
                BasicBlock attachedBlock = null;
                // Type -1, which means no matching block, falls through with no material.
                switch (block != null ? block.type : -1) {
                    case 0:
                        attachedBlock = PoolManager.Select<BasicBlock>("basic_block");
                        break;
                    case 1:
                        attachedBlock = PoolManager.Select<SolidBlock>("solid_block");
                        break;
                }

                if (attachedBlock != null) {
                    layer.sharedMaterial = attachedBlock.left.GetComponent<MeshRenderer>().sharedMaterial;
                }

                // The renderer is added only when both mesh and material exist. Construct later
                // checks sharedMesh to choose how blocks spawn.
                if (layer.sharedMesh != null && layer.sharedMaterial != null) {

                    layer.gameObject.AddComponent<MeshRenderer>().sharedMaterial = layer.sharedMaterial;
                    layer.gameObject.AddComponent<MeshFilter>().sharedMesh = layer.sharedMesh;
                }
            }
        }
        // A 10 by 10 footprint, 10 units tall. The centre is raised by half the height so the box
        // starts at the level centre's height. Construct later resizes x and z to the level
        // footprint.
        float selectAreaHeight = 10f;
        selectArea = this.gameObject.AddComponent<BoxCollider>();
        selectArea.center = this.centerLocalPosition + (Vector3.up * selectAreaHeight * 0.5f);
        selectArea.size = new Vector3(10f, selectAreaHeight, 10f);
        selectArea.isTrigger = true;
        // Stays disabled until SetInChapter or ConstructAsUnlockingCo enables it.
        selectArea.enabled = false;

        tapGesture = this.gameObject.AddComponent<TapGesture>();
        if (tapGesture != null) {
            // The handler is attached to each new gesture every time the structure is built.
            tapGesture.StateChanged += OnTapHandler;
        }

        hasEmptyStructure = true;
    }
    
    

    /// <summary>
    /// Works only from Unconstructed. It hides every layer, shows the locked block, and adds a buy
    /// button on the first paid level.
    /// </summary>
    public virtual void ShowAsLocked() {
        
        if (status != Status.Unconstructed)
            return;

        status = Status.Locked;
        gameObject.SetActive(true);

        selectArea.enabled = false;

        foreach (var layer in layers) {
            layer.gameObject.SetActive(false);
        }

        InstallLockedLevelBlock();

        if (!isIncludedInAFreeVersion && !Shapist.progression.fullGameIsBought) {
            Level last = Shapist.levelManager.lastLevelForTrial;
            int trialIndex = Shapist.levelManager.levels.IndexOf(last);
            // Example: if the trial's last level is at index 4, the level at index 5 gets the
            // button. If that level is not in the list, IndexOf gives -1 and index 0 is picked.
            Level firstLevelFromPay = Shapist.levelManager.levels[trialIndex + 1];

            if (firstLevelFromPay == this) {
                buyButton = PoolManager.Spawn<BuyButton>("buy_button");
                buyButton.level = this;
                buyButton.transform.position = (this.centerPosition) + (Vector3.up * 2.5f);
                buyButton.transform.parent = this.transform;
            }
        }
    }

    /// <summary>
    /// Sizes the block to the level footprint plus a margin, one unit above the centre. Example:
    /// GetSize (5,3,7) gives a scale of (5.1,3.5,7.1). Its colour depends on whether the level is
    /// free or paid.
    /// </summary>
    void InstallLockedLevelBlock() {

        lockedLevelBlock = PoolManager.Spawn<Transform>("locked_level");
        lockedLevelBlock.transform.position = (this.centerPosition) + (Vector3.up * 1f);
        lockedLevelBlock.transform.parent = this.transform;

        lockedLevelBlock.localScale = GetSize();
        lockedLevelBlock.localScale += new Vector3(0.1f, 0.5f, 0.1f);

        var model = lockedLevelBlock.GetComponentInChildren<Renderer>();
        if (model != null) {
            if (isIncludedInAFreeVersion || Shapist.progression.fullGameIsBought) {
                model.material.SetColor("_Color", Shapist.levelManager.levelMaterialFree.color);
            } else {
                model.material.SetColor("_Color", Shapist.levelManager.levelMaterialNotFree.color);
            }
        }
    }

    public void AnimateLockedBlockColor(Color color) {
        // The treat level is shown locked without a block.
        if (lockedLevelBlock != null) StartCoroutine(AnimateLockedBlockColorCo(color));
    }

    /// <summary>
    /// Lerps from the block's current colour at ten units of t per second, which takes about 0.1 s,
    /// then sets the exact target colour.
    /// </summary>
    IEnumerator AnimateLockedBlockColorCo(Color color) {

        Material lockedBlockMaterial = lockedLevelBlock.GetComponentInChildren<Renderer>().material;
        float t = 0;
        Color lastColor = lockedBlockMaterial.color;

        while (t < 1.0f) {

            t += Time.deltaTime * 10f;
            Color currentColor = Color.Lerp(lastColor, color, t);
            lockedBlockMaterial.color = currentColor;

            yield return new WaitForSeconds(Time.deltaTime);
        }

        lockedBlockMaterial.color = color;

        yield return 0;
    }


    /**
     * Returns the size of level.
     **/
    public virtual Vector3 GetSize() {
        // Footprint from the top layer's extreme blocks, plus one block, with the height equal to
        // the layer count. Example: lb (0,_,0) and rt (4,_,6) with 3 layers give (5,3,7).
        int topLayerIndex = levelData.layers.Count - 1;
        Vector3 right_top = GetRightTopBlockLocalPosition(topLayerIndex);
        Vector3 left_bottom = GetLeftBottomLocalPosition(topLayerIndex);
        Vector3 size = right_top - left_bottom;
        return new Vector3(size.x + 1f, levelData.layers.Count, size.z + 1f);
    }
    
    /// <summary>
    /// Works only from Unconstructed. It spawns the door, the whoosh, and each layer's blocks,
    /// frame and tiles, restoring saved poses when they fit. It then sizes the select area and
    /// starts autosave.
    /// </summary>
    public virtual void Construct() {

        if (status != Status.Unconstructed) {
            return;
        }

        if (!hasEmptyStructure) {
            CreateEmptyStructure();
        }


        status = Status.Inactive;
        gameObject.SetActive(true);


        // Cleared so that a repeated construction does not duplicate tiles.
        tiles.Clear();


        // Door data type 0 uses the "door" pool; any other type uses "door2".
        var poolName = levelData.door.type == 0 ? "door" : "door2";
        var door = PoolManager.Spawn<Door>(poolName);
        if (door != null) {
            door.transform.parent = this.transform;
            door.transform.localPosition = levelData.door.transform.position;
            door.transform.localRotation = levelData.door.transform.rotation;
            this.door = door;
            door.level = this;
        }
        //Doorway whoosh sound
        doorwayWhoosh = PoolManager.Spawn<Whoosh>("doorway_whoosh");
        if (doorwayWhoosh != null) {
            
            doorwayWhoosh.transform.parent = this.transform;
            doorwayWhoosh.transform.localPosition = levelData.door.transform.position;
            doorwayWhoosh.transform.localRotation = levelData.door.transform.rotation;
            // The whoosh is spawned disabled.
            doorwayWhoosh.enabled = false;
            
        }
        



        foreach (LayerData layerData in levelData.layers) {
            var layer = this.layers[layerData.index];
            layer.gameObject.SetActive(true);

            // Clears the layer's tile list before it is refilled from the data.
            layer.tiles.Clear();

            if (layer.sharedMesh != null) {
                // Inside this branch the mesh is present, so solid blocks come from the invisible
                // pool.
                var poolNameOfSolidBlock = layer.sharedMesh == null ? "solid_block" : "solid_block_invisible";

                //Basic blocks goes here
                var blocksData = layerData.blocks;
                foreach (BlockData blockData in blocksData) {
                    BasicBlock block = null;

                    switch (blockData.type) {

                        case 0:
                            // While the layer has a mesh, basic blocks are not spawned.
                            block = layer.sharedMesh == null ? PoolManager.Spawn<BasicBlock>("basic_block") : null;
                            break;
                        case 1:
                            block = PoolManager.Spawn<SolidBlock>(poolNameOfSolidBlock);
                            break;
                        case 2:
                            block = PoolManager.Spawn<GatewayBlock>("gateway_block");
                            if (blockData.options.Count > 0) {
                                int suckingDirectionInt = 0;
                                // The first option is parsed as an int. If parsing fails, TryParse
                                // leaves 0, which is then cast to a direction.
                                int.TryParse(blockData.options[0].value, out suckingDirectionInt);
                                (block as GatewayBlock).suckingDirection = (World.Direction)suckingDirectionInt;
                            }
                            break;
                    }

                    if (block != null) {
                        layer.blocks.Add(block);

                        block.transform.parent = layer.transform;
                        block.transform.localPosition = blockData.transform.position;
                        block.transform.localRotation = blockData.transform.rotation;
                    }
                }
            } else {

                //Door frame (fontier) goes here
                var doorFrameData = layerData.doorFrame;

                if (doorFrameData != null) {
                    // The pool name ends with the frame type, so type 1 uses "door_frame1".
                    DoorFrame doorFrame = PoolManager.Spawn<DoorFrame>("door_frame" + doorFrameData.type.ToString());

                    if (doorFrame != null) {
                        doorFrame.transform.parent = layer.transform;
                        doorFrame.transform.localPosition = doorFrameData.transform.position;
                        doorFrame.transform.localRotation = doorFrameData.transform.rotation;
                        layer.doorFrame = doorFrame;
                    }
                }

                //Basic blocks goes here
                var blocksData = layerData.blocks;
                foreach (BlockData blockData in blocksData) {
                    BasicBlock block = null;
                    switch (blockData.type) {
                        case 0:
                            block = PoolManager.Spawn<BasicBlock>("basic_block");
                            break;
                        case 1:
                            block = PoolManager.Spawn<SolidBlock>("solid_block");
                            break;
                        case 2:
                            block = PoolManager.Spawn<GatewayBlock>("gateway_block");
                            if (blockData.options.Count > 0) {
                                int suckingDirectionInt = 0;
                                int.TryParse(blockData.options[0].value, out suckingDirectionInt);
                                (block as GatewayBlock).suckingDirection = (World.Direction)suckingDirectionInt;
                            }
                            break;
                    }

                    if (block != null) {
                        layer.blocks.Add(block);

                        block.transform.parent = layer.transform;
                        block.transform.localPosition = blockData.transform.position;
                        block.transform.localRotation = blockData.transform.rotation;
                    }
                }
            }


            //Build tiles of layer
            var tilesData = layerData.tiles;
            
            // Saved poses are used only when the saved count equals this layer's tile count and is
            // non-zero. tilesProgress is then indexed by the tile's position within this layer.
            bool useTileProgress = tilesProgress.Count == layerData.tiles.Count && layerData.tiles.Count > 0;
            

            //build all game tiles
            foreach (TileData tileData in tilesData) {

                var tile = PoolManager.Select<Tile>(tileData.poolName);

                if (tile != null) {
                    tile.transform.parent = layer.transform;

                    var index = tilesData.IndexOf(tileData);
                    if (useTileProgress) {
                        tile.transform.localPosition = tilesProgress[index].transform.position;
                        tile.transform.localRotation = tilesProgress[index].transform.rotation;
                    } else {
                        tile.transform.localPosition = tileData.transform.position;
                        tile.transform.localRotation = tileData.transform.rotation;
                    }

                    // The authored pose is always kept as the initial pose, even when a saved pose
                    // was applied.
                    tile.initPosition = tileData.transform.position;
                    tile.initRotation = tileData.transform.rotation;

                    
                    tile.BodyColor = EString.GetColor(tileData.color);

                    tile.parentLevel = this;

                    
                    if (tile.spring != null) {
                        bool springCompression;
                        if (useTileProgress) {
                            // Compressed only when an option named spring_compression has the
                            // value "true".
                            springCompression = tilesProgress[index].options.Count > 0 && tilesProgress[index].options.Find(o => o.name == "spring_compression" && o.value == "true") != null;
                        } else {
                            springCompression = tileData.options.Count > 0 && tileData.options.Find(o => o.name == "spring_compression" && o.value == "true") != null;
                        }
                        tile.spring.isInitiallyCompressed = springCompression;
                    }
                    

                    
                    //If it is triangle object
                    if (tile.triangle != null) {
                        if (useTileProgress && progressData["tiles"][index]["options"].Count > 0) {
                            // Reads the saved handler index from progressData and uses it to index
                            // the triangle's handlers.
                            var activeCornerModificationIndex = int.Parse(progressData["tiles"][index]["options"][0]["triangle_active_handler"].ToString());

                            var hander = tile.triangle.handlers[activeCornerModificationIndex];
                            tile.triangle.MakeTriangleOnStart(hander);

                        } else {
                            tile.triangle.MakeNonTriangleOnStart();
                        }
                    } 
                    

                    
                    //if it has a magnet
                    if (tile.magnetic != null) {
                        // The magnet introduces only when that option is present and set to
                        // "true"; in every other case it is false.
                        if (tileData.options != null && tileData.options.Count > 0) {
                            if (tileData.options.Find(o => o.name == "magnetic_introduction" && o.value == "true") != null) {
                                tile.magnetic.isIntroducing = true;
                            } else {
                                tile.magnetic.isIntroducing = false;
                            }
                        } else {
                            tile.magnetic.isIntroducing = false;
                        }
                    }


                    layer.tiles.Add(tile);
                    this.tiles.Add(tile);

                    // Marks the selected pool object as spawned.
                    tile.poolObject.isSpawned = true;

                } else {
                    Debug.LogWarning("Couldn't find a tile with a poolName = '" + tileData.poolName + "'");
                }
            }
        }

        //Building a selection area
        Layer topLayer = this.layers[this.layers.Count - 1];
        float levelTopPos = topLayer.transform.position.y + 1f;
        int topLayerIndex = layers.Count - 1;
        Vector3 right_top = GetRightTopBlockLocalPosition(topLayerIndex);
        Vector3 left_bottom = GetLeftBottomLocalPosition(topLayerIndex);
        
        this.localMenuPosition = right_top;
        Vector3 size = right_top - left_bottom;
        selectArea.size = new Vector3(size.x + 1f, 10f, size.z + 1f);

        //auto save every 5 sec
        StartCoroutine(SaveProgressPeriodicallyCo(5f));

        // Copies the list so later pruning of tiles does not change the saved order.
        this.tilesInitial = new List<Tile>(tiles);

        // Requires at least two layers. The dot sits on layer 1 at its right-top block.
        if (door.doorType == Door.DoorType.TwoByTwo) {
            levelDot = PoolManager.Spawn("level_dot");
            if (levelDot != null) {
                levelDot.transform.parent = layers[1].transform;
                levelDot.transform.localPosition = this.GetRightTopBlockLocalPosition(1);
            }
        }
    }

    /// <summary>
    /// Forcing Unconstructed lets Construct run from Locked while keeping lockedLevelBlock, so it
    /// can fade out.
    /// </summary>
    public void ConstructAsUnlocking() {
        this.status = Status.Unconstructed;
        Construct();

        StartCoroutine(ConstructAsUnlockingCo());
    }

    IEnumerator ConstructAsUnlockingCo() {
        // Fades the block over 3 s. The level becomes selectable after 0.5 s, and the block is
        // despawned after the remaining 2.5 s, when the fade ends.
        LeanTween.alpha(lockedLevelBlock.GetComponentInChildren<MeshRenderer>().gameObject, 0f, 3f);

        yield return new WaitForSeconds(0.5f);
        this.selectArea.enabled = true;

        yield return new WaitForSeconds(2.5f);
        PoolManager.Despawn(lockedLevelBlock.gameObject);
        lockedLevelBlock = null;
        
    }

    //Returns relative block position with reference to level
    public Vector3 GetBlockLocalPosition(int layerIndex, Vector3 direction) {
        // Returns the data block position with the largest projection on direction. Ties keep the
        // first block, and an empty layer returns zero. Example: blocks (0,0,0), (3,0,1) and
        // (1,0,4) with direction (1,0,1) give dots 0, 4 and 5, so (1,0,4).
        Vector3 result = Vector3.zero;
        float distance = float.NegativeInfinity;

        var blocks = levelData.layers[layerIndex].blocks;
        foreach (var block in blocks) {
            float tempDistance = Vector3.Dot(direction, block.transform.position);
            if (tempDistance > distance) {
                distance = tempDistance;
                result = block.transform.position;
            }
        }
        return result;
    }

    //Returns abstract block position
    public Vector3 GetBlockPosition(int layerIndex, Vector3 direction) {
        return transform.TransformPoint(GetBlockLocalPosition(layerIndex, direction));
    }

    public Vector3 GetRightTopBlockLocalPosition(int layerIndex) {
        return GetBlockLocalPosition(layerIndex, new Vector3(1f, 0f, 1f));
    }

    public Vector3 GetLeftBottomLocalPosition(int layerIndex) {
        return GetBlockLocalPosition(layerIndex, new Vector3(-1f, 0f, -1f));
    }

    /// <summary>
    /// Sets Unconstructed first so Update stops. It returns every pooled piece, empties and hides
    /// the layers, hides the level and puts it back under its chapter.
    /// </summary>
    public virtual void Deconstruct() {
        if (status == Status.Unconstructed) {
            return;
        }
        
        status = Status.Unconstructed;

        isWaitingForNewLevel = false;
        freeHoleWasInterrupted = false;

        if (door != null) {
            PoolManager.Despawn(door.gameObject);
            door = null;
        }

        if (doorwayWhoosh != null) {
            PoolManager.Despawn(doorwayWhoosh.gameObject);
            doorwayWhoosh = null;
        }

        if (resetButton != null) {
            PoolManager.Despawn(resetButton.gameObject);
            resetButton = null;
        }

        if (menuButton != null) {
            PoolManager.Despawn(menuButton.gameObject);
            menuButton = null;
        }

        if (lockedLevelBlock != null) {
            PoolManager.Despawn(lockedLevelBlock.gameObject);
            lockedLevelBlock = null;
        }
        

        
        if (tiles != null) {
            // Iterates a copy, so the list can change while tiles are despawned.
            var tilesToDelete = tiles.ToArray();
            foreach (var tile in tilesToDelete) {
                // Pooled tiles go back to their pool; other tiles are uninstalled.
                if (tile != null && tile.poolObject != null) {
                    PoolManager.Despawn(tile.gameObject);
                } else if (tile != null) {
                    tile.Uninstall();
                }
            }
        }
        tiles.Clear();
        tilesInitial.Clear();
        

        // Layers are kept and only emptied and hidden; the next Construct refills them.
        foreach (var layer in layers) {
            foreach (var block in layer.blocks) {
                PoolManager.Despawn(block.gameObject);
            }
            layer.blocks.Clear();
            layer.tiles.Clear();
            layer.gameObject.SetActive(false);
        }

        this.gameObject.SetActive(false);

        if (DebrisManager.isDefined) {
        }

        if (buyButton != null) {
            PoolManager.Despawn(buyButton.gameObject);
            buyButton = null;
        }

        if (levelDot != null) {
            PoolManager.Despawn(levelDot);
            levelDot = null;
        }

        transform.parent = chapter.transform;
    }

    public void DeconstructInSec(float time) {
        StartCoroutine(DeconstructInSecCo(time));
    }


    //Simply aligns the tiles that keep moving inerhitly coz of residual velocity
    public void AlignTiles() {

        // Snaps to the grid only tiles that are neither affected nor being dragged.
        foreach (var tile in tiles) {

            if (tile._isAffected || tile.dragable.isDragging) {
                continue;
            } else {
                World.AlignTileToGrid(tile);
            }
        }
    }

    //resets the level to begining. Clears all data and sets the level to the begun of its lifetime.
    public void Reset() {
        // Drops saved progress first so it cannot be restored. It then resets every tile, returns
        // the level to Inactive, relocks the door and shows its indicators again.
        ResetProgress();

        if (tiles != null) {
            var tilesToReset = tiles.ToArray();
            foreach (var tile in tilesToReset) {
                tile.ResetAndPlay();
            }
        }

        
        isWaitingForNewLevel = false;
        freeHoleWasInterrupted = false;
        status = Status.Inactive;
        door.Locked = true;
        foreach (var indicator in door.indicators) {
            indicator.SetActive(true);
        }
    }

    /// <summary>
    /// Decides the locked block's colour and whether the buy button can appear.
    /// </summary>
    public bool isIncludedInAFreeVersion { get; set; }
    
    

    /// <summary>
    /// One entry per tilesInitial tile, in the same order, rebuilt on each save.
    /// </summary>
    public List<TileData> tilesProgress = new List<TileData>();
    public JSONObject progressData;
    /// <summary>
    /// TreatLevel never saves. For each tile, the pose and at most one option go into the JSON and
    /// tilesProgress. Magnetic and spring tiles store positions relative to layer 1, and a spring
    /// stores its origin's position.
    /// </summary>
    public void SaveProgress() {

        if (this is TreatLevel) {
            return;
        }

        tilesProgress.Clear();
        progressData = new JSONObject(JSONObject.Type.OBJECT);
        progressData.AddField("level", this.name);
        var progressTiles = new JSONObject(JSONObject.Type.ARRAY);
        progressData.AddField("tiles", progressTiles);

        // Requires at least two layers.
        Transform layer1Transform = layers[1].transform;

        
        foreach (var tile in tilesInitial) {
            var progressTile = new JSONObject(JSONObject.Type.OBJECT);

            progressTiles.Add(progressTile);

            var tileData = new TileData();
            tilesProgress.Add(tileData);
            var progressOptions = new JSONObject(JSONObject.Type.ARRAY);
            progressTile.AddField("options", progressOptions);

            tileData.options = new List<OptionData>();

            OptionData option = null;
            
            Vector3 localPosition = tile.transform.localPosition;
            Quaternion localRotation = tile.transform.localRotation;

            tileData.transform = new TransformData();

            if (tile.magnetic != null) {
                localPosition = layer1Transform.InverseTransformPoint(tile.transform.position);
                tileData.transform.position = localPosition;

            } else if (tile.spring != null) {


                localPosition = layer1Transform.InverseTransformPoint(tile.spring.originTransform.position);

                // The spring counts as compressed when it is flagged so or its sides are closer
                // than 2.95.
                if (tile.spring.isCompressed || tile.spring.GetDistanceBetweenSides() < 2.95f) {
                    var progressOption = new JSONObject();
                    progressOption.AddField("spring_compression", true);
                    progressOptions.Add(progressOption);

                    option = new OptionData();
                    option.name = "spring_compression";
                    option.value = "true";
                }
            } else if (tile.triangle != null && tile.triangle.status == Triangle.Status.Triangle && tile.triangle.activeHandler != null) {

                // Stores the index of the active handler, which Construct maps back through the
                // handlers list.
                var index = tile.triangle.handlers.IndexOf(tile.triangle.activeHandler);
                var progressOption = new JSONObject();
                progressOption.AddField("triangle_active_handler", index);
                progressOptions.Add(progressOption);

                option = new OptionData();
                option.name = "triangle_active_handler";
                option.value = index.ToString();
            }

            if (option != null) {
                tileData.options.Add(option);
            }

            progressTile.AddField("position", JSONTemplates.FromVector3(localPosition));
            tileData.transform.position = localPosition;

            progressTile.AddField("rotation", JSONTemplates.FromQuaternion(localRotation));
            tileData.transform.rotation = localRotation;
        }

        // The pretty-printed JSON replaces any previously stored progress.
        Shapist.progression.currentLevelProgress = progressData.Print(true);
    }

    public void LoadProgress() {

        // Does nothing when no progress is stored.
        if (Shapist.progression.currentLevelProgress == null || Shapist.progression.currentLevelProgress == string.Empty)
            return;

        var progressData = new JSONObject(Shapist.progression.currentLevelProgress, -2, false, false);

        // Keeps the parsed data only when it belongs to this level; tilesProgress is not filled
        // here.
        if (progressData["level"].str == this.name) {
            this.progressData = progressData;
        }
    }

    /// <summary>
    /// Always clears the in-memory progress. The stored string is removed only when it belongs to
    /// this level.
    /// </summary>
    public void ResetProgress() {
        this.progressData = null;
        tilesProgress.Clear();
        if (Shapist.progression.currentLevelProgress == null || Shapist.progression.currentLevelProgress == string.Empty)
            return;

        var progressData = new JSONObject(Shapist.progression.currentLevelProgress, -2, false, false);

        if (progressData["level"].str == this.name) {
            Shapist.progression.currentLevelProgress = null;
        }
    }

    public void SetInChapter() {
        this.transform.parent = chapter.transform;
        
        int index = chapter.levels.IndexOf(this);

        // Lines levels up backwards from the chapter's first position. Example: index 2 and
        // distance 12 give firstLevelPosition + (0,0,-24).
        centerPosition = chapter.firstLevelPosition + Vector3.back * index * chapter.distanceBetweenLevels;
        this.selectArea.enabled = true;
    }

    /// <summary>
    /// Centres the level at the origin, puts the camera above it, and moves the level into the
    /// active zone as Inactive.
    /// </summary>
    public void SetAsReadyForPlaying() {
        this.centerPosition = Vector3.zero;
        Shapist.cameraController.transform.position = this.cameraCenterPosition;
        this.transform.parent = Shapist.levelManager.activeLevelZone;
        status = Status.Inactive;

    }
}
