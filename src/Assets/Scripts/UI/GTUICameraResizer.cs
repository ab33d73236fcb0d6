/*
 * Sets the camera's orthographic size once at Start to the shared UI screen scale.
 */
using UnityEngine;
/**
 * 用于在VR模式下，导致高度大于标准值时，修改摄像机大小，使窗口始终小于它
 */
[RequireComponent(typeof(Camera))]
public class GTUICameraResizer : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
		Camera	c 	= this.GetComponent<Camera>();
		c.orthographicSize	= GTUIManagerBase.GetScreenScale();
	}
}
