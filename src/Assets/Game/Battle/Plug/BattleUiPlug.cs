/*
 * Prepares a battle UI piece at start. If linked objects are listed, it switches them all on and
 * reports completion at once through finishCallback. Otherwise, when RunLoad is set, it attaches a
 * GTParamComponent named "BattleUiPlugLoad" that carries the anchor object and the prefab file
 * name.
 */
using UnityEngine;
using System.Collections.Generic;

public class BattleUiPlug : MonoBehaviour {
    public delegate void FinishCallback();
    bool loadFinish = false;
    public FinishCallback finishCallback;
    public List<GameObject> m_LinkObjs;
    [HideInInspector]
    public int Int_types;
    public bool RunLoad;
    public GameObject BelongAnChor;
    public string PrefabName;
    // Use this for initialization
    void Start() {
        if (m_LinkObjs != null || RunLoad) {
            if (m_LinkObjs != null && m_LinkObjs.Count > 0) {
                for (int index = 0; index != m_LinkObjs.Count; ++index) {
                    m_LinkObjs[index].SetActive(true);
                }
                finish = true;
            }
            else if (RunLoad) {
                string prefabname = PrefabName;
                // A name such as "HpBar" becomes "HpBar.prefab"; a name that already ends in
                // .prefab is kept as it is.
                if (!prefabname.EndsWith(".prefab")) {
                    prefabname = prefabname.Insert(prefabname.Length, ".prefab");
                }
                GTParamComponent paramComponent = transform.gameObject.AddComponent<GTParamComponent>();
                paramComponent.m_ComponentName = "BattleUiPlugLoad";
                paramComponent.m_ObjParams = new GameObject[] { BelongAnChor };
                paramComponent.m_StrParams = new string[] { prefabname };
            }

        }
    }
    /// <summary>
    /// Writing false does nothing. Writing true records completion and invokes finishCallback, so
    /// the callback must be assigned before completion is signalled.
    /// </summary>
    public bool finish {
        set {
            if (value) {
                loadFinish = true;
                // Trigger Callback
                finishCallback();
            }
            return;
        }
    }
}
