// Stand-in for the Unity engine (UnityEngine): Object, GameObject, Component, Behaviour, MonoBehaviour, script attributes. Not the real engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

	/// <summary>Names a component the script needs; not enforced here: the host adds every component itself.</summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public RequireComponent(Type requiredComponent) { }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class AddComponentMenu : Attribute
	{
		public AddComponentMenu(string menuName) { }
	}

	/// <summary>Base of every engine object. A destroyed object compares equal to null, as in Unity.</summary>
	public class Object
	{
		internal bool destroyed;
		string objectName = "";

		public virtual string name {
			get { return objectName; }
			set { objectName = value; }
		}

		internal static bool IsNull(Object o) { return (object)o == null || o.destroyed; }

		public static bool operator ==(Object a, Object b) {
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object exists) { return !IsNull(exists); }

		public override bool Equals(object other) {
			return other == null ? destroyed : ReferenceEquals(this, other);
		}
		public override int GetHashCode() { return RuntimeHelpers.GetHashCode(this); }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		public static Object Instantiate(Object original) { return Engine.Clone(original, false, Vector3.zero, Quaternion.identity); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) {
			return Engine.Clone(original, true, position, rotation);
		}

		/// <summary>Destroys at the end of the frame.</summary>
		public static void Destroy(Object obj) { Engine.DestroyLater(obj, 0f); }
		/// <summary>Destroys after t seconds of game time (at the end of that frame).</summary>
		public static void Destroy(Object obj, float t) { Engine.DestroyLater(obj, t); }

		/// <summary>
		/// Marks whichever object it gets, root or child, and logs nothing; Unity honours
		/// DontDestroyOnLoad only for root objects and logs a warning when given a child.
		/// </summary>
		public static void DontDestroyOnLoad(Object target) {
			GameObject go = target as GameObject ?? (target is Component c ? c.gameObject : null);
			if (go != null) go.keepOnLoad = true;
		}
	}

	public sealed class GameObject : Object
	{
		/// <summary>The object a component is being created for; read by Component's field initializer.</summary>
		[ThreadStatic] internal static GameObject adding;

		internal readonly List<Component> components = new List<Component>();
		internal bool isPrefab, keepOnLoad;
		bool activeSelfValue = true;
		Transform transformValue;

		/// <summary>
		/// Any string is taken as a tag here; Unity throws when a tag is set that is not defined in
		/// its tag manager.
		/// </summary>
		public string tag = "Untagged";

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) {
			this.name = name;
			Engine.objects.Add(this);
			transformValue = (Transform)Add(typeof(Transform));
		}

		public Transform transform { get { return transformValue; } }
		public GameObject gameObject { get { return this; } }

		/// <summary>True while the object is part of the current scene: not a prefab, not destroyed.</summary>
		internal bool InScene { get { return !destroyed && !transformValue.root.gameObject.isPrefab; } }

		public bool activeSelf { get { return activeSelfValue; } }
		public bool activeInHierarchy {
			get {
				for (Transform t = transformValue; t != null; t = t.parent)
					if (!t.gameObject.activeSelfValue) return false;
				return true;
			}
		}
		public bool active {
			get { return activeInHierarchy; }
			set { SetActive(value); }
		}

		/// <summary>
		/// Deactivating only clears the flag here and sends no OnDisable to the object's scripts,
		/// as Unity does.
		/// </summary>
		public void SetActive(bool value) {
			if (activeSelfValue == value) return;
			activeSelfValue = value;
			if (value) Engine.AwakeTree(this);
		}

		public void SetActiveRecursively(bool state) {
			SetFlagRecursively(state);
			if (state) Engine.AwakeTree(this);
		}
		void SetFlagRecursively(bool state) {
			activeSelfValue = state;
			foreach (Transform child in transformValue.children.ToArray()) child.gameObject.SetFlagRecursively(state);
		}

		public bool CompareTag(string tag) { return this.tag == tag; }

		internal Component Add(Type type) {
			GameObject previous = adding;
			adding = this;
			Component c;
			try {
				c = (Component)Activator.CreateInstance(type, true);
			} finally {
				adding = previous;
			}
			c.go = this;
			components.Add(c);
			Engine.Register(c);
			return c;
		}

		public Component AddComponent(Type componentType) {
			Component c = Add(componentType);
			Engine.AwakeIfReady(c);
			return c;
		}
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component GetComponent(Type type) {
			foreach (Component c in components)
				if (type.IsInstanceOfType(c)) return c;
			return null;
		}
		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

		public T GetComponentInChildren<T>() {
			if (!activeInHierarchy) return default(T);
			Component c = GetComponent(typeof(T));
			if (c != null) return (T)(object)c;
			foreach (Transform child in transformValue.children) {
				T found = child.gameObject.GetComponentInChildren<T>();
				if (found != null) return found;
			}
			return default(T);
		}

		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) {
			List<T> found = new List<T>();
			CollectComponents(found, includeInactive);
			return found.ToArray();
		}
		void CollectComponents<T>(List<T> found, bool includeInactive) {
			if (!includeInactive && !activeInHierarchy) return;
			foreach (Component c in components)
				if (c is T t) found.Add(t);
			foreach (Transform child in transformValue.children) child.gameObject.CollectComponents(found, includeInactive);
		}

		public void SendMessage(string methodName) { Send(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { Send(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { Send(methodName, null, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { Send(methodName, value, options); }

		public void BroadcastMessage(string methodName) { Broadcast(methodName, null, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string methodName, object parameter) { Broadcast(methodName, parameter, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string methodName, SendMessageOptions options) { Broadcast(methodName, null, options); }
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) { Broadcast(methodName, parameter, options); }

		void Send(string methodName, object value, SendMessageOptions options) {
			if (!Deliver(methodName, value) && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver! (" + name + ")");
		}
		void Broadcast(string methodName, object value, SendMessageOptions options) {
			if (!DeliverTree(methodName, value) && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("BroadcastMessage " + methodName + " has no receiver! (" + name + ")");
		}

		/// <summary>Calls the method on every script of this object, if the object is active; true if any had it.</summary>
		bool Deliver(string methodName, object value) {
			if (!activeInHierarchy) return false;
			bool received = false;
			foreach (Component c in components.ToArray())
				if (c is MonoBehaviour mb && !mb.destroyed && Messages.Call(mb, methodName, value)) received = true;
			return received;
		}
		bool DeliverTree(string methodName, object value) {
			if (!activeInHierarchy) return false;
			bool received = Deliver(methodName, value);
			foreach (Transform child in transformValue.children.ToArray())
				if (child.gameObject.DeliverTree(methodName, value)) received = true;
			return received;
		}

		/// <summary>
		/// The name is matched whole, so a path such as "Parent/Child" finds nothing unless an
		/// object bears that exact name; Unity's Find walks such paths through the hierarchy.
		/// </summary>
		public static GameObject Find(string name) {
			foreach (GameObject go in Engine.objects)
				if (go.name == name && go.InScene && go.activeInHierarchy) return go;
			return null;
		}
		/// <summary>
		/// A tag that is not defined just gives null here, unlike Unity, which throws.
		/// </summary>
		public static GameObject FindGameObjectWithTag(string tag) {
			foreach (GameObject go in Engine.objects)
				if (go.tag == tag && go.InScene && go.activeInHierarchy) return go;
			return null;
		}

		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }
	}

	public class Component : Object
	{
		internal GameObject go = GameObject.adding;
		internal bool awoken, started;

		public GameObject gameObject { get { return go; } }
		public Transform transform { get { return go.transform; } }
		public override string name {
			get { return go.name; }
			set { go.name = value; }
		}
		public string tag {
			get { return go.tag; }
			set { go.tag = value; }
		}

		public T GetComponent<T>() { return go.GetComponent<T>(); }

		public void SendMessage(string methodName) { go.SendMessage(methodName); }
		public void SendMessage(string methodName, object value) { go.SendMessage(methodName, value); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { go.SendMessage(methodName, value, options); }
		public void BroadcastMessage(string methodName) { go.BroadcastMessage(methodName); }
		public void BroadcastMessage(string methodName, object parameter) { go.BroadcastMessage(methodName, parameter); }
		public void BroadcastMessage(string methodName, SendMessageOptions options) { go.BroadcastMessage(methodName, options); }
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) { go.BroadcastMessage(methodName, parameter, options); }

		public Renderer renderer { get { return go.renderer; } }
		public Collider collider { get { return go.collider; } }
		public Rigidbody rigidbody { get { return go.rigidbody; } }
		public Animation animation { get { return go.animation; } }

		/// <summary>Engine-side set-up of a built-in component when it wakes (play on awake).</summary>
		internal virtual void AwakeInternal() { }
		/// <summary>Called when the component or its object is destroyed, or on Engine.Reset / level unload.</summary>
		internal virtual void OnDestroyedInternal() { }
	}

	public class Behaviour : Component
	{
		/// <summary>
		/// Setting it calls no OnEnable or OnDisable here, unlike Unity, which sends them when a
		/// script's enabled state changes.
		/// </summary>
		public bool enabled { get; set; } = true;
	}

	public class MonoBehaviour : Behaviour
	{
		internal ScriptMethods methods;

		public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine); }
	}
}
