/*
 * Logging facade in which only LogError and its context overload reach Unity's Debug.LogError.
 * Log, LogWarning, TestingLog, BeginSample and EndSample have empty bodies, so calls to them have
 * no effect.
 */
using System;
using UnityEngine;


public class GTDebug
{
	public static void Log(object message) 
	{
	}

	public static void LogWarning(object message) 	
	{
	}

	public static void LogWarning(object message, UnityEngine.Object context)
	{
		
	}
	
	public static void LogError(object message) 
	{
		Debug.LogError(message);
	}

	public static void LogError(object message, UnityEngine.Object context)
	{
		Debug.LogError(message, context);
	}

	public static void TestingLog(object message) 
	{

	}

	public static void BeginSample(String name)
	{

	}

	public static void EndSample()
	{
		
	}
}
