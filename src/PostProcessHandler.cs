/*
 * Each physics step, sets the volume's depth-of-field focus distance to 1.4 times the main
 * camera's height.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

public class PostProcessHandler : MonoBehaviour
{
    Volume volume;
    DepthOfField dof;

    private void Start() {

        volume = GetComponent<Volume>();
        volume.profile.TryGet(out dof);
    }

    private void FixedUpdate() {

        dof.focusDistance.value = Camera.main.transform.position.y * 1.4f;
    }
}
