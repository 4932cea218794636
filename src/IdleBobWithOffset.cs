/*
 * Bobs the object vertically on a sine wave around its Awake-time local position. Time is shifted
 * by a random offset for each instance, so copies move out of step.
 */
using UnityEngine;

public class IdleBobWithOffset : MonoBehaviour
{
    [SerializeField] private float amplitude = 0.1f;
    [SerializeField] private float frequency = 1f;

    [SerializeField] private float phaseRandomRange = 2f;

    private Vector3 _startPos;
    private float _phaseOffset;

    private void Awake()
    {
        _startPos = transform.localPosition;
        // The offset is in seconds and is chosen once; with the defaults it falls between -2 and
        // 2.
        _phaseOffset = Random.Range(-phaseRandomRange, phaseRandomRange);
    }

    private void Update()
    {
        float offset = Mathf.Sin((Time.time + _phaseOffset) * frequency) * amplitude;
        transform.localPosition = _startPos + new Vector3(0f, offset, 0f);
    }
}
