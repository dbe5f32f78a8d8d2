/*
 * Checks that level1 is laid out as its data says, that the grid turns directions into horizontal
 * vectors and snaps positions, that a raycaster turns its local directions with its transform, and
 * that a door stops taking lock changes once it is opening. The level tests start fast and then
 * run a wait so the level is active before it is read.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// A level built from its data file, and the grid and direction rules tiles and doors rest on.
/// </summary>
public class LevelTests {
	[Fact]
	public void LevelIsBuiltWhereItsDataPutsIt() {
		Game.Start(Shapist.StartStatus.Fast);
		// Gives the fast start time to activate the level, which is asserted Active below.
		Game.Run("wait 1.5");
		Level level = Game.Current;
		Assert.Equal("level1", level.name);
		Assert.Equal(Level.Status.Active, level.status);
		Assert.Equal(2, level.layers.Count);
		Assert.Equal(new Vector3(0f, 1f, 0f), level.layers[1].transform.localPosition);
		Assert.Equal(25, level.layers[0].blocks.Count);
		Assert.Equal(new Vector3(4f, 0f, 4f), level.layers[1].blocks[1].transform.localPosition);
		Assert.Equal(new Vector3(1f, 1f, 1f), level.door.transform.localPosition);
		Assert.Equal(Door.DoorType.TwoByThree, level.door.doorType);
		// Assert.Single fails unless level1 has exactly one tile, and returns that tile.
		Tile tile = Assert.Single(level.tiles);
		// The tile belongs to the top layer, so its local position (1, 0, 1) is in that layer's
		// space, and the layer itself sits at y 1.
		Assert.Equal(level.layers[1].transform, tile.transform.parent);
		Assert.Equal(new Vector3(1f, 0f, 1f), tile.transform.localPosition);
		Assert.Equal(new Color(0.9f, 0.6f, 0.2f, 1f), tile.BodyColor);
		// Played at the origin: the center of the top layer's blocks, with the camera above it.
		Assert.Equal(Vector3.zero, level.centerPosition);
		Assert.Equal(level.cameraCenterPosition, Shapist.cameraController.transform.position);
	}

	[Fact]
	public void GridGivesDirectionsAndAlignsToItsStep() {
		Game.Start(Shapist.StartStatus.Editor);
		Assert.Equal(Vector3.left, World.GetVector3(World.Direction.Left));
		Assert.Equal(Vector3.back, World.GetVector3(World.Direction.Back));
		// Up maps to zero: only the four horizontal directions have vectors.
		Assert.Equal(Vector3.zero, World.GetVector3(World.Direction.Up));
		// The sign of x gives Left or Right and the sign of z Front or Back, in that order, while
		// y is ignored: (-1, 5, 2) yields Left then Front, and Vector3.up yields nothing.
		Assert.Equal(new List<World.Direction> { World.Direction.Left, World.Direction.Front }, World.GetDirections(new Vector3(-1f, 5f, 2f)));
		Assert.Empty(World.GetDirections(Vector3.up));

		var body = new GameObject("body").AddComponent<Rigidbody>();
		body.position = new Vector3(1.1f, 3f, 2.37f);
		// With both flags set, x 1.1 goes to 1 and z 2.37 to 2.25 while y stays 3. With the first
		// flag false, x keeps 1.1, so the first flag governs x and the second governs z.
		Assert.Equal(new Vector3(1f, 3f, 2.25f), World.GetAlignedPosition(body, true, true, Vector3.zero));
		Assert.Equal(new Vector3(1.1f, 3f, 2.25f), World.GetAlignedPosition(body, false, true, Vector3.zero));
		// Snapping an aligning point moves the body by the same offset.
		Assert.Equal(new Vector3(1.1f, 3f, 2.37f) + new Vector3(-0.1f, 0f, 0f), World.GetAlignedPosition(body, true, false, new Vector3(1.1f, 0f, 0.5f)));
		// Already aligned: zero.
		body.position = new Vector3(1f, 3f, 2.25f);
		Assert.Equal(Vector3.zero, World.GetAlignedPosition(body, true, true, Vector3.zero));
	}

	[Fact]
	public void RaycasterTurnsLocalDirectionsWithItsTransform() {
		Game.Start(Shapist.StartStatus.Editor);
		var raycaster = new GameObject("raycaster").AddComponent<Raycaster>();
		// Both points are the raycaster's own transform, so every direction turns with it.
		raycaster.targetDirections.AddRange(new[] { World.Direction.Left, World.Direction.Front });
		raycaster.points.AddRange(new[] { raycaster.transform, raycaster.transform });
		Assert.Equal(World.Direction.Left, raycaster.GetGlobalDirection(World.Direction.Left));
		// Until local directions are on, GetGlobalDirection returns its input unchanged, as the
		// Left assertion above shows.
		raycaster.isUsingLocalDirections = true;
		// A 90 degree turn about y maps local Left to global Front and local Front to global
		// Right.
		raycaster.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
		Assert.Equal(World.Direction.Front, raycaster.GetGlobalDirection(World.Direction.Left));
		Assert.Equal(World.Direction.Right, raycaster.GetGlobalDirection(World.Direction.Front));
		// A direction with no point of its own turns with the raycaster itself.
		Assert.Equal(-raycaster.transform.forward, raycaster.GetVector3(World.Direction.Back));
	}

	[Fact]
	public void DoorIgnoresLockChangesOnceOpening() {
		Game.Start(Shapist.StartStatus.Fast);
		Game.Run("wait 1.5");
		Door door = Game.Current.door;
		// While the door is idle, unlocking and relocking each move its status.
		door.Locked = false;
		Assert.Equal(Door.Status.Unlocked, door.status);
		door.Locked = true;
		Assert.Equal(Door.Status.Locked, door.status);
		// Once status is forced to Opening, the Locked setter leaves both status and Locked as
		// they were, so a door that is opening can be neither relocked nor unlocked.
		door.status = Door.Status.Opening;
		door.Locked = false;
		Assert.Equal(Door.Status.Opening, door.status);
		Assert.True(door.Locked);
	}
}
