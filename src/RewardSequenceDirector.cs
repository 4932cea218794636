/*
 * Plays the reward scene after combat as a coroutine: it moves the camera to rewardCameraPoint,
 * then for each visitor result in order walks a silhouette along a fixed path with a speech text
 * above it, shows the summary panel and drops physical coins toward a box. Every spawned coin,
 * silhouette, text and anchor is recorded in lists that CleanupRewardVisuals later hides or
 * destroys; coins stay in the scene until it runs. When the sequence ends it recomputes the day's
 * coin total and profit from the visitor results and trap delta.
 */
using System.Collections;
using System.Linq;
using TMPro;
using UnityEngine;

public class RewardSequenceDirector : MonoBehaviour
{
    [Header("Camera")]
    public Transform rewardCameraPoint;
    public float cameraMoveDuration = 0.6f;

    [Header("Fallback visual")]
    public GameObject rewardSilhouettePrefab;

    [Header("Visitor path")]
    public Transform silhouettePathStart;
    public Transform silhouettePathEnd;

    [Header("Coins")]
    public GameObject coinPrefab;
    public Transform coinSpawnPoint;
    public Transform coinBoxPoint;

    [Header("Speech text over visitor")]
    public GameObject floatingTextPrefab;
    [Header("Speech text tuning")]
    public float speechTextLifetime = 2f;
    public Vector3 speechTextLocalScale = new Vector3(0.01f, 0.01f, 0.01f);

    [Header("Timing")]
    public float pauseBetweenVisitors = 0.35f;
    public float pauseBeforeCoins = 0.15f;
    public float silhouetteWalkDuration = 1.2f;

    [Header("Silhouette facing")]
    [Tooltip("Дополнительный поворот силуэта по Y. Для твоего случая поставим 90.")]
    public float silhouetteYawOffset = 90f;

    public float coinSpawnInterval = 0.08f;
    public float settleWaitAfterAllVisitors = 0.8f;

    /// <summary>
    /// Track everything the sequence creates so CleanupRewardVisuals can reach it; entries
    /// destroyed earlier compare equal to null in Unity and are skipped there.
    /// </summary>
    private readonly System.Collections.Generic.List<GameObject> spawnedCoins = new System.Collections.Generic.List<GameObject>();
    private readonly System.Collections.Generic.List<GameObject> spawnedSilhouettes = new System.Collections.Generic.List<GameObject>();
    private readonly System.Collections.Generic.List<GameObject> spawnedTexts = new System.Collections.Generic.List<GameObject>();
    private readonly System.Collections.Generic.List<Transform> spawnedAnchors = new System.Collections.Generic.List<Transform>();

    /// <summary>
    /// Must be started with StartCoroutine, since it waits on timers and nested coroutines; the
    /// caller can yield on it to resume after the whole sequence.
    /// </summary>
    public IEnumerator PlaySequence(
        bool playerWon,
        System.Collections.Generic.List<VisitorRewardResult> visitorResults,
        DayRewardResult dayResult)
    {
        Debug.Log(playerWon
            ? "[RewardSequenceDirector] Starting reward sequence after victory."
            : "[RewardSequenceDirector] Starting reward sequence after defeat.");

        if (rewardCameraPoint != null && CameraController.Instance != null)
        {
            CameraController.Instance.MoveToPoint(rewardCameraPoint, cameraMoveDuration, false, 12f, 0.03f);
            // Waits exactly the duration given to MoveToPoint before any visitor appears.
            yield return new WaitForSeconds(cameraMoveDuration);
        }

        if (RewardSummaryUI.Instance != null)
        {
            RewardSummaryUI.Instance.Hide();
        }

        if (visitorResults != null)
        {
            foreach (VisitorRewardResult result in visitorResults)
            {
                // Visitors play strictly one after another: the next starts only when this one's
                // coroutine, including its coins and speech wait, has finished.
                yield return StartCoroutine(PlaySingleVisitor(result));

                yield return new WaitForSeconds(pauseBetweenVisitors);
            }
        }

        yield return new WaitForSeconds(settleWaitAfterAllVisitors);

        if (dayResult != null)
        {
            // Overwrites the builder's totals with visitor coins plus trap delta, then subtracts
            // rent; a null visitor list counts as 0 coins.
            dayResult.totalCoinsEarned = (visitorResults != null ? visitorResults.Sum(v => v.coins) : 0) + dayResult.trapDelta;
            dayResult.profitAfterRent = dayResult.totalCoinsEarned - dayResult.rentToPay;
        }

        Debug.Log("[RewardSequenceDirector] Reward sequence finished");
    }

