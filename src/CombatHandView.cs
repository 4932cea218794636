/*
 * Lays out the player's combat hand in front of the player. Each LateUpdate it eases its own
 * transform to a point ahead of the player, turns it away from the camera, and gives every card a
 * fan pose through SetLayoutPose. Cards are rebuilt from CombatManager's hand on enable, on start
 * and on OnCombatStarted, refreshed on OnHandChanged, and destroyed on OnCombatEnded or disable.
 * Subscribing is retried each Update until CombatManager.Instance exists.
 */
using System.Collections.Generic;
using UnityEngine;

public class CombatHandView : MonoBehaviour
{
    [Header("Player ref")]
    public Transform player;

    [Header("Look target")]
    public Camera targetCamera;

    [Header("Prefab")]
    public CombatCardView cardViewPrefab;

    [Header("Hand placement")]
    public float forwardOffset = 1.10f;
    public float upOffset = 1.05f;

    [Header("Whole hand fine tuning")]
    public Vector3 extraLocalOffset = Vector3.zero;
    public float sideOffset = 0f;

    [Header("Fan layout")]
    public float cardSpacing = 0.72f;
    public float maxWidth = 3.2f;
    public float fanHeight = 0.16f;
    public float fanAngle = 15f;
    public float centerDepth = 0.10f;

    [Header("Per card tuning")]
    public float allCardsVerticalOffset = 0f;
    public float allCardsDepthOffset = 0f;

    [Header("Smoothing")]
    public float handFollowLerp = 12f;
    public float handRotateLerp = 12f;

    /// <summary>
    /// Index-aligned: view i shows runtimes[i]. ClearViews empties both lists.
    /// </summary>
    private readonly List<CombatCardView> spawnedViews = new List<CombatCardView>();
    private readonly List<CardRuntime> runtimes = new List<CardRuntime>();
    private bool subscribed;

    private void Awake()
    {
        // Unit scale keeps the fan offsets below in unscaled hand-local units.
        transform.localScale = Vector3.one;

        if (targetCamera == null)
        {
            targetCamera = Camera.main;
        }
    }

    private void OnEnable()
    {
        TrySubscribe();
        RebuildFromManager();
    }

    /// <summary>
    /// OnEnable runs before Start on first activation, so the hand is rebuilt twice then. Start
    /// covers a manager that didn't exist yet during OnEnable.
    /// </summary>
    private void Start()
    {
        TrySubscribe();
        RebuildFromManager();
    }

    private void Update()
    {
        if (!subscribed)
        {
            TrySubscribe();
        }

        if (targetCamera == null)
        {
            targetCamera = Camera.main;
        }
    }

    private void OnDisable()
    {
        Unsubscribe();
        ClearViews();
    }

    private void LateUpdate()
    {
        UpdateHandTransform();
        LayoutCards();
    }

    private void UpdateHandTransform()
    {
        if (player == null)
        {
            return;
        }

        Vector3 targetPos =
            player.position +
            player.forward * forwardOffset +
            Vector3.up * upOffset +
            player.right * sideOffset;

        transform.position = Vector3.Lerp(
            transform.position,
            targetPos,
            Time.deltaTime * handFollowLerp
        );

        Quaternion targetRot;
        if (targetCamera != null)
        {
            Vector3 dirToCamera = targetCamera.transform.position - transform.position;
            if (dirToCamera.sqrMagnitude > 0.001f)
            {
                // Points the hand's forward away from the camera. It falls back to the player's
                // forward when the camera is missing or within about 0.03 units.
                targetRot = Quaternion.LookRotation(-dirToCamera.normalized, Vector3.up);
            }
            else
            {
                targetRot = Quaternion.LookRotation(player.forward, Vector3.up);
            }
        }
        else
        {
            targetRot = Quaternion.LookRotation(player.forward, Vector3.up);
        }

        transform.rotation = Quaternion.Slerp(
            transform.rotation,
            targetRot,
            Time.deltaTime * handRotateLerp
        );
    }

    private void TrySubscribe()
    {
        if (subscribed)
        {
            return;
        }

        if (CombatManager.Instance == null)
        {
            return;
        }

        CombatManager.Instance.OnCombatStarted += RebuildFromManager;
        CombatManager.Instance.OnHandChanged += RefreshStatesOnly;
        CombatManager.Instance.OnCombatEnded += ClearViews;

        subscribed = true;
    }

