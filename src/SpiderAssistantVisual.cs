/*
 * Animates a spider built from separately toggled leg and body objects, always relative to a
 * recorded base local position. The reveal starts above the base, enables the legs one at a time,
 * then the body, and settles onto the base. The hide rises, disables the body and then the legs in
 * reverse order, deactivates the object and restores the base position. If
 * SetBasePoseFromCurrentTransform was never called, the first animation records whatever position
 * the object has at that moment.
 */
using System.Collections;
using UnityEngine;

public class SpiderAssistantVisual : MonoBehaviour
{
    [Header("Parts")]
    public GameObject[] legsInRevealOrder;
    public GameObject body;

    [Header("Dialogue")]
    public DialogueParticipantSource dialogueSource;

    [Header("Motion")]
    public float revealDropDistance = 0.35f;
    public float hideRiseDistance = 0.35f;
    public float stepDelay = 0.12f;
    public float bodyDelay = 0.14f;
    public float moveDuration = 0.18f;

    /// <summary>
    /// Recorded once and reused by every later reveal and hide, until
    /// SetBasePoseFromCurrentTransform is called again.
    /// </summary>
    private Vector3 baseLocalPos;
    private bool basePoseInitialized = false;

    private void Awake()
    {
        HideInstant();
    }

    public void SetBasePoseFromCurrentTransform()
    {
        baseLocalPos = transform.localPosition;
        basePoseInitialized = true;
    }

    public void HideInstant()
    {
        if (legsInRevealOrder != null)
        {
            foreach (GameObject leg in legsInRevealOrder)
            {
                if (leg != null)
                    leg.SetActive(false);
            }
        }

        if (body != null)
            body.SetActive(false);
    }

    public IEnumerator RevealRoutine()
    {
        gameObject.SetActive(true);

        if (!basePoseInitialized)
            SetBasePoseFromCurrentTransform();

        // With the default 0.35, the spider starts 0.35 above its base. The first leg step lowers
        // it to base plus 0.175 over 0.09 seconds, and later steps move to that same height, so
        // they only take time.
        transform.localPosition = baseLocalPos + Vector3.up * revealDropDistance;

        HideInstant();

        if (legsInRevealOrder != null)
        {
            for (int i = 0; i < legsInRevealOrder.Length; i++)
            {
                if (legsInRevealOrder[i] != null)
                    legsInRevealOrder[i].SetActive(true);

                yield return MoveLocalY(baseLocalPos.y + revealDropDistance * 0.5f, moveDuration * 0.5f);
                yield return new WaitForSeconds(stepDelay);
            }
        }

        if (body != null)
        {
            yield return new WaitForSeconds(bodyDelay);
            body.SetActive(true);
        }

        // The final settle onto the base uses the full moveDuration, 0.18 seconds by default.
        yield return MoveLocalY(baseLocalPos.y, moveDuration);
    }

    public IEnumerator HideRoutine()
    {
        if (!basePoseInitialized)
            SetBasePoseFromCurrentTransform();

        yield return MoveLocalY(baseLocalPos.y + hideRiseDistance, moveDuration);

        if (body != null)
            body.SetActive(false);

        if (legsInRevealOrder != null)
        {
            for (int i = legsInRevealOrder.Length - 1; i >= 0; i--)
            {
                if (legsInRevealOrder[i] != null)
                    legsInRevealOrder[i].SetActive(false);

                yield return new WaitForSeconds(stepDelay);
            }
        }

        // The position is reset after deactivation so that the next reveal starts from the known
        // base.
        gameObject.SetActive(false);
        transform.localPosition = baseLocalPos;
    }

    private IEnumerator MoveLocalY(float targetY, float duration)
    {
        Vector3 start = transform.localPosition;
        Vector3 target = new Vector3(start.x, targetY, start.z);
        float t = 0f;

        while (t < 1f)
        {
            // Progress grows by frame time divided by the duration, floored to avoid a division by
            // zero, and SmoothStep eases it. t can pass 1, so the object is snapped exactly to the
            // target afterwards.
            t += Time.deltaTime / Mathf.Max(0.0001f, duration);
            transform.localPosition = Vector3.Lerp(start, target, Mathf.SmoothStep(0f, 1f, t));
            yield return null;
        }

        transform.localPosition = target;
    }

    public DialogueParticipantSource GetDialogueParticipant()
    {
        return dialogueSource;
    }
}
