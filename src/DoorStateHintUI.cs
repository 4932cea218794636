/*
 * Shows up to two hint objects while the player is in certain states; each state maps to a
 * StateHintRule that enables it and picks which hints appear. Update compares the current rule's
 * flags with the previous frame's and acts only on a change. It hides hints first, then starts
 * ShowRoutine for each wanted hint, which either leaves the hint visible or fades it out on
 * unscaled time. The routineA and routineB handles are shared by the show and hide paths, so each
 * new action on a hint stops its running coroutine first. A CanvasGroup is added to hint objects
 * that lack one so their alpha can be driven.
 */
using UnityEngine;

public class DoorStateHintUI : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private PlayerStateMachine playerStateMachine;

    [Header("UI Objects")]
    [SerializeField] private GameObject hintObjectA;
    [SerializeField] private GameObject hintObjectB;

    [Header("Behavior")]
    [Tooltip("Если включено — подсказка сама исчезает через время. Если выключено — висит, пока игрок находится в нужном state.")]
    [SerializeField] private bool autoHide = true;

    [Tooltip("Если true и autoHide=false, при выходе из state подсказка скроется сразу.")]
    [SerializeField] private bool hideImmediatelyOnStateExit = true;

    [Header("Timing")]
    [SerializeField] private float visibleDuration = 2f;
    [SerializeField] private float fadeDuration = 1f;

    [Header("Per-state rules")]
    [SerializeField] private StateHintRule doorState = new StateHintRule
    {
        enabled = true,
        showHintA = true,
        showHintB = true
    };

    [SerializeField] private StateHintRule inspectState = new StateHintRule
    {
        enabled = true,
        showHintA = true,
        showHintB = false
    };

    [SerializeField] private StateHintRule dialogueState = new StateHintRule
    {
        enabled = false,
        showHintA = true,
        showHintB = false
    };

    [SerializeField] private StateHintRule combatState = new StateHintRule
    {
        enabled = false,
        showHintA = true,
        showHintB = true
    };

    [SerializeField] private StateHintRule rewardState = new StateHintRule
    {
        enabled = false,
        showHintA = true,
        showHintB = true
    };

    private Coroutine routineA;
    private Coroutine routineB;

    /// <summary>
    /// The previous-frame flags all start false, so a state that has no rule at startup triggers
    /// nothing.
    /// </summary>
    private bool prevHasRule;
    private bool prevShowA;
    private bool prevShowB;

    private void Awake()
    {
        if (playerStateMachine == null)
            playerStateMachine = FindFirstObjectByType<PlayerStateMachine>();

        SetInstantInvisible(hintObjectA);
        SetInstantInvisible(hintObjectB);
    }

    private void Update()
    {
        if (playerStateMachine == null)
            return;

        bool hasRule = TryGetCurrentRule(out StateHintRule rule);

        bool showA = hasRule && rule != null && rule.showHintA;
        bool showB = hasRule && rule != null && rule.showHintB;

        // Only the flag values count. Moving straight between two states whose rules give the same
        // flags is not a change, so the hints are not restarted.
        if (hasRule != prevHasRule ||
            showA != prevShowA ||
            showB != prevShowB)
        {
            // With hideImmediatelyOnStateExit set, every change hides both hints first. Otherwise
            // a hint is hidden only when no rule applies or its own flag changed. For example,
            // going from the door rule (A and B) to the inspect rule (A only) hides B and leaves
            // A, and ShowHint below still restarts A.
            if (hideImmediatelyOnStateExit || !hasRule || showA != prevShowA)
                HideImmediate(hintObjectA, ref routineA);

            if (hideImmediatelyOnStateExit || !hasRule || showB != prevShowB)
                HideImmediate(hintObjectB, ref routineB);

            if (hasRule)
            {
                if (showA)
                    ShowHint(hintObjectA, ref routineA);

                if (showB)
                    ShowHint(hintObjectB, ref routineB);
            }

            prevHasRule = hasRule;
            prevShowA = showA;
            prevShowB = showB;
        }
    }

    /// <summary>
    /// Tests the state type in a fixed order and the first match decides. A match whose rule is
    /// null or disabled returns false without testing later types, and a null or unlisted state
    /// yields no rule.
    /// </summary>
    private bool TryGetCurrentRule(out StateHintRule rule)
    {
        rule = null;

        if (playerStateMachine == null || playerStateMachine.CurrentState == null)
            return false;

        PlayerState state = playerStateMachine.CurrentState;

        if (state is PlayerDoorInteractionState)
        {
            if (doorState != null && doorState.enabled)
            {
                rule = doorState;
                return true;
            }

            return false;
        }

        if (state is PlayerInspectState)
        {
            if (inspectState != null && inspectState.enabled)
            {
                rule = inspectState;
                return true;
            }

            return false;
        }

        if (state is PlayerDialogueState)
        {
            if (dialogueState != null && dialogueState.enabled)
            {
                rule = dialogueState;
                return true;
            }

            return false;
        }

        if (state is PlayerCombatState)
        {
            if (combatState != null && combatState.enabled)
            {
                rule = combatState;
                return true;
            }

            return false;
        }

        if (state is PlayerRewardState)
        {
            if (rewardState != null && rewardState.enabled)
            {
                rule = rewardState;
                return true;
            }

            return false;
        }

        return false;
    }

    private void ShowHint(GameObject obj, ref Coroutine routine)
    {
        if (obj == null)
            return;

        if (routine != null)
        {
            StopCoroutine(routine);
            routine = null;
        }

        routine = StartCoroutine(ShowRoutine(obj));
    }

    /// <summary>
    /// Activates the object at full alpha. With autoHide off the coroutine ends here and the hint
    /// stays until HideImmediate. Otherwise it waits visibleDuration and fades on unscaled time, so
    /// it still runs while Time.timeScale is 0.
    /// </summary>
    private System.Collections.IEnumerator ShowRoutine(GameObject obj)
    {
        obj.SetActive(true);

        CanvasGroup cg = obj.GetComponent<CanvasGroup>();
        if (cg == null)
            cg = obj.AddComponent<CanvasGroup>();

        cg.alpha = 1f;

        if (!autoHide)
            yield break;

        yield return new WaitForSecondsRealtime(visibleDuration);

        float t = 0f;
        // The floor avoids dividing by zero when fadeDuration is 0 or less, so such a fade
        // finishes in one frame. With fadeDuration 1 and 0.02 s frames, t gains 0.02 per frame and
        // alpha reaches 0 after 50 frames.
        float safeFadeDuration = Mathf.Max(0.0001f, fadeDuration);

        while (t < 1f)
        {
            t += Time.unscaledDeltaTime / safeFadeDuration;
            cg.alpha = Mathf.Lerp(1f, 0f, t);
            yield return null;
        }

        cg.alpha = 0f;
        obj.SetActive(false);
    }

    private void HideImmediate(GameObject obj, ref Coroutine routine)
    {
        if (obj == null)
            return;

        if (routine != null)
        {
            StopCoroutine(routine);
            routine = null;
        }

        SetInstantInvisible(obj);
    }

    /// <summary>
    /// Leaves the object inactive at alpha 0. It is used in Awake and by HideImmediate after that
    /// hint's coroutine is stopped.
    /// </summary>
    private void SetInstantInvisible(GameObject obj)
    {
        if (obj == null)
            return;

        CanvasGroup cg = obj.GetComponent<CanvasGroup>();
        if (cg == null)
            cg = obj.AddComponent<CanvasGroup>();

        cg.alpha = 0f;
        obj.SetActive(false);
    }

    /// <summary>
    /// enabled decides whether the state has a rule at all, and the other two flags pick hints A
    /// and B. The inspector defaults enable only the door and inspect rules.
    /// </summary>
    [System.Serializable]
    private class StateHintRule
    {
        public bool enabled = true;
        public bool showHintA = true;
        public bool showHintB = true;
    }
}
