// Stand-in for Unity's physics (UnityEngine, a host program not rebuilt here): raycasts and trigger messages against
// colliders' world bounding boxes; no rigid bodies, no forces.
using System.Collections.Generic;
using UnityHost;

namespace UnityEngine
{
	public class PhysicMaterial : Object { internal PhysicMaterial() { } }

	public struct LayerMask
	{
		public static int NameToLayer(string layerName)
		{
			foreach (var pair in Host.Layers)
				if (pair.Value == layerName)
					return pair.Key;
			return -1;
		}
	}

	public struct RaycastHit
	{
		internal Collider hitCollider;
		internal float hitDistance;
		/// <summary>
		/// Point and normal are filled in but are internal, unlike Unity's public RaycastHit.point
		/// and normal, so scripts cannot read them.
		/// </summary>
		internal Vector3 point, normal;
		public Collider collider { get { return hitCollider; } }
		public float distance { get { return hitDistance; } }
		public Transform transform { get { return hitCollider == null ? null : hitCollider.transform; } }
	}

	public class Collider : Component
	{
		bool on = true;
		PhysicMaterial physicMaterial;
		internal Collider() { }
		/// <summary>
		/// Scripts can set enabled and isTrigger but cannot read them, whereas Unity's Collider
		/// lets scripts read both as well.
		/// </summary>
		public bool enabled { internal get { return on; } set { on = value; } }
		public bool isTrigger { internal get; set; }
		public PhysicMaterial material
		{
			get { return physicMaterial ?? (physicMaterial = new PhysicMaterial { name = "Default" }); }
			internal set { physicMaterial = value; }
		}
		internal override bool IsOn { get { return on; } }
		internal bool InWorld { get { return on && !destroyed && go.activeNow; } }

		// The shape in local space as a box (center, half size).
		internal virtual void Shape(out Vector3 center, out Vector3 extents)
		{
			center = Vector3.zero;
			extents = new Vector3(0.5f, 0.5f, 0.5f);
		}

