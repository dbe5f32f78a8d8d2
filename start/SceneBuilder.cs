using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Stool;
using TouchScript.Gestures;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Builds in code what the engine's scene would hold: the root with its managers, the cameras, the
/// logo, the chapters of levels (one level per data file), the singletons and the pools with one
/// prefab per pool name. Art is blank: meshes, materials and sounds are empty ones with the names
/// the code asks for.
/// </summary>
public static class SceneBuilder {
	// The layer of the camera's visible area, the doorway's whoosh box, the magnets' mergers and
	// the triangle's box trigger, which the door's triggers ignore.
	public const int ignoredLayer = 2;
	// Tiles' colliders sit on this layer (src/Gateway.cs, src/GatewayBlock.cs pull layer 9).
	public const int tileLayer = 9;

	public static readonly string[] soundNames = {
		"door_free", "door_open", "level_wallhit", "magnets_attach", "menu_goto_level", "menu_goto_menu",
		"spring_compress", "spring_decompress", "triangle_cant_open", "triangle_open", "whoosh", "background"
	};

	static Material material;
	static List<GameObject> roots;

	/// <summary>
	/// The levels of each chapter, named after the files in Levels/Data: the last two make the
	/// second chapter, past the trial, and the treat level comes after them.
	/// </summary>
	public static Shapist Build(Shapist.StartStatus startStatus) {
		material = new Material();
		material.name = "blank";
		roots = new List<GameObject>();

		var root = Root("Shapist");
		var shapist = root.AddComponent<Shapist>();
		shapist.startStatus = startStatus;
		var levelManager = root.AddComponent<LevelManager>();
		var progression = root.AddComponent<Progression>();
		var menu = root.AddComponent<Menu>();
		var soundManager = root.AddComponent<SoundManager>();
		var fpsManager = root.AddComponent<FPSManager>();
		var purchase = root.AddComponent<Purchase>();
		var secret = root.AddComponent<SecretAccess>();
		secret.enabled = false;
		var poolManager = Root("pools").AddComponent<PoolManager>();

		Root("world").AddComponent<World>();
		Root("movement").AddComponent<MS_MovementManager>();
		Root("drag").AddComponent<DragManager>();
		Root("joints").AddComponent<JointManager>();

		// Cameras: the game camera looks down from its rig; the menu camera holds the floating buttons.
		var cameraController = Root("camera").AddComponent<CameraController>();
		var mainCamera = Child("Main Camera", cameraController.transform).AddComponent<Camera>();
		mainCamera.tag = "MainCamera";
		mainCamera.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
		cameraController.visibleArea.gameObject.layer = ignoredLayer;
		menu.menuCamera = Root("menu camera").AddComponent<Camera>();
		menu.menuCamera.enabled = false;

		// Logo with its four door points and the loading indicator.
		var logoObject = Root("logo");
		var logo = logoObject.AddComponent<Logo>();
		logo.points = new List<Transform>();
		for (int i = 0; i < 4; i++) {
			logo.points.Add(Model("point" + i, logoObject.transform).transform);
		}
		var indicator = logoObject.AddComponent<LoadingIndicator>();
		indicator.frame = Model("frame", logoObject.transform).transform;
		indicator.indicatorBody = Model("indicator", logoObject.transform).AddComponent<Rigidbody>();
		indicator.indicatorBody.isKinematic = true;

		// Sounds: one source per name the code plays.
		foreach (string soundName in soundNames) {
			var source = Child(soundName, soundManager.transform).AddComponent<AudioSource>();
			source.clip = new AudioClip();
			source.clip.name = soundName;
			soundManager.audios.Add(source);
		}
		var background = Root("background sound").AddComponent<BackgroundSound>();
		background.source = soundManager.audios.Find(a => a.clip.name == "background");

		var debrisManager = Root("debris").AddComponent<DebrisManager>();
		for (int i = 0; i < 2; i++) {
			var cloud = Child("cloud" + i, debrisManager.transform).AddComponent<DebrisCloud>();
			for (int k = 0; k < 3; k++) {
				Model("piece" + k, cloud.transform).transform.localPosition = new Vector3(k * 3f, k, i * 2f);
			}
			cloud.gameObject.SetActive(false);
			debrisManager.clouds.Add(cloud);
		}

		// Levels: the data files, in name order, the treat level last.
		levelManager.activeLevelZone = Root("active level zone").transform;
		levelManager.levelMaterialFree = Named(new Material(), "free");
		levelManager.levelMaterialNotFree = Named(new Material(), "not free");
		levelManager.levelMaterialNotFree.color = Color.red;
		var names = new List<string>();
		foreach (string file in Directory.GetFiles(Path.Combine(Application.dataPath, "Resources/Levels/Data"), "*.xml")) {
			string name = Path.GetFileNameWithoutExtension(file);
			if (name != "default" && name != "treat") {
				names.Add(name);
			}
		}
		names.Sort(string.CompareOrdinal);
		int trialLevels = names.Count - 2;
		var chapter1 = ChapterObject("chapter1", levelManager);
		var chapter2 = ChapterObject("chapter2", levelManager);
		for (int i = 0; i < names.Count; i++) {
			var chapter = i < trialLevels ? chapter1 : chapter2;
			// The editor's scene holds a level editor (with the level manager it requires) first.
			bool isEditor = i == 0 && startStatus == Shapist.StartStatus.Editor;
			var level = (Level)Child(names[i], chapter.transform).AddComponent(isEditor ? typeof(LevelEditor) : typeof(Level));
			chapter.levels.Add(level);
			if (i == trialLevels - 1) {
				levelManager.lastLevelForTrial = level;
			}
		}
		chapter2.levels.Add(TreatLevelObject(chapter2.transform));

		Set(shapist, "_cameraController", cameraController);
		Set(shapist, "poolManager", poolManager);
		Set(shapist, "_logo", logo);
		Set(shapist, "_progression", progression);
		Set(shapist, "_menu", menu);
		Set(shapist, "_levelManager", levelManager);
		Set(shapist, "_soundManager", soundManager);
		Set(shapist, "_fpsManager", fpsManager);
		Set(shapist, "_purchase", purchase);
		Set(shapist, "_secret", secret);

		Prefabs(poolManager);

		foreach (var r in roots) {
			r.SetActive(true);
		}
		// The editor's level is built in edit mode, so the scene holds it built from its data.
		if (chapter1.levels[0] is LevelEditor) {
			((LevelEditor)chapter1.levels[0]).Load();
		}
		return shapist;
	}

