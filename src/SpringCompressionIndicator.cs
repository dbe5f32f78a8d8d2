/*
 * Shows a bar between a spring's two sides while they are near their minimum spacing. The bar is
 * sized to the inner gap and fades as that gap widens. Its depth grows as the spring's compression
 * timer runs out. FixedUpdate hides the bar for dummy springs, for spacing beyond the minimum plus
 * 0.5, and for a spring that is already compressed.
 */
using UnityEngine;
using System;

public class SpringCompressionIndicator : MonoBehaviour {

    private float widthMultiplier;

    public Spring spring;
    public Transform indicatorTransform;

	// Use this for initialization
	void Start () {
        // The authored Z scale is kept as the full bar depth, which the elapsed-time fraction
        // later scales.
        widthMultiplier = indicatorTransform.transform.localScale.z;

        Color matDefColor = indicatorTransform.renderer.material.color;
        // The material starts fully opaque; FixedUpdate lowers alpha from there.
        matDefColor.a = 1;
        indicatorTransform.renderer.material.color = matDefColor;
    }

    void FixedUpdate() {
        if (spring.isDummy)
        {
            indicatorTransform.gameObject.SetActive(false);
            return;
        }

        // Rounded to one decimal, so a distance of 1.04 compares as 1.0.
        float dist = (float)Math.Round(spring.GetDistanceBetweenSides(), 1);
        float timeUnnilDecompression = spring.GetRemainingTimeUntilDecompression();
 
        if (dist <= spring.minDistanceBetweenSides + 0.5f)
        {
            if (dist > spring.minDistanceBetweenSides && spring.isCompressed)
            {
                indicatorTransform.gameObject.SetActive(false);
                return;
            }

            transform.position = spring.springCenterPoint;
            indicatorTransform.gameObject.SetActive(true);
            float distInner = spring.GetDistanceBetweenSidesInner();
            float distAlpha = 1;
            if (timeUnnilDecompression > 0) {
                // Fraction of the compression time already elapsed: 0.5 s left of 2 s gives 0.75
                // of the full depth.
                distAlpha = 1 - timeUnnilDecompression / spring.compressionTime;
                distAlpha = distAlpha <= 1 ? distAlpha : 1;
            } else {
                if(spring.isCompressed)
                    indicatorTransform.gameObject.SetActive(false);
            }
            indicatorTransform.localScale = new Vector3(distInner + 0.01f, 0.1f, distAlpha * widthMultiplier);
            float indicatorAlpha = 1;
            if (distInner > 0.2f)
            {
                // The fade range is the minimum plus 0.5, less 0.8. With a minimum of 1 the range
                // is 0.7, so an inner gap of 0.55 gives a delta of 0.35 and an alpha of 0.5.
                float rangeForAlphaSetting = spring.minDistanceBetweenSides + 0.5f - 0.8f;
                float delta = distInner - 0.2f;
                indicatorAlpha = 1 - delta / rangeForAlphaSetting;
            }

            Color matColor = indicatorTransform.renderer.material.color;
            matColor.a = indicatorAlpha;
            
            indicatorTransform.renderer.material.color = matColor;

        }
        else
        {
            indicatorTransform.gameObject.SetActive(false);
        }
    }
}
