/*
 * A component whose only content is a public array of engine objects.
 */
using UnityEngine;

public class SharedObjects : MonoBehaviour
{
	public Object[] objects;
}
