/*
 * A scene singleton that, every updateConstraintsTime seconds, drops destroyed entries from
 * dragables. It then refreshes each enabled, active LegacyDragable's constraints, or clears its
 * constraint points when that dragable has constraint checking switched off.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class DragableManager : Singleton<DragableManager> {

	// Use this for initialization
	void Start () {
		StartCoroutine(UpdateDragablesConstraints());
	}
	
    public float updateConstraintsTime = 0.05f;

    public List<LegacyDragable> dragables = new List<LegacyDragable>();

	IEnumerator UpdateDragablesConstraints () {
        while (true) {
            yield return new WaitForSeconds(updateConstraintsTime);
            // Unity's overloaded null check also matches destroyed objects, so dead dragables are
            // pruned before the pass. The loop then walks a snapshot copy of the list.
            dragables.RemoveAll(c => c == null);
            foreach (var dragable in dragables.ToArray()) {
                if (dragable == null || !dragable.enabled || !dragable.isActive) {
                    continue;
                }
                if (dragable.isCheckingForMovementConstraints) {
                    dragable.UpdateConstraints();
                }
                else {
                    // Only points and pending data are cleared here. Existing Constraint
                    // components are left alone and run out through their own lifetime.
                    dragable.constraintPoints.Clear();
                    dragable.newConstraints.Clear();
                    dragable.newConstraintPoints.Clear();
                }
            }
		}
	}
}
