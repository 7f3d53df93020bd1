/*
 * Holds an invite's parameters and answers it: Yes closes any online server connection, then hands
 * the parameters to the invite service; No dispatches an on_invite_canceled event. Init keeps the
 * dialog alive across scene loads until either button destroys it.
 */
using UnityEngine;
using Norveren;
using System.Collections.Generic;

public class InviteDialogSceneComponent : SceneComponent {
	private Dictionary<string,object> _parameters;
	
	public void Init(Dictionary<string,object> parameters) {
		_parameters = parameters;
		
		DontDestroyOnLoad( this.gameObject );
	}

	public void OnClickYes() {
		if( SceneController.GetInstance() is OnlinePlayerController) {
			(SceneController.GetInstance() as OnlinePlayerController).serverInteractor.CloseConnectionToServer();
		}
		
		Game.World.GetInstance().GetInviteServiceInstance().OnAccept(_parameters);
		Destroy(gameObject);
	}
	
	public void OnClickNo() {
		Game.World.GetInstance().Dispatch("on_invite_canceled", new Norveren.Event.GameEvent());
		Destroy(gameObject);
		Destroy(gameObject);
	}
}
