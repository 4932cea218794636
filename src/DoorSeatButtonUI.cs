/*
 * Drives one seat-slot button in the door UI. A click asks the owning DoorUI to seat the current
 * visitor in targetSlot. RefreshVisual rebuilds the button's interactable flag, title, state label
 * and icon from the slot, its placed seat and the owner's CanUseSeatSlot answer. Until Initialize
 * sets the owner, clicks do nothing and refreshes leave the button non-interactable. For an
 * occupied seat, the icon comes from a search of the VisitorManager day schedule for the
 * occupant's id.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[DisallowMultipleComponent]
public class DoorSeatButtonUI : MonoBehaviour
{
    [Header("References")]
    public Button button;
    public Image iconImage;
    public TextMeshProUGUI titleText;
    public TextMeshProUGUI stateText;

    [Header("Target slot")]
    public SeatSlot targetSlot;

    [Header("Fallback icons")]
    public Sprite emptySlotIcon;
    public Sprite occupiedFallbackIcon;

    private DoorUI _owner;

    public void Initialize(DoorUI owner)
    {
        _owner = owner;

        if (button == null)
            button = GetComponent<Button>();

        if (button != null)
        {
            // Removing before adding keeps repeated Initialize calls from registering OnClick
            // twice, so one click triggers one seating attempt.
            button.onClick.RemoveListener(OnClick);
            button.onClick.AddListener(OnClick);
        }
    }

    private void OnDestroy()
    {
        if (button != null)
            button.onClick.RemoveListener(OnClick);
    }

    private void OnClick()
    {
        if (_owner == null || targetSlot == null)
            return;

        _owner.TrySeatCurrentVisitorIntoSlot(targetSlot);
    }

    public void RefreshVisual()
    {
        // RefreshVisual can run before Initialize, so the button is resolved here as well.
        if (button == null)
            button = GetComponent<Button>();

        bool hasSlot = targetSlot != null;
        // The flags form a chain: occupied implies hasSeat, which implies hasSlot, so the branches
        // below can read targetSlot.placedSeat without further null checks.
        bool hasSeat = hasSlot && targetSlot.placedSeat != null;
        bool occupied = hasSeat && targetSlot.placedSeat.IsOccupied;

        bool canUse = false;
        if (_owner != null && hasSlot)
            canUse = _owner.CanUseSeatSlot(targetSlot);

        if (button != null)
            button.interactable = canUse;

        RefreshTexts(hasSlot, hasSeat, occupied);
        RefreshIcon(hasSeat, occupied);
    }

    private void RefreshTexts(bool hasSlot, bool hasSeat, bool occupied)
    {
        if (titleText != null)
        {
            if (!hasSlot)
            {
                titleText.text = "NO SLOT";
            }
            else if (!hasSeat)
            {
                // A slot with no seat shows its slotId, or "EMPTY SLOT" when that id is blank.
                titleText.text = !string.IsNullOrWhiteSpace(targetSlot.slotId) ? targetSlot.slotId : "EMPTY SLOT";
            }
            else if (targetSlot.placedSeat.data != null && !string.IsNullOrWhiteSpace(targetSlot.placedSeat.data.displayName))
            {
                titleText.text = targetSlot.placedSeat.data.displayName;
            }
            else
            {
                // The placed seat's own object name is used when its data or displayName is
                // missing or blank.
                titleText.text = targetSlot.placedSeat.name;
            }
        }

        if (stateText != null)
        {
            if (!hasSlot)
            {
                stateText.text = "INVALID";
            }
            else if (!hasSeat)
            {
                stateText.text = "NO SEAT";
            }
            else if (occupied)
            {
                stateText.text = "OCCUPIED";
            }
            else if (_owner != null && _owner.CanUseSeatSlot(targetSlot))
            {
                stateText.text = "FREE";
            }
            else
            {
                // This also covers a free seat when there is no owner or the owner rejects the
                // slot, matching the non-interactable button set in RefreshVisual.
                stateText.text = "UNAVAILABLE";
            }
        }
    }

    /// <summary>
    /// The icon is chosen in this order: the empty-slot icon when there is no seat; for an occupied
    /// seat, the occupant's silhouette, then occupiedFallbackIcon; then the seat's data icon;
    /// finally the empty-slot icon. An occupied seat with neither sprite falls through to the seat
    /// icon. The Image is disabled whenever its sprite is null, so no blank rectangle is drawn.
    /// </summary>
    private void RefreshIcon(bool hasSeat, bool occupied)
    {
        if (iconImage == null)
            return;

        if (!hasSeat)
        {
            iconImage.sprite = emptySlotIcon;
            iconImage.enabled = emptySlotIcon != null;
            return;
        }

        if (occupied)
        {
            Sprite occupantSprite = ResolveOccupantSprite();
            if (occupantSprite != null)
            {
                iconImage.sprite = occupantSprite;
                iconImage.enabled = true;
                return;
            }

            if (occupiedFallbackIcon != null)
            {
                iconImage.sprite = occupiedFallbackIcon;
                iconImage.enabled = true;
                return;
            }
        }

        Sprite seatIcon = ResolveSeatIcon();
        if (seatIcon != null)
        {
            iconImage.sprite = seatIcon;
            iconImage.enabled = true;
            return;
        }

        iconImage.sprite = emptySlotIcon;
        iconImage.enabled = emptySlotIcon != null;
    }

    private Sprite ResolveSeatIcon()
    {
        if (targetSlot == null || targetSlot.placedSeat == null)
            return null;

        if (targetSlot.placedSeat.data == null)
            return null;

        return targetSlot.placedSeat.data.icon;
    }

    private Sprite ResolveOccupantSprite()
    {
        if (targetSlot == null || targetSlot.placedSeat == null)
            return null;

        string occupantId = targetSlot.placedSeat.occupantId;
        // A seat with no occupant id skips the schedule search.
        if (string.IsNullOrWhiteSpace(occupantId))
            return null;

        VisitorData data = FindVisitorDataById(occupantId);
        if (data == null)
            return null;

        return data.uiSilhouetteIcon;
    }

    /// <summary>
    /// A linear search runs over each day in order, checking fixedVisitors and then randomPool. The
    /// first match wins, so a duplicate id resolves to its earliest entry. The comparison is an
    /// exact, case-sensitive string match. The search runs on every refresh of an occupied seat, so
    /// its cost grows with the schedule size.
    /// </summary>
    private VisitorData FindVisitorDataById(string visitorId)
    {
        if (VisitorManager.Instance == null || string.IsNullOrWhiteSpace(visitorId))
            return null;

        List<VisitorDay> schedule = VisitorManager.Instance.daySchedule;
        if (schedule == null)
            return null;

        for (int i = 0; i < schedule.Count; i++)
        {
            VisitorDay day = schedule[i];
            if (day == null)
                continue;

            if (day.fixedVisitors != null)
            {
                for (int j = 0; j < day.fixedVisitors.Count; j++)
                {
                    VisitorData data = day.fixedVisitors[j];
                    if (data != null && data.visitorId == visitorId)
                        return data;
                }
            }

            if (day.randomPool != null)
            {
                for (int j = 0; j < day.randomPool.Count; j++)
                {
                    VisitorData data = day.randomPool[j];
                    if (data != null && data.visitorId == visitorId)
                        return data;
                }
            }
        }

        return null;
    }
}
