using System;
using UnityEngine;
using Xunit;

/// <summary>
/// The tile mechanics of levels 3 to 6 (a spring, a triangle, magnets, a gateway block) driven
/// by the start's commands, then the rules they rest on.
/// </summary>
public class MechanicsTests {
	/// <summary>
	/// A fast start into a free level, as when the game resumes the level it last started; gives
	/// the named object's T.
	/// </summary>
	static T Play<T>(string level, string name, string prefs = null) {
		prefs = prefs ?? Game.NewPrefs();
		Game.Start(Shapist.StartStatus.Fast, prefs);
		PlayerPrefs.SetString("currentLevel", level);
		Game.Start(Shapist.StartStatus.Fast, prefs);
		Game.Run("wait 1.5");
		return Host.Find(level + "/" + name).GetComponent<T>();
	}

	static T Resume<T>(string prefs, string path) {
		Game.Start(Shapist.StartStatus.Fast, prefs);
		Game.Run("wait 1.5");
		return Host.Find(path).GetComponent<T>();
	}

	[Fact]
	public void SpringLaidOutCompressedOpensOnADoubleTapOrAfterItsCompressionTime() {
		var spring = Play<Spring>("level3", "spring");
		Assert.True(spring.isCompressed);
		Assert.Equal(spring.minDistanceBetweenSides, spring.GetDistanceBetweenSides(), 3);
		// Taps half a second apart are no double tap.
		Game.Run("tap level3/spring\nwait 0.5\ntap level3/spring\nwait 1");
		Assert.True(spring.isCompressed);
		Game.Run("tap level3/spring\ntap level3/spring\nwait 1.5");
		Assert.False(spring.isCompressed);
		Assert.Equal(spring.balancedDistanceBetweenSides, spring.GetDistanceBetweenSides(), 1);

		spring = Play<Spring>("level3", "spring");
		Game.Run("wait 3.5");
		Assert.True(spring.isCompressed);
		Game.Run("wait 2");
		Assert.False(spring.isCompressed);
	}

	[Fact]
	public void CornerDraggedPastTheMiddleFoldsTheSquareTillADoubleTapWithAnEmptyBox() {
		var triangle = Play<Triangle>("level4", "triangle");
		Game.Run("drag level4/corner0 0.4 0.4\nwait 1");
		Assert.Equal(Triangle.Status.NonTriangle, triangle.status);
		Game.Run("drag level4/corner0 0.8 0.8\nwait 2");
		Assert.Equal(Triangle.Status.Triangle, triangle.status);
		// The corner's top vertex is on the middle of the top: the square's diagonal.
		Game.Near(new Vector3(1f, 1f, 1f), triangle.meshFilter.mesh.vertices[2]);

		Game.Run("drag level4/tile 2 -1\nwait 0.5\ntap level4/triangle\ntap level4/triangle\nwait 1");
		Assert.Equal(Triangle.Status.Triangle, triangle.status);
		Game.Run("drag level4/tile -2 1\nwait 0.5\ntap level4/triangle\ntap level4/triangle\nwait 1");
		Assert.Equal(Triangle.Status.NonTriangle, triangle.status);
		Game.Near(Vector3.up, triangle.meshFilter.mesh.vertices[2]);
	}

	[Fact]
	public void TriangleBackFromItsPoolFoldsAgainWhenItsLevelIsPlayedAgain() {
		var played = Play<Triangle>("level4", "triangle");
		Game.Run("key Escape\nwait 1\ntap level3\nwait 1.5\nkey Escape\nwait 1\ntap level4\nwait 1.5");
		var triangle = Host.Find("level4/triangle").GetComponent<Triangle>();
		Assert.Equal("level4", Game.Current.name);
		Assert.Equal(Level.Status.Active, Game.Current.status);
		Assert.Same(played, triangle);
		Game.Run("drag level4/corner0 0.8 0.8\nwait 2");
		Assert.Equal(Triangle.Status.Triangle, triangle.status);
	}

