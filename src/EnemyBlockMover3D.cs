/*
 * Slides an enemy left at a constant speed while it bobs on a sine wave around its starting
 * height, and destroys it once it passes destroyX.
 */
using UnityEngine;

public class EnemyBlockMover3D : MonoBehaviour
{
    [Header("Горизонтальное движение (как блоки)")]
    public float horizontalSpeed = 5f;
    public float destroyX = -12f;

    [Header("Движение вверх-вниз")]
    public float amplitude = 2f;      // высота подъёма
    public float verticalSpeed = 2f;  // скорость подъёма

    private float startY;

    void Start()
    {
        startY = transform.position.y;
    }

    void Update()
    {
        // Движение влево — как у игрока и обычных блоков
        if (FlappyPlayer3D.Instance != null &&
            !FlappyPlayer3D.Instance.IsGameRunning)
            return;

        transform.position += Vector3.left * horizontalSpeed * Time.deltaTime;

        // Вертикальное движение — плавная синусоида
        Vector3 pos = transform.position;
        // The phase comes from global Time.time, so every enemy bobs in step; the defaults give a
        // swing from startY-2 to startY+2.
        float offset = Mathf.Sin(Time.time * verticalSpeed) * amplitude;
        pos.y = startY + offset;
        transform.position = pos;

        // Удаление
        if (transform.position.x < destroyX)
            Destroy(gameObject);
    }
}
