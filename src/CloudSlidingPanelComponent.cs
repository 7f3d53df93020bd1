/*
 * Extends the sliding panel with the same release rules, but it switches the score bar, slider
 * content, options panel and menu buttons instead of the statistic panel.
 */
using UnityEngine;

public class CloudSlidingPanelComponent : BottomSlidingPanelComponent
{
	public GameObject scoreBar;
	public GameObject bottomSliderContent;
	public GameObject optionsPanel;
	public GameObject menuButtons;

    public override void OnPress(bool isDown)
    {
        if (isDown)
            return;

        if (this._isClosed){

			if (_IsNeedToOpenContentPanel()){
				this.Open();
			}
			else {
				// These elements are hidden while the panel springs back toward closed and shown
				// again when it springs back open.
				_SwitchNonNeededUI(false);
				MovePanelToClosedPosition();
			}
        }
		else {
			if (_IsNeedToCloseContentPanel()){
				this.Close();
			}
			else {
				MovePanelToOpenedPosition();
				_SwitchNonNeededUI(true);
			}
		}
    }

    private void _SwitchNonNeededUI (bool state) {
        scoreBar.SetActive              (state);
        bottomSliderContent.SetActive   (state);
        optionsPanel.SetActive          (state);
		menuButtons.SetActive           (state);
    }
}
