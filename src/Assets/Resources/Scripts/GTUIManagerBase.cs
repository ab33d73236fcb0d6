/*
 * Computes a UI scale from the screen size against a 960x640 to 1136x768 reference band, doubled
 * in VR mode, plus a VR background scale derived from it.
 */
using UnityEngine;

public class GTUIManagerBase {
	static readonly float m_win_w_min = 960;
	static readonly float m_win_w_max = 1136;
	static readonly float m_win_h_min = 640;
	static readonly float m_win_h_max = 768;
	public static float	GetScreenScale()
	{
		float	scale = 1;
		float	w	= Screen.width;
		float	h	= Screen.height;
		
		// Example: 800x600 gives max(1.2, 1.067) = 1.2, and 1920x1080 gives min(0.592, 0.711) =
		// 0.592. Sizes inside the band keep 1.
		if(w < m_win_w_min || h < m_win_h_min)
		{
			float s1 = m_win_w_min / w;
			float s2 = m_win_h_min / h;
			scale = Mathf.Max(s1,s2);
		}
		else if(w > m_win_w_max || h > m_win_h_max)
		{
			float s1 = m_win_w_max / w;
			float s2 = m_win_h_max / h;
			scale = Mathf.Min(s1,s2);
		}

		if(GTLauncher.IsVRMode())
		{
			return	scale*2f;//VR模式下，大小是1的时候会出现不到全屏的情况，所以放大2倍
		}
		else
		{
			return scale;
		}
		
	}
	public static float GetBGScale()
	{
		if(GTLauncher.IsVRMode())
		{
			// Example in VR at 1920x1080: 1.183 * 1080 / 768 ≈ 1.664.
			return GTUIManagerBase.GetScreenScale() * Screen.height / m_win_h_max;
		}else
		{
			return 1f;
		}
	}
}
