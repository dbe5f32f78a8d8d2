/*
 * Loops background audio forever once enabled: it plays for a random 10–20 s (by default), fades
 * to silence, stays silent for a random time, then fades back in. LeanTween drives the fades
 * through SetVolume. Each wait of fadingDuration matches the tween length, so each phase starts
 * only after the previous fade ends.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BackgroundSound : MonoBehaviour {
	public AudioSource source;
	public float playingMinSec = 10f;
	public float playingMaxSec = 20f;
	public float fadingDuration = 10f;
	public float momentOfSilenceMinSec = 5f;
	public float momentOfSilenceMaxSec = 15f;

	void OnEnable () {
		StartCoroutine(StartCo());
	}
	
	IEnumerator StartCo () {
		source.Play();
		Hashtable options = new Hashtable();
		// Read once before the loop, so every fade-in returns to the volume the source had when
		// enabled, not to a later changed value.
		float initVolume = source.volume;
		while (true) {
			yield return new WaitForSeconds(Random.Range(playingMinSec, playingMaxSec));
			options.Clear();
			options.Add("ease", LeanTweenType.easeInOutSine);
			LeanTween.value(gameObject, SetVolume, initVolume, 0f, fadingDuration, options);
			yield return new WaitForSeconds(fadingDuration);
			yield return new WaitForSeconds(Random.Range(momentOfSilenceMinSec, momentOfSilenceMaxSec));
			options.Clear();
			options.Add("ease", LeanTweenType.easeInSine);
			LeanTween.value(gameObject, SetVolume, 0f, initVolume, fadingDuration, options);
			yield return new WaitForSeconds(fadingDuration);
		}
	}
	void SetVolume (float volume) {
		source.volume = volume;
	}
}
