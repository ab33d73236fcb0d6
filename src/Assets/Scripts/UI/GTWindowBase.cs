/*
 * By default a window reports that it is animating and not loaded, so dispatchers ignore it until
 * a subclass overrides these.
 */
using UnityEngine;
[RequireComponent(typeof(UIPanel))]
public class GTWindowBase : MonoBehaviour
{
	public GTWindowBase()
	{
		
	}

	public virtual bool IsAnimating()
	{
		return true;
	}
	public virtual bool IsLoadComplete()
	{
		return false;
	}
}