	static Chapter ChapterObject(string name, LevelManager levelManager) {
		var chapter = Root(name).AddComponent<Chapter>();
		chapter.avatar = Child("avatar", chapter.transform).AddComponent<ChapterAvatar>();
		Model("planet", chapter.avatar.transform);
		levelManager.chapters.Add(chapter);
		return chapter;
	}

	/// <summary>
	/// The treat level holds its own select area, menu button and treat, as its Initialize expects.
	/// </summary>
	static TreatLevel TreatLevelObject(Transform chapter) {
		var level = Child("treat", chapter).AddComponent<TreatLevel>();
		level.selectArea = level.gameObject.AddComponent<BoxCollider>();
		level.selectArea.isTrigger = true;
		level.selectArea.size = new Vector3(10f, 10f, 10f);
		level.menuButton = Child("menu_button", level.transform).AddComponent<MenuButton>();
		level.treat = Model("cake", level.transform).AddComponent<TreatCake>();
		level.hiddenTreat = Model("hidden cake", level.transform).transform;
		level.cameraPoint = Child("camera point", level.transform).transform;
		return level;
	}

	/// <summary>
	/// One prefab for every pool name that the code or the level data spawns.
	/// </summary>
	static void Prefabs(PoolManager poolManager) {
		var prefabs = poolManager.prefabs;

		prefabs.Add(DoorPrefab("door", Door.DoorType.TwoByThree, 3));
		prefabs.Add(DoorPrefab("door2", Door.DoorType.TwoByTwo, 2));

		var whoosh = Prefab("doorway_whoosh");
		var whooshComponent = whoosh.AddComponent<Whoosh>();
		whooshComponent.soundName = "whoosh";
		whooshComponent.isCheckingByPositionOnly = true;
		whoosh.layer = ignoredLayer;
		var whooshBox = whoosh.GetComponent<BoxCollider>();
		whooshBox.isTrigger = true;
		whooshBox.center = new Vector3(1f, 0f, 1.5f);
		whooshBox.size = new Vector3(2f, 4f, 3f);
		prefabs.Add(whoosh);

		prefabs.Add(Block("basic_block", false));
		prefabs.Add(Block("solid_block", true));
		var invisible = Block("solid_block_invisible", true);
		invisible.GetComponent<SolidBlock>().isInvisibleOnStart = true;
		prefabs.Add(invisible);
		var gateway = Prefab("gateway_block");
		Sides(gateway.AddComponent<GatewayBlock>());
		var gatewayTrigger = gateway.AddComponent<BoxCollider>();
		gatewayTrigger.isTrigger = true;
		gatewayTrigger.center = new Vector3(0.5f, 1.5f, 0.5f);
		gatewayTrigger.size = new Vector3(0.9f, 0.9f, 0.9f);
		prefabs.Add(gateway);

		for (int type = 0; type < 2; type++) {
			var frame = Prefab("door_frame" + type);
			frame.AddComponent<DoorFrame>().type = type;
			Model("frame", frame.transform);
			prefabs.Add(frame);
		}

		prefabs.Add(TilePrefab("tile"));
		prefabs.Add(SpringPrefab("spring"));
		prefabs.Add(TrianglePrefab("triangle"));
		prefabs.Add(MagnetPrefab("magnet_plus", 1));
		prefabs.Add(MagnetPrefab("magnet_minus", 2));

		var locked = Prefab("locked_level");
		Model("cover", locked.transform).transform.localPosition = new Vector3(0f, -0.5f, 0f);
		prefabs.Add(locked);

		var buyButton = Prefab("buy_button");
		buyButton.AddComponent<TapGesture>();
		var buy = buyButton.AddComponent<BuyButton>();
		buy.coin = Model("coin", buyButton.transform);
		buy.noConnection = Model("no connection", buyButton.transform);
		prefabs.Add(buyButton);

		var dot = Prefab("level_dot");
		Model("dot", dot.transform);
		prefabs.Add(dot);

		prefabs.Add(Button("reset_button", typeof(ResetButton)));
		prefabs.Add(Button("menu_button", typeof(MenuButton)));
		prefabs.Add(Button("buy_text_button", typeof(BuyTextButton)));
		prefabs.Add(Button("restore_text_button", typeof(RestoreTextButton)));
		prefabs.Add(Button("no_signal_button", null));

		var constraint = Prefab("constraint");
		constraint.AddComponent<Constraint>();
		prefabs.Add(constraint);

		foreach (string icon in new[] { "icon_cursor", "icon_signalwave", "icon_wave" }) {
			var iconObject = Prefab(icon);
			iconObject.AddComponent<MoveIcon>();
			Model("picture", iconObject.transform);
			prefabs.Add(iconObject);
		}
	}

