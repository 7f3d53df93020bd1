/*
 * When clicked, sends this button's localized phrase to the scene's Chat through SendMessage; the
 * Chat is looked up once in Start.
 */
using Game;
using UnityEngine;

public class OnClickChatPhrazesButton : MonoBehaviour
{
    private Chat _chatPvP;

    [SerializeField]
    private string _phrazeInCurrentButton;

	private void Start ()
	{
        _chatPvP = FindObjectOfType<Chat>();
	}

    private void OnClick()
    {
        ((Component)_chatPvP).SendMessage("OnClickPhrazeButton", World.GetLang(this._phrazeInCurrentButton));
    }
}