		internal virtual void WorldBox(out Vector3 min, out Vector3 max)
		{
			Shape(out Vector3 c, out Vector3 e);
			min = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);
			max = -min;
			Transform t = transform;
			for (int i = 0; i < 8; i++)
			{
				Vector3 p = t.TransformPoint(c + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z));
				min = new Vector3(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y), Mathf.Min(min.z, p.z));
				max = new Vector3(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y), Mathf.Max(max.z, p.z));
			}
		}

		public Bounds bounds
		{
			get
			{
				WorldBox(out Vector3 min, out Vector3 max);
				return new Bounds((min + max) * 0.5f, max - min);
			}
		}

		public bool Raycast(Ray ray, out RaycastHit hitInfo, float distance)
		{
			hitInfo = new RaycastHit();
			if (!InWorld)
				return false;
			Vector3 dir = ray.direction.normalized;
			WorldBox(out Vector3 min, out Vector3 max);
			if (!Physics.RayBox(ray.origin, dir, min, max, out float t, out Vector3 normal) || t > distance)
				return false;
			hitInfo = new RaycastHit { hitCollider = this, hitDistance = t, point = ray.origin + dir * t, normal = normal };
			return true;
		}
	}

	public class BoxCollider : Collider
	{
		internal BoxCollider() { }
		public Vector3 size { get; internal set; } = new Vector3(1f, 1f, 1f);
		internal Vector3 center;
		internal override void Shape(out Vector3 c, out Vector3 extents)
		{
			c = center;
			extents = size * 0.5f;
		}
	}

	public class SphereCollider : Collider
	{
		internal SphereCollider() { }
		public float radius { get; internal set; } = 0.5f;
		internal Vector3 center;
		internal override void WorldBox(out Vector3 min, out Vector3 max)
		{
			Vector3 s = transform.lossyScale, c = transform.TransformPoint(center);
			float r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
			min = c - new Vector3(r, r, r);
			max = c + new Vector3(r, r, r);
		}
	}

	public class CapsuleCollider : Collider
	{
		internal CapsuleCollider() { }
		public float radius { get; internal set; } = 0.5f;
		public Vector3 center { internal get; set; }
		public float height { internal get; set; } = 2f;
		internal int direction = 1;
		internal override void Shape(out Vector3 c, out Vector3 extents)
		{
			c = center;
			extents = new Vector3(radius, radius, radius);
			extents[direction] = Mathf.Max(radius, height * 0.5f);
		}
	}

	public static class Physics
	{
		const int DefaultRaycastLayers = ~4;

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			return Cast(ray.origin, ray.direction, out hitInfo, distance, layerMask);
		}
		public static bool Raycast(Ray ray, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			return Cast(ray.origin, ray.direction, out _, distance, layerMask);
		}
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			return Cast(origin, direction, out hitInfo, distance, layerMask);
		}
		public static bool Raycast(Vector3 origin, Vector3 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			return Cast(origin, direction, out _, distance, layerMask);
		}

		// Nearest hit on the world box of an enabled collider of an active object in the mask. Triggers are left out: the
		// game's project had "Raycasts Hit Triggers" off (its cube probes roll into coins, checkpoints, bouncers).
		static bool Cast(Vector3 origin, Vector3 direction, out RaycastHit hit, float distance, int layerMask)
		{
			hit = new RaycastHit();
			Vector3 dir = direction.normalized;
			foreach (Component comp in Host.Components)
				if (comp is Collider c && c.InWorld && !c.isTrigger && (layerMask & (1 << c.go.layer)) != 0)
				{
					c.WorldBox(out Vector3 min, out Vector3 max);
					if (RayBox(origin, dir, min, max, out float t, out Vector3 normal) && t <= distance && (hit.hitCollider == null || t < hit.hitDistance))
						hit = new RaycastHit { hitCollider = c, hitDistance = t, point = origin + dir * t, normal = normal };
				}
			return hit.hitCollider != null;
		}

		// Slab test; a ray starting inside the box does not hit it (as with Unity's colliders).
		internal static bool RayBox(Vector3 o, Vector3 d, Vector3 min, Vector3 max, out float t, out Vector3 normal)
		{
			float near = float.NegativeInfinity, far = float.PositiveInfinity;
			int axis = -1;
			t = 0f;
			normal = Vector3.zero;
			for (int i = 0; i < 3; i++)
			{
				if (Mathf.Abs(d[i]) < 1e-9f)
				{
					if (o[i] < min[i] || o[i] > max[i])
						return false;
					continue;
				}
				float t1 = (min[i] - o[i]) / d[i], t2 = (max[i] - o[i]) / d[i];
				if (t1 > t2)
				{
					float s = t1;
					t1 = t2;
					t2 = s;
				}
				if (t1 > near)
				{
					near = t1;
					axis = i;
				}
				far = Mathf.Min(far, t2);
				if (near > far)
					return false;
			}
			if (axis < 0 || near < 0f)
				return false;
			t = near;
			normal[axis] = d[axis] > 0f ? -1f : 1f;
			return true;
		}

		// Trigger messages: pairs (at least one a trigger) whose world boxes overlap by more than a hair.
		static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();
		const float Epsilon = 1e-3f;

		internal static void CheckTriggers()
		{
			var cols = new List<Collider>();
			var mins = new List<Vector3>();
			var maxs = new List<Vector3>();
			foreach (Component comp in Host.Components)
				if (comp is Collider c && c.InWorld)
				{
					c.WorldBox(out Vector3 min, out Vector3 max);
					cols.Add(c);
					mins.Add(min);
					maxs.Add(max);
				}
			var now = new HashSet<(Collider, Collider)>();
			// Unity sends trigger messages only when one of the pair has a Rigidbody. Here any
			// overlapping pair that includes a trigger counts, except two colliders on the same
			// transform or on transforms where one is an ancestor of the other.
			for (int i = 0; i < cols.Count; i++)
				for (int j = i + 1; j < cols.Count; j++)
					if ((cols[i].isTrigger || cols[j].isTrigger) && !Related(cols[i].transform, cols[j].transform) && Overlap(mins[i], maxs[i], mins[j], maxs[j]))
						now.Add((cols[i], cols[j]));
			var before = touching;
			touching = now;
			foreach (var (a, b) in before)
				if (!now.Contains((a, b)))
				{
					Send(a, "OnTriggerExit", b);
					Send(b, "OnTriggerExit", a);
				}
			foreach (var (a, b) in now)
			{
				string message = before.Contains((a, b)) ? "OnTriggerStay" : "OnTriggerEnter";
				Send(a, message, b);
				Send(b, message, a);
			}
		}

		internal static void Clear() { touching.Clear(); }

		static bool Related(Transform a, Transform b)
		{
			for (Transform t = a; t != null; t = t.parentT)
				if (t == b)
					return true;
			for (Transform t = b; t != null; t = t.parentT)
				if (t == a)
					return true;
			return false;
		}

		static bool Overlap(Vector3 amin, Vector3 amax, Vector3 bmin, Vector3 bmax)
		{
			for (int i = 0; i < 3; i++)
				if (amin[i] >= bmax[i] - Epsilon || bmin[i] >= amax[i] - Epsilon)
					return false;
			return true;
		}

		// To every MonoBehaviour of the collider's object, enabled or not (as Unity does for trigger messages).
		static void Send(Collider self, string message, Collider other)
		{
			if (!Object.Alive(self))
				return;
			foreach (Component c in self.go.components.ToArray())
				if (c is MonoBehaviour b && !b.destroyed && b.awoken && self.go.activeNow)
					Host.Invoke(b, message, other, true);
		}
	}
}