	/// <summary>
	/// A door of width 2 and the given depth: a trigger and an indicator on each of its cells, a
	/// body that takes the lock colour, and a press to open it.
	/// </summary>
	static GameObject DoorPrefab(string name, Door.DoorType type, int depth) {
		var prefab = Prefab(name);
		var door = prefab.AddComponent<Door>();
		door.doorType = type;
		door.unlockTime = 1f;
		door.unlockColor = Color.green;
		door.triggers = new List<DoorTrigger>();
		prefab.AddComponent<Rigidbody>().isKinematic = true;
		prefab.AddComponent<PressGesture>();
		door.body = Model("body", prefab.transform).transform;
		door.bottomPlane = Model("bottom plane", prefab.transform);
		door.triggerContainer = Child("triggers", prefab.transform).transform;
		door.indicatorContainer = Child("indicators", prefab.transform).transform;
		for (int x = 0; x < 2; x++) {
			for (int z = 0; z < depth; z++) {
				var cell = new Vector3(x + 0.5f, 0.5f, z + 0.5f);
				var trigger = Child("trigger", door.triggerContainer);
				trigger.transform.localPosition = cell;
				var box = trigger.AddComponent<BoxCollider>();
				box.isTrigger = true;
				box.size = new Vector3(0.9f, 0.9f, 0.9f);
				trigger.AddComponent<BasicTrigger>().cullingMask.value = 1 << ignoredLayer;
				var indicator = Model("indicator", door.indicatorContainer);
				indicator.transform.localPosition = cell;
				indicator.AddComponent<BasicIndicator>();
			}
		}
		return prefab;
	}

