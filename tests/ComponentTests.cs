// The components that the game's prefabs use, and the helpers, on the engine stand-in.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

public class ComponentTests
{
	public ComponentTests()
	{
		Run.Start(null, Run.Data(null));
	}

	[Fact]
	public void ComponentsAreFoundByNameHereThenInTheGameLogic()
	{
		Assert.Same(typeof(GTComponent), GTLauncher.GetType("GTComponent"));
		Assert.Same(typeof(GTSceneManager), GTLauncher.GetType("GTSceneManager"));
		Assert.Null(GTLauncher.GetType("NoSuchComponent"));

		GameObject go = new GameObject("plug");
		go.AddComponent<GTComponent>().components = new List<string> { "GTCoroutineManager", "" };
		EngineHost.Frame();
		Assert.NotNull(go.GetComponent<GTCoroutineManager>());
	}

	[Fact]
	public void ParamComponentWithNoParametersAddsTheComponentOnlyAndDisables()
	{
		GameObject go = new GameObject("plug");
		bool finished = false;
		go.AddComponent<BattleUiPlug>().finishCallback = () => finished = true;
		GTParamComponent param = go.AddComponent<GTParamComponent>();
		param.m_ComponentName = "BattleUiPlugLoad";
		param.m_AutoDisabele = true;
		EngineHost.Frame();
		Assert.Null(go.GetComponent<BattleUiPlugLoad>().prefabName);
		Assert.False(finished);
		Assert.False(go.activeSelf);
	}

	[Fact]
	public void BattleUiPlugActivatesLinksOrLoadsItsPrefab()
	{
		GameObject link = new GameObject("link");
		link.SetActive(false);
		int finished = 0;
		BattleUiPlug linked = new GameObject("linked").AddComponent<BattleUiPlug>();
		linked.m_LinkObjs = new List<GameObject> { link };
		linked.finishCallback = () => finished++;

		GameObject anchor = new GameObject("anchor");
		BattleUiPlug loaded = new GameObject("loaded").AddComponent<BattleUiPlug>();
		loaded.RunLoad = true;
		loaded.PrefabName = "BattleHud";
		loaded.BelongAnChor = anchor;
		loaded.finishCallback = () => finished++;

		EngineHost.Frame();
		Assert.True(link.activeSelf);
		Assert.Equal(1, finished);
		EngineHost.Frame();
		BattleUiPlugLoad loader = loaded.GetComponent<BattleUiPlugLoad>();
		Assert.Same(anchor, loader.anchor);
		Assert.Equal("BattleHud.prefab", loader.prefabName);
		Assert.Equal(2, finished);
	}

	class Window : GTWindowBase
	{
		public bool animating;
		public bool loaded = true;
		public List<string> got = new List<string>();
		public override bool IsAnimating() { return animating; }
		public override bool IsLoadComplete() { return loaded; }
		void onGTWindowButtonClick(GTUIEventDispatcher.Event e) { got.Add("window click"); }
		void OnOk(GTUIEventDispatcher.Event e) { got.Add(e.sender.name + " ok " + e.press_is_down); }
		void OnMove(GTUIEventDispatcher.Event e) { got.Add("drag " + e.drag_delta.x); }
	}