	/// <summary>
	/// A corner's point reshapes the vertices its area holds: a new selection, or none without an
	/// area, is taken up at the next update.
	/// </summary>
	[Fact]
	public void CornerPointTakesUpANewVertexSelectionOrNone() {
		var triangle = Play<Triangle>("level4", "triangle");
		var point = triangle.handlers[0].point.GetComponent<ModificationPoint>();
		var selected = new System.Collections.Generic.List<int>(point.selectedVertices);
		point.selectedArea.transform.position = triangle.handlers[1].point.position;
		point.SelectVertices();
		Game.Run("wait 0.1");
		Assert.NotEmpty(point.selectedVertices);
		Assert.NotEqual(selected, point.selectedVertices);
		Assert.False(point.selectedArea.gameObject.activeSelf);

		point.selectedArea = null;
		point.SelectVertices();
		Game.Run("wait 0.1");
		Assert.Empty(point.selectedVertices);
	}

	[Fact]
	public void MagnetsOfATypeSnapAndMoveAsOneTillADoubleTapAndOtherTypesPushApart() {
		var a = Play<Magnetic>("level5", "magnet_plus");
		var b = Host.Find("level5/magnet_plus#1").GetComponent<Magnetic>();
		Game.Run("drag level5/magnet_plus 2 0\nwait 0.5");
		Assert.NotNull(a.Union);
		Assert.Same(a.Union, b.Union);
		Game.Near(b.transform.position + Vector3.left, a.transform.position);

		Vector3 at = b.transform.position;
		Game.Run("drag level5/magnet_plus#1 0 -1\nwait 0.5");
		Game.Near(at + Vector3.back, b.transform.position);
		Game.Near(at + Vector3.back + Vector3.left, a.transform.position);

		Game.Run("tap level5/magnet_plus\ntap level5/magnet_plus\nwait 1");
		Assert.Null(a.Union);
		Assert.Null(b.Union);
		Assert.True(b.transform.position.x - a.transform.position.x > 2f);

		var minus = Play<Magnetic>("level5", "magnet_minus");
		b = Host.Find("level5/magnet_plus#1").GetComponent<Magnetic>();
		Game.Run("drag level5/magnet_minus 0 1\nwait 1");
		Assert.Null(minus.Union);
		Assert.True(b.transform.position.z - minus.transform.position.z > 1.2f);
	}

	[Fact]
	public void TileLeftOverAGatewayBlockIsPulledTowardItsDirection() {
		var tile = Play<Tile>("level6", "tile");
		// Let go half over the block (right), half on the door.
		Game.Run("drag level6/tile 1.5 0\nwait 2");
		Assert.True(tile.transform.localPosition.x > 4f);
		Assert.Equal(Door.Status.Unlocked, Game.Current.door.status);
	}

	/// <summary>
	/// Also the rules of saving: a spring saved compressed comes back compressed, one saved open
	/// comes back open though its level lays it out compressed, and a triangle saved with its
	/// active handler comes back folded by that handler.
	/// </summary>
	[Fact]
	public void LeavingAndResumingKeepsACompressedSpringAndAFoldedTriangle() {
		string prefs = Game.NewPrefs();
		Play<Spring>("level3", "spring", prefs);
		Game.Run("key Escape\nwait 1");
		Assert.True(Resume<Spring>(prefs, "level3/spring").isCompressed);
		Game.Run("tap level3/spring\ntap level3/spring\nwait 1.5\nkey Escape\nwait 1");
		Assert.False(Resume<Spring>(prefs, "level3/spring").isCompressed);

		Play<Triangle>("level4", "triangle", prefs);
		Game.Run("drag level4/corner2 -0.8 -0.8\nwait 1\nkey Escape\nwait 1");
		var triangle = Resume<Triangle>(prefs, "level4/triangle");
		Assert.Equal(Triangle.Status.Triangle, triangle.status);
		Assert.Same(triangle.handlers[2], triangle.activeHandler);
	}

	[Fact]
	public void SpringWithin005OfItsMinimumCountsAsCompressed() {
		var spring = Play<Spring>("level3", "spring");
		Game.Run("tap level3/spring\ntap level3/spring\nwait 1");
		Transform side0 = spring.sides[0].transform, side1 = spring.sides[1].transform;
		side1.position = side0.position + Vector3.right * 1.06f;
		Game.Run("wait 0.02");
		Assert.False(spring.isCompressed);
		side1.position = side0.position + Vector3.right * 1.04f;
		Game.Run("wait 0.02");
		Assert.True(spring.isCompressed);
	}

