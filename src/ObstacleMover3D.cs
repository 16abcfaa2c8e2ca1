using UnityEngine;

public class ObstacleMover3D : MonoBehaviour
{
    [Tooltip("Скорость движения препятствия влево")]
    public float speed = 5f;

    [Tooltip("При X меньше этого значения объект будет уничтожен")]
    public float destroyX = -12f;

    private void Update()
    {
        // Пока Flappy есть в сцене, но игра не идёт — препятствие стоит на месте.
        if (FlappyPlayer3D.Instance != null && !FlappyPlayer3D.Instance.IsGameRunning)
            return;

        // Uses scaled time, so obstacles also halt when global time is frozen. With no player in
        // the scene they always move.
        transform.position += Vector3.left * speed * Time.deltaTime;

        if (transform.position.x < destroyX)
        {
            Destroy(gameObject);
        }
    }
}
