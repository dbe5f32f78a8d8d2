using System;
using System.Globalization;
using TouchScript;
using TouchScript.Gestures;
using UnityEngine;

/// <summary>
/// The start: builds the scene for the start mode given as the argument (default, fast,
/// webplayer, editor), then acts as the engine's input device and view, one command a line from
/// standard input, until the input ends or the game quits.
/// </summary>
public static class Program {
	public static int Main(string[] args) {
		var mode = Shapist.StartStatus.Default;
		if (args.Length > 0 && !Enum.TryParse(args[0], true, out mode)) {
			Console.Error.WriteLine("Usage: start [default|fast|webplayer|editor] < commands");
			return 2;
		}
		SceneBuilder.Build(mode);
		EngineLoop.Frame();
		string line;
		while (!EngineLoop.quitRequested && (line = Console.ReadLine()) != null) {
			try {
				string answer = Host.Run(line);
				if (answer != null) {
					Console.WriteLine(answer);
				}
			} catch (Exception e) when (e is FormatException || e is ArgumentException) {
				Console.WriteLine("? " + e.Message);
			}
		}
		return 0;
	}
}

/// <summary>
/// The commands: wait SECONDS, key NAME, tap NAME, drag NAME DX DZ, send NAME METHOD [ARG], state.
/// NAME is an object's name or the end of its path ("level1/door"), with "#N" for its N-th match.
/// </summary>
public static class Host {
	public const int dragFrames = 20;

	public static string Run(string line) {
		string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0) {
			return null;
		}
		switch (words[0]) {
		case "wait":
			EngineLoop.Run(Number(words, 1));
			return null;
		case "key":
			Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), Word(words, 1), true));
			EngineLoop.Frame();
			return null;
		case "tap":
			GestureHost.Tap(Find(Word(words, 1), true));
			EngineLoop.Frame();
			return null;
		case "drag":
			GestureHost.Drag(Find(Word(words, 1), true), new Vector3(Number(words, 2), 0f, Number(words, 3)), dragFrames);
			for (int i = 0; i < dragFrames + 2; i++) {
				EngineLoop.Frame();
			}
			return null;
		case "send":
			Find(Word(words, 1)).SendMessage(Word(words, 2), string.Join(" ", words, Math.Min(3, words.Length), Math.Max(0, words.Length - 3)));
			EngineLoop.Frame();
			return null;
		case "state":
			return State();
		}
		throw new FormatException("unknown command: " + words[0]);
	}

	/// <summary>
	/// Game status, current level and its status, door status, menu status, camera position,
	/// progression's current and latest unlocked level, and whether the full game is bought.
	/// </summary>
	public static string State() {
		Level level = Shapist.levelManager.currentLevel;
		return string.Format(CultureInfo.InvariantCulture,
			"game={0} level={1} levelStatus={2} door={3} menu={4} camera={5} current={6} latest={7} bought={8}",
			Shapist.status, level != null ? level.name : "-", level != null ? level.status.ToString() : "-",
			level != null && level.door != null ? level.door.status.ToString() : "-", Shapist.menu.status,
			Shapist.cameraController.transform.position, Shapist.progression.currentLevelName,
			Shapist.progression.latestUnlockedLevelName, Shapist.progression.fullGameIsBought);
	}

	/// <summary>
	/// The active object of that name; "a/b" is a b with an a among its ancestors. A touched one
	/// has gestures (a pool's holder of the same name has none).
	/// </summary>
	public static GameObject Find(string name, bool isTouched = false) {
		int index = 0;
		int mark = name.LastIndexOf('#');
		if (mark > 0) {
			index = int.Parse(name.Substring(mark + 1), CultureInfo.InvariantCulture);
			name = name.Substring(0, mark);
		}
		string[] names = name.Split('/');
		foreach (Transform t in UnityEngine.Object.FindObjectsOfType<Transform>()) {
			if (t.gameObject.activeInHierarchy && IsNamed(t, names, names.Length - 1) && (!isTouched || t.GetComponent<Gesture>() != null) && index-- == 0) {
				return t.gameObject;
			}
		}
		throw new ArgumentException("no active object named " + name);
	}

	static bool IsNamed(Transform t, string[] names, int last) {
		if (t.name != names[last]) {
			return false;
		}
		for (t = t.parent; t != null && last > 0; t = t.parent) {
			if (t.name == names[last - 1]) {
				last--;
			}
		}
		return last == 0;
	}

	static string Word(string[] words, int i) {
		if (i >= words.Length) {
			throw new FormatException("missing argument");
		}
		return words[i];
	}

	static float Number(string[] words, int i) {
		return float.Parse(Word(words, i), CultureInfo.InvariantCulture);
	}
}
