/*
 * Component that pairs an integer id with a prefab Transform, searched by PrefabManager.
 */
using UnityEngine;

public class PrefabLink : MonoBehaviour
{
    public int id; 
    public Transform prefab;
}
