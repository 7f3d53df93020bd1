/*
 * Abstract base for chat components: OnStart caches the scene controller cast to the game type,
 * and subclasses supply SendMessage.
 */
using UnityEngine;

public abstract class Chat : Norveren.SceneComponent
{
	public GameObject canvasOfChat;

    protected bool isAvaliable;
    public bool IsAvaliable
    {
        get { return isAvaliable; }
        set { isAvaliable = value; }
    }

	protected Game.SceneController controller; 

	public override void OnStart() {
		controller = (Game.SceneController)Norveren.SceneController.GetInstance();
	}

    public abstract void SendMessage(string message);
}
