/*
 * Plays one animation clip on demand and reports Ready, Begin and Stop events to a receiver object
 * by SendMessage. begin and stop drive an Animation component that is created lazily on first use.
 * Update times non-looping clips and calls stop once they have played their full length.
 */
using UnityEngine;

public class GTUIAnimEffect : MonoBehaviour {
	public enum EventId
	{
		Ready,
		Begin,
		Stop
	}
	public class Event
	{
		public EventId			eveId;
		public GTUIAnimEffect	animObj;
		
		public Event(EventId ei,GTUIAnimEffect obj)
		{
			eveId	= ei;
			animObj	= obj;
		}
	};
	
	
	public GameObject		m_Receiver;
	public string			m_Del;
	public AnimationClip	m_Clip;
	private Animation		m_Animation;
	/// <summary>
	/// -1 means idle or looping, a value of 0 or more is elapsed play time, and -2 marks a finished
	/// clip that the next Update will stop.
	/// </summary>
	private float			m_CurrentTime	= -1.0f;
	// Use this for initialization
	void Start () {
		string receiveName;
		
		if(m_Receiver == null)
		{
			receiveName = "null";
			GTDebug.LogWarning("UIAnimEffect init warning!receiver is null!object name=" + name);
		}
		else
		{
			receiveName = m_Receiver.name;
		}
		
		if(m_Clip == null)
		{
			GTDebug.LogError("UIAnimEffect init error!clip is null!object name=" + name + ",receiver Name=" + receiveName);
		}
		
		notifyMessage(new Event(EventId.Ready,this));
	}
	public void begin()
	{
		if(m_Clip == null) return;

		anim.enabled = true;
		anim.Stop();
		anim.Play(m_Clip.name);
		
		if(m_Clip.wrapMode != WrapMode.Loop)
		{
			m_CurrentTime = 0;
		} 
		notifyMessage(new Event(EventId.Begin,this));
	}
	
	public void stop()
	{
		if(m_Clip == null) return;

		m_CurrentTime = -1.0f;
		anim.Stop();
		anim.enabled = false;
		
		notifyMessage(new Event(EventId.Stop,this));
	}
	private void notifyMessage(Event eve)
	{
		// 当receiver不为空，并且消息函数名不为空时，通知receiver
		if(m_Receiver != null && !string.IsNullOrEmpty(m_Del))
		{
			// RequireReceiver makes Unity log an error if no script on the receiver has a method
			// named m_Del.
			m_Receiver.SendMessage(m_Del,eve,SendMessageOptions.RequireReceiver);
		}
	}
	public void				setClip(AnimationClip clip)
	{
		m_Clip = clip; 
		anim.AddClip(clip,clip.name);
	}
	
	private Animation		anim{
		get{
			if (m_Animation == null)
			{
				//没有默认创建一个animation组件
				m_Animation	= gameObject.AddComponent<Animation>();	
				if (m_Clip != null)
				{
					m_Animation.AddClip(m_Clip, m_Clip.name);
				}
			}
			return m_Animation;
		}
	}
	void 		Update () {
		// 检验播放状态
		if (m_CurrentTime >= 0.0f)
		{
			m_CurrentTime += Time.deltaTime;
			// Example: a 0.5 s clip at 0.2 s frames reads 0.2, 0.4, 0.6 and then flips to -2. The
			// following frame calls stop, so Stop arrives one frame after the clip ends.
			if (m_CurrentTime >= m_Clip.length)
			{
				m_CurrentTime = -2.0f;
			}
		}
		else if (m_CurrentTime == -2.0f)
		{
			stop();
		}
	}
}