	[Fact]
	public void DispatcherSendsToReceiverWindowAndNormalReceiverUnlessTheWindowIsBusy()
	{
		Window window = new GameObject("window").AddComponent<Window>();
		Assert.NotNull(window.GetComponent<UIPanel>());
		GameObject button = new GameObject("button");
		button.transform.parent = window.transform;
		GTUIEventDispatcher d = button.AddComponent<GTUIEventDispatcher>();
		d.onClick = "OnOk";
		d.onPress = "OnOk";
		d.onDrag = "OnMove";
		GTUIEventDispatcher.SetAllEventTargetToWindow(window);
		Assert.Same(window, d.target);
		EngineHost.Frame();

		int calls = 0;
		GTUIEventDispatcher.EventCallback count = e => calls++;
		d.RegisterEvent(count);
		d.RegisterEvent(count);
		d.RegisterPressEvent(count);
		d.RegisterDragEvent(count);
		d.OnClick();
		d.OnPress(true);
		button.SendMessage("OnDrag", new Vector2(3, 0), SendMessageOptions.RequireReceiver);
		Assert.Equal(new[] { "window click", "button ok False", "button ok True", "drag 3" }, window.got);
		Assert.Equal(3, calls);

		window.animating = true;
		d.OnClick();
		window.animating = false;
		window.loaded = false;
		d.OnPress(false);
		Assert.Equal(4, window.got.Count);
		Assert.Equal(3, calls);

		window.loaded = true;
		Window other = new GameObject("other").AddComponent<Window>();
		Window normal = new GameObject("normal").AddComponent<Window>();
		GTUIEventDispatcher copy = new GameObject("copy").AddComponent<GTUIEventDispatcher>();
		copy.clone(d);
		GTUIEventDispatcher self = null;
		d.RegisterEvent(e => self = e.self);
		copy.receiver = other.gameObject;
		copy.normal_receiver = normal.gameObject;
		d.UnregisterEvent(count);
		copy.OnClick();
		d.OnClick();
		Assert.Equal(new[] { "button ok False" }, other.got);
		Assert.Equal(new[] { "button ok False" }, normal.got);
		Assert.Equal(6, window.got.Count);
		Assert.Equal(4, calls);
		Assert.Same(d, self);
	}

	class Receiver : MonoBehaviour
	{
		public List<GTUIAnimEffect.EventId> got = new List<GTUIAnimEffect.EventId>();
		void OnAnim(GTUIAnimEffect.Event e) { got.Add(e.eveId); }
	}

	[Fact]
	public void AnimEffectTellsItsReceiverAndStopsAfterTheClip()
	{
		Receiver receiver = new GameObject("receiver").AddComponent<Receiver>();
		GTUIAnimEffect effect = new GameObject("effect").AddComponent<GTUIAnimEffect>();
		effect.m_Receiver = receiver.gameObject;
		effect.m_Del = "OnAnim";
		AnimationClip clip = new AnimationClip { name = "show", length = 0.05f, wrapMode = WrapMode.Once };
		effect.setClip(clip);
		EngineHost.Frame();
		effect.begin();
		Animation anim = effect.GetComponent<Animation>();
		Assert.Same(clip, anim.playing);
		Assert.True(Run.Until(() => receiver.got.Count == 3, 5));
		Assert.Equal(new[] { GTUIAnimEffect.EventId.Ready, GTUIAnimEffect.EventId.Begin, GTUIAnimEffect.EventId.Stop }, receiver.got);
		Assert.False(anim.enabled);
	}

	[Fact]
	public void EffectClipSetsTheClipOfEveryChildMaterialInClipSpace()
	{
		Camera cam = new GameObject("camera").AddComponent<Camera>();
		Matrix4x4 proj = Matrix4x4.identity;
		proj[0, 0] = 0.01f;
		proj[1, 1] = 0.02f;
		Matrix4x4 view = Matrix4x4.identity;
		view[0, 3] = -25f;
		cam.projectionMatrix = proj;
		cam.worldToCameraMatrix = view;
		UIPanel panel = new GameObject("panel").AddComponent<UIPanel>();
		panel.anchorCamera = cam;
		panel.finalClipRegion = new Vector4(10, 20, 100, 50);
		panel.transform.localPosition = new Vector3(5, 0, 0);
		panel.transform.localScale = new Vector3(2, 2, 1);
		GTUIEffectClip clip = new GameObject("effect").AddComponent<GTUIEffectClip>();
		clip.panel = panel;
		GameObject child = new GameObject("particles");
		child.transform.parent = clip.transform;
		child.SetActive(false);
		Renderer renderer = child.AddComponent<Renderer>();
		renderer.sharedMaterials = new[] { new Material(), new Material() };
		EngineHost.Frame();
		foreach (Material m in renderer.sharedMaterials)
		{
			Vector4 v = m.GetVector("_Clip");
			Assert.Equal(new[] { -1f, -0.2f, 1f, 1.8f }, new[] { v.x, v.y, v.z, v.w }, new Close());
		}
	}

