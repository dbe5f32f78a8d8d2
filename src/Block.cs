/*
 * A GameUnit that instantiates its body prefab as a child at its own origin when it has none,
 * draws a red wire box while it has no body, and takes its position from an XML node.
 */
using System.Xml;
using UnityEngine;

[ExecuteInEditMode]
public class Block : GameUnit 
{
	public Transform bodyPrefab;
	public Transform body;

	void Start ()
	{
		ShowBody();
	}

	// Update is called once per frame
	void Update () 
	{
		
	}

	void OnDrawGizmos ()
	{
		if (body) {
			return;
		}
		Gizmos.color = Color.red;
		// The box is centred half its size away from the transform, so one corner sits on the
		// transform position.
		Gizmos.DrawWireCube (transform.position + new Vector3 (0.5f, 0.25f, 0.5f), new Vector3(1f, 0.5f, 1f));
	}

	private void ShowBody ()
	{
		// Skips when a body exists or no prefab is set, so Start, which also runs in edit mode,
		// does not stack extra bodies.
		if (body || !bodyPrefab) {
			return;
		}
		body = Instantiate (bodyPrefab) as Transform;
		body.parent = this.transform;
		body.localPosition = Vector3.zero;
		body.name = "BlockBody";
	}

	public override void Build (XmlNode data)
	{
		// Expects a child transform element with a position attribute; a missing element or
		// attribute makes the lookups below throw.
		XmlNode transform = data.SelectSingleNode ("transform");
		string prefabId = data.Attributes["prefabId"].Value;

		Vector3 position = EString.GetVector3 (transform.Attributes["position"].Value);
		Vector3 rotation = EString.GetVector3 (transform.Attributes["rotation"].Value);
		this.transform.position = position;
	}

	public override XmlNode GetData ()
	{
		return null;
	}
}
