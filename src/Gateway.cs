/*
 * Pushes Tiles that its DoorTrigger has collected toward suckingDirection. Start activates the
 * required trigger, and each physics step applies a constant force of 400 to every unselected Tile
 * found.
 */
using UnityEngine;

[RequireComponent(typeof(DoorTrigger))]
public class Gateway : MonoBehaviour {
    public World.Direction suckingDirection;
    private DoorTrigger trigger;

    void Start() {
        trigger = GetComponent<DoorTrigger>();
        trigger.isActive = true;
    }

	void FixedUpdate() {
        foreach (var c in trigger.colliders) {
            if (c.gameObject.layer == 9) {
                // The Tile is looked up on the collider's parent, not on the collider's own
                // object.
                Tile tile = c.transform.parent.GetComponent<Tile>();
                if (tile != null && !tile.isSelected) {
                    tile.rigidbody.AddForce(World.GetVector3(suckingDirection) * 400f, ForceMode.Force);
                }
            }
        }
	}
}
