/*
 * Draws the message in black as a label centered on screen, on every GUI pass.
 */
using UnityEngine;

public class SimpleMessage : MonoBehaviour {
	[Multiline]
	public string message;
	public GUIStyle style;
	public int width = 200; 
	public int height= 200;
	void OnGUI()
	{
		GUI.color = Color.black;
		// Example: with width 200, the label's left edge is 100 pixels left of the screen center.
		GUI.Label(new Rect(Screen.width/2 - width/2, Screen.height/2 - height/2, width,height), message, style);
	}
}
