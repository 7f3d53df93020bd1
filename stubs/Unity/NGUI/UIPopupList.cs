// Stand-in of the NGUI UI library: UIPopupList, the drop-down list, keeping its items and selection.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A drop-down list. Setting selection to another value shows it in textLabel and raises onSelectionChange.
/// </summary>
public class UIPopupList : MonoBehaviour
{
    public List<string> items = new List<string>();

    public UILabel textLabel;

    public Action<string> onSelectionChange;

    [SerializeField] private string _selection;

    /// <summary>With nothing selected yet, the first item is chosen, as NGUI does when the list starts.</summary>
    private void Start()
    {
        if (string.IsNullOrEmpty(_selection) && items.Count > 0)
        {
            selection = items[0];
        }
    }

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
            if (textLabel != null)
            {
                textLabel.text = value;
            }
            if (onSelectionChange != null)
            {
                onSelectionChange(value);
            }
        }
    }
}
