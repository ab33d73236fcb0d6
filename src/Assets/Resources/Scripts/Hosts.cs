/*
 * Resolves the host strings for the account, notice (background), update and user-action servers.
 * Each getter checks its overrides first: s_DefaultHost (except in updateServer), then the
 * temporary value set by setTmpHosts. Only when both are null or empty does it fall through to a
 * table keyed by Language.nation, where China is split further by ZSInterface store flags and
 * channel. The temporary account, background and update hosts start non-empty, so those getters
 * return them until setTmpHosts clears them.
 */
using System;

public class Hosts
{
	/// <summary>
	/// A non-empty value here overrides accountServer, backGroundServer and userActionServer, but
	/// not updateServer.
	/// </summary>
	private static string	s_DefaultHost	= String.Empty;

	//---------------------------TMP--------------------------------	
	private static string s_TmpAccountServer		= "login.gamehost.example";
	private static string s_TmpBackGroundServer	= "notice.gamehost.example"; 
	private static string s_TmpUpdateServer		= "update.gamehost.example";
	/// <summary>
	/// Starts empty, so userActionServer skips the temporary layer until setTmpHosts supplies a
	/// non-empty value.
	/// </summary>
	private static string s_TmpUserActionServer	= "";
	
	public enum AppStorePackType
	{
		Zero = 0,
		One,
		Two
	}
	/// <summary>
	/// Fixed at One, so in the China App Store branches only the first pack-type case is ever
	/// taken.
	/// </summary>
	public static AppStorePackType	appstorePackType
	{
		get
		{
			return AppStorePackType.One;
		}
	}
	
	/// <summary>
	/// Replaces all four temporary hosts at once. Passing null or an empty string for one of them
	/// sends its getter back to the nation table.
	/// </summary>
	public static void setTmpHosts(string accountServer, string bgServer, string updateServer, string actionServer)
	{
		s_TmpAccountServer = accountServer;
		s_TmpBackGroundServer = bgServer;
		s_TmpUpdateServer = updateServer;
		s_TmpUserActionServer = actionServer;
	}
	//---------------------------TMP--------------------------------
	public static string accountServer
	{
		get
		{
			if(!string.IsNullOrEmpty(s_DefaultHost))
			{
				return s_DefaultHost;
			}
			if(!string.IsNullOrEmpty(s_TmpAccountServer))
			{
				return s_TmpAccountServer;
			}
			// Any nation without its own case falls to the default host.
			switch(Language.nation)
			{
			case Language.Nation.China:
				{
					if(ZSInterface.isAppstore)
					{
						if(ZSInterface.channel == ZSInterface.Channel.AppStore)
						{
							if(appstorePackType == AppStorePackType.One)
							{
                                return "login.cn-store.example";
							}
							else if(appstorePackType == AppStorePackType.Two)
							{
								return "login.cn-store.example";
							}
							else
							{
								return "login.cn-store.example";
							}
							
						}
						else
						{
							return "login.cn-store.example";
						}
					}
					else
					{
						// Outside the App Store, this exact, case-sensitive channel name chooses
						// between two hosts.
						if(ZSInterface.channelName == "Sdk_yingyongbao")
						{
							return "203.0.113.10";
						}
						else
						{
							return "203.0.113.11";
						}
					}
				}
			case Language.Nation.Korea:
				{
					return "203.0.113.12";
				}
			case Language.Nation.Thailand:
				{
					return "login.th.example";
				}
			case Language.Nation.Africa:
				{
					return "203.0.113.13";
				}
			case Language.Nation.Malaysia:
				{
					return "203.0.113.14";
				}
			case Language.Nation.ChinaTaiwan:
				{
					return "203.0.113.15";
				}
			case Language.Nation.Japan:
				{
					return "login.jp.example";
				}
			default:
				{
					return "203.0.113.11";
				}
			}
		}
	}
	
