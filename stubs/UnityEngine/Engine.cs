// Stand-in for Unity's engine services (UnityEngine): time, input, screen, logging, application,
// PlayerPrefs, Resources and the assets, renderer, camera, audio and physics components.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Time
	{
		public static float time, timeSinceLevelLoad, realtimeSinceStartup, timeScale = 1, fixedDeltaTime = 0.02f;
		public static int frameCount;
		internal static float sDelta, sFixedAccum;
		internal static bool sInFixed;
		public static float deltaTime { get { return sInFixed ? fixedDeltaTime : sDelta; } }
		internal static void Reset()
		{
			time = timeSinceLevelLoad = realtimeSinceStartup = sDelta = sFixedAccum = 0;
			timeScale = 1; fixedDeltaTime = 0.02f; frameCount = 0;
		}
	}

	public enum KeyCode { None, Escape }

	public struct Touch
	{
		public Vector2 position;
	}

	public static class Input
	{
		internal static Dictionary<string, float> sAxes = new Dictionary<string, float>();
		internal static HashSet<KeyCode> sKeysDown = new HashSet<KeyCode>(), sKeysPending = new HashSet<KeyCode>();
		internal static Vector2? sTouch;
		public static float GetAxis(string axisName) { float v; return sAxes.TryGetValue(axisName, out v) ? v : 0; }
		public static bool GetKeyDown(KeyCode key) { return sKeysDown.Contains(key); }
		public static int touchCount { get { return sTouch.HasValue ? 1 : 0; } }
		public static Touch[] touches { get { return sTouch.HasValue ? new[] { new Touch { position = sTouch.Value } } : new Touch[0]; } }
	}

	public static class Screen
	{
		public static int width = 1280, height = 720;
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Host.log.Add(message + "");
			Console.WriteLine(message);
		}
	}

	public static class Application
	{
		public static string loadedLevelName = "";
		public static void LoadLevel(string name) { Host.sPendingLevel = name; }
		public static void Quit() { Host.quit = true; }
		public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }
	}

	// Kept in a JSON file.
	public static class PlayerPrefs
	{
		static string sPath;
		static Dictionary<string, int> sData = new Dictionary<string, int>();

		internal static void Open(string path)
		{
			sPath = path;
			sData = File.Exists(path) ? System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, int>>(File.ReadAllText(path)) : new Dictionary<string, int>();
		}
		public static int GetInt(string key, int defaultValue = 0) { int v; return sData.TryGetValue(key, out v) ? v : defaultValue; }
		public static void SetInt(string key, int value) { sData[key] = value; Save(); }
		public static void DeleteAll() { sData.Clear(); Save(); }
		public static void Save() { if (sPath != null) File.WriteAllText(sPath, System.Text.Json.JsonSerializer.Serialize(sData)); }
	}

	public static class Resources
	{
		static readonly string[] sTextExtensions = { ".json", ".svg", ".txt", ".xml" };

		public static Object Load(string path)
		{
			GameObject prefab;
			if (Host.sPrefabs.TryGetValue(path, out prefab)) return prefab;
			string file = Path.Combine(Host.resourcesRoot, path);
			foreach (string ext in sTextExtensions)
				if (File.Exists(file + ext)) return new TextAsset { name = Path.GetFileName(path), text = File.ReadAllText(file + ext) };
			return File.Exists(file + ".png") ? new Texture2D { name = Path.GetFileName(path) } : null;
		}
		public static T Load<T>(string path) where T : Object
		{
			Object o = Load(path);
			if (typeof(T) == typeof(Sprite) && o is Texture2D tex) return (T)(Object)new Sprite { name = tex.name, texture = tex };
			return o as T;
		}
	}

	public class TextAsset : Object { public string text; }
	public class Texture : Object { public int width = 1, height = 1; public FilterMode filterMode; }
	public class Texture2D : Texture {}
	public class Sprite : Object { public Texture2D texture; }

	public enum FilterMode { Trilinear }
	public enum RenderTextureFormat { ARGB32 }
	public enum RenderTextureReadWrite { Default }
	public class RenderTexture : Texture
	{
		public int antiAliasing = 1;
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
		{
			this.width = width;
			this.height = height;
		}
	}

	public class Shader : Object
	{
		public static Shader Find(string name) { return new Shader { name = name }; }
	}
	public class Material : Object
	{
		public Shader shader;
		public Texture mainTexture;
		public Material(Shader shader) { this.shader = shader; name = shader.name; }
	}

	public class Mesh : Object
	{
		public Vector3[] vertices = new Vector3[0];
		public Vector3[] normals = new Vector3[0];
		public Vector2[] uv = new Vector2[0];
		public Color[] colors = new Color[0];
		public int[] triangles = new int[0];
		public void RecalculateBounds() {}
	}

	public class MeshFilter : Component { public Mesh sharedMesh; }

	public class Renderer : Component
	{
		public bool enabled = true;
		public Material material = new Material(Shader.Find("Diffuse"));
	}
	public class MeshRenderer : Renderer {}

	public static class RenderSettings
	{
		public static Color ambientLight = Color.white;
	}

	public class Camera : Behaviour
	{
		public float fieldOfView = 60;
		public RenderTexture targetTexture;
		public float aspect { get { return (float)Screen.width / Screen.height; } }
		public static Camera main
		{
			get
			{
				foreach (Camera c in Object.FindObjectsOfType<Camera>()) if (c.enabled && c.tag == "MainCamera") return c;
				return null;
			}
		}
		// A perspective view along the camera's forward (+z unturned).
		public Vector3 ViewportToWorldPoint(Vector3 p)
		{
			float h = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * p.z;
			return transform.position + transform.rotation * new Vector3((p.x - 0.5f) * 2 * h * aspect, (p.y - 0.5f) * 2 * h, p.z);
		}
		public Vector3 WorldToViewportPoint(Vector3 p)
		{
			Vector3 l = Quaternion.Inverse(transform.rotation) * (p - transform.position);
			float h = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * l.z;
			return new Vector3(l.x / (2 * h * aspect) + 0.5f, l.y / (2 * h) + 0.5f, l.z);
		}
	}

	public class AudioClip : Object
	{
		public float length;
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			return new AudioClip { name = name, length = (float)lengthSamples / frequency };
		}
	}

	// Plain data: it plays nothing; isPlaying stays true for the clip's length after Play.
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public bool mute, loop;
		public float volume = 1, pitch = 1;
		float mStopAt = -1;
		public bool isPlaying { get { return loop && mStopAt >= 0 || Time.realtimeSinceStartup < mStopAt; } }
		public void Play() { mStopAt = Time.realtimeSinceStartup + (clip != null ? clip.length : 0); }
	}

	public enum ForceMode { Acceleration }

	[Flags]
	public enum RigidbodyConstraints { None = 0, FreezePositionX = 2, FreezePositionZ = 8 }

	public class Rigidbody : Component
	{
		public Vector3 velocity, angularVelocity, centerOfMass;
		public bool isKinematic, useGravity = true;
		public RigidbodyConstraints constraints;
		internal Vector3 mAccel;
		public Vector3 position { get { return transform.position; } set { transform.position = value; } }
		public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }
		public void AddForce(Vector3 force, ForceMode mode) { mAccel += force; }
	}

	public class Collider : Component
	{
		public bool enabled = true, isTrigger;
		public Rigidbody attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent) { Rigidbody r = t.GetComponent<Rigidbody>(); if (r != null) return r; }
				return null;
			}
		}
	}
	public class BoxCollider : Collider { public Vector3 center, size = Vector3.one; }
	public class SphereCollider : Collider { public Vector3 center; public float radius = 0.5f; }
	// Like Unity's, the collider cooks the mesh when it is assigned: later changes to the mesh reach
	// physics only through a new assignment.
	public class MeshCollider : Collider
	{
		Mesh mSharedMesh;
		internal Vector3[] mCooked = new Vector3[0];
		public Mesh sharedMesh
		{
			get { return mSharedMesh; }
			set { mSharedMesh = value; mCooked = value == null ? new Vector3[0] : (Vector3[])value.vertices.Clone(); }
		}
	}

	public struct JointSpring { public float spring; }
	public class HingeJoint : Component
	{
		public Vector3 anchor, axis;
		public Rigidbody connectedBody;
		public bool useSpring;
		public JointSpring spring;
	}
}
