using UnityEngine;
using System.Collections.Generic;
using TouchScript.Gestures;
#if UNITY_EDITOR
using UnityEditor;
#endif

[ExecuteInEditMode]
[RequireComponent(typeof(LevelManager))]
public class LevelEditor : Level 
{
	public double lastSaveTime = 0;
	public bool isShowingAdvancedOptions = false;
	
	public static void SaveLevelGeometry (LevelData data)
	{
		#if UNITY_EDITOR

		Stool.PrefabsHolder ph = Selection.activeGameObject.transform.parent.parent.gameObject.GetComponent<Stool.PrefabsHolder>();
		Stool.PrefabsHolder.Item item = null;
		bool shouldAdd = false;

		item = ph.array.Find (delegate(Stool.PrefabsHolder.Item obj) {
			return obj.name == data.name;
		});
		if (item == null) { 
			item = new Stool.PrefabsHolder.Item();
			shouldAdd = true;
		}
		item.name = data.name;
		if (item.prefab == null) {
			item.prefab = Stool.GameObjectExtension.InstantiateAsPrefab(GameObject.Find("Geometry"), "Assets/Resources/Prefabs/Levels/"+data.name+".prefab");
		} else {
			PrefabUtility.ReplacePrefab(GameObject.Find("Geometry"), item.prefab, ReplacePrefabOptions.ConnectToPrefab);
		}

		if (shouldAdd) {
			ph.array.Add(item);
		}
		#endif
	}
	
	[ContextMenu ("Save Geometry")]
	public void SaveGeometry ()
	{
		SaveLevelGeometry(levelData);
	}
	
	protected void RemoveElements() {
		if (door != null) {
			DestroyImmediate(door.gameObject);
			door = null;
		}
		
		if (resetButton != null) {
			DestroyImmediate(resetButton.gameObject);
			resetButton = null;			
		}
		
		if (menuButton != null) {
			DestroyImmediate(menuButton.gameObject);
			menuButton = null;			
		}
		
		if (layerManager != null) {
			DestroyImmediate(layerManager.gameObject);
			layerManager = null;			
		}
		
		if (doorwayWhoosh != null) {
			DestroyImmediate(doorwayWhoosh.gameObject);
			doorwayWhoosh = null;
		}
		
		if (selectArea != null) {
			DestroyImmediate(selectArea);
			selectArea = null;
		}
		
		if (tapGesture != null) {
			DestroyImmediate(tapGesture);
			tapGesture = null;
		}
	}
	
	public void Awake ()
	{
		lastSaveTime = 0;
	}
	
	public override void Initialize ()
	{

	}
	
	public void Save() {		
		if (layers == null || layers.Count == 0) {
			return;
		}
		
		LevelData data = new LevelData();
		
		data.id = this.index;		
		data.name = this.name;
		data.layers = new List<LayerData>();
		
		
		foreach (Layer layer in layers) {
			LayerData layerData = new LayerData();
			layerData.index = layer.index;
			

			
			layerData.blocks = new List<BlockData>();
			
			data.layers.Add(layerData);
			
			if (layer.doorFrame != null) {
				layerData.doorFrame = new DoorFrameData();
				layerData.doorFrame.type = layer.doorFrame.type;
				layerData.doorFrame.transform = new TransformData();
				layerData.doorFrame.transform.positionString
					= (layer.doorFrame.transform.localPosition).ToMinString();
				layerData.doorFrame.transform.rotationString
					= (layer.doorFrame.transform.localRotation).ToMinString();
			}
			
			foreach (Tile tile in layer.tiles) {
				TileData tileData = new TileData();
				tileData.poolName = tile.GetComponent<Stool.PoolObject>().name;
				tileData.color = tile.BodyColor.ToMinString();
				
				TransformData transform = new TransformData();
				transform.positionString = tile.transform.localPosition.ToMinString();
				transform.rotationString = (tile.transform.localRotation).ToMinString();
				tileData.transform = transform;
				
				var springInstance = tile.GetComponent<Spring>();
				if (springInstance != null && springInstance.isInitiallyCompressed) {
					OptionData option = new OptionData();
					option.name = "spring_compression";
					option.value = "true";
					
					tileData.options = new List<OptionData>();
					tileData.options.Add(option);
				}
				
				var triangle = tile.GetComponent<Triangle>();
				if (triangle != null && triangle.startWithIntroduction) {
					OptionData option = new OptionData();
					option.name = "triangle_introduction";
					option.value = "true";
					
					tileData.options = tileData.options ?? new List<OptionData>();
					tileData.options.Add(option);
				}
				
				var magnetic = tile.GetComponent<Magnetic>();
				if (magnetic != null && magnetic.isIntroducing) {
					OptionData option = new OptionData();
					option.name = "magnetic_introduction";
					option.value = "true";
					
					tileData.options = tileData.options ?? new List<OptionData>();
					tileData.options.Add(option);
				}
				
				layerData.tiles.Add(tileData);
			}
			
			foreach (BasicBlock block in layer.blocks) {
				BlockData blockData = new BlockData();
				blockData.type = block.SerializationType;
				
				if (blockData.type == 2) {
					OptionData option = new OptionData();
					option.name = "sucking_direction";
					option.value = ((int)(block as GatewayBlock).suckingDirection).ToString();
					
					blockData.options.Add(option);
				}
				
				TransformData t = new TransformData();
				t.positionString
					= block.transform.localPosition.ToMinString();
				t.rotationString
					= block.transform.localRotation.ToMinString();
				blockData.transform = t;
				
				layerData.blocks.Add(blockData);
			}
		}
		

		data.door = new DoorData();
		data.door.type = (int)door.doorType;
		data.door.transform = new TransformData();
		data.door.transform.positionString
			= door.transform.localPosition.ToMinString();
		data.door.transform.rotationString
			= (door.transform.localRotation).ToMinString();
		
		
		LevelSerializer.SaveData(data);
		
		SaveGeometry();
	}
	
	public void Load() {		
		RemoveElements();
		CreateEmptyStructure();

		status = Status.Unconstructed;
		Construct();
		
		lastSaveTime = 0;
	}
	
	public void CreateNew(string targetName)
	{
		name = targetName;
		
		RemoveElements();
		CreateEmptyStructure();
		
		door = Stool.PoolManager.Spawn<Door>();
		door.transform.parent = this.transform;
		door.transform.localPosition = Vector3.zero;
		
		lastSaveTime = 0;
	}
}
