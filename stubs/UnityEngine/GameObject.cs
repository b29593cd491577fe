// Stand-in for Unity's GameObject (UnityEngine, a host program not rebuilt here): components, activation, tags, find, messages.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityHost;

namespace UnityEngine
{
	/// <summary>
	/// Imitates Unity's GameObject over host-wide lists. Each object registers itself with the host
	/// when built and attaches its Transform first. It keeps a cached active-in-hierarchy flag,
	/// which Refresh recomputes down the children and uses to fire component activation or
	/// deactivation.
	/// </summary>
	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool active = true, activeNow, prefab, keepOnLoad;
		readonly Transform transformC;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, true) { activeNow = true; }
		public GameObject(string name, params Type[] components) : this(name)
		{
			foreach (Type t in components)
				AddComponent(t);
		}

		// A silent, not yet activated object (Instantiate builds copies so, then calls Refresh).
		internal GameObject(string name, bool activeSelf)
		{
			this.name = name;
			active = activeSelf;
			Host.Objects.Add(this);
			transformC = (Transform)Attach(typeof(Transform));
		}

		/// <summary>
		/// Any string is accepted as a tag here, whereas Unity throws when a tag not defined in its
		/// tag manager is set.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		public int layer { get; set; }
		public Transform transform { get { return transformC; } }
		public bool activeSelf { get { return active; } }
		/// <summary>
		/// This getter is internal here, while Unity exposes activeInHierarchy publicly.
		/// </summary>
		internal bool activeInHierarchy { get { return activeNow; } }
		internal bool InScene { get { return !transformC.root.go.prefab; } }

		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }

		public void SetActive(bool value)
		{
			active = value;
			Refresh();
		}

		// Brings the cached active state (and the components' Awake/OnEnable/OnDisable) in line, down the hierarchy.
		internal void Refresh()
		{
			Transform parent = transformC.parentT;
			bool now = !destroyed && active && (parent == null ? !prefab : parent.go.activeNow);
			if (now == activeNow)
				return;
			activeNow = now;
			foreach (Component c in components.ToArray())
			{
				if (activeNow != now)
					return;
				if (!c.destroyed)
				{
					if (now)
						c.Activated();
					else
						c.Deactivated();
				}
			}
			foreach (Transform child in transformC.children.ToArray())
				child.go.Refresh();
		}

		internal Component Attach(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			c.go = this;
			components.Add(c);
			Host.Components.Add(c);
			return c;
		}

		public Component AddComponent(Type componentType)
		{
			if (componentType == typeof(Transform))
				return transformC;
			foreach (RequireComponent r in componentType.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type t in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
					if (t != null && GetComponent(t) == null)
						AddComponent(t);
			Component c = Attach(componentType);
			if (activeNow)
				c.Activated();
			return c;
		}
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
				if (!c.destroyed && type.IsInstanceOfType(c))
					return c;
			return null;
		}
		public Component GetComponent(string type)
		{
			foreach (Component c in components)
				if (!c.destroyed && c.GetType().Name == type)
					return c;
			return null;
		}
		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

		public Component[] GetComponents(Type type) { return Typed<Component>(components.Where(c => !c.destroyed && type.IsInstanceOfType(c)), type); }
		public T[] GetComponents<T>() { return components.Where(c => !c.destroyed).OfType<T>().ToArray(); }

		public Component GetComponentInChildren(Type type) { return GetComponentsInChildren(type).FirstOrDefault(); }
		public T GetComponentInChildren<T>() { return GetComponentsInChildren<T>().FirstOrDefault(); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
		{
			var found = new List<Component>();
			Collect(this, type, includeInactive, found);
			return Typed<Component>(found, type);
		}
		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			var found = new List<Component>();
			Collect(this, typeof(T), includeInactive, found);
			return found.Cast<T>().ToArray();
		}
		static void Collect(GameObject go, Type type, bool includeInactive, List<Component> found)
		{
			if (!includeInactive && !go.active)
				return;
			foreach (Component c in go.components)
				if (!c.destroyed && type.IsInstanceOfType(c))
					found.Add(c);
			foreach (Transform child in go.transformC.children)
				Collect(child.go, type, includeInactive, found);
		}

		// An array of the asked element type, so that casts like (BGMFader[]) hold.
		internal static T[] Typed<T>(IEnumerable<object> items, Type type)
		{
			List<object> list = items.ToList();
			Array a = Array.CreateInstance(type, list.Count);
			for (int i = 0; i < list.Count; i++)
				a.SetValue(list[i], i);
			return (T[])a;
		}

		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			if (!activeNow)
				return;
			bool received = false;
			foreach (Component c in components.ToArray())
				if (c is MonoBehaviour b && !b.destroyed)
					received |= Host.Invoke(b, methodName, value, value != null);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		static IEnumerable<GameObject> Active() { return Host.Objects.Where(g => !g.destroyed && g.activeNow).ToList(); }

		public static GameObject Find(string name)
		{
			if (!name.Contains("/"))
				return Active().FirstOrDefault(g => g.name == name);
			bool fromRoot = name.StartsWith("/");
			string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
			foreach (GameObject g in Active())
				if (g.name == parts[0] && (!fromRoot || g.transformC.parentT == null))
				{
					Transform t = g.transformC.FindChild(parts[1]);
					if (t != null && t.go.activeNow)
						return t.go;
				}
			return null;
		}
		/// <summary>
		/// A tag that no object carries, defined or not, simply gives null here, unlike Unity,
		/// which throws for an undefined tag.
		/// </summary>
		public static GameObject FindWithTag(string tag) { return Active().FirstOrDefault(g => g.tag == tag); }
		public static GameObject FindGameObjectWithTag(string tag) { return FindWithTag(tag); }
		public static GameObject[] FindGameObjectsWithTag(string tag) { return Active().Where(g => g.tag == tag).ToArray(); }

		internal void Kill()
		{
			if (destroyed)
				return;
			foreach (Transform child in transformC.children.ToArray())
				child.go.Kill();
			// as Unity: every component hears OnDisable/OnDestroy while its siblings are still there
			foreach (Component c in components.ToArray())
				if (!(c is Transform))
					c.Kill(false);
			foreach (Component c in components.ToArray())
				if (!(c is Transform))
					c.Drop();
			destroyed = true;
			activeNow = false;
			transformC.destroyed = true;
			transformC.parentT?.children.Remove(transformC);
			transformC.parentT = null;
		}
	}
}
