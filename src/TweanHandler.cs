/*
 * Plays short LeanTween scale animations: a pulse relative to the scale captured in Start, and a
 * tween to a uniform absolute scale.
 */
using UnityEngine;

public class TweanHandler : MonoBehaviour
{
    private Vector3 initialScale;

    private void Start()
    {
        initialScale = transform.localScale;
    }

    public void ScaleInOut(float factor = 0.95f)
    {
        // Example: factor 0.95 shrinks to 95% in 0.1 s, then returns in 0.1 s.
        Vector3 scale = initialScale * factor;
        LeanTween.scale(gameObject, scale, 0.1f).setOnComplete(() =>
        LeanTween.scale(gameObject, initialScale, 0.1f)
        );
    }

    public void SetScale(float scale)
    {
        LeanTween.scale(gameObject, Vector3.one * scale, 0.1f).setEaseInQuint();
    }
}
