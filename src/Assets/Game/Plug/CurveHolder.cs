using UnityEngine;

public class CurveHolder : MonoBehaviour
{
	/// <summary>
	/// The default curve maps 0 to 0 and 1 to 1, with slope 1 at both ends.
	/// </summary>
	public AnimationCurve curve = new AnimationCurve(new Keyframe(0, 0, 0, 1), new Keyframe(1, 1, 1, 0));

	// Use this for initialization
	void Start ()
	{	
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}
}
