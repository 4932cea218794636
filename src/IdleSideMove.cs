/*
 * Moves the object side to side along local X around its Awake-time position. The defaults give
 * ±0.1 units, with a cycle about every 6.28 s.
 */
using UnityEngine;

public class IdleSideMove : MonoBehaviour
{
    [Header("Движение")]
    [SerializeField] private float amplitude = 0.1f;
    [SerializeField] private float frequency = 1f;

    private Vector3 _startPos;

    private void Awake()
    {
        _startPos = transform.localPosition;
    }

    private void Update()
    {
        float offset = Mathf.Sin(Time.time * frequency) * amplitude;
        transform.localPosition = _startPos + new Vector3(offset, 0f, 0f);
    }
}
