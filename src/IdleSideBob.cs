/*
 * Sways the object along local X on a sine wave around its Awake-time position. The defaults give
 * ±0.05 units, with a cycle about every 9 s.
 */
using UnityEngine;

public class IdleSideBob : MonoBehaviour
{
    [Header("Движение")]
    [SerializeField] private float amplitude = 0.05f;
    [SerializeField] private float frequency = 0.7f;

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