	/// <summary>
	/// Puts b gap beyond a's right side and hands a's right merger the touch of b's left one.
	/// </summary>
	static void Touch(Magnetic a, Magnetic b, float gap) {
		b.transform.position = a.transform.position + Vector3.right * (1f + gap);
		Merger right = a.mergers.Find(m => m.direction == World.Direction.Right);
		right.mergersInTouch.Add(b.mergers.Find(m => m.direction == World.Direction.Left));
		right.UpdateTriggerInfo();
	}

	[Fact]
	public void MatchingMergersSnapWithin005AndJoinUnionsByTheFourRulesOthersPushApart() {
		Play<Magnetic>("level5", "magnet_plus");
		var m = Array.ConvertAll(new[] { 0, 1, 2, 3 }, i => Host.Find("level5/magnet_plus#" + i).GetComponent<Magnetic>());
		var minus = Host.Find("level5/magnet_minus").GetComponent<Magnetic>();

		// Farther than 0.05 the other tile is pulled in; nearer, this one snaps onto it.
		Touch(m[0], m[1], 0.06f);
		Assert.Null(m[0].Union);
		Assert.True(m[1].GetTile().rigidbody.velocity.x < 0f);
		Touch(m[0], m[1], 0.04f);
		Game.Near(m[1].transform.position + Vector3.left, m[0].transform.position);
		// No union on either side: a new one for both.
		Assert.NotNull(m[0].Union);
		Assert.Same(m[0].Union, m[1].Union);
		Touch(m[2], m[3], 0f);
		Assert.NotSame(m[0].Union, m[2].Union);
		// Two unions merge.
		Touch(m[1], m[2], 0f);
		Assert.All(m, x => Assert.Same(m[0].Union, x.Union));
		// Only the other side's union: this tile joins it; only this side's: the other joins.
		m[3].Union = null;
		Touch(m[3], m[0], 0f);
		Assert.Same(m[0].Union, m[3].Union);
		m[3].Union = null;
		Touch(m[0], m[3], 0f);
		Assert.Same(m[0].Union, m[3].Union);

		Touch(m[0], minus, 0f);
		Assert.Null(minus.Union);
		Assert.True(minus.GetTile().rigidbody.velocity.x > 0f);
	}

	[Fact]
	public void ConstraintPointKeepsATargetOnItsSideOfTheBound() {
		var at = new Vector3(2f, 0f, 3f);
		// Obstacles to the left and back are lower bounds, to the right and front upper bounds,
		// each minDistance short of where the obstacle was hit.
		var cases = new[] {
			(World.Direction.Left, new Vector3(1f, 5f, 9f), new Vector3(2.25f, 5f, 9f), new Vector3(2.5f, 5f, 9f)),
			(World.Direction.Right, new Vector3(3f, 5f, 9f), new Vector3(1.75f, 5f, 9f), new Vector3(1.5f, 5f, 9f)),
			(World.Direction.Back, new Vector3(9f, 5f, 1f), new Vector3(9f, 5f, 3.25f), new Vector3(9f, 5f, 3.5f)),
			(World.Direction.Front, new Vector3(9f, 5f, 4f), new Vector3(9f, 5f, 2.75f), new Vector3(9f, 5f, 2.5f)),
		};
		foreach (var (direction, beyond, onBound, within) in cases) {
			var point = new ConstraintPoint(direction, at, 0.25f);
			Assert.True(point.IsIntersectingBy(beyond));
			Assert.Equal(onBound, point.GetNonIntersectingPosition(beyond));
			Assert.False(point.IsIntersectingBy(within));
			Assert.Equal(within, point.GetNonIntersectingPosition(within));
		}
	}

	[Fact]
	public void GatewayPullsOnlyUnselectedTilesOnTheTilesLayer() {
		var tile = Play<Tile>("level6", "tile");
		var over = new Vector3(3f, 0f, 1f);
		var collider = tile.GetComponentInChildren<BoxCollider>().gameObject;
		collider.layer = 0;
		tile.transform.localPosition = over;
		Game.Run("wait 0.6");
		Game.Near(over, tile.transform.localPosition);
		collider.layer = SceneBuilder.tileLayer;
		tile.dragable.isDragging = true;
		Game.Run("wait 0.5");
		Game.Near(over, tile.transform.localPosition);
		tile.dragable.isDragging = false;
		Game.Run("wait 0.5");
		Assert.True(tile.transform.localPosition.x > 4f);
	}
}
