using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the scene's debris clouds, which float where the camera flies between levels.
/// </summary>
public class DebrisManager : Singleton<DebrisManager> {
	public List<DebrisCloud> clouds = new List<DebrisCloud>();

	public static DebrisCloud GetRandomCloud() {
		List<DebrisCloud> clouds = Instance.clouds;
		return clouds[Random.Range(0, clouds.Count)];
	}

	public static void DeconstructAll() {
		foreach (DebrisCloud cloud in Instance.clouds) {
			cloud.Deconstruct();
		}
	}
}
