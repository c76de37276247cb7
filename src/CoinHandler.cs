/*
 * Spins the coin about axis every physics step. StartMoving tweens it toward targetPos while a
 * ping-pong tween raises y to height and back, then destroys the coin when duration ends.
 */
using UnityEngine;

public class CoinHandler : MonoBehaviour
{
    public float duration;
    public float height = 0.6f;

    public Vector3 axis;
    public float rotationSpeed;

    [HideInInspector]
    public Vector3 targetPos;

    
    private void FixedUpdate()
    {
        transform.RotateAround(transform.position, axis, rotationSpeed);
    }



    public void StartMoving()
    {
        transform.LeanMove(targetPos, duration);
        transform.LeanMoveY(height, duration/2).setLoopPingPong(1).setEaseOutQuint();

        Destroy(gameObject, duration);
    }

}
