/*
 * Each frame, projects the panel's clip rectangle into the camera's clip space and writes it to
 * the _Clip vector of every material on the renderers gathered under this object.
 */
using UnityEngine;
using System.Collections.Generic;

public class GTUIEffectClip : MonoBehaviour
{
	public UIPanel panel ;

	private Transform m_panel_transform;
	private Camera m_cam;

	public List<Renderer> renderers;

	void Start()
	{
		m_panel_transform = panel.transform;
		m_cam = panel.anchorCamera;
		// The list is filled only once, so renderers added as children after Start are not
		// clipped.
		renderers = new List<Renderer>();
		// 将自身以及所有子物体的渲染器加入进去。将固定clip功能应用于该代码控制范围内的所有物体。
		renderers.AddRange(this.GetComponentsInChildren<Renderer>(true));
	}

	void Update()
	{
		// 自动矫正clip参数，面板坐标修改，摄像机transform修改后可能产生错位，需要矫正。
		if(m_panel_transform  && m_cam && renderers.Count>0)
		{
			// finalClipRegion holds the center in x, y and the size in z, w. For example, (0, 0,
			// 200, 100) gives corners (-100, -50) and (100, 50).
			Vector4 clip = panel.finalClipRegion;

			//围绕面板中心计算矫正clip参数。
			Vector3 lt = new Vector3(clip.x - clip.z * 0.5f, clip.y - clip.w * 0.5f, 0f);
			Vector3 rb = new Vector3(clip.x + clip.z * 0.5f, clip.y + clip.w * 0.5f, 0f);

			//坐标转换矩阵计算。
			Vector3 _lt = m_panel_transform.TransformPoint(lt);
			Vector3 _rb = m_panel_transform.TransformPoint(rb);

			Matrix4x4 mat = m_cam.projectionMatrix * m_cam.worldToCameraMatrix;

			lt = mat.MultiplyPoint3x4(_lt);
			rb = mat.MultiplyPoint3x4(_rb);

			Vector4 _clip = new Vector4(lt.x, lt.y, rb.x, rb.y);

			for(int i =0;i<renderers.Count;i++)
			{
				//材质的clip参数设置。
				for(int n =0;n<renderers[i].sharedMaterials.Length;n++)
				{
					// sharedMaterials are shared assets, so every other renderer using the same
					// material receives this rectangle as well.
					renderers[i].sharedMaterials[n].SetVector("_Clip", _clip);
				}

			}
		}
	}

}
