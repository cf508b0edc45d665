// Stand-in for the Unity engine: the player loop, messages, coroutines, Instantiate/Destroy and scene loading.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class EngineLoop
	{
		internal static int deferAwake;
		internal static float fixedAcc;
		internal static readonly List<KeyValuePair<Object, float>> pendingDestroy = new List<KeyValuePair<Object, float>>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<KeyValuePair<string, AsyncOperation>> pendingLoads = new List<KeyValuePair<string, AsyncOperation>>();
		internal static readonly List<string> sceneNames = new List<string>();
		internal static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		internal static readonly Dictionary<string, Func<GameObject>> prefabBuilders = new Dictionary<string, Func<GameObject>>();
		internal static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();
		internal static readonly Dictionary<GameObject, Func<GameObject>> prefabOf = new Dictionary<GameObject, Func<GameObject>>();
		static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
		static readonly Dictionary<Type, FieldInfo[]> fields = new Dictionary<Type, FieldInfo[]>();
		const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		// ---- messages ----

		/// <summary>Finds an instance method of any access with at most one parameter, preferring the given count.</summary>
		internal static MethodInfo FindMethod(Type type, string name, int args)
		{
			MethodInfo found;
			if (methods.TryGetValue((type, name, args), out found)) return found;
			MethodInfo other = null;
			for (Type t = type; t != null && found == null; t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(All))
				{
					if (m.Name != name || m.IsGenericMethodDefinition) continue;
					int n = m.GetParameters().Length;
					if (n == args)
					{
						found = m;
						break;
					}
					if (n <= 1 && other == null) other = m;
				}
			return methods[(type, name, args)] = found ?? other;
		}

		/// <summary>Calls the named method on a script if it has one; true if it had.</summary>
		internal static bool Send(Component c, string name, object value)
		{
			if (!(c is MonoBehaviour) || c.destroyed) return false;
			MethodInfo m = FindMethod(c.GetType(), name, value != null ? 1 : 0);
			if (m == null) return false;
			try
			{
				object[] args = null;
				ParameterInfo[] ps = m.GetParameters();
				if (ps.Length == 1)
				{
					Type pt = ps[0].ParameterType;
					object v = value;
					if (v == null) v = pt.IsValueType ? Activator.CreateInstance(pt) : null;
					else if (!pt.IsInstanceOfType(v)) v = pt.IsEnum ? Enum.ToObject(pt, v) : Convert.ChangeType(v, pt);
					args = new[] { v };
				}
				IEnumerator e = m.Invoke(c, args) as IEnumerator;
				if (e != null) StartCoroutine((MonoBehaviour)c, e);
			}
			catch (TargetInvocationException ex)
			{
				Debug.LogException(ex.InnerException);
			}
			catch (Exception ex)
			{
				Debug.LogException(ex);
			}
			return true;
		}

		internal static void Awake(Component c)
		{
			if (c.awoken || c.destroyed) return;
			c.awoken = true;
			Send(c, "Awake", null);
		}

		internal static void AwakeTree(GameObject g)
		{
			if (deferAwake > 0) return;
			foreach (Transform t in g.GetTree())
				if (t.go.activeInHierarchy) foreach (Component c in t.go.comps.ToArray()) Awake(c);
		}

		static bool Live(MonoBehaviour b)
		{
			return !b.destroyed && b.enabled && b.go.activeInHierarchy;
		}

		static List<MonoBehaviour> Scripts()
		{
			List<MonoBehaviour> r = new List<MonoBehaviour>();
			foreach (GameObject g in GameObject.all.ToArray())
				if (g.activeInHierarchy) foreach (Component c in g.comps) if (c is MonoBehaviour) r.Add((MonoBehaviour)c);
			return r;
		}

		/// <summary>Sends a message to every enabled script on an active object.</summary>
		internal static void Phase(string message, object arg = null)
		{
			foreach (MonoBehaviour b in Scripts()) if (Live(b) && b.started) Send(b, message, arg);
		}

		static void StartPass()
		{
			foreach (MonoBehaviour b in Scripts())
			{
				Awake(b);
				if (!b.started && Live(b))
				{
					b.started = true;
					Send(b, "Start", null);
				}
			}
		}

		internal static void Step(float dt)
		{
			Time.frameCount++;
			Time.time += dt;
			Time.deltaTime = dt;
			if (pendingLoads.Count > 0)
			{
				KeyValuePair<string, AsyncOperation>[] loads = pendingLoads.ToArray();
				pendingLoads.Clear();
				foreach (KeyValuePair<string, AsyncOperation> l in loads)
				{
					LoadScene(l.Key);
					l.Value.progress = 1f;
					l.Value.isDone = true;
				}
			}
			StartPass();
			fixedAcc += dt * Time.timeScale;
			// There is no cap on fixed steps per frame, so one long frame runs every step it owes.
			// Unity caps them with Time.maximumDeltaTime.
			while (fixedAcc >= Time.fixedDeltaTime - 1e-5f)
			{
				float f = Time.fixedDeltaTime;
				fixedAcc -= f;
				Time.deltaTime = f;
				Phase("FixedUpdate");
				Physics.Step(f);
			}
			Time.deltaTime = dt;
			StartPass();
			Phase("Update");
			RunCoroutines(false);
			Phase("LateUpdate");
			foreach (KeyValuePair<Object, float> d in pendingDestroy.ToArray())
				if (d.Value <= Time.time + 1e-6f)
				{
					pendingDestroy.Remove(d);
					DestroyNow(d.Key);
				}
			RunCoroutines(true);
			Input.EndFrame();
		}

		// ---- coroutines ----

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine co = new Coroutine { owner = owner };
			co.stack.Push(routine);
			coroutines.Add(co);
			Advance(co);
			return co;
		}

		static void Advance(Coroutine co)
		{
			while (co.stack.Count > 0)
			{
				IEnumerator e = co.stack.Peek();
				bool more;
				try
				{
					more = e.MoveNext();
				}
				catch (Exception ex)
				{
					Debug.LogException(ex);
					co.stack.Clear();
					break;
				}
				if (!more)
				{
					co.stack.Pop();
					continue;
				}
				object y = e.Current;
				IEnumerator sub = y as IEnumerator;
				if (sub != null)
				{
					co.stack.Push(sub);
					continue;
				}
				co.wait = y;
				co.frame = Time.frameCount;
				if (y is WaitForSeconds) co.until = Time.time + ((WaitForSeconds)y).seconds;
				return;
			}
			co.done = true;
		}

		static bool Ready(Coroutine co, bool endOfFrame)
		{
			object y = co.wait;
			if (y is WaitForEndOfFrame) return endOfFrame;
			if (endOfFrame) return false;
			if (y is WaitForSeconds) return Time.time >= co.until - 1e-6f;
			if (y is AsyncOperation) return ((AsyncOperation)y).isDone;
			if (y is Coroutine) return ((Coroutine)y).done;
			return Time.frameCount > co.frame;
		}

		static void RunCoroutines(bool endOfFrame)
		{
			foreach (Coroutine co in coroutines.ToArray())
			{
				if (co.done) continue;
				if (co.owner == null) co.done = true;
				else if (co.owner.go.activeInHierarchy && Ready(co, endOfFrame)) Advance(co);
			}
			coroutines.RemoveAll(c => c.done);
		}

		// ---- instantiate and destroy ----

		internal static Object Instantiate(Object original, Vector3? pos, Quaternion? rot)
		{
			Component comp = original as Component;
			GameObject src = comp != null ? comp.go : original as GameObject;
			// Any other object comes back itself rather than copied, unlike Unity, which clones
			// it.
			if (src == null) return original;
			GameObject copy;
			deferAwake++;
			try
			{
				Func<GameObject> build;
				// A loaded prefab is rebuilt by its builder, so changes made to the loaded prefab
				// object are not in the copy. Unity copies the prefab as it stands.
				if (prefabOf.TryGetValue(src, out build)) copy = build();
				else
				{
					Dictionary<Object, Object> map = new Dictionary<Object, Object>();
					copy = Clone(src, null, map);
					foreach (Object n in map.Values) if (n is Component && !(n is Transform)) Remap((Component)n, map);
				}
			}
			finally
			{
				deferAwake--;
			}
			copy.name = src.name + "(Clone)";
			if (pos.HasValue) copy.transform.position = pos.Value;
			if (rot.HasValue) copy.transform.rotation = rot.Value;
			AwakeTree(copy);
			return comp == null ? copy : copy.comps[src.comps.IndexOf(comp)];
		}

		static GameObject Clone(GameObject s, Transform parent, Dictionary<Object, Object> map)
		{
			GameObject g = new GameObject(s.name) { tag = s.tag, selfActive = s.selfActive };
			map[s] = g;
			map[s.transform] = g.transform;
			g.transform.SetParentRaw(parent);
			g.transform.localPosition = s.transform.localPosition;
			g.transform.localRotation = s.transform.localRotation;
			g.transform.localScale = s.transform.localScale;
			foreach (Component c in s.comps)
			{
				if (c is Transform) continue;
				Component n = c.CloneRaw();
				n.go = g;
				n.awoken = n.started = n.destroyed = false;
				g.comps.Add(n);
				map[c] = n;
			}
			foreach (Transform ch in s.transform.children.ToArray()) Clone(ch.go, g.transform, map);
			return g;
		}

		/// <summary>Points the fields of a copied component that refer into the copied tree at the copies.</summary>
		static void Remap(Component c, Dictionary<Object, Object> map)
		{
			for (Type t = c.GetType(); t != typeof(Component); t = t.BaseType)
			{
				FieldInfo[] fs;
				if (!fields.TryGetValue(t, out fs)) fields[t] = fs = t.GetFields(All);
				foreach (FieldInfo f in fs)
				{
					object v = f.GetValue(c);
					Object m;
					// Only fields holding an Object or an Object array are pointed at the copies.
					// Unity also remaps references inside serialized lists.
					if (v is Object && map.TryGetValue((Object)v, out m)) f.SetValue(c, m);
					else if (v is Object[])
					{
						Object[] a = (Object[])((Object[])v).Clone();
						for (int i = 0; i < a.Length; i++) if (!ReferenceEquals(a[i], null) && map.TryGetValue(a[i], out m)) a[i] = m;
						f.SetValue(c, a);
					}
				}
			}
		}

		internal static void DestroyNow(Object o)
		{
			if (!o) return;
			if (o is GameObject)
			{
				GameObject g = (GameObject)o;
				List<Transform> tree = g.GetTree();
				foreach (Transform t in tree) foreach (Component c in t.go.comps.ToArray()) if (c.awoken) Send(c, "OnDestroy", null);
				foreach (Transform t in tree)
				{
					t.go.destroyed = true;
					foreach (Component c in t.go.comps) c.destroyed = true;
				}
				g.transform.SetParentRaw(null);
				GameObject.all.RemoveAll(x => x.destroyed);
			}
			else if (o is Component)
			{
				Component c = (Component)o;
				// Silently ignored, unlike Unity, which logs an error when a Transform is
				// destroyed.
				if (c is Transform) return;
				if (c.awoken) Send(c, "OnDestroy", null);
				c.destroyed = true;
				c.go.comps.Remove(c);
			}
			else o.destroyed = true;
		}

		// ---- scenes ----

		internal static void LoadScene(string name)
		{
			Action build;
			if (!scenes.TryGetValue(name, out build))
			{
				Debug.LogError("Level '" + name + "' couldn't be loaded");
				return;
			}
			foreach (GameObject g in GameObject.all.ToArray())
				if (!g.destroyed && g.transform.parent == null && !g.keep) DestroyNow(g);
			Application.loadedLevelName = name;
			Application.loadedLevel = sceneNames.IndexOf(name);
			deferAwake++;
			try
			{
				build();
			}
			finally
			{
				deferAwake--;
			}
			foreach (GameObject g in GameObject.all.ToArray()) if (g.transform.parent == null) AwakeTree(g);
		}
	}
}
