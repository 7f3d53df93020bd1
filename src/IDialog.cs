/// <summary>
/// A pop-up window that is shown and hidden at once or with a scaling animation.
/// </summary>
public interface IDialog {

	void ShowDialogWindow ();

	void HideDialogWindow ();

	void SetText (string text);

	void ShowDialogWithScaling ();

	void HideDialogWithScaling ();

	void HideDialogWithScaling (float delay);

	void ToogleWithScaling ();

	bool IsOpened ();
}
