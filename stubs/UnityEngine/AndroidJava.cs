// Stand-in for the Unity engine's Android bridge: calls reach the C# class of the same full name by reflection
// (the device stand-in under stubs/Android).
using System;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class AndroidJavaObject
	{
		const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
		protected readonly Type m_type;
		protected readonly object m_target;

		internal AndroidJavaObject(Type type, object target) { m_type = type; m_target = target; }

		protected static Type FindClass(string className)
		{
			Type t = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(className)).FirstOrDefault(x => x != null);
			// A plain Exception here; Unity throws AndroidJavaException for a class it can't find.
			if (t == null) throw new Exception("java.lang.ClassNotFoundException: " + className);
			return t;
		}

		public T Call<T>(string methodName, params object[] args) { return (T)Invoke(methodName, args); }

		public void Call(string methodName, params object[] args) { Invoke(methodName, args); }

		public T GetStatic<T>(string fieldName)
		{
			MemberInfo member = m_type.GetMember(fieldName, All).First();
			object value = member is FieldInfo f ? f.GetValue(null) : ((PropertyInfo)member).GetValue(null);
			if (typeof(T) == typeof(AndroidJavaObject) && value != null && !(value is AndroidJavaObject))
			{
				value = new AndroidJavaObject(value.GetType(), value);
			}
			return (T)value;
		}

		object Invoke(string methodName, object[] args)
		{
			try
			{
				// Picks the method by name alone, so overloads throw here; Unity matches the Java
				// signature to the arguments.
				return m_type.GetMethod(methodName, All).Invoke(m_target, args);
			}
			catch (TargetInvocationException e)
			{
				throw e.InnerException;
			}
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(FindClass(className), null) { }
	}

	// A C# object that answers a Java interface: the device calls its methods through Invoke.
	public class AndroidJavaProxy
	{
		public readonly string javaInterface;

		public AndroidJavaProxy(string javaInterface) { this.javaInterface = javaInterface; }

		public virtual object Invoke(string methodName, object[] args)
		{
			return GetType().GetMethod(methodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).Invoke(this, args);
		}
	}
}
