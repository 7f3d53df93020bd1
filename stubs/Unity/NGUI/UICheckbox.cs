// Stand-in of the NGUI UI library: UICheckbox, keeping its checked state.
using System;
using UnityEngine;

/// <summary>
/// A check box. A click toggles it; setting isChecked to another value raises onStateChange and
/// sends functionName (with the state) to eventReceiver.
/// </summary>
public class UICheckbox : MonoBehaviour
{
    public Action<bool> onStateChange;

    public GameObject eventReceiver;
    public string functionName = "OnActivate";

    [SerializeField] private bool _isChecked;

    public bool isChecked
    {
        get { return _isChecked; }
        set
        {
            if (value == _isChecked)
            {
                return;
            }

            _isChecked = value;
            if (onStateChange != null)
            {
                onStateChange(value);
            }
            if (eventReceiver != null && !string.IsNullOrEmpty(functionName))
            {
                eventReceiver.SendMessage(functionName, value, SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    private void OnClick()
    {
        if (enabled)
        {
            isChecked = !isChecked;
        }
    }
}
