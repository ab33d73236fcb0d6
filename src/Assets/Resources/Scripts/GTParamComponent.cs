/*
 * Adds a component to this object at Start, choosing its type at runtime from the name in
 * m_ComponentName, then pushes each non-empty inspector array into it by SendMessage, one message
 * per array kind. Once any array has been found, it sends a final getParams message carrying this
 * component. If m_AutoDisabele is set, it then deactivates the object. Receivers are optional, so
 * an added component without a matching handler simply ignores that array.
 */
using UnityEngine;

public class GTParamComponent : MonoBehaviour {
	public string						m_ComponentName;

	public GameObject[]					m_ObjParams;
	public int[]						m_IntParams;
	public float[]						m_FloatParams;
	public double[]						m_DoubleParams;
	public MonoBehaviour[]				m_MonoParams;
	public bool[]						m_BoolParams;
	public string[]						m_StrParams;
	public Animation[]					m_AnimParams;
	public Object[]						m_SystemObjParams;
	public bool							m_AutoDisabele;
	void				Start () {
		if(string.IsNullOrEmpty(m_ComponentName) == false)
		{
			// The type comes from the name through GTLauncher.GetType. If AddComponent returns
			// null, the whole parameter block is skipped.
			Component component = gameObject.AddComponent(GTLauncher.GetType(m_ComponentName));
			if(component != null)
			{
				// Becomes true as soon as any array has elements; null and zero-length arrays both
				// count as absent.
				bool noExceptionParamFind = false;

				if(m_ObjParams != null && m_ObjParams.Length > 0)
				{
					component.SendMessage("getObjParam",m_ObjParams,SendMessageOptions.DontRequireReceiver);
					noExceptionParamFind = true;
				}
				if(m_IntParams != null && m_IntParams.Length > 0)
				{
					component.SendMessage("getIntParam",m_IntParams,SendMessageOptions.DontRequireReceiver);
					noExceptionParamFind = true;
				}
				if(m_FloatParams != null && m_FloatParams.Length > 0)
				{
					component.SendMessage("getFloatParam",m_FloatParams,SendMessageOptions.DontRequireReceiver);
					noExceptionParamFind = true;
				}
				if(m_DoubleParams != null && m_DoubleParams.Length > 0)
				{
					component.SendMessage("getDoubleParam",m_DoubleParams,SendMessageOptions.DontRequireReceiver);
					noExceptionParamFind = true;
				}
				if(m_MonoParams != null && m_MonoParams.Length > 0)
				{
					component.SendMessage("getMonoParam",m_MonoParams,SendMessageOptions.DontRequireReceiver);
					noExceptionParamFind = true;
				}
				if(m_BoolParams != null && m_BoolParams.Length > 0)
				{
					component.SendMessage("getBoolParam",m_BoolParams,SendMessageOptions.DontRequireReceiver);
					noExceptionParamFind = true;
				}
				if(m_StrParams != null && m_StrParams.Length > 0)
				{
					component.SendMessage("getStrParam",m_StrParams,SendMessageOptions.DontRequireReceiver);
					noExceptionParamFind = true;
				}
				if(m_AnimParams != null && m_AnimParams.Length > 0)
				{
					component.SendMessage("getAnimParam",m_AnimParams,SendMessageOptions.DontRequireReceiver);
					noExceptionParamFind = true;
				}
				// m_SystemObjParams has no message of its own, but a non-empty array still counts,
				// so the receiver can read it from the getParams payload.
				if(m_SystemObjParams != null && m_SystemObjParams.Length > 0)
				{
					noExceptionParamFind = true;
				}

				//当有参数被加载到动态脚本挂载上时，发送消息 -------------------
				if(noExceptionParamFind)
				{
					component.SendMessage("getParams",this,SendMessageOptions.DontRequireReceiver);
				}
			}
		}

		// This runs even when no component was added, so an empty name with this flag set only
		// hides the object.
		if(m_AutoDisabele)
		{
			gameObject.SetActive(false);
		}
	}
}
