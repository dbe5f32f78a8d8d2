/*
 * Shows an attention icon for a bound Triangle while three things hold: its active corner handler
 * is near its starting point, nothing is inside the triangle's box trigger, and the shape is in
 * Triangle status. Install binds the triangle; Uninstall hides the indicator and unbinds it.
 * Initialize runs once and hides the mesh until the first live Update.
 */
using UnityEngine;

public class TriangleAttentionIcon : MonoBehaviour {

    bool isInitialized;

    Triangle triangle;
    MeshRenderer meshRenderer;
    BasicIndicator indicator;

    void Start() {
        Initialize();
    }

    public void Initialize() {
        if (isInitialized) return;
        isInitialized = true;
        meshRenderer = GetComponentInChildren<MeshRenderer>();
        indicator = meshRenderer.GetComponent<BasicIndicator>();
        meshRenderer.enabled = false;

    }

    public void Install(Triangle triangle) {
        Initialize();
        this.triangle = triangle;
    }

    public void Uninstall() {
        Initialize();
        indicator.SetActive(false, 0);
        triangle = null;
        
    }


	// Update is called once per frame
	void Update () {
        // Nothing is updated before initialization, without a bound triangle, or while that
        // triangle is a dummy.
        if (!isInitialized || triangle == null || (triangle != null && triangle.isDummy)) {
            return;
        }

        // On the first live frame the mesh is shown and the indicator is set inactive, with 0 as
        // the second argument.
        if (!meshRenderer.enabled) {
            meshRenderer.enabled = true;
            indicator.SetActive(false, 0);
        }


        if (triangle.activeHandler != null) {

            if (triangle.activeHandler.distanceToInitPosAlpha < 0.2
                && triangle.boxTrigger.colliders.Count == 0
                && triangle.status == Triangle.Status.Triangle) {

                // The icon moves to the handler's square-sign position whenever it is shown.
                transform.localPosition = triangle.activeHandler.squareSignPosition;
                indicator.SetActive(true);
            } else {
                indicator.SetActive(false);
            }
        } else {
            indicator.SetActive(false);
        }
       
	}
}
