// Stand-in for Unity's audio types (UnityEngine, a host program not rebuilt here): plain data, no sound is played.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum FFTWindow { Rectangular, Triangle, Hamming, Hanning, Blackman, BlackmanHarris }

	public class AudioClip : Object
	{
		internal float[] samples;
		internal int frequency = 44100, channels = 1;
		internal float seconds;
		internal AudioClip() { }
		public float length { get { return seconds; } }
	}

	public class AudioListener : Behaviour
	{
		internal AudioListener() { }
		/// <summary>
		/// The getter is internal here, where game code can read Unity's AudioListener.volume.
		/// </summary>
		public static float volume { internal get; set; } = 1f;
	}

	public static class AudioSettings
	{
		/// <summary>
		/// Unity counts this from the samples its audio system has processed; here it is the
		/// real-time clock.
		/// </summary>
		public static double dspTime { get { return Time.realtimeSinceStartup; } }
	}

	public class AudioSource : Behaviour
	{
		internal AudioSource() { }
		float position;
		bool playing, paused, started;
		double scheduledStart = -1, scheduledEnd = -1;
		internal List<AudioClip> oneShots = new List<AudioClip>();
		AudioClip current;
		public AudioClip clip { get { return current; } set { if (value != current) Stop(); current = value; } }
		public float volume { get; set; } = 1f;
		/// <summary>
		/// Unlike Unity, the getters of mute, loop, playOnAwake and ignoreListenerVolume are
		/// internal here, so game code can only set them.
		/// </summary>
		public bool mute { internal get; set; }
		public bool loop { internal get; set; }
		public bool playOnAwake { internal get; set; } = true;
		public bool ignoreListenerVolume { internal get; set; }
		public bool isPlaying { get { return playing; } }
		internal bool Scheduled { get { return playing && scheduledStart >= 0; } }
		public float time
		{
			get { return position; }
			set { position = Mathf.Clamp(value, 0f, clip != null ? clip.length : 0f); }
		}
		public void Play()
		{
			started = true;
			if (playing || (!paused && clip != null && position >= clip.length)) position = 0f;
			playing = clip != null; paused = false; scheduledStart = scheduledEnd = -1;
		}
		public void Pause() { started = true; paused = playing; playing = false; }
		public void PlayOneShot(AudioClip clip) { if (clip != null) oneShots.Add(clip); }
		/// <summary>
		/// volumeScale is ignored here, where Unity scales the shot's volume by it.
		/// </summary>
		public void PlayOneShot(AudioClip clip, float volumeScale) { PlayOneShot(clip); }
		public void PlayScheduled(double time) { Play(); scheduledStart = time; }
		public void SetScheduledEndTime(double time) { scheduledEnd = time; }

		// Play on awake happens when the source wakes (as in Unity), with the clip it has then.
		internal override void EngineMessage(string message)
		{
			if (message != "Awake" || started) return;
			started = true;
			if (playOnAwake && clip != null) Play();
		}

		internal override void EngineTick(float dt)
		{
			if (!playing) return;
			double now = AudioSettings.dspTime;
			if (scheduledEnd >= 0 && now >= scheduledEnd) { Stop(); return; }
			if (scheduledStart >= 0)
			{
				if (now + dt < scheduledStart) return;
				dt = (float)(now + dt - Math.Max(now, scheduledStart));
				scheduledStart = -1;
			}
			position += dt;
			if (position < clip.length) return;
			if (loop && clip.length > 0f) position %= clip.length;
			else Stop();
		}
		/// <summary>
		/// This is private here, where Unity's AudioSource.Stop is public.
		/// </summary>
		void Stop() { playing = paused = false; position = 0f; scheduledStart = scheduledEnd = -1; }

		/// <summary>
		/// There is no check on the array's length here, where Unity requires a power of two from
		/// 64 to 8192.
		/// </summary>
		public void GetSpectrumData(float[] samples, int channel, FFTWindow window)
		{
			Array.Clear(samples, 0, samples.Length);
			float[] src = clip != null ? clip.samples : null;
			if (!playing || scheduledStart >= 0 || src == null || mute || samples.Length == 0) return;
			int n = samples.Length * 2, ch = Math.Max(1, clip.channels), c = Mathf.Clamp(channel, 0, ch - 1);
			int frames = src.Length / ch, start = (int)(position * clip.frequency) - n / 2;
			double[] x = new double[n], cos = new double[n], sin = new double[n];
			double wsum = 0;
			for (int j = 0; j < n; j++)
			{
				int f = start + j;
				if (loop && frames > 0) f = ((f % frames) + frames) % frames;
				double w = Window(window, j, n);
				wsum += w;
				x[j] = f >= 0 && f < frames ? src[f * ch + c] * w : 0;
				cos[j] = Math.Cos(2 * Math.PI * j / n);
				sin[j] = Math.Sin(2 * Math.PI * j / n);
			}
			for (int k = 0; k < samples.Length; k++)
			{
				double re = 0, im = 0;
				for (int j = 0; j < n; j++)
				{
					int i = (int)((long)j * k % n);
					re += x[j] * cos[i];
					im -= x[j] * sin[i];
				}
				samples[k] = (float)(2 * Math.Sqrt(re * re + im * im) / wsum * volume);
			}
		}

		static double Window(FFTWindow w, int j, int n)
		{
			double a = 2 * Math.PI * j / (n - 1);
			switch (w)
			{
				case FFTWindow.Triangle: return 1 - Math.Abs(2.0 * j / (n - 1) - 1);
				case FFTWindow.Hamming: return 0.54 - 0.46 * Math.Cos(a);
				case FFTWindow.Hanning: return 0.5 * (1 - Math.Cos(a));
				case FFTWindow.Blackman: return 0.42 - 0.5 * Math.Cos(a) + 0.08 * Math.Cos(2 * a);
				case FFTWindow.BlackmanHarris: return 0.35875 - 0.48829 * Math.Cos(a) + 0.14128 * Math.Cos(2 * a) - 0.01168 * Math.Cos(3 * a);
				default: return 1;
			}
		}
	}
}

namespace UnityHost
{
	using UnityEngine;

	public static class Assets
	{
		public static AudioClip Clip(string name, float seconds, int frequency = 44100, float[] samples = null)
		{
			return new AudioClip { name = name, seconds = seconds, frequency = frequency, samples = samples };
		}
		public static AudioClip Tone(string name, float seconds, float hz, int frequency = 8000)
		{
			float[] s = new float[(int)(seconds * frequency)];
			for (int i = 0; i < s.Length; i++)
				s[i] = (float)Math.Sin(2 * Math.PI * hz * i / frequency);
			return Clip(name, seconds, frequency, s);
		}
		public static Shader Shader(string name) { return new Shader { name = name }; }
		public static MovieTexture Movie(string name, float seconds) { return new MovieTexture { name = name, duration = seconds }; }
		public static Font Font(string name) { return new Font { name = name }; }
		public static TextAsset Text(string name, string text) { return new TextAsset { name = name, text = text }; }
	}

}
