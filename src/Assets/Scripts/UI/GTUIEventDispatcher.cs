/*
 * Turns the OnClick, OnPress and OnDrag input messages arriving at this object into named
 * SendMessage calls and C# callbacks. A configured message is forwarded only while the target
 * window reports that it is not animating and has finished loading. It then goes either to
 * receiver alone or to the target window, and after that to the registered listeners.
 * normal_receiver gets click and press messages with no window check. One Event object is reused
 * for every dispatch, so listeners see its fields updated in place.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public class GTUIEventDispatcher : MonoBehaviour
{
	public class Event
	{
		public GameObject	sender;
		public GTUIEventDispatcher self;
		public bool 		press_is_down;
		public Vector2		drag_delta;
	};
	
	// 保持长按消息和点击消息相同的格式，将响应消息的button类型改为该类型
	public	string 					onClick;
	public	string 					onPress;
	public	string					onDrag;
	public	GTWindowBase 			target;
	public	GameObject				receiver;
	public	GameObject				normal_receiver;
	/// <summary>
	/// This single payload is shared: press_is_down and drag_delta keep their last values between
	/// events, so a listener that holds it does not hold a snapshot.
	/// </summary>
	private Event 					m_event = new Event();

	public delegate void EventCallback(Event eveData);
	private	List<EventCallback>		m_ClickEventListener = new List<EventCallback>();
	private	List<EventCallback>		m_DragEventListener = new List<EventCallback>();
	private	List<EventCallback>		m_PressEventListener = new List<EventCallback>();

	/// <summary>
	/// Sent to the target ahead of onClick when no receiver is set, giving the window one common
	/// hook for every button.
	/// </summary>
	private	string					onClickToBaseWindow = "onGTWindowButtonClick";

	public	void		ClearListener()
	{
		m_ClickEventListener.Clear();
		m_DragEventListener.Clear();
		m_PressEventListener.Clear();
	}
	void	Start()
	{
		// A sender set earlier by setSender or clone is kept; otherwise the event names this
		// object.
		if(m_event.sender == null)
		{
			m_event.sender = gameObject;
		}
		
		m_event.self	= this;
	}
	/// <summary>
	/// Copies configuration from source. The listener lists are copied into new lists, so later
	/// registrations on either dispatcher stay separate. normal_receiver keeps this object's own
	/// value.
	/// </summary>
	public	void	clone(GTUIEventDispatcher source)
	{
		onClick		= source.onClick;
		onPress		= source.onPress;
		onDrag		= source.onDrag;
		target		= source.target;
		m_event		= new Event();
		m_event.sender	= source.m_event.sender;
		receiver	= source.receiver; 
		m_ClickEventListener = new List<EventCallback>(source.m_ClickEventListener);
		m_DragEventListener = new List<EventCallback>(source.m_DragEventListener);
		m_PressEventListener = new List<EventCallback>(source.m_PressEventListener);
		
		m_event.self	= this;
	}
	public	void	setSender(GameObject sender)
	{
		m_event.sender = sender;
	}

	/// <summary>
	/// A delegate that is already registered is not added again, so each callback runs at most once
	/// per click.
	/// </summary>
	public void RegisterEvent(EventCallback callback)
	{
		if (m_ClickEventListener.Contains(callback))
		{
		}
		else
		{
			m_ClickEventListener.Add(callback);
		}
	}
	public void UnregisterEvent(EventCallback callback)
	{
		if (!m_ClickEventListener.Contains(callback))
		{
		}
		else
		{
			m_ClickEventListener.Remove(callback);
		}
	}
	
	public void RegisterDragEvent(EventCallback callback)
	{
		if (m_DragEventListener.Contains(callback))
		{
		}
		else
		{
			m_DragEventListener.Add(callback);
		}
	}
	public void UnregisterDragEvent(EventCallback callback)
	{
		if (!m_DragEventListener.Contains(callback))
		{
		}
		else
		{
			m_DragEventListener.Remove(callback);
		}
	}
	
	
	public void OnClick()
	{
		
		if(!string.IsNullOrEmpty(onClick))
		{
			//当目标已经存在，并且在播放动画不响应点击和消息不为空时，动作；		
			if(target != null && !target.IsAnimating() && target.IsLoadComplete())
			{	
				// 当对某一方法赋值了下一个响应的接收的对象后，直接向后传递消息
				if(receiver != null)
				{
					receiver.SendMessage(onClick,m_event,SendMessageOptions.RequireReceiver);
				}
				else
				{
					// The window hook is sent first, then the named handler. RequireReceiver logs
					// an error if the target lacks either method.
					target.SendMessage(onClickToBaseWindow,m_event,SendMessageOptions.RequireReceiver);
					target.SendMessage(onClick,m_event,SendMessageOptions.RequireReceiver);
				}
				
				if(m_ClickEventListener.Count > 0)
				{
					// Iterates over a copy so callbacks can register or unregister during dispatch
					// without disturbing the loop.
					List<EventCallback> cloneList = new List<EventCallback>(m_ClickEventListener);
					for(int i = 0;i != cloneList.Count;i++)
					{
						cloneList[i](m_event);
					}
				}
			}
		}
		// Runs even when target is null, animating or still loading, and even when the gated
		// branch has already sent the same message.
		if(normal_receiver != null && !string.IsNullOrEmpty(onClick))
		{
			normal_receiver.SendMessage(onClick,m_event,SendMessageOptions.RequireReceiver);
		}
	}
	
	public void RegisterPressEvent(EventCallback callback)
	{
		if (m_PressEventListener.Contains(callback))
		{
		}
		else
		{
			m_PressEventListener.Add(callback);
		}
	}
	public void UnregisterPressEvent(EventCallback callback)
	{
		if (!m_PressEventListener.Contains(callback))
		{
		}
		else
		{
			m_PressEventListener.Remove(callback);
		}
	}
	public void OnPress(bool isDown)
	{
		// Stored before any check, so the payload's press state is current even when the press
		// itself is not forwarded.
		m_event.press_is_down = isDown;
		
		if(!string.IsNullOrEmpty(onPress))
		{
			//当目标已经存在，并且在播放动画不响应点击和消息不为空时，动作；		
			if(target != null && !target.IsAnimating() && target.IsLoadComplete())
			{	
				// 当对某一方法赋值了下一个响应的接收的对象后，直接向后传递消息
				if(receiver != null)
				{
					receiver.SendMessage(onPress,m_event,SendMessageOptions.RequireReceiver);
				}
				else
				{
					target.SendMessage(onPress,m_event,SendMessageOptions.RequireReceiver);
				}
				
				if(m_PressEventListener.Count > 0)
				{
					List<EventCallback> cloneList = new List<EventCallback>(m_PressEventListener);
					for(int i = 0;i != cloneList.Count;i++)
					{
						cloneList[i](m_event);
					}
				}
			}
		}
		if(normal_receiver != null && !string.IsNullOrEmpty(onPress))
		{
			normal_receiver.SendMessage(onPress,m_event,SendMessageOptions.RequireReceiver);
		}
	}
	
	/// <summary>
	/// Send out the drag event.
	/// </summary>
	void OnDrag (Vector2 delta)
	{
		if (!string.IsNullOrEmpty(this.onDrag))
		{
			if (target != null && !target.IsAnimating() && target.IsLoadComplete())
			{
				// drag_delta is written only when the drag passes the gate, and OnDrag has no
				// normal_receiver path.
				m_event.drag_delta = delta;
				if(receiver != null)
				{
					receiver.SendMessage(this.onDrag, m_event, SendMessageOptions.RequireReceiver);
				}
				else
				{
					target.SendMessage(this.onDrag, m_event, SendMessageOptions.RequireReceiver);
				}
				
				if(m_DragEventListener.Count > 0)
				{
					List<EventCallback> cloneList = new List<EventCallback>(m_DragEventListener);
					for(int i = 0;i != cloneList.Count;i++)
					{
						cloneList[i](m_event);
					}
				}
				
			}
			
		}
	}
	
	
	
	
	public void				SetTarget(GTWindowBase target)
	{
		this.target	= target;
	}
	
	
	/// <summary>
	/// Searches inactive children too and fills in only dispatchers that have no target, so targets
	/// set explicitly are kept.
	/// </summary>
	public static void SetAllEventTargetToWindow(GTWindowBase win)
	{
		GTUIEventDispatcher[] evtDispatchers = win.GetComponentsInChildren<GTUIEventDispatcher>(true);
		foreach(GTUIEventDispatcher evtDispatcher in evtDispatchers)
		{
			if(evtDispatcher.target == null)
			{
				evtDispatcher.SetTarget(win);
			}
		}
	}

	/// <summary>
	/// Same as the overload above, but searches under obj, so dispatchers outside win's own
	/// hierarchy can be bound to it.
	/// </summary>
	public static void SetAllEventTargetToWindow(GTWindowBase win,GameObject obj)
	{
		GTUIEventDispatcher[] evtDispatchers = obj.GetComponentsInChildren<GTUIEventDispatcher>(true);
		foreach(GTUIEventDispatcher evtDispatcher in evtDispatchers)
		{
			if(evtDispatcher.target == null)
			{
				evtDispatcher.SetTarget(win);
			}
		}
	}
};