	class Close : IEqualityComparer<float>
	{
		public bool Equals(float a, float b) { return Math.Abs(a - b) < 1e-4; }
		public int GetHashCode(float f) { return 0; }
	}

	[Fact]
	public void ScreenScaleBelowInsideAndAboveItsBounds()
	{
		try
		{
			Screen.width = 800; Screen.height = 480;
			Assert.Equal(4f / 3f, GTUIManagerBase.GetScreenScale(), 4);
			Camera cam = new GameObject("camera").AddComponent<GTUICameraResizer>().GetComponent<Camera>();
			GameObject bg = new GameObject("bg");
			bg.transform.localScale = new Vector3(3, 3, 3);
			bg.AddComponent<GTVRBGScaler>();
			EngineHost.Frame();
			Assert.Equal(4f / 3f, cam.orthographicSize, 4);
			Assert.Equal(1f, bg.transform.localScale.x);
			Screen.width = 1000; Screen.height = 700;
			Assert.Equal(1f, GTUIManagerBase.GetScreenScale());
			Screen.width = 2048; Screen.height = 1536;
			Assert.Equal(0.5f, GTUIManagerBase.GetScreenScale());
			Assert.Equal(1f, GTUIManagerBase.GetBGScale());
			Assert.Equal((2048f / 1536f) / 1.5f, ScreenResolution.setResolution(), 4);
			Screen.width = 1136; Screen.height = 640;
			Assert.Equal(1f, ScreenResolution.setResolution());
		}
		finally
		{
			Screen.width = 960; Screen.height = 640;
		}
	}

	[Fact]
	public void MultiLabelButtonShowsThePressedLabelWhilePressedOrDraggedOver()
	{
		GameObject button = new GameObject("button");
		Type type = GTLauncher.GetType("GTButtonMutiLabel");
		Component multi = button.AddComponent(type);
		UILabel normal = new GameObject("normal").AddComponent<UILabel>();
		UILabel press = new GameObject("press").AddComponent<UILabel>();
		type.GetField("NormalLabel").SetValue(multi, normal);
		type.GetField("PressLabel").SetValue(multi, press);
		EngineHost.Frame();
		Assert.True(normal.gameObject.activeSelf && !press.gameObject.activeSelf);
		button.SendMessage("OnPress", true, SendMessageOptions.RequireReceiver);
		Assert.True(press.gameObject.activeSelf && !normal.gameObject.activeSelf);
		button.SendMessage("OnDragOut", null, SendMessageOptions.RequireReceiver);
		Assert.True(normal.gameObject.activeSelf && !press.gameObject.activeSelf);
		button.SendMessage("OnDragOver", null, SendMessageOptions.RequireReceiver);
		Assert.True(press.gameObject.activeSelf);
		button.SendMessage("OnPress", false, SendMessageOptions.RequireReceiver);
		Assert.True(normal.gameObject.activeSelf && !press.gameObject.activeSelf);
	}

	[Fact]
	public void AppListenerCollectsPurchasesUntilReleased()
	{
		GTAppListener.create();
		GTAppListener listener = GTAppListener.getInstance();
		ZSTransaction bought = new ZSTransaction();
		ZSChannelListener.productPurchaseSuccess(bought);
		Assert.Equal(new[] { bought }, listener.transaction_list);
		GTAppListener.release();
		ZSChannelListener.productPurchaseSuccess(new ZSTransaction());
		Assert.Single(listener.transaction_list);
		Assert.Null(GTAppListener.getInstance());
	}

