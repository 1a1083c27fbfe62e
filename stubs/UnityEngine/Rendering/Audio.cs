// Stand-in for Unity's AudioClip, AudioSource and AudioListener: nothing is heard; a source "plays" by letting
// (unscaled) time pass, so isPlaying and time follow the clip's length.
using System;

namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		public float length { get; private set; }

		/// <summary>Stand-in only: the silent clip that Resources gives for an audio file.</summary>
		public static AudioClip Placeholder(string name, float lengthSeconds = 1f) => new AudioClip { name = name, length = lengthSeconds };
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public bool loop;
		public bool playOnAwake = true;

		[NonSerialized] bool m_Playing;
		[NonSerialized] float m_StartPosition;   // clip position at m_StartTime
		[NonSerialized] float m_StartTime;       // unscaled time of the last (re)start
		[NonSerialized] float m_OneShotsEnd;     // unscaled time at which the last one-shot ends

		static float Now => Time.unscaledTime;
		float ClipLength => clip != null ? clip.length : 0f;

		float Position
		{
			get
			{
				if (!m_Playing) return m_StartPosition;
				return m_StartPosition + (Now - m_StartTime) * Math.Abs(pitch);
			}
		}

		/// <summary>The playback position in seconds.</summary>
		public float time
		{
			get
			{
				float length = ClipLength, p = Position;
				if (length <= 0f) return 0f;
				return loop ? p % length : Math.Min(p, length);
			}
			set
			{
				if (m_Playing && !loop && Position >= ClipLength) m_Playing = false;
				m_StartPosition = Math.Max(0f, value);
				m_StartTime = Now;
			}
		}

		public bool isPlaying
		{
			get
			{
				if (Now < m_OneShotsEnd) return true;
				if (!m_Playing) return false;
				return loop ? ClipLength > 0f : Position < ClipLength;
			}
		}

		public void Play()
		{
			if (m_Playing) m_StartPosition = 0f;
			m_Playing = true;
			m_StartTime = Now;
		}
		public void Stop()
		{
			m_Playing = false;
			m_StartPosition = 0f;
			m_OneShotsEnd = 0f;
		}
		public void PlayOneShot(AudioClip oneShot, float volumeScale = 1f)
		{
			if (oneShot == null) return;
			m_OneShotsEnd = Math.Max(m_OneShotsEnd, Now + oneShot.length / Math.Max(Math.Abs(pitch), 0.01f));
		}

		void OnEnable()
		{
			if (playOnAwake && clip != null) Play();
		}
		void OnDisable() { Stop(); }
	}

	public class AudioListener : Behaviour
	{
		public static float volume { get; set; } = 1f;
	}
}
