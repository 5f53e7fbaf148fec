// Stand-in for the Unity engine (UnityEngine): objects, components, transforms, messages,
// Instantiate, Destroy and the player loop that the host drives frame by frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public enum SendMessageOptions { DontRequireReceiver }

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class RequireComponent : Attribute
	{
		public Type m_Type0;
		/// <summary>
		/// Takes one type only; Unity's attribute also has two- and three-type constructors.
		/// </summary>
		public RequireComponent(Type t) { m_Type0 = t; }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class SerializeField : Attribute {}

	public class Object
	{
		internal bool mDestroyed;
		public virtual string name { get; set; }

		internal virtual bool dead { get { return mDestroyed; } }

		public static bool operator ==(Object a, Object b)
		{
			bool an = ReferenceEquals(a, null) || a.dead, bn = ReferenceEquals(b, null) || b.dead;
			return an || bn ? an && bn : ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return o != null; }

		public static void Destroy(Object obj) { if (!ReferenceEquals(obj, null)) Host.sDestroyQueue.Add(obj); }
		/// <summary>
		/// Marks the object's root so a child keeps its whole tree; Unity only accepts root objects
		/// and warns otherwise.
		/// </summary>
		public static void DontDestroyOnLoad(Object obj)
		{
			GameObject go = obj as GameObject ?? (obj as Component).gameObject;
			go.transform.root.gameObject.mDontDestroy = true;
		}
		public static Object Instantiate(Object original) { return Instantiate(original, Vector3.zero, Quaternion.identity, false); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Instantiate(original, position, rotation, true); }
		static Object Instantiate(Object original, Vector3 position, Quaternion rotation, bool place)
		{
			GameObject src = original as GameObject ?? ((Component)original).gameObject;
			Dictionary<object, object> map = new Dictionary<object, object>();
			GameObject copy = Cloner.CloneTree(src, null, map);
			copy.name = src.name + "(Clone)";
			foreach (KeyValuePair<object, object> pair in map) Cloner.CopyFields(pair.Key, pair.Value, map);
			if (place) { copy.transform.position = position; copy.transform.rotation = rotation; }
			Host.Refresh(copy);
			return original is GameObject ? copy : (Object)map[original];
		}
		public static T[] FindObjectsOfType<T>() where T : Object
		{
			List<T> result = new List<T>();
			foreach (GameObject go in Host.sObjects.ToArray())
				if (go.activeInHierarchy) foreach (Component c in go.mComponents) if (c is T t) result.Add(t);
			return result.ToArray();
		}
		public override bool Equals(object o) { return ReferenceEquals(this, o); }
		public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }
		public override string ToString() { return name; }
	}

	public sealed class GameObject : Object
	{
		internal List<Component> mComponents = new List<Component>();
		internal bool mActiveSelf = true, mDontDestroy, mAsset;
		Transform mTransform;
		/// <summary>
		/// Any string is accepted as a tag here; Unity throws for a tag not defined in the project.
		/// </summary>
		public string tag = "Untagged";

		public GameObject() : this("New Game Object") {}
		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			mTransform = Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
			mTransform.gameObject = this;
			mComponents.Add(mTransform);
			Host.sObjects.Add(this);
			foreach (Type t in components) if (t != typeof(RectTransform)) AddComponent(t);
		}
		internal GameObject(string name, Transform t) { this.name = name; mTransform = t; t.gameObject = this; mComponents.Add(t); }

		public Transform transform { get { return mTransform; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return mActiveSelf; } }
		public bool activeInHierarchy
		{
			get { return mActiveSelf && !mAsset && !mDestroyed && (ReferenceEquals(mTransform.mParent, null) || mTransform.mParent.gameObject.activeInHierarchy); }
		}
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }

		public void SetActive(bool value)
		{
			if (mActiveSelf == value) return;
			mActiveSelf = value;
			Host.Refresh(this);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type)
		{
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
			Component c = (Component)Activator.CreateInstance(type, true);
			c.gameObject = this;
			mComponents.Add(c);
			Host.Refresh(this);
			return c;
		}
		public Component GetComponent(Type type)
		{
			foreach (Component c in mComponents) if (type.IsInstanceOfType(c) && !c.dead) return c;
			return null;
		}
		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public T GetComponentInChildren<T>()
		{
			T[] all = GetComponentsInChildren<T>();
			return all.Length > 0 ? all[0] : default(T);
		}
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> list = new List<T>();
			Collect(list, includeInactive);
			return list.ToArray();
		}
		void Collect<T>(List<T> list, bool includeInactive)
		{
			if (!includeInactive && !mActiveSelf) return;
			foreach (Component c in mComponents) if (c is T t && !c.dead) list.Add(t);
			foreach (Transform child in mTransform.mChildren) child.gameObject.Collect(list, includeInactive);
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			foreach (Component c in mComponents.ToArray()) if (c is MonoBehaviour) Host.Call(c, methodName, value);
		}

		public static GameObject Find(string name)
		{
			foreach (GameObject go in Host.sObjects) if (go.name == name && go.activeInHierarchy) return go;
			return null;
		}
	}

	public class Component : Object
	{
		internal GameObject mGameObject;
		public GameObject gameObject { get { return mGameObject; } internal set { mGameObject = value; } }
		internal override bool dead { get { return mDestroyed || mGameObject == null; } }
		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
		public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }
		public Transform transform { get { return gameObject.transform; } }
		public Rigidbody rigidbody { get { return gameObject.rigidbody; } }
		public Collider collider { get { return gameObject.collider; } }
		public Renderer renderer { get { return gameObject.renderer; } }
		public Camera camera { get { return gameObject.camera; } }
		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
		public Component GetComponent(Type type) { return gameObject.GetComponent(type); }
		public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>() { return gameObject.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return gameObject.GetComponentsInChildren<T>(includeInactive); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { gameObject.SendMessage(methodName, value, options); }
	}

	public class Behaviour : Component
	{
		bool mEnabled = true;
		internal bool mAwoken, mLive, mStarted;
		public bool enabled
		{
			get { return mEnabled; }
			set { if (mEnabled != value) { mEnabled = value; if (gameObject != null) Host.Refresh(gameObject); } }
		}
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			Coroutine c = new Coroutine { owner = this, routine = routine };
			Host.Advance(c);
			if (!c.done) Host.sCoroutines.Add(c);
			return c;
		}
	}

	public class YieldInstruction {}
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal bool done;
		internal float resumeAt;
		internal int resumeFrame;
		internal Coroutine waitFor;
	}
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public class Transform : Component, IEnumerable
	{
		internal List<Transform> mChildren = new List<Transform>();
		internal Transform mParent;
		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		public Transform parent
		{
			get { return mParent; }
			set { SetParent(value, true); }
		}
		public void SetParent(Transform p) { SetParent(p, true); }
		public void SetParent(Transform p, bool worldPositionStays)
		{
			Vector3 pos = position;
			Quaternion rot = rotation;
			if (mParent != null) mParent.mChildren.Remove(this);
			mParent = p;
			if (p != null) p.mChildren.Add(this);
			if (worldPositionStays) { position = pos; rotation = rot; }
			Host.Refresh(gameObject);
		}
		public Transform root { get { return mParent == null ? this : mParent.root; } }
		public Transform GetChild(int index) { return mChildren[index]; }
		public Transform Find(string path)
		{
			Transform t = this;
			foreach (string part in path.Split('/'))
			{
				t = t.mChildren.Find(c => c.gameObject.name == part);
				if (t == null) return null;
			}
			return t;
		}
		/// <summary>
		/// Walks a snapshot, so children may be reparented during a foreach; Unity walks the live
		/// list and skips children then.
		/// </summary>
		public IEnumerator GetEnumerator() { return mChildren.ToArray().GetEnumerator(); }

		public Vector3 lossyScale { get { return mParent == null ? localScale : Vector3.Scale(mParent.lossyScale, localScale); } }
		public Quaternion rotation
		{
			get { return mParent == null ? localRotation : mParent.rotation * localRotation; }
			set { localRotation = mParent == null ? value : Quaternion.Inverse(mParent.rotation) * value; }
		}
		public Vector3 position
		{
			get { return mParent == null ? localPosition : mParent.TransformPoint(localPosition); }
			set { localPosition = mParent == null ? value : mParent.InverseTransformPoint(value); }
		}
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }
		public Vector3 TransformPoint(Vector3 v) { return position + rotation * Vector3.Scale(lossyScale, v); }
		public Vector3 InverseTransformPoint(Vector3 v)
		{
			Vector3 s = lossyScale, l = Quaternion.Inverse(rotation) * (v - position);
			return new Vector3(l.x / s.x, l.y / s.y, l.z / s.z);
		}
	}

	public class RectTransform : Transform
	{
		public Vector2 anchoredPosition;
		public Vector2 sizeDelta;
	}

	// Copies a hierarchy for Instantiate, as Unity's serializer would.
	static class Cloner
	{
		static readonly Assembly sEngine = typeof(Object).Assembly;

		internal static GameObject CloneTree(GameObject src, Transform parent, Dictionary<object, object> map)
		{
			Transform t = (Transform)Activator.CreateInstance(src.transform.GetType(), true);
			GameObject go = new GameObject(src.name, t) { tag = src.tag, mActiveSelf = src.mActiveSelf };
			map[src] = go;
			map[src.transform] = t;
			foreach (Component c in src.mComponents)
			{
				if (c is Transform || c.mDestroyed) continue;
				Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
				copy.gameObject = go;
				go.mComponents.Add(copy);
				map[c] = copy;
			}
			if (parent != null) { t.mParent = parent; parent.mChildren.Add(t); }
			Host.sObjects.Add(go);
			foreach (Transform child in src.transform.mChildren) CloneTree(child.gameObject, t, map);
			return go;
		}

		internal static void CopyFields(object src, object dst, Dictionary<object, object> map)
		{
			if (src is GameObject) return;
			for (Type t = src.GetType(); t != typeof(Component) && t != typeof(object); t = t.BaseType)
			{
				bool engine = t.Assembly == sEngine;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (!engine && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
					if (f.Name == "mChildren" || f.Name == "mParent" || f.Name == "mAwoken" || f.Name == "mLive" || f.Name == "mStarted") continue;
					object value = f.IsInitOnly ? Skip : Copy(f.GetValue(src), engine, map);
					if (value != Skip) f.SetValue(dst, value);
				}
			}
		}

		static readonly object Skip = new object();

		static object Element(object v, bool engine, Dictionary<object, object> map)
		{
			object copy = Copy(v, engine, map);
			return copy == Skip ? v : copy;
		}

		static object Copy(object v, bool engine, Dictionary<object, object> map)
		{
			if (v == null || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum) return v;
			object mapped;
			if (v is Object) return map.TryGetValue(v, out mapped) ? mapped : v;
			// Delegates are copied and rebound to the clone's objects; Unity does not serialize
			// delegates, so its clones lose runtime listeners.
			if (v is Delegate d)
			{
				Delegate result = null;
				foreach (Delegate part in d.GetInvocationList())
					result = Delegate.Combine(result, part.Target != null && map.TryGetValue(part.Target, out mapped)
						? Delegate.CreateDelegate(part.GetType(), mapped, part.Method) : part);
				return result;
			}
			if (v.GetType().IsValueType) return v;
			if (v is Array a)
			{
				Array na = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) na.SetValue(Element(a.GetValue(i), engine, map), i);
				return na;
			}
			if (v is IList list && v.GetType().IsGenericType)
			{
				IList nl = (IList)Activator.CreateInstance(v.GetType());
				foreach (object o in list) nl.Add(Element(o, engine, map));
				return nl;
			}
			if (v.GetType().Assembly != typeof(object).Assembly && (engine || v.GetType().IsDefined(typeof(SerializableAttribute), false)))
			{
				object n = Activator.CreateInstance(v.GetType(), true);
				CopyFields(v, n, map);
				return n;
			}
			return Skip;
		}
	}
}
