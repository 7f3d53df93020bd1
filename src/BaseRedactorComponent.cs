using UnityEngine;
using System.Collections.Generic;
using Norveren;

public class BaseRedactorComponent : SceneComponent
{
    public void Write(Dictionary<string, object> data, string key, object value)
    {
        if(data.ContainsKey(key))
        {
            data[key] = value;
        }
        else
        {
            data.Add(key, value);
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
    /// Empty input becomes min; for example "15" with range 1 to 10 gives "10". Input that is
    /// not a whole number throws in Convert.ToInt32.
    /// </summary>
    public string ClampInputValue(string inputValueStr, float min, float max)
    {
        if (string.IsNullOrEmpty(inputValueStr))
        {
            inputValueStr = min.ToString();
        }

        float value = System.Convert.ToInt32(inputValueStr);
        value = Mathf.Clamp(value, min, max);

        return value.ToString();
    }


}
