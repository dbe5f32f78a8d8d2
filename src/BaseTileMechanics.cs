/*
 * Base for tile behaviours that need a Tile on the same object. It caches that Tile, and SetTile
 * can replace it. Initialize runs its body once, guarded by a flag, and Install goes through
 * Initialize. Uninstall does nothing here.
 */
using UnityEngine;
using System.Collections.Generic;
/// <summary>
/// Base class for all tile mechanics
/// </summary>
[RequireComponent(typeof(Tile))]
public abstract class BaseTileMechanics : MonoBehaviour {
	private Tile tileCached;
	protected bool isInstalled = false;
	protected bool isInitialized = false;
	protected bool _isDummy = false;

	public Tile GetTile() {
		if (tileCached == null) {
			tileCached = GetComponent<Tile>();
		}
		return tileCached;
	}
	/// <summary>
	/// Unlike GetTile, this always repeats the lookup and overwrites the cache, so a replaced Tile
	/// component is picked up.
	/// </summary>
	public Tile GetTileUpdate() {
		return tileCached = GetComponent<Tile>();
	}
	public void SetTile(Tile tile) {
		tileCached = tile;
	}
	public virtual void Initialize() {
		if (isInitialized) return;
		isInitialized = true;
	}
	public virtual bool isDummy {
		get { return _isDummy; }
		set { _isDummy = value; }
	}
	public virtual void Install() {
		Initialize();
	}
	public virtual void Uninstall() {
		;
	}
}
