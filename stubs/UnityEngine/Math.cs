// Stand-in for the Unity engine: vectors, matrices, cameras, renderers and animation. Nothing is rendered:
// a camera's matrices are plain settable values.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct Vector2
	{
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
	}

	public struct Vector3
	{
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
		public static Vector3 one { get { return new Vector3(1, 1, 1); } }
		public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
	}

	public struct Vector4
	{
		public float x, y, z, w;
		public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
	}

	public struct Matrix4x4
	{
		/// <summary>
		/// A shared array, so copies of the struct alias one matrix, and a default Matrix4x4 has
		/// null here and throws on indexing; Unity's Matrix4x4 holds its sixteen values by value
		/// and defaults to zeros.
		/// </summary>
		public float[,] m;

		public static Matrix4x4 identity
		{
			get
			{
				Matrix4x4 r = new Matrix4x4 { m = new float[4, 4] };
				for (int i = 0; i < 4; i++) r.m[i, i] = 1;
				return r;
			}
		}

		public float this[int row, int column]
		{
			get { return m[row, column]; }
			set { m[row, column] = value; }
		}

		public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
		{
			Matrix4x4 r = new Matrix4x4 { m = new float[4, 4] };
			for (int i = 0; i < 4; i++)
				for (int j = 0; j < 4; j++)
					for (int k = 0; k < 4; k++)
						r.m[i, j] += a.m[i, k] * b.m[k, j];
			return r;
		}

		public Vector3 MultiplyPoint3x4(Vector3 p)
		{
			return new Vector3(
				m[0, 0] * p.x + m[0, 1] * p.y + m[0, 2] * p.z + m[0, 3],
				m[1, 0] * p.x + m[1, 1] * p.y + m[1, 2] * p.z + m[1, 3],
				m[2, 0] * p.x + m[2, 1] * p.y + m[2, 2] * p.z + m[2, 3]);
		}
	}

	public static class Mathf
	{
		public static float Max(float a, float b) { return Math.Max(a, b); }
		public static float Min(float a, float b) { return Math.Min(a, b); }
	}

	public class Camera : Behaviour
	{
		public float orthographicSize = 5f;
		public Matrix4x4 projectionMatrix = Matrix4x4.identity;
		public Matrix4x4 worldToCameraMatrix = Matrix4x4.identity;
	}

	public class Material : Object
	{
		readonly Dictionary<string, Vector4> m_vectors = new Dictionary<string, Vector4>();
		public void SetVector(string name, Vector4 vector) { m_vectors[name] = vector; }
		public Vector4 GetVector(string name) { return m_vectors.TryGetValue(name, out Vector4 v) ? v : new Vector4(); }
	}

	public class Renderer : Component
	{
		public Material[] sharedMaterials = new Material[0];
	}

	public enum WrapMode { Default = 0, Once = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

	public class AnimationClip : Object
	{
		public float length;
		public WrapMode wrapMode;
	}

	public class Animation : Behaviour
	{
		readonly Dictionary<string, AnimationClip> m_clips = new Dictionary<string, AnimationClip>();
		public AnimationClip playing;

		public void AddClip(AnimationClip clip, string newName) { m_clips[newName] = clip; }
		public bool Play(string animation) { return m_clips.TryGetValue(animation, out playing); }
		public void Stop() { playing = null; }
	}

	public struct Keyframe
	{
		public float time, value, inTangent, outTangent;
		public Keyframe(float time, float value, float inTangent, float outTangent)
		{
			this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent;
		}
	}

	public class AnimationCurve
	{
		public Keyframe[] keys;
		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
	}
}
