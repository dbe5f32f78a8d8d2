using System.Xml;
using UnityEngine;

/// <summary>
/// A piece of a level that builds itself from its XML node and gives its data back as one.
/// </summary>
public abstract class GameUnit : MonoBehaviour {
	public abstract void Build(XmlNode data);

	public abstract XmlNode GetData();
}
