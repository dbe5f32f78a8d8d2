/*
 * This component does nothing: Start and Update have empty bodies.
 */
using UnityEngine;

public class InteractiveTexture : MonoBehaviour {
	

	private void Start () {
	
	}

	private void Update () {
	
	}
}
