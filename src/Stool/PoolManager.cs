using System.Collections.Generic;
using UnityEngine;

namespace Stool {
	/// <summary>
	/// One pool per prefab in prefabs, named after the prefab. A pool makes a new copy when none of
	/// its objects is free; every copy is named after its pool and waits inactive under the pool's
	/// holder while despawned.
	/// </summary>
	public class PoolManager : SingletonMonoBehaviour<PoolManager> {
		public List<GameObject> prefabs = new List<GameObject>();

		Dictionary<string, Transform> pools = new Dictionary<string, Transform>();
		Dictionary<string, List<PoolObject>> poolObjects = new Dictionary<string, List<PoolObject>>();

		/// <summary>
		/// A free object of the pool, not spawned yet: the caller sets isSpawned on it when it is
		/// placed. Null when there is no such pool or the object has no T.
		/// </summary>
		public static T Select<T>(string name) where T : Component {
			PoolObject poolObject = Instance.GetFreeObject(name);
			return poolObject != null ? poolObject.GetComponent<T>() : null;
		}

		public static GameObject Spawn(string name) {
			PoolObject poolObject = Instance.GetFreeObject(name);
			if (poolObject == null) {
				return null;
			}
			poolObject.isSpawned = true;
			return poolObject.gameObject;
		}

		public static T Spawn<T>(string name) where T : Component {
			GameObject spawned = Spawn(name);
			return spawned != null ? spawned.GetComponent<T>() : null;
		}

		/// <summary>
		/// Spawns from the first pool whose prefab has a T.
		/// </summary>
		public static T Spawn<T>() where T : Component {
			GameObject prefab = Instance.prefabs.Find(p => p.GetComponent<T>() != null);
			return prefab != null ? Spawn<T>(prefab.name) : null;
		}

		public static void Despawn(GameObject spawned) {
			spawned.GetComponent<PoolObject>().isSpawned = false;
		}

		PoolObject GetFreeObject(string name) {
			List<PoolObject> objects;
			if (!poolObjects.TryGetValue(name, out objects)) {
				GameObject prefab = prefabs.Find(p => p.name == name);
				if (prefab == null) {
					Debug.LogWarning("There is no pool named '" + name + "'");
					return null;
				}
				// The prefab carries the PoolObject, so copies have it from their first Awake on.
				if (prefab.GetComponent<PoolObject>() == null) {
					prefab.AddComponent<PoolObject>();
				}
				Transform holder = new GameObject(name).transform;
				holder.parent = transform;
				pools.Add(name, holder);
				objects = new List<PoolObject>();
				poolObjects.Add(name, objects);
			}
			objects.RemoveAll(o => o == null);
			PoolObject free = objects.Find(o => !o.isSpawned);
			if (free == null) {
				GameObject copy = Instantiate(prefabs.Find(p => p.name == name)) as GameObject;
				copy.name = name;
				copy.transform.parent = pools[name];
				copy.SetActive(false);
				free = copy.GetComponent<PoolObject>();
				free.pool = pools[name];
				objects.Add(free);
			}
			return free;
		}
	}
}
