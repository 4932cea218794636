/*
 * Animates an idle sway on its transform. Each frame it offsets the local position and z rotation
 * from the pose captured in Awake, using a sine wave sharpened by a double-frequency term.
 */
using UnityEngine;

public class SunflowerHeadIdlePunchy : MonoBehaviour
{
    [SerializeField] private float sideAmplitude = 0.08f;
    [SerializeField] private float baseFrequency = 1.5f;

    [SerializeField] private float verticalAmplitude = 0.025f;
    [SerializeField] private float tiltAngle = 9f;
    [SerializeField] private float punchStrength = 0.2f;

    [SerializeField] private bool randomizePhase = true;

    private Vector3 _startLocalPos;
    private Quaternion _startLocalRot;
    private float _phaseOffset;

    void Awake()
    {
        _startLocalPos = transform.localPosition;
        _startLocalRot = transform.localRotation;
        // A random phase between -10 and 10 seconds keeps several instances from swaying in sync.
        _phaseOffset = randomizePhase ? Random.Range(-10f, 10f) : 0f;
    }

    void Update()
    {
        float t = Time.time + _phaseOffset;

        float baseWave = Mathf.Sin(t * baseFrequency);
        float secondaryWave = Mathf.Sin(t * baseFrequency * 2f) * punchStrength;

        // The extra wave is scaled by 1 - |baseWave|, so it fades at the sway peaks. For example,
        // at t*baseFrequency = π/4 the result is 0.707 + 0.2 * 0.293 ≈ 0.77.
        float punchy = baseWave + secondaryWave * (1f - Mathf.Abs(baseWave));

        float x = punchy * sideAmplitude;
        // The absolute value keeps the lift non-negative, which gives two bounces per side-to-side
        // cycle.
        float y = Mathf.Abs(Mathf.Sin(t * baseFrequency * 2f)) * verticalAmplitude;

        transform.localPosition = _startLocalPos + new Vector3(x, y, 0f);
        transform.localRotation = _startLocalRot * Quaternion.Euler(0f, 0f, -punchy * tiltAngle);
    }
}
