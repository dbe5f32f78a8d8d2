/*
 * Plays an exit animation on request. Deconstruct moves the frame 40 units up over 2 seconds,
 * releases the indicator body to gravity with a downward, spinning and sideways impulse, and
 * deactivates the object after 5 seconds.
 */
using UnityEngine;
using System.Collections;

public class LoadingIndicator : MonoBehaviour
{
    public Rigidbody indicatorBody;
    public Transform frame;

    public void Deconstruct()
    {
        StartCoroutine(DeconstructCo());
    }

    IEnumerator DeconstructCo()
    {
        LeanTween.move(frame.gameObject, frame.transform.position + Vector3.up * 40f, 2f);

        indicatorBody.isKinematic = false;
        indicatorBody.useGravity = true;
        indicatorBody.AddForce(Vector3.down * 3f, ForceMode.Impulse);
        indicatorBody.AddTorque(Vector3.down * 1f, ForceMode.Impulse);
        indicatorBody.AddForce((Vector3.right + Vector3.forward) * 3f, ForceMode.Impulse);

        yield return new WaitForSeconds(5f);

        gameObject.SetActive(false);
    }
}
