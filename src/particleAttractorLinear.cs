//this script makes a particle system slide towards a specified transform
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]

public class particleAttractorLinear : MonoBehaviour
{
	//particle system
	private ParticleSystem ps;
	private ParticleSystem.Particle[] m_Particles;

	//specify how fast the particles should move
	public float speed = 5f;

	public Transform target;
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

		//moves each particle that's within an array
		for (int i = 0; i < numParticlesAlive; i++)
		{
			//pushes the particles to ON the target object
			m_Particles[i].position = Vector3.LerpUnclamped(m_Particles[i].position, target.position, move);
		}
		//applies all the changes in the array to the particle system
		ps.SetParticles(m_Particles, numParticlesAlive);
	}
}