	static GameObject Block(string name, bool isSolid) {
		var prefab = Prefab(name);
		if (isSolid) {
			prefab.AddComponent<MS_Solid>();
			var box = prefab.AddComponent<BoxCollider>();
			box.center = new Vector3(0.5f, 0.5f, 0.5f);
			box.size = new Vector3(0.9f, 0.9f, 0.9f);
			Sides(prefab.AddComponent<SolidBlock>());
		} else {
			Sides(prefab.AddComponent<BasicBlock>());
		}
		return prefab;
	}

	static void Sides(BasicBlock block) {
		var t = block.transform;
		block.left = Model("left", t).GetComponent<MeshRenderer>();
		block.front = Model("front", t).GetComponent<MeshRenderer>();
		block.right = Model("right", t).GetComponent<MeshRenderer>();
		block.back = Model("back", t).GetComponent<MeshRenderer>();
		block.up = Model("up", t).GetComponent<MeshRenderer>();
		block.down = Model("down", t).GetComponent<MeshRenderer>();
	}

	/// <summary>
	/// A one-cell tile: the body mesh, and the collider on the tiles' layer that the door's
	/// triggers feel.
	/// </summary>
	public static GameObject TilePrefab(string name) {
		var prefab = Prefab(name);
		var tile = prefab.AddComponent<Tile>();
		tile.meshTransform = Model("body", prefab.transform).transform;
		var body = prefab.GetComponent<Rigidbody>();
		body.useGravity = false;
		body.constraints = RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezeRotationZ | RigidbodyConstraints.FreezeRotationX;
		var collider = Child("collider", prefab.transform);
		collider.layer = tileLayer;
		var box = collider.AddComponent<BoxCollider>();
		box.center = new Vector3(0.5f, 0.5f, 0.5f);
		box.size = new Vector3(0.9f, 0.9f, 0.9f);
		return prefab;
	}

	/// <summary>
	/// A spring: two one-cell sides, three cells apart at rest and one when compressed, a box
	/// stretched over both on the tiles' layer, and the centre joint whose body the sides' springs
	/// hold to (it rides with the tile).
	/// </summary>
	static GameObject SpringPrefab(string name) {
		var prefab = TilePrefab(name);
		var spring = prefab.AddComponent<Spring>();
		spring.balancedDistanceBetweenSides = 3f;
		spring.minDistanceBetweenSides = 1f;
		spring.boxCollider = prefab.GetComponentInChildren<BoxCollider>(true);
		spring.boxCollider.size = new Vector3(1f, 0.9f, 0.9f);
		for (int i = 0; i < 2; i++) {
			var side = Child("side" + i, prefab.transform).AddComponent<SpringSide>();
			side.transform.localPosition = new Vector3(i * 3f, 0f, 0f);
			side.spring = spring;
			side.expandingDirection = i == 0 ? World.Direction.Left : World.Direction.Right;
			side.meshTransform = Model("face", side.transform).transform;
			side.meshTransform.gameObject.layer = tileLayer;
			var box = side.meshTransform.gameObject.AddComponent<BoxCollider>();
			box.center = new Vector3(0.5f, 0.5f, 0.5f);
			box.size = new Vector3(0.9f, 0.9f, 0.9f);
			side.points = new List<Transform> { Child("inner", side.transform).transform };
			side.points[0].localPosition = new Vector3(1 - i, 0f, 0f);
			var outer = Child("outer", side.transform).transform;
			outer.localPosition = new Vector3(i, 0f, 0f);
			spring.colliderPoints.Add(outer);
			spring.sides.Add(side);
		}
		spring.originTransform = spring.sides[0].transform;
		spring.centerJointTransform = Child("center joint", prefab.transform).transform;
		spring.centerJointTransform.localPosition = new Vector3(1.5f, 0f, 0f);
		spring.centerJointTransform.gameObject.AddComponent<Rigidbody>().isKinematic = true;
		spring.centerJointTransform.gameObject.AddComponent<FixedJoint>().connectedBody = prefab.GetComponent<Rigidbody>();
		return prefab;
	}