    private void Unsubscribe()
    {
        if (!subscribed)
        {
            return;
        }

        if (CombatManager.Instance == null)
        {
            return;
        }

        CombatManager.Instance.OnCombatStarted -= RebuildFromManager;
        CombatManager.Instance.OnHandChanged -= RefreshStatesOnly;
        CombatManager.Instance.OnCombatEnded -= ClearViews;

        subscribed = false;
    }

    public void RebuildFromManager()
    {
        if (CombatManager.Instance == null)
        {
            return;
        }

        Rebuild(CombatManager.Instance.GetPlayerHand());
    }

    /// <summary>
    /// Destroys the old views, then copies the hand's CardRuntime references into runtimes. Without
    /// a prefab, runtimes is filled but no views are made.
    /// </summary>
    public void Rebuild(IReadOnlyList<CardRuntime> hand)
    {
        ClearViews();
        runtimes.Clear();

        if (hand != null)
        {
            runtimes.AddRange(hand);
        }

        if (cardViewPrefab == null)
        {
            Debug.LogWarning("[CombatHandView] cardViewPrefab is null.");
            return;
        }

        for (int i = 0; i < runtimes.Count; i++)
        {
            CombatCardView view = Instantiate(cardViewPrefab, transform);
            view.ActivateForCombat(runtimes[i]);
            spawnedViews.Add(view);
        }

        RefreshStatesOnly();
        LayoutCards();
    }

    /// <summary>
    /// Re-reads the CardRuntime objects captured at the last rebuild. It refreshes their values but
    /// not which cards are held.
    /// </summary>
    public void RefreshStatesOnly()
    {
        for (int i = 0; i < spawnedViews.Count; i++)
        {
            if (spawnedViews[i] == null)
            {
                continue;
            }

            if (i >= runtimes.Count)
            {
                continue;
            }

            spawnedViews[i].SetRuntime(runtimes[i]);
        }
    }

    private void LayoutCards()
    {
        int count = spawnedViews.Count;
        if (count == 0)
        {
            return;
        }

        // Example: 4 cards at spacing 0.72 span 2.16, placing x at −1.08, −0.36, 0.36 and 1.08. 6
        // cards would span 3.6, which is capped at 3.2, narrowing the gaps to 0.64. A single card
        // sits at t01 0.5, the centre.
        float totalWidth = Mathf.Min(maxWidth, cardSpacing * Mathf.Max(0, count - 1));

        for (int i = 0; i < count; i++)
        {
            CombatCardView view = spawnedViews[i];
            if (view == null)
            {
                continue;
            }

            float t01 = count == 1 ? 0.5f : i / (count - 1f);
            float x = Mathf.Lerp(-totalWidth * 0.5f, totalWidth * 0.5f, t01);
            // The sine arc lifts the middle card by fanHeight and leaves the ends at 0. Depth
            // pulls the edges back by up to centerDepth/2, and the tilt runs from +fanAngle on the
            // left to −fanAngle on the right.
            float y = Mathf.Sin(t01 * Mathf.PI) * fanHeight + allCardsVerticalOffset + extraLocalOffset.y;
            float z = -Mathf.Abs(t01 - 0.5f) * centerDepth + allCardsDepthOffset + extraLocalOffset.z;
            float angle = Mathf.Lerp(fanAngle, -fanAngle, t01);

            Vector3 localPos = new Vector3(x + extraLocalOffset.x, y, z);
            Quaternion localRot = Quaternion.Euler(0f, 0f, angle);

            view.SetLayoutPose(localPos, localRot);
        }
    }

    /// <summary>
    /// Each view restores its physics and draggable state before Destroy, which Unity carries out
    /// at the end of the frame.
    /// </summary>
    private void ClearViews()
    {
        for (int i = 0; i < spawnedViews.Count; i++)
        {
            if (spawnedViews[i] != null)
            {
                spawnedViews[i].DeactivateAfterCombat();
                Destroy(spawnedViews[i].gameObject);
            }
        }

        spawnedViews.Clear();
        runtimes.Clear();
    }
}
