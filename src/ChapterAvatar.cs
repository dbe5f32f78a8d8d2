/*
 * Switches a chapter's avatar between its default look and a large planet above a level, and tints
 * its child meshes with a dim color. Initialize runs lazily from each public entry point and
 * records the starting scale and each child renderer's shared material color, which the isDim
 * setter restores when undimming. In the planet state, Update checks the camera distance and, once
 * the camera is within minDistanceToCameraWhenPlanet, tweens the avatar once to positionAsPlanet;
 * each state assignment rearms that check.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ChapterAvatar : MonoBehaviour
{
    public enum State {
        Default,
        Planet
    }

    private bool isInitialized;
    private State _state;
    private Vector3 initScale;
    private Vector3 planetScale =  new Vector3 (10f, 10f, 10f);
    private bool isMovingAwayFromCamera;
    private Vector3 positionAsPlanetAboveLevel = new Vector3 (0, 17f, 0);
    private Vector3 positionAsPlanet = new Vector3 (0, 35f, 30f);
    private float minDistanceToCameraWhenPlanet = 193f;
    public Material dimMaterial;
    private bool _isDim;

    private Dictionary<MeshRenderer, Color> meshes = new Dictionary<MeshRenderer, Color>();

    private void Initialize ()
    {
        if (isInitialized) {
            return;
        }

        isInitialized = true;

        initScale = transform.localScale;
        foreach (var mesh in GetComponentsInChildren<MeshRenderer>()) {
            // Dictionary.Add throws on a duplicate key; the isInitialized guard keeps this loop
            // from running a second time.
            meshes.Add (mesh, mesh.sharedMaterial.color);
        }
    }
    void Update ()
    {
        if (state == State.Planet && Shapist.cameraController != null && !isMovingAwayFromCamera) {

            if (Vector3.Distance (transform.position, Shapist.cameraController.transform.position) <= minDistanceToCameraWhenPlanet) {
                isMovingAwayFromCamera = true;
                Hashtable hash = new Hashtable();
                hash.Add("ease", LeanTweenType.easeInCubic);
                // positionAsPlanet is an absolute world position, not an offset from the level.
                LeanTween.move (gameObject, positionAsPlanet, 2.8f, hash);
            }
        }
    }

    public State state {
        get {
            return _state;
        }
        private set {
            _state = value;
            // Any assignment, even to the same state, clears the flag, so the move away from the
            // camera can fire again.
            isMovingAwayFromCamera = false;
        }
    }

    public bool isDim {
        get {
            return _isDim;
        }
        set {
            Initialize();
            foreach (var rendererInfo in meshes) {
                if (value) {
                    // Assigning through .material gives each renderer its own material instance,
                    // so only this avatar's meshes change color.
                    rendererInfo.Key.material.color = dimMaterial.color;
                }
                else {
                    rendererInfo.Key.material.color = rendererInfo.Value;
                }
            }
            _isDim = value;
        }
    }

    public void ResetToDefault ()
    {
        Initialize();
        state = State.Default;
        transform.localScale = initScale;
    }

    public void SetNearLevelAsPlanet (Level level)
    {
        Initialize();
        state = State.Planet;
        transform.gameObject.SetActive (true);
        // Undims so the planet shows the colors recorded in Initialize.
        isDim = false;
        transform.localScale = planetScale;
        // Placed 17 units above the level's center.
        transform.position = level.centerPosition + positionAsPlanetAboveLevel;
    }
    



}