	public static string backGroundServer
	{
		get
		{
			if(!string.IsNullOrEmpty(s_DefaultHost))
			{
				return s_DefaultHost;
			}
			if(!string.IsNullOrEmpty(s_TmpBackGroundServer))
			{
				return s_TmpBackGroundServer;
			}
			
			// Korea is handled before the switch and reuses the account host with port 50000
			// appended, so it follows any account override too.
			if(Language.nation == Language.Nation.Korea)
			{
				return accountServer + ":50000";
			}
			
			switch(Language.nation)
			{
			case Language.Nation.China:
				{
					if(ZSInterface.isAppstore)
					{
						if(ZSInterface.channel == ZSInterface.Channel.AppStore)
						{
							if(appstorePackType == AppStorePackType.One)
							{
								return "notice.cn-store.example";
							}
							else if(appstorePackType == AppStorePackType.Two)
							{
								return "notice.cn-store.example";
							}
							else
							{
								return "notice.cn-store.example";
							}
							
						}
						else
						{
							return "notice.cn-store.example";
						}
					}
					else
					{
						return "203.0.113.11";
					}
					
				}
			case Language.Nation.Japan:
				{
					return "notice.jp.example";
				}
			case Language.Nation.Thailand:
				{
					return "notice.th.example";
				}
			// Other nations reuse accountServer and so inherit its override order and nation
			// table.
			default:
				{
					
					return accountServer;
				}
			}
		}
	}
	
	public static string updateServer
	{
		get
		{
			// Only the temporary update host overrides this table; s_DefaultHost is not consulted
			// here.
			if(!string.IsNullOrEmpty(s_TmpUpdateServer))
			{
				return s_TmpUpdateServer; 
			}
			switch(Language.nation)
			{
			case Language.Nation.China:
				{
					return "update.cn.example";
				}
			case Language.Nation.Korea:
				{
					return "203.0.113.12";
				}
			case Language.Nation.Thailand:
				{
					return "update.th.example";
				}
			case Language.Nation.Africa:
				{
					return "203.0.113.13";
				}
			case Language.Nation.Malaysia:
				{
					return "203.0.113.14";
				}
			case Language.Nation.ChinaTaiwan:
				{
					return "203.0.113.15";
				}
			case Language.Nation.Japan:
				{
					return "update.jp.example";
				}
			default:
				{
					return "203.0.113.16";
				}
			}
		}
	}
	public static string userActionServer
	{
		get
		{
			if(!string.IsNullOrEmpty(s_DefaultHost))
			{
				return s_DefaultHost;
			}
			if(!string.IsNullOrEmpty(s_TmpUserActionServer))
			{
				return s_TmpUserActionServer;
			}
			// This table differs from accountServer's in several entries, including the default,
			// so the two must be edited separately.
			switch(Language.nation)
			{
			case Language.Nation.China:
				{
					if(ZSInterface.isAppstore)
					{
						if(ZSInterface.channel == ZSInterface.Channel.AppStore)
						{
							if(appstorePackType == AppStorePackType.One)
							{
								return "login.cn-store.example";
							}
							else if(appstorePackType == AppStorePackType.Two)
							{
								return "login.cn-store.example";
							}
							else
							{
								return "login.cn-store.example";
							}
							
						}
						else
						{
							return "login.cn-store.example";
						}
					}
					else
					{
						if(ZSInterface.channelName == "Sdk_yingyongbao")
						{
							return "203.0.113.10";
						}
						else
						{
							return "login-android.cn.example";
						}
					}
				}
			case Language.Nation.Korea:
				{
					return "203.0.113.12";
				}
			case Language.Nation.Thailand:
				{
					return "203.0.113.17";
				}
			case Language.Nation.Africa:
				{
					return "203.0.113.13";
				}
			case Language.Nation.Malaysia:
				{
					return "203.0.113.14";
				}
			case Language.Nation.ChinaTaiwan:
				{
					return "203.0.113.15";
				}
			case Language.Nation.Japan:
				{
					return "action.jp.example";
				}
			default:
				{
					return "login.cn-store.example";
				}
			}
		}
	}
}
