/*
 * Swaps between two labels on a button, starting in the normal state. PressLabel shows while the
 * button is held down or dragged over; NormalLabel shows on release or when a drag leaves.
 */
using UnityEngine;

internal class GTButtonMutiLabel : MonoBehaviour{
	public UILabel NormalLabel;
	public UILabel PressLabel;
	// Use this for initialization
	void Start () {
		if(PressLabel != null)
		{
			PressLabel.gameObject.SetActive(false);
		}
		if(NormalLabel != null)
		{
			NormalLabel.gameObject.SetActive(true);
		}
	}
	
	void OnDragOver () {
		showPress();
	}

	void OnDragOut () {
		showNormal();
	}

	void OnPress(bool isDown){
		if(isDown)
		{
			showPress();
		}
		else
		{
			showNormal();
		}
	}
	
	void showNormal()
	{
		if(PressLabel != null)
		{
			PressLabel.gameObject.SetActive(false);
		}
		if(NormalLabel != null)
		{
			NormalLabel.gameObject.SetActive(true);
		}		
	}
	void showPress()
	{
		// Without a press label, the normal label stays visible instead of both being hidden.
		if(PressLabel == null)
		{
			return;
		}
		PressLabel.gameObject.SetActive(true);
		if(NormalLabel != null)
		{
			NormalLabel.gameObject.SetActive(false);
		}
	}
}
