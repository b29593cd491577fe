// Stand-in for Unity's Component, Behaviour, MonoBehaviour and coroutines (UnityEngine, a host program not rebuilt here).
using System;
using System.Collections;
using System.Reflection;
using UnityHost;

namespace UnityEngine
{
	/// <summary>
	/// Each component lives on its GameObject and passes lookups, messages and its name on to it.
	/// The host drives the lifecycle through Activated, Deactivated and Kill, in that order of use.
	/// Scripts get Awake, OnEnable, OnDisable and OnDestroy through Host.Invoke, and engine
	/// components get them through EngineMessage.
	/// </summary>
	public class Component : Object
	{
		internal GameObject go;
		internal bool awoken, startDone;
		internal Component() { }

		public GameObject gameObject { get { return go; } }
		public Transform transform { get { return go.transform; } }
		/// <summary>
		/// In this stub the tag can only be read. Unity's Component.tag can also be set, which
		/// changes the GameObject's tag.
		/// </summary>
		public string tag { get { return go.tag; } }
		internal override string GetName() { return go.name; }
		internal override void SetName(string value) { go.name = value; }

		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public Light light { get { return GetComponent<Light>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }

		public Component GetComponent(Type type) { return go.GetComponent(type); }
		public Component GetComponent(string type) { return go.GetComponent(type); }
		public T GetComponent<T>() { return go.GetComponent<T>(); }
		public Component[] GetComponents(Type type) { return go.GetComponents(type); }
		public T[] GetComponents<T>() { return go.GetComponents<T>(); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) { return go.GetComponentsInChildren(type, includeInactive); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return go.GetComponentsInChildren<T>(includeInactive); }

		public void SendMessage(string methodName, SendMessageOptions options) { go.SendMessage(methodName, null, options); }
		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { go.SendMessage(methodName, value, options); }

		// Engine side: called once per frame on enabled components of active objects (audio, particles override it).
		internal virtual void EngineTick(float dt) { }
		// Engine components get the lifecycle messages ("Awake", "OnEnable", "OnDisable", "OnDestroy") here.
		internal virtual void EngineMessage(string message) { }
		internal virtual bool IsOn { get { return true; } }

		internal void Lifecycle(string message)
		{
			if (this is MonoBehaviour b)
				Host.Invoke(b, message);
			else
				EngineMessage(message);
		}

		internal void Activated()
		{
			if (!awoken)
			{
				awoken = true;
				Lifecycle("Awake");
				if (destroyed || !go.activeNow)
					return;
			}
			if (IsOn)
				Lifecycle("OnEnable");
		}

		internal void Deactivated()
		{
			if (IsOn)
				Lifecycle("OnDisable");
			if (this is MonoBehaviour b)
				b.StopAllCoroutines();
		}

		internal void Kill(bool detach = true)
		{
			if (destroyed)
				return;
			if (go.activeNow && awoken)
				Deactivated();
			if (awoken)
				Lifecycle("OnDestroy");
			if (this is MonoBehaviour b)
				b.StopAllCoroutines();
			if (detach)
				Drop();
		}

		internal void Drop()
		{
			destroyed = true;
			go.components.Remove(this);
		}
	}

	public class Behaviour : Component
	{
		bool on = true;
		internal Behaviour() { }
		internal override bool IsOn { get { return on; } }

		public bool enabled
		{
			get { return on; }
			set
			{
				if (on == value)
					return;
				on = value;
				if (!destroyed && awoken && go.activeNow)
					Lifecycle(value ? "OnEnable" : "OnDisable");
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		public MonoBehaviour() { }

		public Coroutine StartCoroutine(IEnumerator routine) { return Host.StartCoroutine(this, routine, null); }

		public Coroutine StartCoroutine(string methodName, object value = null)
		{
			MethodInfo m = Host.FindMethod(GetType(), methodName, value != null);
			IEnumerator routine = null;
			if (m != null)
				routine = Host.Call(this, m, value) as IEnumerator;
			if (routine == null)
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			return Host.StartCoroutine(this, routine, methodName);
		}

		public void StopCoroutine(string methodName)
		{
			foreach (Coroutine c in Host.Coroutines)
				if (c.owner == this && c.method == methodName)
					c.done = true;
		}

		public void StopAllCoroutines()
		{
			foreach (Coroutine c in Host.Coroutines)
				if (c.owner == this)
					c.done = true;
		}
	}

	public sealed class Coroutine
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal string method;
		internal object wait;
		internal double until;
		internal int frame;
		internal bool done;
		internal Coroutine() { }
	}

	public sealed class WaitForSeconds
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		internal Type m_Type0, m_Type1, m_Type2;
		public RequireComponent(Type requiredComponent, Type requiredComponent2 = null, Type requiredComponent3 = null)
		{
			m_Type0 = requiredComponent;
			m_Type1 = requiredComponent2;
			m_Type2 = requiredComponent3;
		}
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute { }

	public sealed class HideInInspector : Attribute { }

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }
}
