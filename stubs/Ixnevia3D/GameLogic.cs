// Stand-in for the game logic assembly Ixnevia3D: its scene manager and the battle UI loader.
using System;
using UnityEngine;

public class GTSceneManager : MonoBehaviour
{
	void Start()
	{
		Console.WriteLine("the game logic runs, resources " + GTLogoAndUpdater.GetResVersionString());
		GTLauncher.GetInstance().ActiveChildren();
		Application.Quit();
	}
}

// Loads a battle UI prefab under its anchor; GTParamComponent hands it the anchor and the prefab's name.
public class BattleUiPlugLoad : MonoBehaviour
{
	public GameObject anchor;
	public string prefabName;

	void getObjParam(GameObject[] objs)
	{
		anchor = objs[0];
	}

	void getStrParam(string[] strs)
	{
		prefabName = strs[0];
	}

	void getParams(GTParamComponent param)
	{
		Console.WriteLine("[battle ui] " + prefabName + " under " + anchor.name);
		GetComponent<BattleUiPlug>().finish = true;
	}
}
