using System;
using UnityEngine;

namespace Stool {
	/// <summary>
	/// A member of a pool. Setting isSpawned shows the object or sends it back to its pool, and
	/// stateChanged tells the object's own components each step.
	/// </summary>
	public class PoolObject : MonoBehaviour {
		public enum SpawnState {
			Despawned,
			Spawned,
			BeganDespawning
		}

		/// <summary>
		/// The holder that despawned objects of this pool wait under.
		/// </summary>
		public Transform pool;
		public event EventHandler<PoolObjectStateChangeEventArgs> stateChanged;

		SpawnState state = SpawnState.Despawned;

		/// <summary>
		/// The object is activated before Spawned is told, so components woken by it hear it too;
		/// BeganDespawning is told while the object is still where it was used.
		/// </summary>
		public bool isSpawned {
			get { return state == SpawnState.Spawned; }
			set {
				if (value == isSpawned) {
					return;
				}
				if (value) {
					gameObject.SetActive(true);
					SetState(SpawnState.Spawned);
				} else {
					SetState(SpawnState.BeganDespawning);
					transform.parent = pool;
					gameObject.SetActive(false);
					SetState(SpawnState.Despawned);
				}
			}
		}

		void SetState(SpawnState newState) {
			state = newState;
			if (stateChanged != null) {
				stateChanged(this, new PoolObjectStateChangeEventArgs(newState));
			}
		}
	}
}
