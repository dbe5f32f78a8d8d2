/*
 * Looks up entries in a list of prefab links, either by id or by prefab object name, and returns
 * an id or the prefab Transform. Each lookup is a linear search that takes the first match.
 */
using UnityEngine;
using System.Collections.Generic;

public class PrefabManager : MonoBehaviour
{
    public string path;
    public List<PrefabLink> prefabs;

	public int GetId(string prefabName)
	{
        // A miss logs a warning and returns 1, the same value a link with id 1 gives. An entry
        // whose prefab is unassigned throws when its name is read.
        PrefabLink link = prefabs.Find(delegate(PrefabLink pl) { return pl.prefab.name == prefabName; });
        if (link) return link.id;
        else
        {
            Debug.LogWarning("Cannot find prefab with name " + prefabName);
            return 1;
        }
    }

    public Transform GetPrefabTransform(int id)
    {
        PrefabLink link = prefabs.Find(delegate(PrefabLink pl) { return pl.id == id; });
        // Returns null when no link has this id.
        return link ? link.prefab : null;
    }

    public Transform GetPrefabTransform(string prefabName)
    {
        PrefabLink link = prefabs.Find(delegate(PrefabLink pl) { return pl.prefab.name == prefabName; });
        return link ? link.prefab : null;
    }
}
