/*
 * Builds a row of trait tokens positioned relative to this object from a list of trait data.
 * SetTokens first clears the tokens it spawned before. Then, for each entry, it picks a prefab
 * through SpawnToken, fills the token's tooltip text, places it at a slot from
 * GetSlotWorldPosition and starts its appear animation. The spawned tokens are kept in
 * activeTokens, the only state carried between calls, which ClearAll and HideAll empty while each
 * token shrinks and destroys itself.
 */
using System.Collections.Generic;
using UnityEngine;

public class DiegeticTraitRow : MonoBehaviour
{
    [Header("Layout")]
    [SerializeField] private float spacing = 0.42f;
    [SerializeField] private bool centerRow = true;
    [SerializeField] private float depthPerIndex = 0.01f;
    [SerializeField] private bool rightSideForward = true;
    [SerializeField] private float verticalCurve = 0.015f;

    [SerializeField] private WorldCombatTraitPrefabLibrary prefabLibrary;
    [Header("Fallback")]
    [SerializeField] private DiegeticTraitTokenView fallbackTokenPrefab;

    [Header("Debug")]
    [SerializeField] private bool verboseLogs = true;

    /// <summary>
    /// Tokens spawned by the last SetTokens call. ClearAll is what removes them, so a token missing
    /// from this list is never cleaned up by the row.
    /// </summary>
    private readonly List<DiegeticTraitTokenView> activeTokens = new List<DiegeticTraitTokenView>();

    public void SetTokens(List<WorldCombatTraitData> data, bool instant)
    {
        int count = data != null ? data.Count : 0;
        if (verboseLogs)
            Debug.Log($"[DiegeticTraitRow:{name}] SetTokens called. count={count}, instant={instant}");

        // Clearing comes first, so each call replaces the whole row, and a null or empty list just
        // hides it.
        ClearAll(instant);

        if (data == null || data.Count == 0)
        {
            if (verboseLogs)
                Debug.Log($"[DiegeticTraitRow:{name}] No token data.");
            return;
        }

        for (int i = 0; i < data.Count; i++)
        {
            WorldCombatTraitData traitData = data[i];

            if (traitData == null)
            {
                if (verboseLogs)
                    Debug.LogWarning($"[DiegeticTraitRow:{name}] tokenData at {i} is null");
                continue;
            }

            if (verboseLogs)
            {
                Debug.Log(
                    $"[DiegeticTraitRow:{name}] token {i}: kind={traitData.kind}, key={traitData.key}, title={traitData.title}"
                );
            }

            DiegeticTraitTokenView token = SpawnToken(traitData);
            if (token == null)
                continue;

            token.SetData(traitData);
            // The slot uses i and data.Count from the full list, so null entries and failed spawns
            // leave their slot empty rather than closing up the row.
            token.SetWorldPose(
                GetSlotWorldPosition(i, data.Count),
                transform.rotation,
                true
            );
            token.PlayAppear(instant);

            activeTokens.Add(token);
        }
    }

    public void HideAll(bool instant)
    {
        ClearAll(instant);
    }

    /// <summary>
    /// Prefab choice goes prefabOverride first, then the library lookup by kind and key, then
    /// fallbackTokenPrefab. A chosen prefab lacking DiegeticTraitTokenView is destroyed and yields
    /// null without trying the fallback.
    /// </summary>
    private DiegeticTraitTokenView SpawnToken(WorldCombatTraitData data)
    {
        GameObject prefabToUse = null;

        if (data != null && data.prefabOverride != null)
        {
            prefabToUse = data.prefabOverride;

            if (verboseLogs)
                Debug.Log($"[DiegeticTraitRow:{name}] Using prefabOverride for key={data.key}");
        }
        else if (prefabLibrary != null && data != null)
        {
            prefabToUse = prefabLibrary.GetPrefab(data.kind, data.key);

            if (verboseLogs)
            {
                if (prefabToUse != null)
                    Debug.Log($"[DiegeticTraitRow:{name}] Library prefab found for key={data.key}: {prefabToUse.name}");
                else
                    Debug.LogWarning($"[DiegeticTraitRow:{name}] Library prefab NOT found for key={data.key}");
            }
        }
        else if (verboseLogs)
        {
            Debug.LogWarning($"[DiegeticTraitRow:{name}] prefabLibrary is NULL or data is NULL");
        }

        if (prefabToUse == null && fallbackTokenPrefab != null)
        {
            if (verboseLogs)
                Debug.Log($"[DiegeticTraitRow:{name}] Using fallback prefab for key={data?.key}");

            return Instantiate(
                fallbackTokenPrefab,
                transform.position,
                transform.rotation
            );
        }

        if (prefabToUse == null)
        {
            Debug.LogWarning($"[DiegeticTraitRow:{name}] No prefab found for token '{data?.key}' and no fallback.");
            return null;
        }

        GameObject spawned = Instantiate(
            prefabToUse,
            transform.position,
            transform.rotation
        );

        DiegeticTraitTokenView token = spawned.GetComponent<DiegeticTraitTokenView>();
        if (token == null)
        {
            Debug.LogError($"[DiegeticTraitRow:{name}] Prefab '{prefabToUse.name}' has no DiegeticTraitTokenView");
            Destroy(spawned);
            return null;
        }

        return token;
    }

    private void ClearAll(bool instant)
    {
        // Each token plays its own disappear and destroys itself, so the list can be cleared at
        // once. The null check skips tokens already destroyed elsewhere.
        for (int i = activeTokens.Count - 1; i >= 0; i--)
        {
            if (activeTokens[i] != null)
                activeTokens[i].PlayDisappearAndDestroy(instant);
        }

        activeTokens.Clear();
    }

    /// <summary>
    /// Example with spacing 0.42, depthPerIndex 0.01, verticalCurve 0.015 and total 3: localX is
    /// -0.42, 0, 0.42 and centered01 is -0.5, 0, 0.5. Both ends drop 0.0075 in Y and move -0.015
    /// and +0.015 in Z. With total 1 the single slot sits at the local origin.
    /// </summary>
    private Vector3 GetSlotWorldPosition(int index, int total)
    {
        float offset = (total - 1) * spacing;
        float localX = index * spacing;

        if (centerRow)
            localX -= offset * 0.5f;

        float centered01 = total > 1
            ? (index / (float)(total - 1)) - 0.5f
            : 0f;

        float localY = -Mathf.Abs(centered01) * verticalCurve;
        float localZ = rightSideForward
            ? centered01 * depthPerIndex * total
            : -centered01 * depthPerIndex * total;

        // The local offset goes through this object's transform, so the row follows its position,
        // rotation and scale.
        return transform.TransformPoint(new Vector3(localX, localY, localZ));
    }
}
