/*
 * Runs timed callbacks as coroutines on a singleton that is created on first use; options may hold
 * an onUpdate action called once per frame and an onEnd action called after the time has passed.
 */
using System;
using System.Collections;
using UnityEngine;

public class Timer : Singleton<Timer> {

    static IEnumerator SetNewTimerCo (float seconds,Hashtable options) {

        float progress = 0f;
        // Elapsed time is added after onUpdate, so onUpdate runs at least once for positive
        // seconds; with zero or negative seconds the loop is skipped and onEnd runs right inside
        // StartCoroutine.
        while (progress < seconds) {

            if (options.Contains("onUpdate")) {
                Action onUpdate = (Action) options["onUpdate"];
                onUpdate();
            }

            progress += Time.deltaTime;
            yield return new WaitForEndOfFrame ();

        }
        if (options.Contains("onEnd")) {
            Action onEnd = (Action) options["onEnd"];

            onEnd();
        }
    }
    public static int SetNewTimer (float seconds, Action onEnd) {
        Hashtable options = new Hashtable();
        options.Add("onEnd", onEnd);
        return SetNewTimer (seconds,options);
    }
    public static int SetNewTimer (float seconds, Action onEnd, Action onUpdate) {
        Hashtable options = new Hashtable();
        options.Add("onEnd", onEnd);
        options.Add("onUpdate", onUpdate);
        return SetNewTimer (seconds,options);
    }
    public static int SetNewTimer (float seconds,Hashtable options) {

        if (!isDefined) {
            HComponent.Create<Timer> ("~Timer");
        }
        Instance.StartCoroutine (SetNewTimerCo (seconds,options));
        return 0;
    }
    public static void Stop (int id) {}
    public static void Resume (int id) {}
    public static void Cancel (int id) {}
}
