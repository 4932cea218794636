/*
 * Dialogue graph data: each node asset holds a speaker, body text, auto-advance settings and a
 * list of choices that link to other node assets or close the dialogue.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Dialogue/Dialogue Node", fileName = "DialogueNode")]
public class DialogueNodeSO : ScriptableObject
{
    [Header("Identity")]
    public string nodeId;

    [Header("Speaker")]
    public string speakerName;

    [Header("Text")]
    [TextArea(3, 10)]
    public string bodyText;

    [Header("Flow")]
    public bool autoAdvance = false;
    public float autoAdvanceDelay = 0f;

    [Header("Choices")]
    public List<DialogueChoiceData> choices = new List<DialogueChoiceData>();

}

[System.Serializable]
public class DialogueChoiceData
{
    [TextArea(1, 3)]
    public string label;
    /// <summary>
    /// DialogueRunner.SelectChoice also ends the dialogue when this is null, just as it does when
    /// closesDialogue is set.
    /// </summary>
    public DialogueNodeSO nextNode;
    [Tooltip("Если true — диалог заканчивается после выбора")]
    public bool closesDialogue = false;
}