	[Fact]
	public void HostsByTemporaryHostNationAndChannel()
	{
		Assert.Equal("127.0.0.1", Hosts.updateServer);
		Hosts.setTmpHosts("", "", "", "");
		try
		{
			Assert.Equal("203.0.113.11", Hosts.accountServer);
			Assert.Equal("203.0.113.11", Hosts.backGroundServer);
			Assert.Equal("update.cn.example", Hosts.updateServer);
			Assert.Equal("login-android.cn.example", Hosts.userActionServer);
			ZSInterface.channelName = "Sdk_yingyongbao";
			Assert.Equal("203.0.113.10", Hosts.accountServer);
			Assert.Equal("203.0.113.10", Hosts.userActionServer);
			ZSInterface.isAppstore = true;
			ZSInterface.channel = ZSInterface.Channel.AppStore;
			Assert.Equal("login.cn-store.example", Hosts.accountServer);
			Assert.Equal("notice.cn-store.example", Hosts.backGroundServer);
			Language.nation = Language.Nation.Korea;
			Assert.Equal("203.0.113.12:50000", Hosts.backGroundServer);
			Language.nation = Language.Nation.Malaysia;
			Assert.Equal("203.0.113.14", Hosts.backGroundServer);
			Language.nation = Language.Nation.Japan;
			Assert.Equal("update.jp.example", Hosts.updateServer);
			Assert.Equal("action.jp.example", Hosts.userActionServer);
		}
		finally
		{
			Language.nation = Language.Nation.China;
			ZSInterface.isAppstore = false;
			ZSInterface.channel = 0;
			ZSInterface.channelName = "";
			Hosts.setTmpHosts("127.0.0.1", "127.0.0.1", "127.0.0.1", "127.0.0.1");
		}
	}

	[Fact]
	public void ResourcePathsAndPlatformFolders()
	{
		string data = Run.Data(null);
		Player.Setup("/tmp/game.apk", data + "/./", null);
		Assert.Equal(new DirectoryInfo(data).FullName + "/", GTResourceManagerBase.GetExtPath());
		Assert.Equal("jar:file:///tmp/game.apk!/assets", GTResourceManagerBase.GetDataPath());
		Application.persistentDataPath = "";
		com.zero.defenders.UnityPlayerNativeActivity.internalPath = "/data/internal";
		Assert.Equal("/data/internal", GTResourceManagerBase.GetExtPath());
		com.zero.defenders.UnityPlayerNativeActivity.internalPath = "";
		Assert.Equal("Android", GTResourceManagerBase.GetPlatformFolderForAssetBundles(RuntimePlatform.Android));
		Assert.Equal("iOS", GTResourceManagerBase.GetPlatformFolderForAssetBundles(RuntimePlatform.IPhonePlayer));
		Assert.Equal("Android", GTResourceManagerBase.GetPlatformFolderForAssetBundles(RuntimePlatform.WindowsEditor));
		Assert.Null(GTResourceManagerBase.GetPlatformFolderForAssetBundles(RuntimePlatform.LinuxPlayer));
	}

	[Fact]
	public void CoroutineManagerCurveHolderAndDebug()
	{
		GameObject go = new GameObject("managers");
		GTCoroutineManager manager = go.AddComponent<GTCoroutineManager>();
		CurveHolder holder = go.AddComponent<CurveHolder>();
		EngineHost.Frame();
		Assert.Same(manager, GTCoroutineManager.GetInstance());
		Assert.Equal(new[] { 0f, 1f }, new[] { holder.curve.keys[0].value, holder.curve.keys[1].value });
		StringWriter errors = new StringWriter();
		TextWriter old = Console.Error;
		Console.SetError(errors);
		GTDebug.Log("quiet");
		GTDebug.LogError("loud");
		Console.SetError(old);
		Assert.Equal("loud" + Environment.NewLine, errors.ToString());
	}
}
