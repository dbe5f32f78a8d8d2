/*
 * An Icon that repeatedly demonstrates a move. Each cycle it appears at a position, scales from
 * initScale to endScale while fading in, slides along direction, fades out, and starts over until
 * Stop clears isAnimating. When the loop ends, the icon goes back to its pool if it has a pool
 * object; otherwise it is destroyed.
 */
using System.Collections;
using UnityEngine;

public class MoveIcon : Icon
{
    private bool isAnimating;
    public Vector3 initScale = new Vector3(1f, 1f, 1f);
    public Vector3 endScale = new Vector3(1f, 1f, 1f);
    public float animationTime = 0.3f;
    public override void Initialize()
    {
        base.Initialize();
    }

    public void Animate(Vector3 position, Vector3 direction)
    {
        StartCoroutine(AnimateCo(position, direction, null));
    }

    public void Animate(Vector3 position, Vector3 direction, Transform parent)
    {
        StartCoroutine(AnimateCo(position, direction, parent));
    }

    public void Stop()
    {
        isAnimating = false;
    }

    private IEnumerator AnimateCo(Vector3 position, Vector3 direction, Transform parent)
    {
        isAnimating = true;
        while (isAnimating) {
            if (!isInitialized) {
                Initialize();
            }
            // Movement time grows with length: a direction of length 3 takes 0.99 s.
            float movingDuration = direction.magnitude*0.33f;
            iconTransformCached.gameObject.SetActive(true);

            if (parent != null) {
                transform.parent = parent;
            }
            // Each cycle restarts from the same position, because the previous move tween shifted
            // the transform.
            transform.position = position;

            // Clears tweens left from the previous cycle before starting new ones.
            LeanTween.cancel(this.gameObject);

            Hashtable hash = new Hashtable();
            hash.Add("ease", LeanTweenType.easeOutExpo);

            iconTransformCached.localScale = initScale;
            LeanTween.scale(iconTransformCached.gameObject, endScale, 0.25f, hash);

            iconMesh.material.color = new Color(iconMesh.material.color.r, iconMesh.material.color.g, iconMesh.material.color.b, 1);
            LeanTween.alpha(iconTransformCached.gameObject, 1f, 0.5f);
            yield return new WaitForSeconds(0.5f);
            hash.Clear();
            hash.Add("ease", LeanTweenType.easeInOutSine);
            LeanTween.move(this.gameObject, transform.position + direction, movingDuration, hash);
            yield return new WaitForSeconds(movingDuration);
            LeanTween.alpha(iconTransformCached.gameObject, 0f, 0.1f);

            // isAnimating is checked only at the top of the loop, so a cycle under way still runs
            // to its end after Stop.
            yield return new WaitForSeconds(0.5f);

        }

        if (poolObject != null) {
            poolObject.isSpawned = false;
        }
        else {
            Destroy(this.gameObject);
        }
    }
}