    private IEnumerator PlaySingleVisitor(VisitorRewardResult result)
    {
        if (result == null) yield break;

        GameObject prefabToUse = GetRewardSilhouettePrefab(result.visitorData);
        GameObject silhouette = null;
        Transform textAnchor = null;
        GameObject speechTextObject = null;

        // Without a prefab or either path point no silhouette, speech text or summary panel
        // appears, but the coins below still drop.
        if (prefabToUse != null && silhouettePathStart != null && silhouettePathEnd != null)
        {
            silhouette = Instantiate(prefabToUse, silhouettePathStart.position, silhouettePathStart.rotation);
            spawnedSilhouettes.Add(silhouette);

            ForceSilhouetteFacing(silhouette.transform);

            textAnchor = CreateTextAnchorAbove(silhouette);
            if (textAnchor != null)
                spawnedAnchors.Add(textAnchor);

            speechTextObject = ShowSpeechText(result, textAnchor != null ? textAnchor : silhouette.transform);

            if (RewardSummaryUI.Instance != null)
            {
                RewardSummaryUI.Instance.ShowVisitorResult(result);
            }

            float t = 0f;
            while (t < 1f)
            {
                // Progress grows by frame time over the walk duration, floored at 0.01 s so a zero
                // duration cannot divide by zero; at 1.2 s and 60 fps the walk takes about 72
                // frames.
                t += Time.deltaTime / Mathf.Max(0.01f, silhouetteWalkDuration);
                // SmoothStep eases the start and end; t may pass 1 on the last frame, which
                // SmoothStep clamps, so the silhouette ends exactly at the path end.
                float eased = Mathf.SmoothStep(0f, 1f, t);
                silhouette.transform.position = Vector3.Lerp(silhouettePathStart.position, silhouettePathEnd.position, eased);

                ForceSilhouetteFacing(silhouette.transform);

                yield return null;
            }
        }

        yield return new WaitForSeconds(pauseBeforeCoins);

        // Negative coins spawn nothing; for example 5 coins at 0.08 s apart take 0.4 s.
        int coinsToSpawn = Mathf.Max(0, result.coins);
        for (int i = 0; i < coinsToSpawn; i++)
        {
            SpawnPhysicalCoin();
            yield return new WaitForSeconds(coinSpawnInterval);
        }

        // Speech text and silhouette stay up this long after the last coin, then are destroyed
        // here rather than left for cleanup.
        yield return new WaitForSeconds(speechTextLifetime);

        if (speechTextObject != null)
            Destroy(speechTextObject);

        if (silhouette != null)
            Destroy(silhouette);
    }

    private void ForceSilhouetteFacing(Transform silhouetteTransform)
    {
        if (silhouetteTransform == null)
            return;

        Vector3 forward = Vector3.right;

        if (silhouettePathEnd != null && silhouettePathStart != null)
        {
            forward = silhouettePathEnd.position - silhouettePathStart.position;
        }

        // плоское направление, без наклона вверх/вниз
        forward.y = 0f;

        // Start and end at the same spot, or stacked vertically, leave no flat direction, so the
        // heading falls back to world right.
        if (forward.sqrMagnitude < 0.0001f)
            forward = Vector3.right;

        Quaternion lookRot = Quaternion.LookRotation(forward.normalized, Vector3.up);

        // добавляем твой реальный поворот модели
        Vector3 euler = lookRot.eulerAngles;
        euler.y += silhouetteYawOffset;

        // Keeps yaw only; for example a path along +Z gives yaw 0, and the default offset of 90
        // makes the final yaw 90 degrees with no pitch or roll.
        silhouetteTransform.rotation = Quaternion.Euler(0f, euler.y, 0f);
    }

    private void SpawnPhysicalCoin()
    {
        if (coinBoxPoint == null)
            return;

        // Without a spawn point, coins appear 2 units above the box.
        Vector3 spawnPos = coinSpawnPoint != null ? coinSpawnPoint.position : coinBoxPoint.position + Vector3.up * 2f;
        GameObject coin = null;

        if (coinPrefab != null)
        {
            coin = Instantiate(coinPrefab, spawnPos, Random.rotation);
        }
        else
        {
            // The fallback sphere gets a collider from CreatePrimitive but no Rigidbody, so the
            // physics branch below is skipped and it stays where it appears.
            coin = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            coin.transform.position = spawnPos;
            coin.transform.localScale = Vector3.one * 0.15f;
        }

        spawnedCoins.Add(coin);

        Rigidbody rb = coin.GetComponent<Rigidbody>();
        if (rb != null)
        {
            rb.isKinematic = false;
            rb.useGravity = true;
            rb.linearVelocity = Vector3.zero;
            rb.angularVelocity = Random.insideUnitSphere * 6f;

            // Impulse of 1.3 toward the box plus 0.8 upward, with up to 0.2 random jitter, giving
            // each coin an upward arc toward the box with slight spread.
            Vector3 impulse = ((coinBoxPoint.position - spawnPos).normalized * 1.3f) + Vector3.up * 0.8f + Random.insideUnitSphere * 0.2f;
            rb.AddForce(impulse, ForceMode.Impulse);
        }
    }

