// Stand-in for Unity's AnimationCurve and Keyframe (UnityEngine, a host program not rebuilt here): Hermite curve, clamped outside its keys.
using System;

namespace UnityEngine
{
	public struct Keyframe
	{
		/// <summary>
		/// Unlike Unity's public properties, time and value are internal fields here, and the
		/// tangent getters are internal too.
		/// </summary>
		internal float time, value;
		public float inTangent { internal get; set; }
		public float outTangent { internal get; set; }
		public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
		public Keyframe(float time, float value, float inTangent, float outTangent)
		{
			this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent;
		}
	}

	public sealed class AnimationCurve
	{
		Keyframe[] k;
		public AnimationCurve(params Keyframe[] keys)
		{
			k = (Keyframe[])(keys ?? new Keyframe[0]).Clone();
			Array.Sort(k, (a, b) => a.time.CompareTo(b.time));
		}
		public AnimationCurve() : this(new Keyframe[0]) { }

		public Keyframe[] keys => (Keyframe[])k.Clone();

		public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd) =>
			new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));

		public float Evaluate(float time)
		{
			if (k.Length == 0) return 0f;
			if (time <= k[0].time) return k[0].value;
			if (time >= k[k.Length - 1].time) return k[k.Length - 1].value;
			int i = 0;
			while (time > k[i + 1].time) i++;
			Keyframe a = k[i], b = k[i + 1];
			float dt = b.time - a.time;
			if (dt <= 0f) return b.value;
			if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
			float t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
			return (2f * t3 - 3f * t2 + 1f) * a.value + (t3 - 2f * t2 + t) * a.outTangent * dt
				+ (-2f * t3 + 3f * t2) * b.value + (t3 - t2) * b.inTangent * dt;
		}
	}
}
