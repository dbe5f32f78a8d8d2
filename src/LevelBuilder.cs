using UnityEngine;
using System.Xml.Serialization;


/// <summary>
/// Holds no state or behaviour; both Unity callbacks are empty.
/// </summary>
public class LevelBuilder : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{

	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}
}
