/*
 * Moves a list of point transforms between two layouts. Seal puts every point back at the logo's
 * local origin. SetDoor tweens each point toward a screen corner, projected through the given
 * camera, to open a hole.
 */
using System.Collections;
using System.Collections.Generic;
using TouchScript.Gestures;
using UnityEngine;

public class Logo : MonoBehaviour
{
    public List<Transform> points;
    
    public float length = 100f;
    public int holeSize = 10;

    public void Seal()
    {
        foreach (var item in points)
        {
            item.transform.localPosition = Vector3.zero;
        }
    }

    public void SetDoor(Camera camera, float time = 1.5f)
    {
        for (int i = 0; i < points.Count; i++)
        {
            // Indices 0 to 3 map to the top-left, top-right, bottom-right and bottom-left screen
            // corners. Any further point keeps Vector3.zero as its screen target.
            Vector3 target = Vector3.zero;
            
            switch (i)
            {
                case 0:
                    // holeSize is used as the screen-space z, the distance from the camera at
                    // which the corner is projected into the world.
                    target = new Vector3(0, Screen.height, holeSize);
                    break;
                case 1:
                    target = new Vector3(Screen.width, Screen.height, holeSize);
                    break;
                case 2:
                    target = new Vector3(Screen.width, 0, holeSize);
                    break;
                case 3:
                    target = new Vector3(0, 0, holeSize);
                    break;
            }

            Vector3 targetWorld = camera.ScreenToWorldPoint(target);
            // Height is kept at the logo's own y, so points move only across that plane. For
            // example, on a 1920x1080 screen, point 1 projects from (1920, 1080, 10).
            Vector3 resTarget = new Vector3(targetWorld.x, transform.position.y, targetWorld.z);
            var options = new Hashtable();
            options.Add("ease", LeanTweenType.easeInOutSine);
            LeanTween.move(points[i].gameObject, resTarget, time, options);
        }
    }
}
