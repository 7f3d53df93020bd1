using UnityEngine;
using System.Collections.Generic;
using Norveren;

public class BaseRedactorComponent : SceneComponent
{
    public void Write(Dictionary<string, object> dictionary, string key, object value)
    {
        if(dictionary.ContainsKey(key))
        {
            dictionary[key] = value;
        }
        else
        {
            dictionary.Add(key, value);
        }
    }

    public void Remove(Dictionary<string, object> dictionary, string key)
    {
        if(dictionary.ContainsKey(key))
        {
            dictionary.Remove(key);
        }
    }

    public void ResetInputField(UIInput inputField)
    {
        inputField.label.text = string.Empty;
    }

    /// <summary>
    /// Empty input becomes minValue; for example "15" with range 1 to 10 gives "10". Input that is
    /// not a whole number throws in Convert.ToInt32.
    /// </summary>
    public string ClampInputValue(string input, float minValue, float maxValue)
    {
        if (string.IsNullOrEmpty(input))
        {
            input = minValue.ToString();
        }

        float value = System.Convert.ToInt32(input);
        value = Mathf.Clamp(value, minValue, maxValue);

        return value.ToString();
    }


}
