/*
 * Holds one serializable intro camera move: start and end transforms, an optional look-at target,
 * travel and hold times, and whether and when the barrier appears during it.
 */
using System;
using UnityEngine;

[Serializable]
public class CombatIntroShot
{
    [Header("Camera path")]
    public Transform fromPoint;
    public Transform toPoint;
    public Transform lookAtPoint;

    [Tooltip("Нормализованное время внутри пролета, когда должен появиться барьер. 0.0 = в начале, 1.0 = в конце")]
    [Range(0f, 1f)]
    public float barrierTriggerNormalizedTime = 0.7f;
    [Header("Special events")]
    public bool triggerBarrierDuringThisShot = false;

    public string shotName = "Shot";

    [Header("Timing")]
    public float travelDuration = 1.4f;
    public float holdDuration = 0.15f;
}
