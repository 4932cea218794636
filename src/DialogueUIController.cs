/*
 * Shows one dialogue node at a time in a panel, with speaker and body text plus one spawned button
 * per choice. A click reports its choice index back to the bound runner. Bind must supply the
 * runner before clicks have any effect. ShowNode replaces the buttons from the previous node, and
 * Hide clears them and hides the panel. After each rebuild the choice list is scrolled to the top
 * twice, once immediately and once on the next frame.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class DialogueUIController : MonoBehaviour
{
    [Header("Root")]
    public GameObject rootPanel;

    [Header("Texts")]
    public TMP_Text speakerText;
    public TMP_Text bodyText;

    [Header("Choices")]
    public Transform choicesParent;
    public Button choiceButtonPrefab;

    [Header("Scroll")]
    public ScrollRect choicesScrollRect;

    DialogueRunner runner;
    readonly List<Button> spawnedButtons = new List<Button>();
    /// <summary>
    /// Holds the pending next-frame scroll reset so that a newer reset can stop it.
    /// </summary>
    Coroutine resetScrollRoutine;

    void Awake()
    {
        if (rootPanel != null)
            rootPanel.SetActive(false);
    }

    public void Bind(DialogueRunner dialogueRunner)
    {
        runner = dialogueRunner;
    }

    public void ShowNode(DialogueNodeSO node)
    {
        if (rootPanel != null)
            rootPanel.SetActive(true);

        if (speakerText != null)
            speakerText.text = node != null ? node.speakerName : string.Empty;

        if (bodyText != null)
            bodyText.text = node != null ? node.bodyText : string.Empty;

        ClearChoices();

        // A null node or null choice list still opens the panel, with blank texts and no buttons.
        if (node == null || node.choices == null)
        {
            ResetChoicesScrollToTop();
            return;
        }

        for (int i = 0; i < node.choices.Count; i++)
        {
            // Captured per iteration so each listener sends its own index. Indices follow
            // node.choices, not the button count: choices [A, null, C] give buttons that send 0
            // and 2.
            int choiceIndex = i;
            DialogueChoiceData choice = node.choices[i];

            if (choice == null || choiceButtonPrefab == null || choicesParent == null)
                continue;

            Button button = Instantiate(choiceButtonPrefab, choicesParent);
            spawnedButtons.Add(button);

            TMP_Text label = button.GetComponentInChildren<TMP_Text>(true);
            if (label != null)
                label.text = choice.label;

            button.onClick.AddListener(() =>
            {
                // runner is read when the click happens, so clicks do nothing until Bind has been
                // called.
                if (runner != null)
                    runner.SelectChoice(choiceIndex);
            });
        }

        ResetChoicesScrollToTop();
    }

    public void Hide()
    {
        ClearChoices();

        if (rootPanel != null)
            rootPanel.SetActive(false);
    }

    void ClearChoices()
    {
        for (int i = 0; i < spawnedButtons.Count; i++)
        {
            if (spawnedButtons[i] != null)
                Destroy(spawnedButtons[i].gameObject);
        }

        spawnedButtons.Clear();
    }

    void ResetChoicesScrollToTop()
    {
        if (choicesScrollRect == null)
            return;

        // Only one next-frame reset stays pending, so a quick second ShowNode cancels the first
        // one's reset.
        if (resetScrollRoutine != null)
            StopCoroutine(resetScrollRoutine);

        Canvas.ForceUpdateCanvases();

        if (choicesScrollRect.content != null)
            LayoutRebuilder.ForceRebuildLayoutImmediate(choicesScrollRect.content);

        // A value of 1 is the top of the vertical range. Zeroing velocity stops inertia from
        // moving the list away again.
        choicesScrollRect.verticalNormalizedPosition = 1f;
        choicesScrollRect.velocity = Vector2.zero;

        resetScrollRoutine = StartCoroutine(ResetChoicesScrollToTopNextFrame());
    }

    IEnumerator ResetChoicesScrollToTopNextFrame()
    {
        // Waits one frame and then repeats the same rebuild and reset once the destroyed and new
        // buttons have settled.
        yield return null;

        if (choicesScrollRect == null)
            yield break;

        Canvas.ForceUpdateCanvases();

        if (choicesScrollRect.content != null)
            LayoutRebuilder.ForceRebuildLayoutImmediate(choicesScrollRect.content);

        choicesScrollRect.verticalNormalizedPosition = 1f;
        choicesScrollRect.velocity = Vector2.zero;

        resetScrollRoutine = null;
    }
}
