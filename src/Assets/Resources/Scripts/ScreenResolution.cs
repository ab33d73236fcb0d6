/*
 * Returns the screen's aspect over 960:640's, capped at 1; a 4:3 screen gives about 0.89.
 */
using UnityEngine;

public class ScreenResolution
{
	//更新界面的缩放：屏幕比例窄于960x640时缩小
	public static float setResolution()
	{
		float ratio = ((float)Screen.width / Screen.height) / (960f / 640f);
		return Mathf.Min(1f, ratio);
	}
}
