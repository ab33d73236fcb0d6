/*
 * Keeps the most recently started instance in a static; GetInstance returns null until some
 * instance's Start has run.
 */
using UnityEngine;

public class GTCoroutineManager : MonoBehaviour {

	private static GTCoroutineManager m_instance;

	public static GTCoroutineManager GetInstance()
	{
		return m_instance;
	}

	void Start()
	{
		m_instance = this;
	}
}
