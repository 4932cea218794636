/*
 * Drives the combat HUD from the CombatManager singleton, which it subscribes to while enabled.
 * Start, turn and hand events all call Refresh, which rewrites mana, dagger, HP and armor text,
 * sets button interactability, and destroys and re-instantiates every trait and effect icon.
 * Update fades the trait groups in or out depending on whether their containers have children.
 * Enemy action announcements play a fade-and-scale banner coroutine, with at most one running at a
 * time. Subscriptions are made only if CombatManager.Instance already exists when this component
 * is enabled.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CombatUI : MonoBehaviour
{
    [Header("Player")]
    public TextMeshProUGUI manaText;
    public TextMeshProUGUI daggerUsesText;
    public TextMeshProUGUI playerHpText;
    public Slider playerHpBar;
    public TextMeshProUGUI playerArmorText;

    [Header("Buttons")]
    public Button endTurnButton;
    public Button daggerButton;

    [Header("Enemy")]
    public TextMeshProUGUI enemyHpText;
    public Slider enemyHpBar;
    public TextMeshProUGUI enemyArmorText;

    [Header("Enemy traits root")]
    public CanvasGroup vulnerabilitiesGroup;
    public CanvasGroup resistancesGroup;

    [Header("Enemy trait icon containers")]
    public Transform vulnerabilitiesIconsParent;
    public Transform resistancesIconsParent;

    public CombatTraitIconUI traitIconPrefab;
    /// <summary>
    /// Alpha units per second, so the default of 10 completes a full fade in about 0.1 seconds.
    /// </summary>
    public float traitsFadeSpeed = 10f;
    /// <summary>
    /// Lookups scan this list in order and the first entry whose type matches wins; a type with no
    /// entry gives a null sprite, and the icon is then given the enum name as fallback text.
    /// </summary>
    public List<DamageTypeIconEntry> damageTypeIcons = new List<DamageTypeIconEntry>();

    [Header("Effects UI")]
    public Transform playerEffectsParent;
    public Transform enemyEffectsParent;
    public CombatEffectIconUI effectIconPrefab;

    [Header("Enemy action banner")]
    public GameObject enemyActionBannerRoot;
    public CanvasGroup enemyActionBannerGroup;
    public TextMeshProUGUI enemyActionTitleText;
    /// <summary>
    /// The banner durations are in seconds; the scale values multiply the title's local scale and
    /// are lerped during the fade-in only.
    /// </summary>
    public float enemyActionBannerFadeIn = 0.12f;
    public float enemyActionBannerHold = 0.65f;
    public float enemyActionBannerFadeOut = 0.25f;
    public float enemyActionBannerScaleFrom = 1.2f;
    public float enemyActionBannerScaleTo = 1f;

    /// <summary>
    /// Handle of the running banner coroutine, or null when none is running; new announcements and
    /// hides use it to stop the current banner.
    /// </summary>
    private Coroutine enemyActionRoutine;

    /// <summary>
    /// If CombatManager.Instance is null at this point, nothing is subscribed and the UI only
    /// updates through explicit Show or Refresh calls.
    /// </summary>
    private void OnEnable()
    {
        if (CombatManager.Instance != null)
        {
            CombatManager.Instance.OnCombatStarted += Refresh;
            CombatManager.Instance.OnTurnChanged += Refresh;
            CombatManager.Instance.OnCombatEnded += Hide;
            CombatManager.Instance.OnHandChanged += Refresh;
            CombatManager.Instance.OnEnemyActionAnnounced += ShowEnemyAction;
        }

        if (endTurnButton != null)
            endTurnButton.onClick.AddListener(OnEndTurnClicked);

        if (daggerButton != null)
            daggerButton.onClick.AddListener(OnDaggerClicked);

        // Clears any banner left from a previous enable before the first Refresh.
        ForceHideEnemyActionBanner();
        Refresh();
    }

    /// <summary>
    /// Mirrors OnEnable so a disabled HUD gets no events; this also means that after Hide
    /// deactivates the object, OnCombatStarted no longer reaches it until something calls Show.
    /// </summary>
    private void OnDisable()
    {
        if (CombatManager.Instance != null)
        {
            CombatManager.Instance.OnCombatStarted -= Refresh;
            CombatManager.Instance.OnTurnChanged -= Refresh;
            CombatManager.Instance.OnCombatEnded -= Hide;
            CombatManager.Instance.OnHandChanged -= Refresh;
            CombatManager.Instance.OnEnemyActionAnnounced -= ShowEnemyAction;
        }

        if (endTurnButton != null)
            endTurnButton.onClick.RemoveListener(OnEndTurnClicked);

        if (daggerButton != null)
            daggerButton.onClick.RemoveListener(OnDaggerClicked);
    }

    private void Update()
    {
        UpdateTraitsFade();
    }

    /// <summary>
    /// The button handlers just forward to the manager; the manager's events then trigger Refresh.
    /// </summary>
    private void OnEndTurnClicked()
    {
        if (CombatManager.Instance != null)
            CombatManager.Instance.EndPlayerTurn();
    }

    private void OnDaggerClicked()
    {
        if (CombatManager.Instance != null)
            CombatManager.Instance.PlayerDaggerAttack();
    }

    public void Show()
    {
        gameObject.SetActive(true);
        Refresh();
    }

    public void Hide()
    {
        // Resets the banner's alpha, text and routine handle before deactivating, so the banner
        // doesn't reappear half-faded on the next Show.
        ForceHideEnemyActionBanner();
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Returns without touching anything when there is no manager, leaving the previous values on
    /// screen.
    /// </summary>
    public void Refresh()
    {
        CombatManager cm = CombatManager.Instance;
        if (cm == null) return;

        if (manaText != null)
            manaText.text = $"Mana {cm.GetCurrentMana()}/{cm.GetCombatManaCap()}";

        if (daggerUsesText != null)
            daggerUsesText.text = $"Dagger {cm.GetCurrentDaggerUses()}/{cm.GetMaxDaggerUsesPerTurn()}";

        // Both buttons are locked outside combat and during the enemy's turn.
        bool interactable = cm.IsInCombat() && cm.IsPlayerTurn();

        if (endTurnButton != null)
            endTurnButton.interactable = interactable;

        // The dagger also needs at least one remaining use and a current enemy to target.
        if (daggerButton != null)
            daggerButton.interactable =
                interactable &&
                cm.GetCurrentDaggerUses() > 0 &&
                cm.GetCurrentEnemy() != null;

        RefreshPlayer();
        RefreshEnemy();
        RefreshEnemyTraitIcons();
        RefreshEffects();
    }

    /// <summary>
    /// With no PlayerStats, the texts are blanked and the bar is emptied, with max 1 and value 0.
    /// </summary>
    private void RefreshPlayer()
    {
        PlayerStats p = PlayerStats.Instance;
        if (p == null)
        {
            if (playerHpText != null) playerHpText.text = "";
            if (playerArmorText != null) playerArmorText.text = "";
            if (playerHpBar != null)
            {
                playerHpBar.maxValue = 1f;
                playerHpBar.value = 0f;
            }
            return;
        }

        if (playerHpText != null)
            playerHpText.text = $"Player HP: {p.health}/{p.maxHealth}";

        if (playerArmorText != null)
            playerArmorText.text = $"Armor: {p.armor}";

        if (playerHpBar != null)
        {
            // The max is at least 1 so the slider never gets a zero range, and the value is
            // clamped to 0..max. For example, health 120 of 100 fills the bar at 100 while the
            // text still reads "120/100".
            playerHpBar.maxValue = Mathf.Max(1, p.maxHealth);
            playerHpBar.value = Mathf.Clamp(p.health, 0, p.maxHealth);
        }
    }

    /// <summary>
    /// Same pattern as RefreshPlayer; with no enemy it also clears both trait containers, and
    /// RefreshEnemyTraitIcons clears them again anyway.
    /// </summary>
    private void RefreshEnemy()
    {
        EnemyUnit enemy = CombatManager.Instance != null ? CombatManager.Instance.GetCurrentEnemy() : null;

        if (enemy == null)
        {
            if (enemyHpText != null) enemyHpText.text = "";
            if (enemyArmorText != null) enemyArmorText.text = "";
            if (enemyHpBar != null)
            {
                enemyHpBar.maxValue = 1f;
                enemyHpBar.value = 0f;
            }

            ClearTraitIcons(vulnerabilitiesIconsParent);
            ClearTraitIcons(resistancesIconsParent);
            return;
        }

        if (enemyHpText != null)
            enemyHpText.text = $"{enemy.enemyName} HP: {enemy.health}/{enemy.maxHealth}";

        if (enemyArmorText != null)
            enemyArmorText.text = $"Armor: {enemy.armor}";

        if (enemyHpBar != null)
        {
            enemyHpBar.maxValue = Mathf.Max(1, enemy.maxHealth);
            enemyHpBar.value = Mathf.Clamp(enemy.health, 0, enemy.maxHealth);
        }
    }

    /// <summary>
    /// Rebuilds the icons from scratch on every Refresh, one icon per listed entry, so a type
    /// listed twice shows twice.
    /// </summary>
    private void RefreshEnemyTraitIcons()
    {
        EnemyUnit enemy = CombatManager.Instance != null ? CombatManager.Instance.GetCurrentEnemy() : null;

        // Destroy is deferred to the end of the frame, so childCount still counts the old icons
        // during the frame in which they are replaced.
        ClearTraitIcons(vulnerabilitiesIconsParent);
        ClearTraitIcons(resistancesIconsParent);

        if (enemy == null || traitIconPrefab == null)
            return;

        if (enemy.vulnerabilities != null && vulnerabilitiesIconsParent != null)
        {
            for (int i = 0; i < enemy.vulnerabilities.Count; i++)
            {
                DamageType type = enemy.vulnerabilities[i];
                Sprite icon = GetVulnerabilityIcon(type);
                SpawnTraitIcon(vulnerabilitiesIconsParent, icon, type.ToString());
            }
        }

        if (enemy.resistances != null && resistancesIconsParent != null)
        {
            for (int i = 0; i < enemy.resistances.Count; i++)
            {
                DamageType type = enemy.resistances[i];
                Sprite icon = GetResistanceIcon(type);
                SpawnTraitIcon(resistancesIconsParent, icon, type.ToString());
            }
        }
    }

    private void SpawnTraitIcon(Transform parent, Sprite icon, string fallbackText)
    {
        if (parent == null || traitIconPrefab == null) return;
        var inst = Instantiate(traitIconPrefab, parent);
        inst.SetData(icon, fallbackText);
    }

    /// <summary>
    /// Removes every child of the container, including any that were not spawned by this class.
    /// Iterating from the end keeps the indices valid.
    /// </summary>
    private void ClearTraitIcons(Transform parent)
    {
        if (parent == null) return;

        for (int i = parent.childCount - 1; i >= 0; i--)
            Destroy(parent.GetChild(i).gameObject);
    }

    /// <summary>
    /// Linear search with first match winning; a null list entry is skipped.
    /// </summary>
    private Sprite GetVulnerabilityIcon(DamageType type)
    {
        for (int i = 0; i < damageTypeIcons.Count; i++)
        {
            var e = damageTypeIcons[i];
            if (e != null && e.damageType == type)
                return e.vulnerabilityIcon;
        }

        return null;
    }

    private Sprite GetResistanceIcon(DamageType type)
    {
        for (int i = 0; i < damageTypeIcons.Count; i++)
        {
            var e = damageTypeIcons[i];
            if (e != null && e.damageType == type)
                return e.resistanceIcon;
        }

        return null;
    }

    /// <summary>
    /// Clearing happens before the prefab check, so stale icons are removed even when no prefab is
    /// assigned.
    /// </summary>
    private void RefreshEffects()
    {
        ClearEffects(playerEffectsParent);
        ClearEffects(enemyEffectsParent);

        PlayerStats player = PlayerStats.Instance;
        CombatManager cm = CombatManager.Instance;
        EnemyUnit enemy = (cm != null) ? cm.GetCurrentEnemy() : null;

        if (effectIconPrefab == null)
            return;

        // The player container gets ActiveEffects first, then the manager's PlayerTimedEffects, in
        // that order; null entries and instances without an Effect are skipped.
        if (player != null && playerEffectsParent != null)
        {
            foreach (var inst in player.ActiveEffects)
            {
                if (inst == null || inst.Effect == null) continue;

                SpawnEffectIcon(
                    playerEffectsParent,
                    inst.Effect.icon,
                    inst.RemainingTurns,
                    inst.Magnitude,
                    inst.Effect.displayName
                );
            }
        }

        if (cm != null && playerEffectsParent != null)
        {
            foreach (var timed in cm.PlayerTimedEffects)
            {
                if (timed == null) continue;

                SpawnEffectIcon(
                    playerEffectsParent,
                    timed.icon,
                    timed.remainingTurns,
                    timed.magnitude,
                    timed.displayName
                );
            }
        }

        // The enemy gets only its own ActiveEffects; there is no enemy counterpart to the
        // manager's timed list.
        if (enemy != null && enemyEffectsParent != null)
        {
            foreach (var inst in enemy.ActiveEffects)
            {
                if (inst == null || inst.Effect == null) continue;

                SpawnEffectIcon(
                    enemyEffectsParent,
                    inst.Effect.icon,
                    inst.RemainingTurns,
                    inst.Magnitude,
                    inst.Effect.displayName
                );
            }
        }
    }

    private void SpawnEffectIcon(Transform parent, Sprite icon, int turns, int magnitude, string displayName)
    {
        if (parent == null || effectIconPrefab == null) return;

        var inst = Instantiate(effectIconPrefab, parent);
        inst.SetData(icon, turns, magnitude, displayName);
    }

    private void ClearEffects(Transform parent)
    {
        if (parent == null) return;

        for (int i = parent.childCount - 1; i >= 0; i--)
            Destroy(parent.GetChild(i).gameObject);
    }

    /// <summary>
    /// Each group moves toward alpha 1 when its container has children and toward 0 otherwise. At
    /// 60 fps and speed 10, each frame moves about 0.17, so a full fade takes about 6 frames.
    /// </summary>
    private void UpdateTraitsFade()
    {
        float vulnerabilitiesTarget =
            (vulnerabilitiesIconsParent != null && vulnerabilitiesIconsParent.childCount > 0) ? 1f : 0f;

        float resistancesTarget =
            (resistancesIconsParent != null && resistancesIconsParent.childCount > 0) ? 1f : 0f;

        if (vulnerabilitiesGroup != null)
            vulnerabilitiesGroup.alpha = Mathf.MoveTowards(
                vulnerabilitiesGroup.alpha,
                vulnerabilitiesTarget,
                Time.deltaTime * traitsFadeSpeed
            );

        if (resistancesGroup != null)
            resistancesGroup.alpha = Mathf.MoveTowards(
                resistancesGroup.alpha,
                resistancesTarget,
                Time.deltaTime * traitsFadeSpeed
            );
    }

    /// <summary>
    /// Blank names are ignored. A new announcement stops the running banner and restarts from the
    /// fade-in with the new text.
    /// </summary>
    private void ShowEnemyAction(string actionName)
    {
        if (string.IsNullOrWhiteSpace(actionName)) return;

        if (enemyActionRoutine != null)
            StopCoroutine(enemyActionRoutine);

        enemyActionRoutine = StartCoroutine(EnemyActionBannerRoutine(actionName));
    }

    /// <summary>
    /// Runs in three phases: fade in while scaling from ScaleFrom to ScaleTo, hold, then fade out
    /// alpha only, so the scale stays at ScaleTo. Durations are floored at 0.01 seconds, so a zero
    /// duration finishes in one frame. For example, a fade-in of 0.12 at 60 fps adds about 0.14 to
    /// t per frame and finishes in 8 frames. Lerp clamps t, so overshooting 1 is harmless.
    /// </summary>
    private IEnumerator EnemyActionBannerRoutine(string actionName)
    {
        if (enemyActionBannerRoot != null)
            enemyActionBannerRoot.SetActive(true);

        if (enemyActionTitleText != null)
            enemyActionTitleText.text = actionName.ToUpperInvariant();

        RectTransform rect = enemyActionTitleText != null ? enemyActionTitleText.rectTransform : null;

        if (enemyActionBannerGroup != null)
            enemyActionBannerGroup.alpha = 0f;

        if (rect != null)
            rect.localScale = Vector3.one * enemyActionBannerScaleFrom;

        float t = 0f;
        while (t < 1f)
        {
            t += Time.deltaTime / Mathf.Max(0.01f, enemyActionBannerFadeIn);

            if (enemyActionBannerGroup != null)
                enemyActionBannerGroup.alpha = Mathf.Lerp(0f, 1f, t);

            if (rect != null)
                rect.localScale = Vector3.Lerp(
                    Vector3.one * enemyActionBannerScaleFrom,
                    Vector3.one * enemyActionBannerScaleTo,
                    t
                );

            yield return null;
        }

        // WaitForSeconds uses scaled time, so the hold stretches or pauses with Time.timeScale.
        yield return new WaitForSeconds(enemyActionBannerHold);

        t = 0f;
        while (t < 1f)
        {
            t += Time.deltaTime / Mathf.Max(0.01f, enemyActionBannerFadeOut);

            if (enemyActionBannerGroup != null)
                enemyActionBannerGroup.alpha = Mathf.Lerp(1f, 0f, t);

            yield return null;
        }

        // Ends in the same hidden state used by Hide and OnEnable: alpha 0, empty text, root
        // inactive.
        ForceHideEnemyActionBanner();
        enemyActionRoutine = null;
    }

    /// <summary>
    /// Safe to call when no banner is running: the stop is skipped and the hidden state is simply
    /// reapplied.
    /// </summary>
    private void ForceHideEnemyActionBanner()
    {
        if (enemyActionRoutine != null)
        {
            StopCoroutine(enemyActionRoutine);
            enemyActionRoutine = null;
        }

        if (enemyActionBannerGroup != null)
            enemyActionBannerGroup.alpha = 0f;

        if (enemyActionTitleText != null)
            enemyActionTitleText.text = "";

        if (enemyActionBannerRoot != null)
            enemyActionBannerRoot.SetActive(false);
    }
}
