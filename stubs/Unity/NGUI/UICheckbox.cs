// Stand-in of the NGUI UI library: UICheckbox, keeping its checked state.
using System;
using UnityEngine;

/// <summary>
/// A check box. Setting isChecked to another value raises onStateChange.
/// </summary>
public class UICheckbox : MonoBehaviour
{
    public Action<bool> onStateChange;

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
        }
    }
}
