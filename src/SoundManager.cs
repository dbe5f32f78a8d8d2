/*
 * Plays named sounds: the singleton's list is searched for the first source whose clip name
 * matches.
 */
using UnityEngine;
using System.Collections.Generic;

public class SoundManager : Singleton<SoundManager> {
	public List<AudioSource> audios = new List<AudioSource>();

	public static void Play(string soundName) {
		// On no match a warning is logged and nothing plays.
		AudioSource a = Instance.audios.Find(audio => audio.clip.name == soundName);
		if (a != null) {
			a.Play();
		} else 
			Debug.LogWarning("Couldn't find a sound with a name " + soundName);
	}
}
