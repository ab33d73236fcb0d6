using UnityEngine;

public class GTVRBGScaler : MonoBehaviour {

	// Use this for initialization
	void Start () {
		// The scale is uniform and is 1 outside VR mode. It is read once here, so later screen
		// size changes are not applied.
		this.transform.localScale = Vector3.one * GTUIManagerBase.GetBGScale();
	}
}
