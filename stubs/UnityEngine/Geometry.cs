// Stand-in for Unity's Bounds, Ray, Rect and RectOffset (UnityEngine, a host program not rebuilt here): plain geometry values.
using System.Globalization;

namespace UnityEngine
{
	public struct Bounds
	{
		Vector3 c, e;
		public Bounds(Vector3 center, Vector3 size) { c = center; e = size * 0.5f; }
		/// <summary>
		/// The center here has only a getter, while Unity's Bounds.center can also be set.
		/// </summary>
		public Vector3 center => c;
		public Vector3 extents => e;
		public Vector3 size { get => e * 2f; set => e = value * 0.5f; }
		public Vector3 min => c - e;
		public Vector3 max => c + e;

		public void SetMinMax(Vector3 min, Vector3 max)
		{
			e = (max - min) * 0.5f;
			c = min + e;
		}
		public bool Contains(Vector3 p)
		{
			Vector3 lo = min, hi = max;
			return p.x >= lo.x && p.x <= hi.x && p.y >= lo.y && p.y <= hi.y && p.z >= lo.z && p.z <= hi.z;
		}
		public void Encapsulate(Vector3 p)
		{
			Vector3 lo = min, hi = max;
			SetMinMax(new Vector3(Mathf.Min(lo.x, p.x), Mathf.Min(lo.y, p.y), Mathf.Min(lo.z, p.z)),
				new Vector3(Mathf.Max(hi.x, p.x), Mathf.Max(hi.y, p.y), Mathf.Max(hi.z, p.z)));
		}
		public void Encapsulate(Bounds b)
		{
			Encapsulate(b.c - b.e);
			Encapsulate(b.c + b.e);
		}
		public bool Intersects(Bounds b)
		{
			Vector3 lo = min, hi = max, blo = b.min, bhi = b.max;
			return lo.x <= bhi.x && hi.x >= blo.x && lo.y <= bhi.y && hi.y >= blo.y && lo.z <= bhi.z && hi.z >= blo.z;
		}
		public bool IntersectRay(Ray ray) => IntersectRay(ray, out _);
		// Slab test as Unity: distance is the entry point along the ray, negative when the ray starts inside.
		public bool IntersectRay(Ray ray, out float distance)
		{
			float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
			distance = 0f;
			Vector3 t = c - ray.origin, d = ray.direction;
			for (int i = 0; i < 3; i++)
			{
				if (Mathf.Abs(d[i]) > 1e-6f)
				{
					float f = 1f / d[i], t0 = (t[i] + e[i]) * f, t1 = (t[i] - e[i]) * f;
					if (t0 > t1) (t0, t1) = (t1, t0);
					if (t0 > tmin) tmin = t0;
					if (t1 < tmax) tmax = t1;
					if (tmin > tmax || tmax < 0f) return false;
				}
				else if (-t[i] - e[i] > 0f || -t[i] + e[i] < 0f) return false;
			}
			distance = tmin;
			return true;
		}
		public override string ToString() => string.Format("Center: {0}, Extents: {1}", c, e);
	}

	public struct Ray
	{
		Vector3 o, d;
		public Ray(Vector3 origin, Vector3 direction) { o = origin; d = direction.normalized; }
		public Vector3 origin => o;
		public Vector3 direction => d;
		public Vector3 GetPoint(float distance) => o + d * distance;
		public override string ToString() => string.Format("Origin: {0}, Dir: {1}", o, d);
	}

	public struct Rect
	{
		/// <summary>
		/// The position fields are internal and width and height have no setters here, while
		/// Unity's Rect has public x, y, width and height that can all be set.
		/// </summary>
		internal float x, y, w, h;
		public Rect(float left, float top, float width, float height) { x = left; y = top; w = width; h = height; }
		public float width => w;
		public float height => h;
		public float xMin => x;
		public float yMin => y;
		public float xMax => x + w;
		public float yMax => y + h;
		public bool Contains(Vector2 p) => p.x >= xMin && p.x < xMax && p.y >= yMin && p.y < yMax;
		public override string ToString() => string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, w, h);
	}

	public class RectOffset
	{
		internal int left, right, top, bottom;
		public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
	}
}
