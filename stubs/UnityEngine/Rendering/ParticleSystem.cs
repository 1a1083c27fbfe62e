// Stand-in for Unity's ParticleSystem: no simulation; it holds the particles that SetParticles gives it.
using System;

namespace UnityEngine
{
	public sealed class ParticleSystem : Component
	{
		public struct Particle
		{
			public Color32 startColor { get; set; }
		}

		public struct MainModule
		{
			readonly ParticleSystem m_System;
			internal MainModule(ParticleSystem system) { m_System = system; }

			public int maxParticles { get { return m_System.m_MaxParticles; } set { m_System.m_MaxParticles = value; } }
		}

		int m_MaxParticles = 1000;
		Particle[] m_Particles = new Particle[0];

		public MainModule main => new MainModule(this);

		public int GetParticles(Particle[] particles)
		{
			int n = Math.Min(particles.Length, m_Particles.Length);
			Array.Copy(m_Particles, particles, n);
			return n;
		}
		public void SetParticles(Particle[] particles, int size)
		{
			size = Math.Min(Math.Min(size, particles.Length), m_MaxParticles);
			m_Particles = new Particle[size];
			Array.Copy(particles, m_Particles, size);
		}
	}
}
