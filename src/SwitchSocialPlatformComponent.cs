/*
 * SwitchSocialPlatformComponent.cs
 * created 31.08.2015 21:17:26
 */

using Norveren.Event;

using UnityEngine;

/// <summary>
/// Switch social platform component class implementation.
/// </summary>
public class SwitchSocialPlatformComponent : Norveren.SceneComponent
{
    /// <summary>
    /// Initializes a new instance module.
	/// </summary>
    public SwitchSocialPlatformComponent() { }

    /// <summary>
    /// Hands each child SimpleButton its GameObject name and the scene controller, so button names
    /// in the hierarchy act as their identifiers.
    /// </summary>
    void Start()
    {
        SimpleButton[] buttons = this.GetComponentsInChildren<SimpleButton>();
        foreach(SimpleButton button in buttons)
        {
            button._name = button.gameObject.name;
            button._controller = Norveren.SceneController.GetInstance();
        }

    }
}
