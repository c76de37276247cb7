/*
 * Confirmation dialog. The caller sets the label, stores an action with OnGranted and opens the
 * first child; OnPermissionGiven hides it and runs the stored action.
 */
using UnityEngine;
using UnityEngine.Events;
using TMPro;


public class PermissionMenuHandler : MonoBehaviour
{
    [SerializeField] public TextMeshProUGUI label;
    UnityAction call;

    public void SetContent(string text)
    {
        label.text = text;
    }

    public void Open()
    {
        transform.GetChild(0).gameObject.SetActive(true);
    }

    public void OnGranted(UnityAction call)
    {
        this.call = call;
    }

    public void OnPermissionGiven()
    {
        transform.GetChild(0).gameObject.SetActive(false);
        call();
    }
}
