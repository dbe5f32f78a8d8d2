/*
 * Adds gateway behaviour to a BasicBlock. Start activates the required DoorTrigger, and each
 * FixedUpdate pushes unselected Tiles that the trigger collected on layer 9 toward
 * suckingDirection with a force of 400. The block reports SerializationType 2.
 */
using UnityEngine;

[RequireComponent(typeof(DoorTrigger))]
public class GatewayBlock : BasicBlock {
    public World.Direction suckingDirection;
    private DoorTrigger trigger;

    public override int SerializationType {
        get { return 2; }
    }

    void Start() {
        trigger = GetComponent<DoorTrigger>();
        trigger.isActive = true;
    }

    void FixedUpdate() {
        // This list is emptied by the trigger every updateTime, so only overlaps from the current
        // window are pushed.
        foreach (var c in trigger.colliders) {
            if (c.gameObject.layer == 9) {
                Tile tile = c.transform.parent.GetComponent<Tile>();
                if (tile != null && !tile.isSelected) {
                    tile.rigidbody.AddForce(World.GetVector3(suckingDirection) * 400f, ForceMode.Force);
                }
            }
        }
    }
}
