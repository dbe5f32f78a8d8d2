// Stands in for the engine's drawing and sound components as plain holders (nothing is drawn or
// heard): Renderer, MeshRenderer, MeshFilter, Camera (with its screen maths), AudioSource,
// AudioClip, and the enums tied to components.
using System;
using System.Collections.Generic;

namespace UnityEngine {

public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

public enum CameraClearFlags { Skybox = 1, SolidColor = 2 }

public class Renderer : Component {
	public bool enabled = true;
	Material[] mats = new Material[0];
	[NonSerialized] List<Material> own = new List<Material>();

	public Material sharedMaterial {
		get { return mats.Length > 0 ? mats[0] : null; }
		set {
			if (mats.Length == 0) mats = new Material[1];
			mats[0] = value;
		}
	}
	// Reading material (or materials) gives this renderer its own copy first, as the engine does.
	public Material material { get { return Own(0); } set { sharedMaterial = value; } }
	public Material[] materials {
		get {
			for (int i = 0; i < mats.Length; i++) Own(i);
			return (Material[])mats.Clone();
		}
	}

	Material Own(int i) {
		var m = i < mats.Length ? mats[i] : null;
		if (m == null || own.Contains(m)) return m;
		own.Add(mats[i] = Copy(m, " (Instance)"));
		return mats[i];
	}
}

public class MeshRenderer : Renderer { }

public class MeshFilter : Component {
	Mesh shared;
	[NonSerialized] Mesh own;

	public Mesh sharedMesh { get { return shared; } set { shared = value; } }
	// Reading mesh gives this filter its own copy first (a new mesh when there is none).
	public Mesh mesh {
		get {
			if (shared == null) own = shared = new Mesh();
			else if (!ReferenceEquals(own, shared)) own = shared = Copy(shared, " Instance");
			return shared;
		}
		set { own = shared = value; }
	}
}

public class Camera : Behaviour {
	public float fieldOfView = 60f, orthographicSize = 5f, nearClipPlane = 0.3f;
	public bool orthographic;
	public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
	public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);

	// The first enabled camera on an active object tagged "MainCamera".
	public static Camera main {
		get {
			foreach (var c in EngineLoop.components)
				if (c is Camera k && k.enabled && k.tag == "MainCamera" && k.gameObject.activeInHierarchy) return k;
			return null;
		}
	}

	public float aspect { get { return (float)Screen.width / Screen.height; } }

	// A screen point (z the distance in front of the camera) in the world: pinhole maths, or a
	// box of orthographicSize half-height.
	public Vector3 ScreenToWorldPoint(Vector3 p) {
		float h = orthographic ? orthographicSize : p.z * (float)Math.Tan(fieldOfView * 0.5 * Math.PI / 180);
		var local = new Vector3((p.x / Screen.width * 2 - 1) * h * aspect, (p.y / Screen.height * 2 - 1) * h, p.z);
		return transform.position + transform.rotation * local;
	}
	// From the near plane through the screen point.
	public Ray ScreenPointToRay(Vector3 p) {
		Vector3 origin = ScreenToWorldPoint(new Vector3(p.x, p.y, nearClipPlane));
		return new Ray(origin, orthographic ? transform.forward : (origin - transform.position).normalized);
	}
}

public class AudioClip : Object { }

public class AudioSource : Behaviour {
	public AudioClip clip;
	public float volume = 1f;

	// There is no sound device: the console is told what plays.
	public void Play() { System.Console.WriteLine("Sound: " + (clip != null ? clip.name : name)); }
}

}
