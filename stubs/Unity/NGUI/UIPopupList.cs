// Stand-in of the NGUI UI library: UIPopupList, the drop-down list, keeping its items and selection.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A drop-down list. Setting selection to another value raises onSelectionChange.
/// </summary>
public class UIPopupList : MonoBehaviour
{
    public List<string> items = new List<string>();

    public Action<string> onSelectionChange;

    [SerializeField] private string _selection;

    public string selection
    {
        get { return _selection; }
        set
        {
            if (value == _selection)
            {
                return;
            }

            _selection = value;
            if (onSelectionChange != null)
            {
                onSelectionChange(value);
            }
        }
    }
}
