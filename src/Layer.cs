/*
 * Holds the Tiles, blocks and renderers under one Layer object and fades the layer by swapping
 * renderer materials. Initialize must run before the other methods. It registers the layer with
 * the LayerManager on its parent, collects the child transforms, records each MeshRenderer with
 * the material it had at that moment, turns off dragging on child Tiles and appends them to the
 * Level's tiles. SetTransparency depends on meshRenderers and materials staying aligned by index
 * so it can restore the recorded materials.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class Layer : MonoBehaviour {
    public List<BasicBlock> blocks = new List<BasicBlock>();
    public List<Tile> tiles = new List<Tile>();
    public List<Material> materials = new List<Material>();
    public List<MeshRenderer> meshRenderers = new List<MeshRenderer>();
    public int index = 0;
    public LayerManager layerManager;
    public float transparency = 1f;
    public DoorFrame doorFrame;
    public List<Transform> transforms;
    public Mesh sharedMesh;
    public Material sharedMaterial;

	void Start() {}
	
	public void Initialize() {
        if (transform.parent != null) {
            layerManager = transform.parent.GetComponent<LayerManager>();
            // The check stops a repeated Initialize from adding the same layer to the manager
            // twice.
            if (layerManager.layers.Find(l => l == this) == null) {
                layerManager.layers.Add(this);
            }
        }

        transforms = GetComponentsInChildren<Transform>().ToList();
        tiles.Clear();
        MeshRenderer rend;
        foreach (var trans in transforms) {
            rend = trans.GetComponent<MeshRenderer>();
            if (rend) {
                meshRenderers.Add(rend);
                materials.Add(rend.material);
            }
            Tile tile = trans.GetComponent<Tile>();
            if (tile) {
                tile.dragable.isActive = false;
                tiles.Add(tile);
                tile.parentLevel = layerManager.Level;
            }
        }
        // The Level's list is appended to, not replaced, so tiles from every initialized layer end
        // up in it.
        layerManager.Level.tiles.AddRange(tiles);
        blocks = gameObject.GetComponentsInChildren<BasicBlock>().ToList();
	}

    public void SetBlocks() {
        blocks.Clear();
        foreach (var trans in transforms) {
            BasicBlock block = trans.GetComponent<BasicBlock>();
            if (block) {
                blocks.Add(block);
            }
        }
        blocks = gameObject.GetComponentsInChildren<BasicBlock>().ToList();
    }

    public Vector3 GetLocalCenter() {
        // Always returns the origin.
        return Vector3.zero;
    }

    public void SetTransparency(float value) {
        // An unchanged value returns early, which skips reassigning every material.
        if (value == transparency) {
            return;
        }
    	// Only the upper bound is clamped. Any value below 1, for example 0 or 0.5, gives the same
    	// result: the transparent material is applied.
    	if (value > 1f) {
    		value = 1f;
    	}
        transparency = value;
        int materialIndex = 0;
    	foreach(var rend in meshRenderers) {
            if (value < 1f) {
                // Renderers whose parent has a leading Relationship keep their current material
                // while the layer is faded.
                Relationship rel = rend.transform.parent.GetComponent<Relationship>();
                if (!(rel && rel.IsLeading)) {
                    rend.material = layerManager.transparentMaterial;
                }
            } else {
                rend.material = materials[materialIndex];
            }

            // The index advances for every renderer, skipped or not, so materials[materialIndex]
            // always matches the renderer it was recorded from.
            materialIndex++;
    	}
    }
}
