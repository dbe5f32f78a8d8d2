using UnityEngine;

/// <summary>
/// The game's grid (MS_Grid) plus the camera's view mode. The scene holds a World, which is also
/// what MS_Grid.Instance finds.
/// </summary>
public class World : MS_Grid {
	public new static World Instance {
		get { return MS_Grid.Instance as World; }
	}

	/// <summary>
	/// On for the flights and the menu, off (orthographic) while a level is played.
	/// </summary>
	public bool cameraPerspectiveOn {
		get { return Shapist.cameraController.perspectiveSwitcher.isPerspectiveOn; }
		set { Shapist.cameraController.perspectiveSwitcher.isPerspectiveOn = value; }
	}
}
