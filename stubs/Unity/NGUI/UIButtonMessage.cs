// Stand-in of the NGUI UI library: UIButtonMessage, which turns a click into a message sent by name.
using UnityEngine;

/// <summary>
/// On click, sends functionName (with this button's object as the argument) to target, or to
/// this object when target is not set. Private methods are reached, as with any SendMessage.
/// </summary>
public class UIButtonMessage : MonoBehaviour
{
    public GameObject target;
    public string functionName;

    private void OnClick()
    {
        if (!enabled || string.IsNullOrEmpty(functionName))
        {
            return;
        }

        GameObject receiver = target != null ? target : gameObject;
        receiver.SendMessage(functionName, gameObject);
    }
}
