/*
 * Slides and scales the attached menu in and out. Start records the placed position and scale,
 * collapses the menu to x = 0 at zero scale, then tweens it back over 0.15 seconds. FadeOut tweens
 * it back to the collapsed state.
 */
using UnityEngine;



public class BuildMenuHandler : MonoBehaviour
{
    Vector3 initialPos;
    Vector3 initialScale;

    void Start()
    {
        initialPos = transform.position;
        initialScale = transform.localScale;
        transform.position = new Vector3(0, initialPos.y, initialPos.z);
        transform.localScale = Vector3.zero;
        FadeIn();

    }

    public void FadeIn()
    {
        LeanTween.move(gameObject, initialPos, .15f).setEaseInQuint();
        LeanTween.scale(gameObject, initialScale, .15f).setEaseInQuint();
    }
    public void FadeOut()
    {
        LeanTween.move(gameObject, new Vector3(0, initialPos.y, initialPos.z), .15f).setEaseInQuint();
        LeanTween.scale(gameObject, Vector3.zero, .15f).setEaseInQuint();
    }

}
