// Stand-in of the NGUI UI library: UIInput, the text field, with the project's OnTextChanged/OnSelected events.
using System;
using UnityEngine;

/// <summary>
/// A text field. Setting text shows it in label and raises OnTextChanged when it changes;
/// setting selected raises OnSelected when it changes, and a field just selected goes on from the text
/// its label shows. onSubmit is called by whoever submits.
/// </summary>
public class UIInput : MonoBehaviour
{
    public UILabel label;

    public Action<string> onSubmit;

    public event Action<UIInput, string> OnTextChanged;
    public event Action<UIInput, bool> OnSelected;

    [SerializeField] private string _text = string.Empty;
    private bool _selected;

    /// <summary>
    /// Without a label set, the field shows its text in the label on its own object or below it.
    /// </summary>
    private void Awake()
    {
        if (label == null)
        {
            label = GetComponentInChildren<UILabel>();
        }
    }

    public string text
    {
        get { return _text; }
        set
        {
            string newText = value ?? string.Empty;
            if (newText == _text)
            {
                return;
            }

            _text = newText;
            if (label != null)
            {
                label.text = newText;
            }
            if (OnTextChanged != null)
            {
                OnTextChanged(this, newText);
            }
        }
    }

    public bool selected
    {
        get { return _selected; }
        set
        {
            if (value == _selected)
            {
                return;
            }

            _selected = value;
            if (OnSelected != null)
            {
                OnSelected(this, value);
            }
            if (value && label != null)
            {
                _text = label.text;
            }
        }
    }

    /// <summary>Typed text, as NGUI's camera hands it to the selected field.</summary>
    private void OnInput(string input)
    {
        if (_selected)
        {
            text += input;
        }
    }

    /// <summary>Return submits the selected field's text and leaves the field.</summary>
    private void Update()
    {
        if (_selected && Input.GetKeyDown(KeyCode.Return))
        {
            if (onSubmit != null)
            {
                onSubmit(_text);
            }
            selected = false;
        }
    }
}
