/*
 * Runs one coroutine while enabled: it waits an initial delay, then loops forever, each pass
 * waiting a random interval, rechecking the actor and seat state, picking a random line and
 * spawning a bubble under the anchor. Timing and lines come from the actor's data when allowed,
 * with inline defaults otherwise. Override lines take priority over data lines. Disabling stops
 * the loop, and re-enabling restarts it from the initial delay.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Periodically shows floating world-space text near a visitor while they are seated.
/// Place on visitor root, assign a bubblePrefab (WorldChatterBubble) and optional anchor Transform.
/// </summary>
public class VisitorAmbientChatter : MonoBehaviour
{
    [Header("References")]
    public VisitorActor actor;
    public Transform textAnchor;
    public WorldChatterBubble bubblePrefab;

    [Header("Override lines (optional)")]
    public List<string> overrideLines = new List<string>();

    [Header("Behavior")]
    public bool onlyWhenSeated = true;
    public bool useVisitorDataIfAvailable = true;

    /// <summary>
    /// Handle to the running loop so OnDisable can stop it; null while disabled.
    /// </summary>
    private Coroutine routine;

    private void Awake()
    {
        if (actor == null)
        {
            // Falls back to a VisitorActor on this object or a parent when none is assigned.
            actor = GetComponentInParent<VisitorActor>();
        }
    }

    private void OnEnable()
    {
        routine = StartCoroutine(ChatterRoutine());
    }

    private void OnDisable()
    {
        if (routine != null) StopCoroutine(routine);
        routine = null;
    }

    private IEnumerator ChatterRoutine()
    {
        float firstDelay = 0.5f;
        if (actor != null && actor.data != null && useVisitorDataIfAvailable)
        {
            firstDelay = Mathf.Max(0f, actor.data.ambientChatterInitialDelay);
        }

        yield return new WaitForSeconds(firstDelay);

        while (true)
        {
            // With no actor, or when seating is required and the visitor is not seated, it polls
            // every frame instead of waiting an interval.
            if (actor == null)
            {
                yield return null;
                continue;
            }

            if (onlyWhenSeated && actor.state != VisitorActor.ActorState.Seated)
            {
                yield return null;
                continue;
            }

            float intervalMin = 4f;
            float intervalMax = 8f;
            float lifeDuration = 2.4f;

            if (actor.data != null && useVisitorDataIfAvailable)
            {
                intervalMin = actor.data.ambientChatterIntervalRange.x;
                intervalMax = actor.data.ambientChatterIntervalRange.y;
                lifeDuration = actor.data.ambientChatterTextLifetime;
            }

            // An inverted range such as 6..3 becomes 6..6, so the wait is exactly 6 seconds.
            if (intervalMax < intervalMin) intervalMax = intervalMin;

            float wait = Random.Range(intervalMin, intervalMax);
            yield return new WaitForSeconds(wait);

            // The state is rechecked after the wait because the visitor may have stood up in the
            // meantime; a skipped pass just starts a new wait.
            if (actor == null) continue;
            if (onlyWhenSeated)
            {
                if (actor.state != VisitorActor.ActorState.Seated)
                {
                    continue;
                }
            }

            string msg = PickLine();
            // Null from an empty pool, or a blank entry, skips spawning for this pass.
            if (!string.IsNullOrWhiteSpace(msg))
            {
                SpawnBubble(msg, lifeDuration);
            }
        }
    }

    private string PickLine()
    {
        List<string> pool = overrideLines;
        if ((pool == null || pool.Count == 0) && useVisitorDataIfAvailable && actor != null && actor.data != null)
        {
            pool = actor.data.ambientChatterLines;
        }

        if (pool == null || pool.Count == 0)
        {
            return null;
        }

        // Integer Random.Range excludes the max, so idx always falls in 0..Count-1.
        int idx = Random.Range(0, pool.Count);
        return pool[idx];
    }

    private void SpawnBubble(string msg, float lifeTime)
    {
        if (bubblePrefab == null)
        {
            return;
        }

        Transform anchor = textAnchor != null ? textAnchor : transform;
        WorldChatterBubble inst = Instantiate(bubblePrefab, anchor);
        inst.transform.localPosition = Vector3.zero;
        inst.transform.localRotation = Quaternion.identity;
        inst.Play(msg, lifeTime);
    }
}
