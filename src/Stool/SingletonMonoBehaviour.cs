using UnityEngine;

namespace Stool {
	/// <summary>
	/// The one T of the scene: it is looked up in the scene on first use and kept; nothing here
	/// creates one, so a caller that needs it makes its own when isDefined is false.
	/// </summary>
	public class SingletonMonoBehaviour<T> : MonoBehaviour where T : MonoBehaviour {
		static T instanceCached;

		/// <summary>
		/// Looked up again whenever the kept one is missing or destroyed.
		/// </summary>
		protected static T instance {
			get {
				if (instanceCached == null) {
					instanceCached = FindObjectOfType(typeof(T)) as T;
				}
				return instanceCached;
			}
		}
		public static T Instance {
			get { return instance; }
		}
		public static bool isDefined {
			get { return instance != null; }
		}
	}
}
