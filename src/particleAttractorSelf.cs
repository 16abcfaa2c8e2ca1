//this script makes each particle of a particle system get pulled towards the next particle in the array
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]

public class particleAttractorSelf : MonoBehaviour
{
	//particle system
	private ParticleSystem ps;
	private ParticleSystem.Particle[] m_Particles;

	//specify how fast the particles should move
	public float speed = 5f;

	int numParticlesAlive;

	// Use this for initialization
	void Start()
	{
		//initialize the variables
		ps = GetComponent<ParticleSystem>();
	}

	// Update is called once per frame
	void Update()
    {
		//particle array
		m_Particles = new ParticleSystem.Particle[ps.main.maxParticles];

		//gets all the particles in the particle system and puts it into the array "m_Particles"
		numParticlesAlive = ps.GetParticles(m_Particles);

		//finds out how far it will move this update
		float move = speed * Time.deltaTime;

		//moves each particle that has a next living particle
		for (int i = 0; i < numParticlesAlive - 1; i++)
		{
			//pulls the particle towards the next particle
			m_Particles[i].position = Vector3.SlerpUnclamped(m_Particles[i].position, m_Particles[i + 1].position, move);
		}
		//applies all the changes in the array to the particle system
		ps.SetParticles(m_Particles, numParticlesAlive);
	}
}
