// Stands in for TouchScript (the gesture library): tap, press, release and pan gestures with their
// states and events. There is no touch input here; the host (the start's commands, a test) makes a
// gesture happen on an object through TouchScript.GestureHost.
using System;
using UnityEngine;
using TouchScript.Gestures;

namespace TouchScript.Gestures {
	public class GestureStateChangeEventArgs : EventArgs {
		public Gesture.GestureState State { get; private set; }
		public Gesture.GestureState PreviousState { get; private set; }

		public GestureStateChangeEventArgs(Gesture.GestureState state, Gesture.GestureState previousState) {
			State = state;
			PreviousState = previousState;
		}
	}

	public class Gesture : MonoBehaviour {
		// As in the library, Recognized is another name for Ended.
		public enum GestureState { Possible, Began, Changed, Ended, Recognized = Ended }

		public event EventHandler<GestureStateChangeEventArgs> StateChanged;
		public GestureState State { get; private set; }

		internal void SetState(GestureState state) {
			GestureState previous = State;
			State = state;
			StateChanged?.Invoke(this, new GestureStateChangeEventArgs(state, previous));
			// An ended gesture is ready for the next touch.
			if (state == GestureState.Ended) {
				State = GestureState.Possible;
			}
		}

		internal virtual void Recognize() {
			SetState(GestureState.Recognized);
		}
	}

	public class TapGesture : Gesture {
		public event EventHandler<EventArgs> Tapped;

		internal override void Recognize() {
			base.Recognize();
			Tapped?.Invoke(this, EventArgs.Empty);
		}
	}

	public class PressGesture : Gesture {
		public event EventHandler<EventArgs> Pressed;

		internal override void Recognize() {
			base.Recognize();
			Pressed?.Invoke(this, EventArgs.Empty);
		}
	}

	public class ReleaseGesture : Gesture {
		public event EventHandler<EventArgs> Released;

		internal override void Recognize() {
			base.Recognize();
			Released?.Invoke(this, EventArgs.Empty);
		}
	}

	public class PanGesture : Simple.SimplePanGesture { }
}

namespace TouchScript.Gestures.Simple {
	public class SimpleGesture : Gesture { }

	public class SimplePanGesture : SimpleGesture {
		// A pan shorter than this (world units) is no pan.
		public float MovementThreshold { get; set; }
		public Vector3 WorldDeltaPosition { get; private set; }

		internal void Move(GestureState state, Vector3 worldDelta) {
			WorldDeltaPosition = worldDelta;
			SetState(state);
		}
	}
}

namespace TouchScript {
	/// <summary>
	/// The host's finger: makes gestures happen on an object. Only enabled gestures on an active
	/// object react.
	/// </summary>
	public static class GestureHost {
		/// <summary>Press, release, then tap, all at once.</summary>
		public static void Tap(GameObject target) {
			foreach (Gesture g in Find<PressGesture>(target)) g.Recognize();
			foreach (Gesture g in Find<ReleaseGesture>(target)) g.Recognize();
			foreach (Gesture g in Find<TapGesture>(target)) g.Recognize();
		}

		/// <summary>
		/// Press and pan Began now; then one Changed each frame for `steps` frames, each moving
		/// worldDelta / steps; on the frame after, pan Ended and release. It ends after steps + 1
		/// frames.
		/// </summary>
		public static void Drag(GameObject target, Vector3 worldDelta, int steps) {
			steps = Math.Max(steps, 1);
			foreach (Gesture g in Find<PressGesture>(target)) g.Recognize();
			var pans = Array.FindAll(Find<PanGesture>(target), p => worldDelta.magnitude >= p.MovementThreshold);
			foreach (var p in pans) p.Move(Gesture.GestureState.Began, Vector3.zero);
			int step = 0;
			Action tick = null;
			tick = () => {
				// A gesture disabled or deactivated mid-pan hears no more of it, as a cancelled one.
				pans = Array.FindAll(pans, p => p.enabled && p.gameObject.activeInHierarchy);
				if (++step <= steps) {
					foreach (var p in pans) p.Move(Gesture.GestureState.Changed, worldDelta / steps);
					return;
				}
				EngineLoop.Ticked -= tick;
				foreach (var p in pans) p.Move(Gesture.GestureState.Ended, Vector3.zero);
				foreach (Gesture g in Find<ReleaseGesture>(target)) g.Recognize();
			};
			EngineLoop.Ticked += tick;
		}

		static T[] Find<T>(GameObject target) where T : Gesture {
			if (target == null || !target.activeInHierarchy) {
				return new T[0];
			}
			return Array.FindAll(target.GetComponents<T>(), g => g.enabled);
		}
	}
}
