// Replacement for NGUI's widgets UILabel, UITexture and UIPanel: their state only, nothing is drawn.
using UnityEngine;

public class UILabel : MonoBehaviour
{
	public string text = "";
	public Font trueTypeFont;
}

public class UITexture : MonoBehaviour
{
	public Texture mainTexture;
	public int width = 100;
	public Rect uvRect = new Rect(0, 0, 1, 1);
	public float alpha = 1f;
}

public class UIPanel : MonoBehaviour
{
	public Camera anchorCamera;
	// Center x, y and size z, w of the clipped area, in the panel's space.
	public Vector4 finalClipRegion;
}