	/// <summary>
	/// A two-by-two tile whose corner folds in to the middle: a box mesh whose corners the
	/// handlers' modification points move, a mesh collider on the tiles' layer, a handler on each
	/// corner (corner0 at the tile's origin, then round by +z), the attention sign and the box
	/// trigger that must be empty for it to unfold.
	/// </summary>
	static GameObject TrianglePrefab(string name) {
		var prefab = TilePrefab(name);
		var tile = prefab.GetComponent<Tile>();
		var triangle = prefab.AddComponent<Triangle>();
		triangle.meshFilter = tile.meshTransform.GetComponent<MeshFilter>();
		triangle.meshFilter.sharedMesh = BoxMesh(name, new Vector3(2f, 1f, 2f));
		var box = prefab.GetComponentInChildren<BoxCollider>(true);
		triangle.meshCollider = box.gameObject.AddComponent<MeshCollider>();
		triangle.meshCollider.sharedMesh = triangle.meshFilter.sharedMesh;
		Object.DestroyImmediate(box);

		var trigger = Child("box", prefab.transform);
		trigger.layer = ignoredLayer;
		var triggerBox = trigger.AddComponent<BoxCollider>();
		triggerBox.isTrigger = true;
		triggerBox.center = new Vector3(1f, 0.5f, 1f);
		triggerBox.size = new Vector3(1.8f, 0.8f, 1.8f);
		triangle.boxTrigger = trigger.AddComponent<BasicTrigger>();
		triangle.boxTrigger.cullingMask.value = 1 << ignoredLayer;
		triangle.centerSquare = Model("center square", prefab.transform).transform;
		triangle.attentionIcon = Child("attention", prefab.transform).AddComponent<TriangleAttentionIcon>();
		Model("sign", triangle.attentionIcon.transform).AddComponent<BasicIndicator>();

		var end = Child("end", prefab.transform).transform;
		end.localPosition = new Vector3(1f, 1f, 1f);
		Vector3[] corners = { Vector3.zero, new Vector3(0f, 0f, 2f), new Vector3(2f, 0f, 2f), new Vector3(2f, 0f, 0f) };
		for (int i = 0; i < corners.Length; i++) {
			var handler = Child("corner" + i, prefab.transform).AddComponent<CornerModificationHandler>();
			handler.transform.localPosition = corners[i];
			triangle.handlers.Add(handler);
			var handle = handler.GetComponent<BoxCollider>();
			handle.center = (end.localPosition - corners[i]) * 0.25f + new Vector3(0f, 0.25f, 0f);
			handle.size = new Vector3(0.5f, 1f, 0.5f);
			handler.tile = tile;
			handler.endPoint = end;
			handler.squareSignPosition = corners[i] + Vector3.up;
			handler.indicator = Model("indicator", handler.transform).transform;
			handler.indicator2 = Model("indicator2", handler.transform).transform;
			handler.pointIndicator = Model("point indicator", handler.transform).transform;
			handler.point = Child("point", handler.transform).transform;
			handler.point.localPosition = Vector3.up;
			var modification = handler.point.gameObject.AddComponent<ModificationPoint>();
			modification.meshFilter = triangle.meshFilter;
			var area = Child("area", handler.point).AddComponent<BoxCollider>();
			area.center = new Vector3(0f, -0.5f, 0f);
			area.size = new Vector3(0.2f, 1.2f, 0.2f);
			modification.selectedArea = area;
			Set(modification, "initPointLocalPosition", handler.squareSignPosition);
			modification.SelectVertices();
		}
		return prefab;
	}

