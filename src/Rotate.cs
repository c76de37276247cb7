/*
 * Spins the object endlessly about its local X axis, taking 60 / rpm seconds per turn.
 */
using UnityEngine;

public class Rotate : MonoBehaviour
{
    public float rpm;

    private void Start()
    {
        LeanTween.rotateAroundLocal(gameObject, Vector3.right, -360, 60 / rpm).setLoopClamp();
    }
}
