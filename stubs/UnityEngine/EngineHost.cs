// Stand-in for the Unity engine: the frame loop, coroutines, scenes and the host's API to drive them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class YieldInstruction { }

	public class WaitForEndOfFrame : YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal IEnumerator routine;
		internal object waitFor;
		internal int yieldFrame;
		internal bool done;

		internal void Step()
		{
			try
			{
				if (routine.MoveNext())
				{
					waitFor = routine.Current;
					yieldFrame = EngineHost.frameCount;
				}
				else done = true;
			}
			catch (Exception e)
			{
				done = true;
				Debug.LogException(e);
			}
		}

		internal bool Ready
		{
			get
			{
				if (waitFor is Coroutine c) return c.done;
				if (waitFor is WWW w) return w.isDone;
				return EngineHost.frameCount > yieldFrame;
			}
		}
	}

	// What the host (the player, or a test) uses to build scenes and run frames.
	public static class EngineHost
	{
		internal static readonly List<GameObject> roots = new List<GameObject>();
		static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
		static readonly Dictionary<string, Action> s_scenes = new Dictionary<string, Action>();
		static readonly Stopwatch s_clock = Stopwatch.StartNew();
		static string s_pendingLevel;
		static double s_lastFrame;

		public static int frameCount;
		public static bool quit;
		public static string sceneName;

		static EngineHost()
		{
			// As Mono does, an assembly name resolves to an assembly already loaded, from bytes too.
			AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
			{
				string name = new AssemblyName(args.Name).Name;
				return AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name);
			};
		}

		internal static float realtime { get { return (float)s_clock.Elapsed.TotalSeconds; } }

		public static IList<GameObject> rootObjects { get { return roots; } }

		public static void RegisterScene(string name, Action build) { s_scenes[name] = build; }

		// Leaves the current scene (OnDestroy, coroutines stopped) and builds the named one; null for none.
		public static void LoadScene(string name)
		{
			foreach (Component c in AllComponents(false))
			{
				Invoke(c, "OnDestroy");
			}
			roots.Clear();
			s_coroutines.Clear();
			s_pendingLevel = null;
			sceneName = name;
			Action build;
			if (name != null && s_scenes.TryGetValue(name, out build)) build();
			else if (name != null) Debug.LogError("Level '" + name + "' couldn't be loaded");
		}

		internal static void RequestLevel(string name) { s_pendingLevel = name; }

		// One frame: the level requested in the last one, if any; Start, then Update, for active and enabled
		// components; coroutines.
		public static void Frame()
		{
			if (s_pendingLevel != null)
			{
				string level = s_pendingLevel;
				s_pendingLevel = null;
				LoadScene(level);
			}
			frameCount++;
			double now = s_clock.Elapsed.TotalSeconds;
			Time.deltaTime = s_lastFrame == 0 ? 0f : (float)(now - s_lastFrame);
			Time.time += Time.deltaTime;
			s_lastFrame = now;

			foreach (Component c in AllComponents(true))
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null || mb.started) continue;
				mb.started = true;
				object r = Invoke(mb, "Start");
				if (r is IEnumerator routine) StartCoroutine(routine);
			}
			foreach (Component c in AllComponents(true))
			{
				if (c is MonoBehaviour mb && mb.started) Invoke(mb, "Update");
			}
			foreach (Coroutine co in s_coroutines.ToArray())
			{
				if (!co.done && co.Ready) co.Step();
			}
			s_coroutines.RemoveAll(co => co.done);
		}

		internal static Coroutine StartCoroutine(IEnumerator routine)
		{
			Coroutine co = new Coroutine { routine = routine };
			co.Step();
			if (!co.done) s_coroutines.Add(co);
			return co;
		}

		static List<Component> AllComponents(bool liveOnly)
		{
			List<Component> all = new List<Component>();
			foreach (GameObject root in roots.ToArray())
			{
				all.AddRange(root.GetComponentsInChildren<Component>(!liveOnly));
			}
			return liveOnly ? all.FindAll(c => !(c is Behaviour b) || b.enabled) : all;
		}

		static object Invoke(Component c, string message)
		{
			MethodInfo m = FindMethod(c.GetType(), message, null);
			if (m == null || m.GetParameters().Length != 0) return null;
			try
			{
				return m.Invoke(c, null);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
				return null;
			}
		}

		// A method of the type or its bases, public or not, taking the value or nothing.
		internal static MethodInfo FindMethod(Type type, string name, object value)
		{
			for (Type t = type; t != null; t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name != name) continue;
					ParameterInfo[] ps = m.GetParameters();
					if (ps.Length == 0) return m;
					if (ps.Length == 1 && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value))) return m;
				}
			}
			return null;
		}
	}
}
