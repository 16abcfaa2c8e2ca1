// Stand-in for Unity (not Unity): ParticleSystem, simulated plainly in world space. Emitted
// particles start at the system's position moving along its forward at the start speed; each
// frame they move by their velocity and die when their lifetime runs out. Written from the calls
// in src/.
using System.Collections.Generic;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        public struct Particle
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public float startLifetime { get; set; }
            public float remainingLifetime { get; set; }
        }

        // Writes go through to the system, as with Unity's modules.
        public struct MainModule
        {
            readonly ParticleSystem system;

            internal MainModule(ParticleSystem system) { this.system = system; }

            public int maxParticles { get => system.maxParticles; set => system.maxParticles = value; }
            public float startLifetime { get => system.startLifetime; set => system.startLifetime = value; }
            public float startSpeed { get => system.startSpeed; set => system.startSpeed = value; }
        }

        int maxParticles = 1000;
        float startLifetime = 5f;
        float startSpeed = 5f;
        List<Particle> particles = new List<Particle>();

        public MainModule main => new MainModule(this);

        public void Emit(int count)
        {
            for (int i = 0; i < count && particles.Count < maxParticles; i++)
                particles.Add(new Particle
                {
                    position = transform.position,
                    velocity = transform.forward * startSpeed,
                    startLifetime = startLifetime,
                    remainingLifetime = startLifetime
                });
        }

        // Copies as many live particles as fit and returns how many it copied.
        public int GetParticles(Particle[] particles)
        {
            int count = System.Math.Min(particles.Length, this.particles.Count);
            this.particles.CopyTo(0, particles, 0, count);
            return count;
        }

        // The first size particles replace the live ones.
        public void SetParticles(Particle[] particles, int size)
        {
            this.particles.Clear();
            for (int i = 0; i < size && i < particles.Length && i < maxParticles; i++)
                if (particles[i].remainingLifetime > 0f) this.particles.Add(particles[i]);
        }

        internal override void EngineUpdate()
        {
            float dt = Time.deltaTime;
            for (int i = particles.Count - 1; i >= 0; i--)
            {
                var p = particles[i];
                p.remainingLifetime -= dt;
                p.position += p.velocity * dt;
                if (p.remainingLifetime <= 0f) particles.RemoveAt(i);
                else particles[i] = p;
            }
        }
    }
}