    private GameObject ShowSpeechText(VisitorRewardResult result, Transform followTarget)
    {
        // Without a prefab or target, the line is only logged with the visitor's name and coin
        // count.
        if (floatingTextPrefab == null || followTarget == null || result == null)
        {
            Debug.Log($"[RewardSequenceDirector] {result?.visitorData?.displayName} -> {(result != null ? result.coins : 0)} coins");
            return null;
        }

        GameObject shellObject = Instantiate(floatingTextPrefab);
        spawnedTexts.Add(shellObject);
        shellObject.transform.localScale = speechTextLocalScale;

        RewardFloatingTextBillboard billboard = shellObject.GetComponent<RewardFloatingTextBillboard>();
        if (billboard == null)
            billboard = shellObject.AddComponent<RewardFloatingTextBillboard>();

        billboard.followTarget = followTarget;
        billboard.targetCamera = Camera.main;
        // Zero offset, since the anchor passed in already sits above the silhouette.
        billboard.worldOffset = Vector3.zero;

        TMP_Text speechTextComponent = shellObject.GetComponentInChildren<TMP_Text>();
        if (speechTextComponent != null)
        {
            string line = string.IsNullOrWhiteSpace(result.speechLine) ? "..." : result.speechLine;

            speechTextComponent.text = line;
            speechTextComponent.alignment = TextAlignmentOptions.Center;
            speechTextComponent.enableAutoSizing = true;
            speechTextComponent.fontSizeMin = 2.5f;
            speechTextComponent.fontSizeMax = 5f;
        }

        return shellObject;
    }

    /// <summary>
    /// Hides spawned objects and destroys the coins; coins are frozen and their colliders disabled
    /// so hidden coins leave the physics at once.
    /// </summary>
    public void CleanupRewardVisuals()
    {
        foreach (GameObject coin in spawnedCoins)
        {
            if (coin == null) continue;

            Rigidbody rb = coin.GetComponent<Rigidbody>();
            if (rb != null)
            {
                rb.linearVelocity = Vector3.zero;
                rb.angularVelocity = Vector3.zero;
                rb.isKinematic = true;
            }

            Collider col = coin.GetComponent<Collider>();
            if (col != null)
            {
                col.enabled = false;
            }

            coin.SetActive(false);
            // Nothing reuses a hidden coin, so it goes for good.
            Destroy(coin);
        }

        foreach (GameObject silhouette in spawnedSilhouettes)
        {
            if (silhouette == null) continue;
            // Silhouettes, texts and anchors are only deactivated here; those from finished
            // visitors were already destroyed in PlaySingleVisitor and are skipped as null.
            silhouette.SetActive(false);
        }

        foreach (GameObject speechText in spawnedTexts)
        {
            if (speechText == null) continue;
            speechText.SetActive(false);
        }

        foreach (Transform anchor in spawnedAnchors)
        {
            if (anchor == null) continue;
            anchor.gameObject.SetActive(false);
        }

        spawnedCoins.Clear();
        spawnedSilhouettes.Clear();
        spawnedTexts.Clear();
        spawnedAnchors.Clear();

        if (RewardSummaryUI.Instance != null)
        {
            RewardSummaryUI.Instance.Hide();
        }
    }

    private GameObject GetRewardSilhouettePrefab(VisitorData data)
    {
        if (data == null)
            return rewardSilhouettePrefab;

        // Prefab choice order: the cultist silhouette when the visitor is a cultist and has one,
        // then the visitor's own silhouette, then the shared fallback.
        if (VisitorProgressManager.Instance != null &&
            VisitorProgressManager.Instance.IsCultist(data) &&
            data.cultistSilhouettePrefab != null)
        {
            return data.cultistSilhouettePrefab;
        }

        if (data.silhouettePrefab != null)
            return data.silhouettePrefab;

        return rewardSilhouettePrefab;
    }

    private Transform CreateTextAnchorAbove(GameObject silhouette)
    {
        if (silhouette == null)
            return null;

        GameObject anchor = new GameObject("RewardTextAnchor");
        Transform anchorTransform = anchor.transform;
        anchorTransform.SetParent(silhouette.transform, false);

        float finalHeight = 1.8f;

        Renderer[] renderers = silhouette.GetComponentsInChildren<Renderer>();
        if (renderers != null && renderers.Length > 0)
        {
            Bounds combinedBounds = renderers[0].bounds;
            for (int i = 1; i < renderers.Length; i++)
            {
                combinedBounds.Encapsulate(renderers[i].bounds);
            }

            // Combined world-space height plus 0.4, at least 1.2; for example renderers 2.0 tall
            // put the anchor at 2.4. The value is applied as a local offset, so a scaled
            // silhouette scales it too.
            finalHeight = Mathf.Max(1.2f, combinedBounds.size.y + 0.4f);
        }

        anchorTransform.localPosition = Vector3.up * finalHeight;
        anchorTransform.localRotation = Quaternion.identity;
        anchorTransform.localScale = Vector3.one;

        return anchorTransform;
    }
}