	/// <summary>
	/// A box from the origin to size: its eight corners and twelve triangles.
	/// </summary>
	static Mesh BoxMesh(string name, Vector3 size) {
		var mesh = Named(new Mesh(), name);
		var vertices = new Vector3[8];
		for (int i = 0; i < 8; i++) {
			vertices[i] = Vector3.Scale(size, new Vector3(i & 1, (i >> 1) & 1, (i >> 2) & 1));
		}
		mesh.vertices = vertices;
		mesh.triangles = new[] {
			0, 4, 5, 0, 5, 1, 2, 3, 7, 2, 7, 6, 0, 2, 6, 0, 6, 4,
			1, 5, 7, 1, 7, 3, 0, 1, 3, 0, 3, 2, 4, 6, 7, 4, 7, 5
		};
		mesh.RecalculateNormals();
		mesh.RecalculateBounds();
		return mesh;
	}

	/// <summary>
	/// A one-cell magnet tile with a merger on each side: a trigger (out of the door's sight) that
	/// reaches a little past the side, tagged "Merger", with its active point on the side's middle.
	/// Mergers join those of the same type.
	/// </summary>
	static GameObject MagnetPrefab(string name, int type) {
		var prefab = TilePrefab(name);
		prefab.AddComponent<Magnetic>();
		var directions = new[] { World.Direction.Left, World.Direction.Front, World.Direction.Right, World.Direction.Back };
		foreach (var direction in directions) {
			var axis = World.GetVector3(direction);
			var side = new Vector3(0.5f, 0.5f, 0.5f) + axis * 0.5f;
			var mergerObject = Child("merger " + direction, prefab.transform);
			mergerObject.tag = "Merger";
			mergerObject.layer = ignoredLayer;
			var box = mergerObject.AddComponent<BoxCollider>();
			box.isTrigger = true;
			box.center = side;
			box.size = new Vector3(axis.x != 0 ? 0.3f : 0.6f, 0.6f, axis.z != 0 ? 0.3f : 0.6f);
			mergerObject.AddComponent<BasicTrigger>();
			var merger = mergerObject.AddComponent<Merger>();
			merger.direction = direction;
			merger.type = type;
			merger.matchingMergerType = type;
			merger.activePoints = new List<Transform> { Child("point", mergerObject.transform).transform };
			merger.activePoints[0].localPosition = side;
		}
		return prefab;
	}

	static GameObject Button(string name, Type component) {
		var prefab = Prefab(name);
		prefab.AddComponent<TapGesture>();
		if (component != null) {
			prefab.AddComponent(component);
		}
		Model("face", prefab.transform);
		return prefab;
	}

	static GameObject Root(string name) {
		var go = Prefab(name);
		roots.Add(go);
		return go;
	}

	static GameObject Prefab(string name) {
		var go = new GameObject(name);
		go.SetActive(false);
		return go;
	}

	static GameObject Child(string name, Transform parent) {
		var go = new GameObject(name);
		go.transform.parent = parent;
		go.transform.localPosition = Vector3.zero;
		return go;
	}

	/// <summary>
	/// A child with a blank mesh and a copy of the blank material.
	/// </summary>
	static GameObject Model(string name, Transform parent) {
		var go = Child(name, parent);
		go.AddComponent<MeshFilter>().sharedMesh = Named(new Mesh(), name);
		go.AddComponent<MeshRenderer>().sharedMaterial = new Material(material);
		return go;
	}

	static T Named<T>(T asset, string name) where T : Object {
		asset.name = name;
		return asset;
	}

	/// <summary>
	/// Sets a serialized field that the scene would fill, private ones included.
	/// </summary>
	static void Set(object target, string field, object value) {
		for (var type = target.GetType(); type != null; type = type.BaseType) {
			var info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (info != null) {
				info.SetValue(target, value);
				return;
			}
		}
		throw new MissingFieldException(target.GetType().Name, field);
	}
}
