/*
 * Moves a NavMeshAgent enemy according to its distance from the object tagged Player. Within
 * attackRange it attacks, within chaseRange it chases, and otherwise it wanders to random NavMesh
 * points. An attack stops the agent and faces the player, and at most once per attackCooldown it
 * fires one of three animator triggers. isAttacking then stays set for 1.5 seconds through Invoke,
 * which blocks chasing and animation speed updates. OnDeath sets isDead and disables the agent, so
 * every later Update returns at its first check.
 */
using UnityEngine;
using UnityEngine.AI;

[RequireComponent(typeof(NavMeshAgent))]
[RequireComponent(typeof(Animator))]
public class EnemyAI : MonoBehaviour
{
    [Header("Combat Settings")]
    public float chaseRange = 15f;
    public float attackRange = 2.5f;
    public float attackCooldown = 2f;

    [Header("Movement Settings")]
    public float moveSpeed = 3.5f;
    public float wanderRadius = 10f;
    public float wanderInterval = 5f;

    private Transform player;
    private NavMeshAgent agent;
    private Animator animator;

    private float lastAttackTime;
    private float lastWanderTime;
    private bool isAttacking = false;
    private bool isDead = false;

    void Start()
    {
        // The null-conditional operator gives null when nothing is tagged Player, and Update then
        // returns early every frame.
        player = GameObject.FindGameObjectWithTag("Player")?.transform;
        agent = GetComponent<NavMeshAgent>();
        animator = GetComponent<Animator>();

        if (!player) Debug.LogError("Player not found!");
        if (!agent) Debug.LogError("Missing NavMeshAgent");
        if (!animator) Debug.LogError("Missing Animator");

        agent.speed = moveSpeed;
        // With root motion off, animation clips don't move the transform, so only the agent
        // positions the enemy.
        animator.applyRootMotion = false;
    }

    void Update()
    {
        if (isDead || !agent.enabled || !agent.isOnNavMesh)
            return;

        if (!player) return;

        // This is the full 3D distance, so a height difference also counts toward the range
        // checks.
        float dist = Vector3.Distance(transform.position, player.position);

        if (dist <= attackRange)
        {
            AttackPlayer();
        }
        else if (dist <= chaseRange)
        {
            // While an attack is playing inside chase range, the agent stays stopped from
            // StopMoving until the attack resets.
            if (!isAttacking)
                ChasePlayer();
        }
        else
        {
            Wander();
        }

        UpdateAnimation();
    }

    void UpdateAnimation()
    {
        if (!isAttacking && !isDead)
        {
            // The speed is normalised to the agent's maximum: at 1.75 units/s with speed 3.5 it
            // gives 0.5, and isMoving turns true above 0.1, which is 0.35 units/s.
            float speed = agent.velocity.magnitude / agent.speed;
            animator.SetFloat("Speed", speed);
            animator.SetBool("isMoving", speed > 0.1f); // only use this if you added isMoving
        }
    }

    void ChasePlayer()
    {
        if (agent.isActiveAndEnabled)
        {
            agent.isStopped = false;
            agent.SetDestination(player.position);
        }
    }

    void Wander()
    {
        // lastWanderTime starts at 0, so the first wander waits until Time.time passes
        // wanderInterval. A failed sample leaves the timer unchanged, so it retries on the next
        // frame.
        if (Time.time - lastWanderTime > wanderInterval)
        {
            // insideUnitSphere also offsets the height, and SamplePosition then snaps the point to
            // the nearest NavMesh spot within wanderRadius.
            Vector3 randomDirection = Random.insideUnitSphere * wanderRadius + transform.position;
            if (NavMesh.SamplePosition(randomDirection, out NavMeshHit hit, wanderRadius, NavMesh.AllAreas))
            {
                // An attack stopped the agent, so it is released for the new destination.
                agent.isStopped = false;
                agent.SetDestination(hit.position);
                lastWanderTime = Time.time;
            }
        }
    }

    void StopMoving()
    {
        agent.isStopped = true;
        // ResetPath clears the destination, so moving again needs a fresh SetDestination from
        // ChasePlayer or Wander.
        agent.ResetPath();
        animator.SetBool("isMoving", false);
    }

    void AttackPlayer()
    {
        StopMoving();
        transform.LookAt(new Vector3(player.position.x, transform.position.y, player.position.z));

        // With a 2 s cooldown, an attack at t=10 allows the next one only once Time.time exceeds
        // 12.
        if (Time.time - lastAttackTime > attackCooldown)
        {
            lastAttackTime = Time.time;
            PlayRandomAttack();
        }
    }

    void PlayRandomAttack()
    {
        if (isAttacking) return;

        isAttacking = true;
        animator.SetBool("isAttacking", true); // if you have this in Animator StateMachine

        int attackIndex = Random.Range(0, 3); // 0, 1, 2

        switch (attackIndex)
        {
            case 0:
                animator.SetTrigger("JumpAttack");
                break;
            case 1:
                animator.SetTrigger("Swing");
                break;
            case 2:
                animator.SetTrigger("Punch");
                break;
        }

        Invoke(nameof(ResetAttack), 1.5f); // adjust based on animation length
    }

    void ResetAttack()
    {
        isAttacking = false;
        animator.SetBool("isAttacking", false);
    }

    public void OnDeath()
    {
        isDead = true;
        StopMoving();
        agent.enabled = false;
    }
}
