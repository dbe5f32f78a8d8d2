using Stool;
using UnityEngine;

/// <summary>
/// Shows short-lived icons. Each type comes from its own pool, named "icon_" and the type in lower
/// case (icon_cursor, icon_signalwave, icon_wave).
/// </summary>
public static class IconManager {
	public enum Type {
		Cursor,
		SignalWave,
		Wave
	}

	public static void Show(Type type, Vector3 position) {
		Show(type, position, null);
	}

	public static void Show(Type type, Vector3 position, Transform parent) {
		Icon icon = PoolManager.Spawn<Icon>("icon_" + type.ToString().ToLower());
		if (icon != null) {
			icon.Play(position, parent);
		}
	}
}
