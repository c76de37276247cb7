/*
 * Animates the sign's first child with LeanTween, bobbing it between -verticalOffset and
 * verticalOffset and spinning it about the up axis, each cycle lasting 1 / speed seconds.
 */
using UnityEngine;

public class InfoSignHandler : MonoBehaviour
{
    public float verticalSpeed;
    public float verticalOffset;
    public float rotationSpeed;
    private Transform parent;

    void Start()
    {
        parent = transform.GetChild(0);
        parent.localPosition = new Vector3(0, -verticalOffset, 0);
        LeanTween.moveLocalY(parent.gameObject, verticalOffset, 1 / verticalSpeed).setEaseInOutCubic().setLoopPingPong();
        LeanTween.rotateAround(parent.gameObject, Vector3.up, 360, 1 / rotationSpeed).setLoopClamp();
    }
}
