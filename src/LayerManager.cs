/*
 * Tracks a Level's Layers and fades the layers listed ahead of a focused tile. When the object has
 * a parent, Awake links this manager and its layers list into the parent Level. Each frame,
 * CheckFocus looks for the first selected tile across the layers. If that tile's relationship is
 * leading, focus moves to the sibling's tile. When no tile is selected but one is still in focus,
 * every layer is restored to opaque.
 */
using UnityEngine;
using System.Collections.Generic;

public class LayerManager : MonoBehaviour {
    public List<Layer> layers = new List<Layer>();
    private Level level;
    public Material transparentMaterial;
    public Tile tileInFocus;

	// Use this for initialization
	void Awake () {
        // Initialize reads transform.parent, so it runs only when a parent exists.
        if (transform.parent != null) {
            Initialize();
        }
	}
	
	// Update is called once per frame
	void Update () {
        CheckFocus();
	}

    void CheckFocus() {
        bool isFocused = false;
        foreach (var layer in layers) {
            if (isFocused) {
                break;
            }
            foreach (var tile in layer.tiles) {
                if (tile._isSelected) {
                    isFocused = true;

                    Tile tileToFocus = tile;
                    if (tile.relationship && tile.relationship.IsLeading) {
                        tileToFocus = tile.relationship.sibling.tile;
                    }
                    // A selected tile without a leading relationship focuses on itself, so this
                    // check means FocusOn is never called for it.
                    if (tileToFocus != tile) {
                        FocusOn(tileToFocus);
                    }
                    break;
                }
            }
        }

        // Checking tileInFocus means the layers are reset once, not on every frame without a
        // selection.
        if (!isFocused && tileInFocus) {
            Unfocus();
        }
    }

    public virtual void Initialize() {
        level = transform.parent.GetComponent<Level>();
        level.layerManager = this;
        // The Level receives a reference to this same list, so layers added to it later are
        // visible through the Level.
        level.layers = layers;
    }

    public Level Level {
        get {
            return level;
        }
        set {
            level = value;
        }
    }

    public void FocusOn(Tile tile) {
        foreach (var layer in layers) {
            foreach (var layerTile in layer.tiles) {
                // If the tile appears in several layers, FocusOn runs once for each of them.
                if (layerTile == tile) {
                    FocusOn(tile, layer);
                }
            }
        }
    }

    public void FocusOn(Tile tile, Layer layer) {
        tileInFocus = tile;
        // Example: with layers [A, B, C] and the tile in B, A is set to 0 and the loop stops,
        // leaving B and C unchanged.
        foreach (var currentLayer in layers) {
            if (currentLayer != layer) {
                currentLayer.SetTransparency(0f);
            } else {
                break;
            }
        }
    }

    public void Unfocus() {
        tileInFocus = null;
        // Passing 1f restores each layer's recorded materials through SetTransparency.
        foreach (var layer in layers) {
            layer.SetTransparency(1f);
        }
    }
}
