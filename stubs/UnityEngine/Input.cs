// Stands in for the engine's input (UnityEngine): keys, the mouse and touches, set by the host
// (the start's commands or a test) instead of a device.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
		static readonly bool[] mouseButtons = new bool[3];
		static Touch[] currentTouches = new Touch[0];

		public static Vector3 mousePosition { get; set; }
		public static Touch[] touches => (Touch[])currentTouches.Clone();
		public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
		public static bool GetMouseButton(int button) => mouseButtons[button];

		// The host's side: a key is down for the current frame only; buttons and touches stay as set.
		public static void PressKey(KeyCode key) => keysDown.Add(key);
		public static void SetMouseButton(int button, bool isDown) => mouseButtons[button] = isDown;
		public static void SetTouches(Touch[] touches) => currentTouches = touches ?? new Touch[0];
		// The frame loop calls it when a frame ends.
		public static void EndFrame() => keysDown.Clear();
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public int fingerId;
		public Vector2 position, deltaPosition;
		public float deltaTime;
		public int tapCount;
		public TouchPhase phase;
	}

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127, UpArrow = 273, DownArrow, RightArrow, LeftArrow
	}
}
