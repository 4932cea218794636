/*
 * Bobs the object vertically around its Awake-time local position. A frequency of 1 gives one sine
 * cycle about every 6.28 s, and an amplitude of 0.1 gives a ±0.1 swing.
 */
using UnityEngine;

public class IdleBob : MonoBehaviour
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
        transform.localPosition = _startPos + new Vector3(0f, offset, 0f);
    }
}
