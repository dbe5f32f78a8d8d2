using System;
using System.IO;
using UnityEngine;
using Xunit;

// The engine stand-in is one static world, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game as the start does, on PlayerPrefs of the test's own, and drives it with the
/// start's commands.
/// </summary>
static class Game {
	public static string NewPrefs() {
		return Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid().ToString("N") + ".json");
	}

	public static Shapist Start(Shapist.StartStatus mode, string prefs = null) {
		EngineLoop.Reset();
		Environment.SetEnvironmentVariable("PLAYERPREFS_PATH", prefs ?? NewPrefs());
		Shapist shapist = SceneBuilder.Build(mode);
		EngineLoop.Frame();
		return shapist;
	}

	/// <summary>
	/// Runs the start's commands, one a line; returns what the last one answered.
	/// </summary>
	public static string Run(string commands) {
		string answer = null;
		foreach (string line in commands.Split('\n')) {
			answer = Host.Run(line);
		}
		Assert.Empty(EngineLoop.errors);
		return answer;
	}

	public static void Near(Vector3 expected, Vector3 actual) {
		Assert.True(Vector3.Distance(expected, actual) < 0.01f, expected + " != " + actual);
	}

	public static Level Current {
		get { return Shapist.levelManager.currentLevel; }
	}
}
