/*
 * Pulses only the object's width by adding a sine offset to the X of its Awake-time scale. With a
 * base X of 1 and an amplitude of 0.1, X ranges from 0.9 to 1.1.
 */
using UnityEngine;

public class IdleScaleBreath : MonoBehaviour
{
    [Header("Масштаб")]
    [SerializeField] private float amplitude = 0.1f;
    [SerializeField] private float frequency = 0.5f;

    private Vector3 _startScale;

    private void Awake()
    {
        _startScale = transform.localScale;
    }

    private void Update()
    {
        float offset = Mathf.Sin(Time.time * frequency) * amplitude;
        transform.localScale = _startScale + new Vector3(offset, 0f, 0f);
    }
}
