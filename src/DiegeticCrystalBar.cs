/*
 * Lays out a row-wrapped bar of crystal units in this object's local space and animates how many
 * of them show as filled. SetState clamps its input and calls EnsureUnitCount so the list matches
 * the new size. It then sends every unit to the slot computed by GetSlotWorldPosition, and either
 * sets fill states at once or starts AnimateFillRange to cascade only the indices that changed.
 * Units are taken from SceneCrystalReserveSource when sceneReserveId is set, otherwise
 * instantiated from the prefab. Surplus units are handed back to the reserve or destroyed.
 * currentFilled and currentMax keep the last applied state so the next call can tell which range
 * changed, and HideAll resets both.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DiegeticCrystalBar : MonoBehaviour
{
    [Header("Source")]
    [SerializeField] private DiegeticCrystalUnit unitPrefab;
    [SerializeField] private Transform fallbackSpawnPoint;
    [SerializeField] private Transform retreatPoint;
    /// <summary>
    /// When this is not blank, units are taken from and handed back to the scene reserve under this
    /// id, and the prefab is only used if the reserve has none.
    /// </summary>
    [SerializeField] private string sceneReserveId = "";

    [Header("Layout")]
    [SerializeField] private int maxPerRow = 12;
    [SerializeField] private float spacing = 0.35f;
    [SerializeField] private float rowSpacing = 0.35f;
    [SerializeField] private bool centerRows = true;

    [Header("Axes")]
    [SerializeField] private LocalAxis horizontalAxis = LocalAxis.X;
    [SerializeField] private LocalAxis rowAxis = LocalAxis.Y;
    [SerializeField] private LocalAxis depthAxis = LocalAxis.Z;
    /// <summary>
    /// When true, each later row steps toward the negative direction of rowAxis.
    /// </summary>
    [SerializeField] private bool invertRowAxis = true;
    [SerializeField] private bool invertDepthAxis = false;

    [Header("Depth / shape")]
    [SerializeField] private float depthPerIndex = 0.015f;
    [SerializeField] private bool rightSideForward = true;
    [SerializeField] private float verticalCurve = 0.04f;
    [SerializeField] private float forwardCurve = 0.02f;
    [SerializeField] private float rowDepthOffset = 0.02f;

    [Header("Animation")]
    [SerializeField] private bool keepEmptyVisible = true;
    /// <summary>
    /// Used both as the per-index delay before a unit starts moving and as the wait between steps
    /// of a fill cascade.
    /// </summary>
    [SerializeField] private float indexCascadeDelay = 0.02f;
    [SerializeField] private float spawnDurationMultiplierMin = 0.9f;
    [SerializeField] private float spawnDurationMultiplierMax = 1.15f;

    [Header("Debug")]
    [SerializeField] private bool verboseLogs = false;

    /// <summary>
    /// Ordered by slot index. An entry can become null if its object is destroyed, which is why
    /// loops check for null.
    /// </summary>
    private readonly List<DiegeticCrystalUnit> units = new List<DiegeticCrystalUnit>();

    private Coroutine fillRoutine;
    /// <summary>
    /// Clamped values from the last SetState or HideAll, used to work out which indices gained or
    /// lost fill.
    /// </summary>
    private int currentFilled;
    private int currentMax;

    private enum LocalAxis
    {
        X,
        Y,
        Z
    }

    /// <summary>
    /// Negative inputs become 0, and filled is capped at max: filled=5, max=3 gives 3 filled of 3
    /// slots.
    /// </summary>
    public void SetState(int filled, int max, bool instant)
    {
        if (verboseLogs)
            Debug.Log($"[DiegeticCrystalBar:{name}] SetState -> filled={filled}, max={max}, instant={instant}");

        filled = Mathf.Max(0, filled);
        max = Mathf.Max(0, max);

        if (!keepEmptyVisible)
            max = filled;

        if (filled > max)
            filled = max;

        int previousFilled = currentFilled;
        int previousMax = currentMax;

        // Runs before positioning, so the loop below works over the resized list. If no unit can
        // be obtained, the list may end up shorter than max.
        EnsureUnitCount(max, instant);

        for (int i = 0; i < units.Count; i++)
        {
            if (units[i] == null)
                continue;

            // Every unit is re-targeted, not just new ones, because row centering and curve depend
            // on the total count.
            Vector3 targetWorldPos = GetSlotWorldPosition(i, max);
            Quaternion targetRot = transform.rotation;

            float mult = Random.Range(spawnDurationMultiplierMin, spawnDurationMultiplierMax);
            float delay = instant ? 0f : i * indexCascadeDelay;

            units[i].MoveTo(targetWorldPos, targetRot, instant, mult, delay);
        }

        // The previous cascade is stopped so two coroutines never write fill states at the same
        // time.
        if (fillRoutine != null)
            StopCoroutine(fillRoutine);

        if (instant)
        {
            for (int i = 0; i < units.Count; i++)
                units[i].SetFilledImmediate(i < filled);
        }
        else
        {
            if (filled < previousFilled)
            {
                // Draining from previousFilled 6 to 3 runs indices 5, 4, 3 top-down as empty.
                fillRoutine = StartCoroutine(AnimateFillRange(previousFilled - 1, filled, false, -1));
            }
            else if (filled > previousFilled)
            {
                // Filling from previousFilled 2 to 5 runs indices 2, 3, 4 upward as filled.
                fillRoutine = StartCoroutine(AnimateFillRange(previousFilled, filled - 1, true, +1));
            }

            // Indices below both the old and the new count stay filled and are set at once.
            int sharedEnd = Mathf.Min(previousFilled, filled);
            for (int i = 0; i < sharedEnd; i++)
            {
                if (i >= 0 && i < units.Count && units[i] != null)
                    units[i].SetFilledImmediate(true);
            }

            // The drained range is left to the cascade above.
            for (int i = Mathf.Max(filled, previousFilled); i < units.Count; i++)
            {
                if (i >= 0 && i < units.Count && units[i] != null)
                    units[i].SetFilledImmediate(false);
            }
        }

        currentFilled = filled;
        currentMax = max;
    }

    /// <summary>
    /// The list is cleared right away, so a later SetState builds a fresh set while the old units
    /// finish flying on their own.
    /// </summary>
    public void HideAll(bool instant)
    {
        if (instant)
        {
            for (int i = units.Count - 1; i >= 0; i--)
            {
                if (units[i] != null)
                {
                    if (!string.IsNullOrWhiteSpace(sceneReserveId))
                        SceneCrystalReserveSource.ReturnToReserve(sceneReserveId, units[i]);
                    else
                        Destroy(units[i].gameObject);
                }
            }

            units.Clear();
            currentFilled = 0;
            currentMax = 0;
            return;
        }

        // If both points are null, the fly routines skip the flight and only return or destroy the
        // unit after its delay.
        Transform target = retreatPoint != null ? retreatPoint : fallbackSpawnPoint;

        for (int i = units.Count - 1; i >= 0; i--)
        {
            DiegeticCrystalUnit unit = units[i];
            if (unit == null)
                continue;

            // Staggered by 0.015 s per index, so index 4 waits 0.06 s and higher slots leave last.
            if (!string.IsNullOrWhiteSpace(sceneReserveId))
                unit.FlyToAndReturnToReserve(target, i * 0.015f);
            else
                unit.FlyToAndDestroy(target, i * 0.015f);
        }

        units.Clear();
        currentFilled = 0;
        currentMax = 0;
    }

    /// <summary>
    /// Grows by taking from the reserve first and then from the prefab, and shrinks from the end.
    /// If the prefab is missing when no reserve unit is available, it logs and stops growing.
    /// </summary>
    private void EnsureUnitCount(int neededCount, bool instant)
    {
        while (units.Count < neededCount)
        {
            DiegeticCrystalUnit unit = null;

            if (!string.IsNullOrWhiteSpace(sceneReserveId))
                unit = SceneCrystalReserveSource.TryTake(sceneReserveId);

            if (unit == null)
            {
                if (unitPrefab == null)
                {
                    Debug.LogError("[DiegeticCrystalBar] unitPrefab is missing on " + name);
                    return;
                }

                Transform originalPoint = fallbackSpawnPoint != null ? fallbackSpawnPoint : transform;

                // Spawned with no parent, at fallbackSpawnPoint or else at the bar itself, so the
                // unit visibly flies in from there.
                unit = Instantiate(unitPrefab, originalPoint.position, originalPoint.rotation, null);
            }

            // New units start empty, and SetState then decides their fill.
            unit.SetFilledImmediate(false);
            units.Add(unit);

            // Only instant mode snaps here. SetState's loop moves the unit to the same slot
            // afterwards either way.
            if (instant)
            {
                int index = units.Count - 1;
                unit.MoveTo(GetSlotWorldPosition(index, neededCount), transform.rotation, true);
            }
        }

        while (units.Count > neededCount)
        {
            // Removing from the end means the highest slots go first.
            int removeIndex = units.Count - 1;
            DiegeticCrystalUnit unit = units[removeIndex];
            units.RemoveAt(removeIndex);

            if (unit != null)
            {
                Transform target = retreatPoint != null ? retreatPoint : fallbackSpawnPoint;

                if (instant)
                {
                    if (!string.IsNullOrWhiteSpace(sceneReserveId))
                        SceneCrystalReserveSource.ReturnToReserve(sceneReserveId, unit);
                    else
                        Destroy(unit.gameObject);
                }
                else
                {
                    if (!string.IsNullOrWhiteSpace(sceneReserveId))
                        unit.FlyToAndReturnToReserve(target, 0f);
                    else
                        unit.FlyToAndDestroy(target, 0f);
                }
            }
        }
    }

    /// <summary>
    /// Walks the inclusive range from start toward end by step, changing one unit per
    /// indexCascadeDelay. If start is already past end in the step direction, nothing runs. Bounds
    /// are rechecked every step because the list can change while the coroutine waits.
    /// </summary>
    private IEnumerator AnimateFillRange(int start, int end, bool filled, int step)
    {
        if (step == 0)
            yield break;

        if (step > 0)
        {
            for (int i = start; i <= end; i += step)
            {
                if (i >= 0 && i < units.Count && units[i] != null)
                    units[i].SetFilledAnimated(filled);

                yield return new WaitForSeconds(indexCascadeDelay);
            }
        }
        else
        {
            for (int i = start; i >= end; i += step)
            {
                if (i >= 0 && i < units.Count && units[i] != null)
                    units[i].SetFilledAnimated(filled);

                yield return new WaitForSeconds(indexCascadeDelay);
            }
        }
    }

    /// <summary>
    /// With 12 per row, spacing 0.35 and totalCount 5, index 4 gives row 0, col 4, rowWidth 1.4 and
    /// horizontal 1.4 - 0.7 = 0.7. It also gives t = 1, centeredT 0.5, verticalArc -0.02, depth
    /// 0.0375 and forward -0.01.
    /// </summary>
    private Vector3 GetSlotWorldPosition(int index, int totalCount)
    {
        int perRow = Mathf.Max(1, maxPerRow);
        int row = index / perRow;
        int col = index % perRow;

        // A partial last row counts only its own items, so it is centered on its own width. With
        // totalCount 15, row 1 has 3 items.
        int itemsInRow = Mathf.Min(perRow, totalCount - row * perRow);
        float rowWidth = (itemsInRow - 1) * spacing;

        float horizontal = col * spacing;
        if (centerRows)
            horizontal -= rowWidth * 0.5f;

        // t runs from 0 at the first column to 1 at the last. A lone item uses 0.5, so it gets no
        // curve or tilt.
        float t = itemsInRow > 1 ? (float)col / (itemsInRow - 1) : 0.5f;
        float centeredT = t - 0.5f;

        float rowOffset = row * rowSpacing;
        if (invertRowAxis)
            rowOffset *= -1f;

        // |centeredT| is at most 0.5, so the row ends drop by up to half of verticalCurve relative
        // to the middle.
        float verticalArc = -Mathf.Abs(centeredT) * verticalCurve;
        float sideSign = rightSideForward ? centeredT : -centeredT;
        // A linear tilt across the row: with rightSideForward, higher columns get positive depth
        // and lower ones negative.
        float depth = sideSign * depthPerIndex * itemsInRow;

        if (invertDepthAxis)
            depth *= -1f;

        // Pulls both row ends back by up to half of forwardCurve, bowing the row.
        float forward = -Mathf.Abs(centeredT) * forwardCurve;
        float rowDepth = row * rowDepthOffset;

        // If two axis settings name the same axis, their offsets add up on it.
        Vector3 localPos = Vector3.zero;
        localPos += AxisToVector(horizontalAxis) * horizontal;
        localPos += AxisToVector(rowAxis) * (rowOffset + verticalArc);
        localPos += AxisToVector(depthAxis) * (depth + forward + rowDepth);

        // The local offset is mapped through this object's position, rotation and scale.
        return transform.TransformPoint(localPos);
    }

    private Vector3 AxisToVector(LocalAxis axis)
    {
        switch (axis)
        {
            case LocalAxis.X: return Vector3.right;
            case LocalAxis.Y: return Vector3.up;
            case LocalAxis.Z: return Vector3.forward;
            default: return Vector3.right;
        }
    }
}
