// Stand-in for the Unity engine (UnityEngine): the player loop the host drives (scene building, frames, lifecycle, messages, coroutines, time). Not the real engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>Host-facing control of the stand-in engine: builds scenes and steps frames.</summary>
	public static class Engine
	{
		/// <summary>Real seconds per Step().</summary>
		public static float FrameTime = 1f / 60f;
		/// <summary>Builds the named level's objects; called inside BuildScene when a level loads.</summary>
		public static Action<string> LevelBuilder;
		/// <summary>Raised at the very end of each Step.</summary>
		public static event Action FrameEnded;

		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<Component> components = new List<Component>();
		static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly List<Animation> animations = new List<Animation>();
		static List<MonoBehaviour> toStart = new List<MonoBehaviour>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<KeyValuePair<Object, double>> toDestroy = new List<KeyValuePair<Object, double>>();
		static readonly List<AsyncOperation> loads = new List<AsyncOperation>();
		static int holdAwake;
		static bool endOfFramePassed = true, inEndOfFrame, dirty;
		internal static bool inFixed;

		/// <summary>
		/// Runs build(); the objects it makes get Awake only after it returns (all objects exist first),
		/// in creation order, then Start before their first Update.
		/// </summary>
		public static void BuildScene(Action build) {
			holdAwake++;
			try {
				build();
			} catch (Exception e) {
				LogException(e);
			} finally {
				holdAwake--;
			}
			if (holdAwake == 0) {
				foreach (Component c in components.ToArray()) AwakeIfReady(c);
			}
		}

		/// <summary>A GameObject that is not in the scene: not found, not updated, kept across loads; Instantiate copies it.</summary>
		public static GameObject Prefab(string name) {
			GameObject go = new GameObject(name);
			go.isPrefab = true;
			return go;
		}

		/// <summary>One frame: input, time, fixed steps and physics, Start, Update, animations, coroutines, LateUpdate, end of frame, destroys, level loads.</summary>
		public static void Step() {
			Time.frameCount++;
			endOfFramePassed = false;
			Input.Latch();
			Time.realNow += FrameTime;
			Time.frameDelta = FrameTime * Time.timeScale;
			Time.now += Time.frameDelta;
			StartPending();
			while (Time.fixedNow + Time.fixedDeltaTime <= Time.now) {
				Time.fixedNow += Time.fixedDeltaTime;
				inFixed = true;
				try {
					RunPhase(1);
					Physics.Step(Time.fixedDeltaTime);
				} catch (Exception e) {
					LogException(e);
				} finally {
					inFixed = false;
				}
			}
			StartPending();
			RunPhase(2);
			int n = animations.Count;
			for (int i = 0; i < n; i++) {
				Animation a = animations[i];
				if (!a.destroyed && a.enabled && a.gameObject.activeInHierarchy && a.gameObject.InScene) a.Advance(Time.frameDelta);
			}
			ResumeCoroutines(false);
			RunPhase(3);
			inEndOfFrame = true;
			ResumeCoroutines(true);
			inEndOfFrame = false;
			endOfFramePassed = true;
			DestroyDue();
			StepLoads();
			if (dirty) Compact();
			if (FrameEnded != null) {
				foreach (Action handler in FrameEnded.GetInvocationList()) {
					try {
						handler();
					} catch (Exception e) {
						LogException(e);
					}
				}
			}
		}

		/// <summary>The player's window gains or loses focus: every active script gets OnApplicationFocus.</summary>
		public static void SetFocus(bool focus) {
			foreach (MonoBehaviour mb in behaviours.ToArray()) {
				MethodInfo m = Messages.Find(mb.GetType(), "OnApplicationFocus").one;
				if (m != null && !mb.destroyed && mb.gameObject.activeInHierarchy && mb.gameObject.InScene) Invoke(mb, m, focus);
			}
		}

		/// <summary>Forgets every object, coroutine, pending destroy and load, time, input, prefs cache and page log.</summary>
		public static void Reset() {
			foreach (Component c in components.ToArray()) {
				c.destroyed = true;
				c.OnDestroyedInternal();
			}
			foreach (GameObject go in objects) go.destroyed = true;
			objects.Clear();
			components.Clear();
			behaviours.Clear();
			animations.Clear();
			toStart.Clear();
			coroutines.Clear();
			toDestroy.Clear();
			loads.Clear();
			holdAwake = 0;
			inFixed = inEndOfFrame = dirty = false;
			endOfFramePassed = true;
			Time.Reset();
			Input.Reset();
			PlayerPrefs.ClearCache();
			WebPage.Requests.Clear();
			WebPage.Functions.Clear();
			Application.loadedLevelName = "";
			Physics.Reset();
		}

		#region Objects and lifecycle

		internal static void Register(Component c) {
			components.Add(c);
			if (c is MonoBehaviour mb) {
				mb.methods = ScriptMethods.Of(mb.GetType());
				behaviours.Add(mb);
			}
			if (c is Animation a) animations.Add(a);
		}

		internal static void AwakeIfReady(Component c) {
			if (holdAwake > 0 || c.awoken || c.destroyed || !c.gameObject.InScene || !c.gameObject.activeInHierarchy) return;
			c.awoken = true;
			c.AwakeInternal();
			if (c is MonoBehaviour mb) {
				if (mb.methods.awake != null) Invoke(mb, mb.methods.awake);
				toStart.Add(mb);
			}
		}

		/// <summary>Wakes the components of an object and its children that are active and not yet awake.</summary>
		internal static void AwakeTree(GameObject go) {
			if (holdAwake > 0 || !go.activeInHierarchy || !go.InScene) return;
			foreach (Component c in go.components.ToArray()) AwakeIfReady(c);
			foreach (Transform child in go.transform.children.ToArray()) AwakeTree(child.gameObject);
		}

		static void StartPending() {
			List<MonoBehaviour> list = toStart;
			toStart = new List<MonoBehaviour>();
			foreach (MonoBehaviour mb in list) {
				if (mb.destroyed) continue;
				if (mb.enabled && mb.gameObject.activeInHierarchy && mb.gameObject.InScene) {
					mb.started = true;
					if (mb.methods.start != null) Invoke(mb, mb.methods.start);
				} else {
					toStart.Add(mb);
				}
			}
		}

		/// <summary>1 FixedUpdate, 2 Update, 3 LateUpdate, on started, enabled, active scripts in creation order.</summary>
		static void RunPhase(int phase) {
			int n = behaviours.Count;
			for (int i = 0; i < n; i++) {
				MonoBehaviour mb = behaviours[i];
				MethodInfo m = phase == 1 ? mb.methods.fixedUpdate : phase == 2 ? mb.methods.update : mb.methods.lateUpdate;
				if (m == null || !mb.started || mb.destroyed || !mb.enabled) continue;
				GameObject go = mb.gameObject;
				if (go.activeInHierarchy && go.InScene) Invoke(mb, m);
			}
		}

		internal static void DestroyLater(Object obj, float t) {
			if (Object.IsNull(obj)) return;
			toDestroy.Add(new KeyValuePair<Object, double>(obj, Time.now + t));
		}

		static void DestroyDue() {
			if (toDestroy.Count == 0) return;
			KeyValuePair<Object, double>[] list = toDestroy.ToArray();
			toDestroy.Clear();
			foreach (KeyValuePair<Object, double> item in list) {
				if (item.Value <= Time.now) DestroyNow(item.Key);
				else if (!item.Key.destroyed) toDestroy.Add(item);
			}
		}

		internal static void DestroyNow(Object obj) {
			if (Object.IsNull(obj)) return;
			dirty = true;
			if (obj is GameObject go) {
				DestroyTree(go);
				go.transform.SetParent(null, false);
			} else if (obj is Transform) {
				Debug.LogError("Can't destroy Transform component of " + obj.name);
			} else if (obj is Component c) {
				c.gameObject.components.Remove(c);
				Kill(c);
			} else {
				obj.destroyed = true;
			}
		}

		static void DestroyTree(GameObject go) {
			foreach (Component c in go.components.ToArray()) Kill(c);
			foreach (Transform child in go.transform.children.ToArray()) DestroyTree(child.gameObject);
			go.destroyed = true;
		}

		static void Kill(Component c) {
			if (c.destroyed) return;
			if (c.awoken && c is MonoBehaviour mb && mb.methods.onDestroy != null) Invoke(mb, mb.methods.onDestroy);
			c.destroyed = true;
			c.OnDestroyedInternal();
		}

		static void Compact() {
			dirty = false;
			objects.RemoveAll(o => o.destroyed);
			components.RemoveAll(o => o.destroyed);
			behaviours.RemoveAll(o => o.destroyed);
			animations.RemoveAll(o => o.destroyed);
			coroutines.RemoveAll(o => o.done);
		}

		/// <summary>Copies a GameObject (or a component's GameObject) with its children into the scene.</summary>
		internal static Object Clone(Object original, bool placed, Vector3 position, Quaternion rotation) {
			GameObject source = original as GameObject ?? (original is Component oc ? oc.gameObject : null);
			if (Object.IsNull(source)) {
				Debug.LogError("Instantiate: the object to copy is null or not a GameObject or Component");
				return null;
			}
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject copy;
			holdAwake++;
			try {
				copy = CloneTree(source, null, map);
			} finally {
				holdAwake--;
			}
			copy.name = source.name + "(Clone)";
			copy.transform.position = placed ? position : source.transform.position;
			copy.transform.rotation = placed ? rotation : source.transform.rotation;
			AwakeTree(copy);
			return original is GameObject ? copy : map[original];
		}

		static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map) {
			GameObject copy = new GameObject(source.name);
			copy.tag = source.tag;
			copy.SetActive(source.activeSelf);
			map[source] = copy;
			map[source.transform] = copy.transform;
			copy.transform.SetParent(parent, false);
			copy.transform.localPosition = source.transform.localPosition;
			copy.transform.localRotation = source.transform.localRotation;
			copy.transform.localScale = source.transform.localScale;
			foreach (Component c in source.components)
				if (!(c is Transform)) map[c] = copy.Add(c.GetType());
			foreach (Transform child in source.transform.children) CloneTree(child.gameObject, copy.transform, map);
			return copy;
		}

		#endregion

		#region Level loading

		internal static AsyncOperation LoadLevel(string name) {
			AsyncOperation op = new AsyncOperation(name, Time.frameCount);
			loads.Add(op);
			return op;
		}

		/// <summary>The frame after the request shows progress 0.5; the one after that swaps the scene.</summary>
		static void StepLoads() {
			foreach (AsyncOperation op in loads.ToArray()) {
				if (Time.frameCount == op.requestFrame + 1) {
					op.progress = 0.5f;
				} else if (Time.frameCount >= op.requestFrame + 2) {
					loads.Remove(op);
					foreach (GameObject go in objects.ToArray())
						if (go.transform.parent == null && go.InScene && !go.keepOnLoad) DestroyNow(go);
					Application.loadedLevelName = op.levelName;
					if (LevelBuilder == null) Debug.LogError("No level builder for " + op.levelName);
					else BuildScene(() => LevelBuilder(op.levelName));
					op.progress = 1f;
					op.isDone = true;
				}
			}
		}

		#endregion

		#region Coroutines

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine) {
			if (routine == null) return null;
			Coroutine c = new Coroutine(owner, routine);
			coroutines.Add(c);
			Advance(c);
			return c;
		}

		static void Advance(Coroutine c) {
			bool more;
			try {
				more = c.routine.MoveNext();
			} catch (Exception e) {
				LogException(e);
				more = false;
			}
			if (!more) {
				Finish(c);
				return;
			}
			object y = c.routine.Current;
			c.waitKind = 0;
			c.waitOn = null;
			if (y is WaitForEndOfFrame) {
				c.waitKind = 1;
				c.waitFrame = endOfFramePassed || inEndOfFrame ? Time.frameCount + 1 : Time.frameCount;
			} else if (y is WWW || y is AsyncOperation) {
				c.waitKind = 3;
				c.waitOn = y;
				c.waitFrame = Time.frameCount + 1;
			} else {
				c.waitFrame = Time.frameCount + 1;
			}
		}

		static void Finish(Coroutine c) {
			c.done = true;
			dirty = true;
		}

		/// <summary>After Update: waits on the next frame, on seconds, on WWW / AsyncOperation; at the end of the frame: WaitForEndOfFrame.</summary>
		static void ResumeCoroutines(bool endOfFrame) {
			int n = coroutines.Count;
			for (int i = 0; i < n; i++) {
				Coroutine c = coroutines[i];
				if (c.done) continue;
				if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) {
					c.done = true;
					dirty = true;
					continue;
				}
				bool ready;
				if (endOfFrame) {
					ready = c.waitKind == 1 && c.waitFrame <= Time.frameCount;
				} else {
					switch (c.waitKind) {
						case 0: ready = c.waitFrame <= Time.frameCount; break;
						case 3: ready = c.waitFrame <= Time.frameCount && (c.waitOn is WWW w ? w.isDone : ((AsyncOperation)c.waitOn).isDone); break;
						default: ready = false; break;
					}
				}
				if (ready) Advance(c);
			}
		}

		#endregion

		internal static void Invoke(MonoBehaviour target, MethodInfo method, params object[] args) {
			try {
				method.Invoke(target, args.Length == 0 ? null : args);
			} catch (TargetInvocationException e) {
				LogException(e.InnerException ?? e);
			} catch (Exception e) {
				LogException(e);
			}
		}

		/// <summary>Logs an exception thrown by a script as Unity does, with its first stack frame, and goes on.</summary>
		internal static void LogException(Exception e) {
			string trace = e.StackTrace ?? "";
			int end = trace.IndexOf('\n');
			string frame = (end < 0 ? trace : trace.Substring(0, end)).Trim();
			Debug.LogError(e.GetType().Name + ": " + e.Message + (frame.Length > 0 ? " (" + frame + ")" : ""));
		}
	}

	/// <summary>A script type's lifecycle methods, found by name as the engine does.</summary>
	internal sealed class ScriptMethods
	{
		internal MethodInfo awake, start, update, fixedUpdate, lateUpdate, onDestroy;

		static readonly Dictionary<Type, ScriptMethods> cache = new Dictionary<Type, ScriptMethods>();

		internal static ScriptMethods Of(Type type) {
			if (!cache.TryGetValue(type, out ScriptMethods m)) {
				m = new ScriptMethods {
					awake = Messages.Find(type, "Awake").none,
					start = Messages.Find(type, "Start").none,
					update = Messages.Find(type, "Update").none,
					fixedUpdate = Messages.Find(type, "FixedUpdate").none,
					lateUpdate = Messages.Find(type, "LateUpdate").none,
					onDestroy = Messages.Find(type, "OnDestroy").none,
				};
				cache[type] = m;
			}
			return m;
		}
	}

	/// <summary>
	/// Message methods by (type, name): private, protected or public, inherited; the most-derived class that
	/// declares the name wins. Holds its no-parameter and its one-parameter form.
	/// </summary>
	internal static class Messages
	{
		internal struct Entry
		{
			internal MethodInfo none, one;
			internal Type oneType;
		}

		static readonly Dictionary<(Type, string), Entry> cache = new Dictionary<(Type, string), Entry>();

		internal static Entry Find(Type type, string name) {
			if (cache.TryGetValue((type, name), out Entry e)) return e;
			e = new Entry();
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType) {
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (m.Name != name || m.IsGenericMethodDefinition) continue;
					ParameterInfo[] ps = m.GetParameters();
					if (ps.Length == 0 && e.none == null) e.none = m;
					else if (ps.Length == 1 && e.one == null) {
						e.one = m;
						e.oneType = ps[0].ParameterType;
					}
				}
				if (e.none != null || e.one != null) break;
			}
			cache[(type, name)] = e;
			return e;
		}

		/// <summary>Calls the script's method of that name with the value (or none); false if it has none.</summary>
		internal static bool Call(MonoBehaviour target, string name, object value) {
			Entry e = Find(target.GetType(), name);
			if (e.none == null && e.one == null) return false;
			bool fits = e.one != null && (value == null || e.oneType.IsInstanceOfType(value));
			if (e.none != null && (value == null || !fits)) {
				Engine.Invoke(target, e.none);
			} else {
				object arg = value;
				if (arg == null && e.oneType.IsValueType) arg = Activator.CreateInstance(e.oneType);
				Engine.Invoke(target, e.one, arg);
			}
			return true;
		}
	}

	public class YieldInstruction { }

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner;
		internal readonly IEnumerator routine;
		internal bool done;
		/// <summary>0 a frame, 1 end of frame, 3 WWW / AsyncOperation.</summary>
		internal int waitKind;
		internal int waitFrame;
		internal object waitOn;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine) {
			this.owner = owner;
			this.routine = routine;
		}
	}

	public static class Time
	{
		internal static double now, fixedNow, realNow;
		internal static float frameDelta;
		static float fixedStep = 0.02f, scale = 1f;

		/// <summary>Game time; inside FixedUpdate and the physics step, the fixed time.</summary>
		public static float time { get { return Engine.inFixed ? (float)fixedNow : (float)now; } }
		/// <summary>Scaled frame time; inside FixedUpdate and the physics step, fixedDeltaTime.</summary>
		public static float deltaTime { get { return Engine.inFixed ? fixedStep : frameDelta; } }
		public static float realtimeSinceStartup { get { return (float)realNow; } }
		public static int frameCount { get; internal set; }
		/// <summary>0 stops fixed steps and scaled time.</summary>
		public static float timeScale {
			get { return scale; }
			set { scale = Math.Max(0f, value); }
		}
		public static float fixedDeltaTime {
			get { return fixedStep; }
			set { fixedStep = Math.Max(0.0001f, value); }
		}

		internal static void Reset() {
			now = fixedNow = realNow = 0;
			frameDelta = 0f;
			frameCount = 0;
			scale = 1f;
			fixedStep = 0.02f;
		}
	}
}
