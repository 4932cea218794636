/*
 * Rocks the object back and forth about one local axis by applying a sine-driven angle on top of
 * the rotation captured in Awake. The defaults swing ±5° about Z, with one cycle about every 12.6
 * s.
 */
using UnityEngine;

public class IdleRotate : MonoBehaviour
{
    [Header("Поворот")]
    [SerializeField] private Axis axis = Axis.Z;
    [SerializeField] private float angleAmplitude = 5f;
    [SerializeField] private float frequency = 0.5f;

    private Quaternion _startRot;

    private void Awake()
    {
        _startRot = transform.localRotation;
    }

    private void Update()
    {
        float angle = Mathf.Sin(Time.time * frequency) * angleAmplitude;

        Vector3 euler = axis switch
        {
            Axis.X => new Vector3(angle, 0f, 0f),
            Axis.Y => new Vector3(0f, angle, 0f),
            _ => new Vector3(0f, 0f, angle),
        };

        transform.localRotation = _startRot * Quaternion.Euler(euler);
    }

    public enum Axis
    {
        X,
        Y,
        Z
    }
}
