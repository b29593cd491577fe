// Stand-in for Unity's Shuriken particle system (UnityEngine, a host program not rebuilt here): plain data, no particles are drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		public struct Particle
		{
			/// <summary>
			/// Here position is internal and the startLifetime getter is internal, while Unity
			/// exposes both publicly.
			/// </summary>
			internal Vector3 position;
			public float lifetime { get; set; }
			public float startLifetime { internal get; set; }
		}

		internal ParticleSystem() { }
		internal List<Particle> particles = new List<Particle>();
		internal bool playOnAwake = true;
		bool playing, started;
		float position, pending;
		public float duration { get; internal set; } = 5f;
		public bool loop { internal get; set; } = true;
		public float startLifetime { get; internal set; } = 5f;
		public float emissionRate { internal get; set; } = 10f;
		public bool enableEmission { internal get; set; } = true;
		public bool isPlaying { get { return playing; } }
		public int particleCount { get { return particles.Count; } }
		public float time { internal get { return position; } set { position = Mathf.Clamp(value, 0f, duration); } }

		List<ParticleSystem> Tree()
		{
			List<ParticleSystem> all = new List<ParticleSystem> { this };
			foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>())
				if (p != this) all.Add(p);
			return all;
		}
		public void Play()
		{
			foreach (ParticleSystem p in Tree())
			{
				if (!p.playing) p.position = p.pending = 0f;
				p.playing = p.started = true;
			}
		}
		public void Stop()
		{
			foreach (ParticleSystem p in Tree())
			{
				p.playing = false;
				p.started = true;
			}
		}
		public bool IsAlive()
		{
			foreach (ParticleSystem p in Tree())
				if (p.playing || p.particles.Count > 0) return true;
			return false;
		}
		public int GetParticles(Particle[] particles)
		{
			int n = Math.Min(particles.Length, this.particles.Count);
			this.particles.CopyTo(0, particles, 0, n);
			return n;
		}
		public void SetParticles(Particle[] particles, int size)
		{
			this.particles.Clear();
			for (int i = 0; i < size && i < particles.Length; i++)
				if (particles[i].lifetime > 0f) this.particles.Add(particles[i]);
		}

		// Play on awake: the system plays from the moment it wakes (as in Unity), so IsAlive holds before its first tick.
		internal override void EngineMessage(string message)
		{
			if (message != "Awake" || started) return;
			started = true;
			if (playOnAwake) { playing = true; position = pending = 0f; }
		}

		/// <summary>
		/// Particles never move in this stub: each keeps the transform position it was emitted at,
		/// whereas Unity moves them by their velocity.
		/// </summary>
		internal override void EngineTick(float dt)
		{
			dt *= Time.timeScale;
			for (int i = particles.Count - 1; i >= 0; i--)
			{
				Particle p = particles[i];
				p.lifetime -= dt;
				if (p.lifetime <= 0f) particles.RemoveAt(i);
				else particles[i] = p;
			}
			if (!playing) return;
			float run = loop ? dt : Math.Min(dt, Math.Max(0f, duration - position));
			if (enableEmission)
			{
				pending += emissionRate * run;
				for (; pending >= 1f; pending -= 1f)
					particles.Add(new Particle { lifetime = startLifetime, startLifetime = startLifetime, position = transform.position });
			}
			position += dt;
			if (position < duration) return;
			if (loop && duration > 0f) position %= duration;
			else { position = duration; playing = false; }
		}
	}
}
