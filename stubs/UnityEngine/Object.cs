// Stand-in for Unity's Object (UnityEngine, a host program not rebuilt here): ids, names, destroy, clone, "destroyed equals null".
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityHost;

namespace UnityEngine
{
	[Flags]
	public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSave = 4, NotEditable = 8, HideAndDontSave = 13 }

	public class Object
	{
		static int lastId;
		internal int id = ++lastId;
		internal bool destroyed;
		string objectName = "";
		internal Object() { }

		public string name { get { return GetName(); } set { SetName(value); } }
		public HideFlags hideFlags { get; set; }
		public int GetInstanceID() { return id; }
		internal virtual string GetName() { return objectName; }
		internal virtual void SetName(string value) { objectName = value; }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		internal static bool Alive(Object o) { return (object)o != null && !o.destroyed; }
		public static bool operator ==(Object a, Object b)
		{
			bool aNull = !Alive(a), bNull = !Alive(b);
			if (aNull || bNull)
				return aNull && bNull;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return Alive(o); }

		public static void Destroy(Object obj, float t = 0f)
		{
			if (Alive(obj))
				Host.QueueDestroy(obj, t);
		}

		public static void DestroyImmediate(Object obj)
		{
			if (!Alive(obj))
				return;
			if (obj is GameObject go)
				go.Kill();
			else if (obj is Transform)
				Debug.LogError("Can't destroy Transform component of '" + obj.name + "'.");
			else if (obj is Component c)
				c.Kill();
			else
				obj.destroyed = true;
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.go;
			if (Alive(go))
				go.transform.root.gameObject.keepOnLoad = true;
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			return Host.Find(type, o => o is GameObject g ? g.activeNow : ((Component)o).go.activeNow);
		}

		public static Object Instantiate(Object original) { return Clone(original, null, null); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Clone(original, position, rotation); }

		// Non-scene objects (materials, meshes...): a member-wise copy whose collections are copied too.
		internal virtual Object CloneAsset()
		{
			Object copy = (Object)MemberwiseClone();
			copy.id = ++lastId;
			copy.destroyed = false;
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			for (Type t = GetType(); t != typeof(Object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					f.SetValue(copy, CopyValue(f.GetValue(this), map));
			return copy;
		}

		static Object Clone(Object original, Vector3? position, Quaternion? rotation)
		{
			if (!Alive(original))
				throw new ArgumentException("The thing you want to instantiate is null.");
			GameObject source = original as GameObject ?? (original as Component)?.go;
			if (source == null)
			{
				Object asset = original.CloneAsset();
				asset.name = original.name + "(Clone)";
				return asset;
			}
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			var pairs = new List<(Component from, Component to)>();
			GameObject root = CloneTree(source, null, map, pairs);
			// Every instance field of each component is copied, private and non-serialized ones
			// included, whereas Unity's Instantiate carries over only serialized fields.
			foreach (var (from, to) in pairs)
				for (Type t = from.GetType(); t != typeof(Component); t = t.BaseType)
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						f.SetValue(to, CopyValue(f.GetValue(from), map));
			root.name = source.name + "(Clone)";
			Transform rt = root.transform, st = source.transform;
			rt.position = position ?? st.position;
			rt.rotation = rotation ?? st.rotation;
			root.Refresh();
			return (Object)map[original];
		}

		static GameObject CloneTree(GameObject source, Transform parent, Dictionary<object, object> map, List<(Component, Component)> pairs)
		{
			GameObject go = new GameObject(source.name, source.activeSelf);
			go.tag = source.tag;
			go.layer = source.layer;
			go.hideFlags = source.hideFlags;
			Transform t = go.transform, st = source.transform;
			map[source] = go;
			map[st] = t;
			t.localPos = st.localPos;
			t.localRot = st.localRot;
			t.localScl = st.localScl;
			if (parent != null)
			{
				t.parentT = parent;
				parent.children.Add(t);
			}
			foreach (Component c in source.components)
				if (!(c is Transform) && !c.destroyed)
				{
					Component copy = go.Attach(c.GetType());
					map[c] = copy;
					pairs.Add((c, copy));
				}
			foreach (Transform child in st.children)
				CloneTree(child.go, t, map, pairs);
			return go;
		}

		// Unity copies serialized data: references into the copied hierarchy point at the copies, lists and
		// arrays are new, [Serializable] classes are copied; other references are shared.
		internal static object CopyValue(object v, Dictionary<object, object> map)
		{
			if (v == null || v is string || v is Delegate || v.GetType().IsValueType)
				return v;
			if (map.TryGetValue(v, out object done))
				return done;
			if (v is Object)
				return v;
			Type t = v.GetType();
			if (v is Array a)
			{
				Array copy = (Array)a.Clone();
				map[v] = copy;
				if (!t.GetElementType().IsValueType)
					for (int i = 0; i < a.Length; i++)
						copy.SetValue(CopyValue(a.GetValue(i), map), i);
				return copy;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList copy = (IList)Activator.CreateInstance(t);
				map[v] = copy;
				foreach (object e in (IList)v)
					copy.Add(CopyValue(e, map));
				return copy;
			}
			// Other collections, such as dictionaries, are rebuilt through a constructor that
			// takes the source collection, and are shared if that fails; Unity does not serialize
			// dictionaries, so its clones do not carry them over.
			if (v is IEnumerable)
			{
				try { return map[v] = Activator.CreateInstance(t, v); }
				catch (Exception) { return v; }
			}
			if (t.IsDefined(typeof(SerializableAttribute), false) && !(t.Namespace ?? "").StartsWith("System"))
			{
				object copy = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(v, null);
				map[v] = copy;
				for (Type b = t; b != null && b != typeof(object); b = b.BaseType)
					foreach (FieldInfo f in b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						f.SetValue(copy, CopyValue(f.GetValue(v), map));
				return copy;
			}
			return v;
		}
	}
}
