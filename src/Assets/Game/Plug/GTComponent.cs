/*
 * At start, adds one component to this GameObject for each non-empty name in components, resolving
 * the name to a type through GTLauncher.GetType; a null list adds nothing.
 */
using UnityEngine;
using System.Collections.Generic;

public class GTComponent : MonoBehaviour {

	public List<string> components;

	// Use this for initialization
	void Start () {
		if(components != null)
		{
			for(int i=0; i<components.Count; ++i)
			{
				if(!string.IsNullOrEmpty(components[i]))
					gameObject.AddComponent(GTLauncher.GetType(components[i]));
			}
		}
	}

}
