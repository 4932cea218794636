/*
 * Turns combat events into light and glow effects and plays a matching sound for each.
 * BeginCombatAmbience moves the three light groups toward combat multipliers and tints and sets a
 * combat base on every glow. EndCombatAmbience eases the lights back to base and restores the
 * glows. Each card, damage, heal and hit handler maps its amount to a 0–1 strength, then pulses
 * all glows and calls FlashTint, Shake or PlayOverloadBlackout on whichever light groups are
 * assigned. Light groups and glows may be left unassigned; each is skipped when null.
 */
using UnityEngine;

public class CombatVfxDirector : MonoBehaviour
{
    [Header("Audio")]
    [SerializeField] private SoundCue playerDamagedCue;
    [SerializeField] private SoundCue playerHealedCue;
    [SerializeField] private SoundCue enemyHitCue;
    [SerializeField] private SoundCue enemyWeaknessHitCue;
    [SerializeField] private SoundCue enemyResistanceHitCue;

    [Header("Combat intro state")]
    [SerializeField] private float roomCombatIntroMultiplier = 0.35f;
    [SerializeField] private float arenaCombatIntroMultiplier = 1.25f;
    [SerializeField] private float accentCombatIntroMultiplier = 1.1f;
    [SerializeField] private Color roomCombatTint = new Color(0.75f, 0.72f, 0.85f);
    [SerializeField] private Color arenaCombatTint = new Color(0.78f, 0.68f, 1f);
    [SerializeField] private Color accentCombatTint = new Color(0.72f, 0.88f, 1f);

    [Header("Combat intro glow")]
    [SerializeField] private Color combatBaseGlowColor = new Color(0.55f, 0.85f, 1f);
    [SerializeField] private float combatBaseGlowIntensity = 1.85f;

    [Header("Card cast colors")]
    [SerializeField] private Color castMana1Tint = new Color(0.82f, 0.72f, 1f);
    [SerializeField] private Color castMana2Tint = new Color(0.70f, 0.58f, 1f);
    [SerializeField] private Color castMana3Tint = new Color(0.62f, 0.52f, 1f);
    [SerializeField] private Color castMana4PlusTint = new Color(0.55f, 0.85f, 1f);

    [Header("Timings - card cast")]
    [SerializeField] private float mana1Hold = 0.18f;
    [SerializeField] private float mana2Hold = 0.26f;
    [SerializeField] private float mana3Hold = 0.38f;
    [SerializeField] private float mana4Hold = 0.55f;
    [SerializeField] private float mana1FadeIn = 0.08f;
    [SerializeField] private float mana2FadeIn = 0.10f;
    [SerializeField] private float mana3FadeIn = 0.12f;
    [SerializeField] private float mana4FadeIn = 0.10f;
    [SerializeField] private float mana1FadeOut = 0.40f;
    [SerializeField] private float mana2FadeOut = 0.55f;
    [SerializeField] private float mana3FadeOut = 0.72f;
    [SerializeField] private float mana4FadeOut = 1.00f;

    [Header("Timings - combat events")]
    [SerializeField] private float playerDamageFadeIn = 0.05f;
    [SerializeField] private float playerDamageFadeOut = 0.70f;
    [SerializeField] private float healFadeIn = 0.08f;
    [SerializeField] private float healFadeOut = 0.55f;
    [SerializeField] private float enemyHitFadeIn = 0.05f;
    [SerializeField] private float enemyHitFadeOut = 0.42f;
    [SerializeField] private float weaknessFadeIn = 0.04f;
    [SerializeField] private float weaknessFadeOut = 0.48f;
    [SerializeField] private float resistanceFadeIn = 0.05f;
    [SerializeField] private float resistanceFadeOut = 0.35f;
    [SerializeField] private float playerDamageBaseHold = 0.4f;
    [SerializeField] private float healHold = 0.4f;
    [SerializeField] private float enemyHitHold = 0.28f;
    [SerializeField] private float weaknessHold = 0.35f;
    [SerializeField] private float resistanceHold = 0.22f;

    [Header("Glow")]
    [SerializeField] private MagicGlowController summonCircleGlow;
    [SerializeField] private MagicGlowController[] extraCombatGlows;

    [Header("Lights")]
    [SerializeField] private LightGroupController roomLightGroup;
    [SerializeField] private LightGroupController arenaLightGroup;
    [SerializeField] private LightGroupController accentLightGroup;

    public void BeginCombatAmbience()
    {
        // This runs before SetAllGlowBase, so whatever the glows record here is taken before the
        // combat base overwrites it. EndCombatAmbience later passes those recorded values to
        // RestoreSavedDefault.
        CaptureGlowDefaults();

        if (roomLightGroup != null)
        {
            // The second argument is a blend speed, not a duration. Update closes 1 − e^(−speed·t)
            // of the gap, so at 2.5 about 92% is covered after one second. The speed stays on the
            // group until a later call changes it.
            roomLightGroup.FadeToMultiplier(roomCombatIntroMultiplier, 2.5f);
            roomLightGroup.TintTo(roomCombatTint, 2.2f);
        }

        if (arenaLightGroup != null)
        {
            arenaLightGroup.FadeToMultiplier(arenaCombatIntroMultiplier, 3f);
            arenaLightGroup.TintTo(arenaCombatTint, 2.5f);
        }

        if (accentLightGroup != null)
        {
            accentLightGroup.FadeToMultiplier(accentCombatIntroMultiplier, 2.8f);
            accentLightGroup.TintTo(accentCombatTint, 2.5f);
        }

        SetAllGlowBase(combatBaseGlowColor, combatBaseGlowIntensity, true);
    }

    public void EndCombatAmbience()
    {
        if (roomLightGroup != null)
            roomLightGroup.ReturnToBase(2.2f, 2.2f);

        if (arenaLightGroup != null)
            arenaLightGroup.ReturnToBase(2.2f, 2.2f);

        if (accentLightGroup != null)
            accentLightGroup.ReturnToBase(2.2f, 2.2f);

        if (summonCircleGlow != null)
            summonCircleGlow.RestoreSavedDefault(restoreIdle: true);

        if (extraCombatGlows != null)
        {
            for (int i = 0; i < extraCombatGlows.Length; i++)
            {
                if (extraCombatGlows[i] != null)
                    extraCombatGlows[i].RestoreSavedDefault(restoreIdle: true);
            }
        }
    }

    /// <summary>
    /// A cost of zero or less does nothing. Costs 1, 2 and 3 each have their own tier, and every
    /// cost of 4 or more shares the last tier. Higher tiers use stronger glow, longer holds and
    /// more shaking.
    /// </summary>
    public void OnCardPlayed(int manaCost)
    {
        if (manaCost <= 0)
            return;

        if (manaCost == 1)
        {
            PulseAllGlows(castMana1Tint, 2f, mana1Hold, mana1FadeIn, mana1FadeOut);
            // The peak is an absolute target, not a change from the current one. The room peak of
            // 0.92 sits below 1, so the room dims while the arena and accent groups brighten. The
            // last argument becomes the group's blend speed from then on.
            roomLightGroup?.FlashTint(castMana1Tint, 0.92f, 0.14f, 8f);
            arenaLightGroup?.FlashTint(castMana1Tint, 1.15f, 0.14f, 8f);
            accentLightGroup?.FlashTint(castMana1Tint, 1.08f, 0.14f, 8f);
            return;
        }

        if (manaCost == 2)
        {
            PulseAllGlows(castMana2Tint, 2.5f, mana2Hold, mana2FadeIn, mana2FadeOut);
            roomLightGroup?.FlashTint(castMana2Tint, 0.82f, 0.18f, 7f);
            arenaLightGroup?.FlashTint(castMana2Tint, 1.28f, 0.18f, 7f);
            accentLightGroup?.FlashTint(castMana2Tint, 1.20f, 0.18f, 7f);
            arenaLightGroup?.Shake(0.24f, 1.5f, 24f);
            return;
        }

        if (manaCost == 3)
        {
            PulseAllGlows(castMana3Tint, 3.2f, mana3Hold, mana3FadeIn, mana3FadeOut);
            roomLightGroup?.FlashTint(castMana3Tint, 0.65f, 0.24f, 6f);
            arenaLightGroup?.FlashTint(castMana3Tint, 1.45f, 0.24f, 6f);
            accentLightGroup?.FlashTint(castMana3Tint, 1.35f, 0.24f, 6f);
            roomLightGroup?.Shake(0.32f, 1.8f, 20f);
            arenaLightGroup?.Shake(0.46f, 3.5f, 22f);
            accentLightGroup?.Shake(0.38f, 2.5f, 24f);
            return;
        }

        // From cost 4 upward, blackouts replace the flashes. Room: a 0.16 s hold, then 4 on/off
        // flickers of 0.08 s each, for 0.16 + 4·2·0.08 = 0.80 s in all. Arena starts at 0.15 and
        // runs 0.14 + 4·2·0.07 = 0.70 s.
        PulseAllGlows(castMana4PlusTint, 4.2f, mana4Hold, mana4FadeIn, mana4FadeOut);
        roomLightGroup?.PlayOverloadBlackout(0f, 0.16f, 4, 0.9f, 0.08f, 0.08f, castMana4PlusTint);
        arenaLightGroup?.PlayOverloadBlackout(0.15f, 0.14f, 4, 1.55f, 0.20f, 0.07f, castMana4PlusTint);
        accentLightGroup?.PlayOverloadBlackout(0.05f, 0.14f, 4, 1.35f, 0.10f, 0.07f, castMana4PlusTint);
        roomLightGroup?.Shake(0.6f, 3.5f, 24f);
        arenaLightGroup?.Shake(0.8f, 6f, 28f);
        accentLightGroup?.Shake(0.72f, 5f, 26f);
    }

    public void OnPlayerDamaged(int amount, int totalDamageTaken)
    {
        if (amount <= 0)
            return;

        PlayCue(playerDamagedCue);
        // Strength uses the larger of this hit and the running total, so once the total reaches 10
        // every later hit is at full strength. Example: amount 3, total 7 gives 0.7, a glow of 2 +
        // 0.7·2.2 = 3.54 and a hold of 0.4 + 0.245 = 0.645 s.
        float intensity01 = Mathf.Clamp01(Mathf.Max(amount, totalDamageTaken) / 10f);
        Color hitColor = Color.Lerp(new Color(1f, 0.45f, 0.45f), new Color(1f, 0.08f, 0.08f), intensity01);
        float glowIntensity = Mathf.Lerp(2f, 4.2f, intensity01);
        float holdTime = playerDamageBaseHold + (intensity01 * 0.35f);

        PulseAllGlows(hitColor, glowIntensity, holdTime, playerDamageFadeIn, playerDamageFadeOut);
        roomLightGroup?.FlashTint(Color.Lerp(new Color(0.95f, 0.65f, 0.65f), new Color(0.8f, 0.18f, 0.18f), intensity01), 0.72f, 0.16f, 8f);
        arenaLightGroup?.FlashTint(Color.Lerp(new Color(1f, 0.55f, 0.55f), new Color(1f, 0.15f, 0.15f), intensity01), 1.18f, 0.16f, 8f);
        accentLightGroup?.FlashTint(Color.Lerp(new Color(1f, 0.55f, 0.55f), new Color(1f, 0.2f, 0.2f), intensity01), 1.12f, 0.16f, 8f);
        // With strength 0.7 the arena shakes for 0.22 + 0.175 = 0.395 s with an amplitude of 1.2 +
        // 1.96 = 3.16.
        arenaLightGroup?.Shake(0.22f + intensity01 * 0.25f, 1.2f + intensity01 * 2.8f, 24f);
    }

    public void OnPlayerHealed(int amount)
    {
        if (amount <= 0)
            return;

        PlayCue(playerHealedCue);
        // Healing reaches full strength at 6. For example, 3 gives 0.5 and a glow of 2.6. Only the
        // glow colour and glow intensity scale with strength; the light flashes below use fixed
        // tints.
        float intensity01 = Mathf.Clamp01(amount / 6f);
        Color healColor = Color.Lerp(new Color(1f, 0.85f, 0.45f), new Color(1f, 0.96f, 0.70f), intensity01);
        float glowIntensity = Mathf.Lerp(2f, 3.2f, intensity01);

        PulseAllGlows(healColor, glowIntensity, healHold, healFadeIn, healFadeOut);
        roomLightGroup?.FlashTint(new Color(1f, 0.85f, 0.65f), 1.05f, 0.16f, 7f);
        arenaLightGroup?.FlashTint(new Color(1f, 0.92f, 0.72f), 1.18f, 0.16f, 7f);
        accentLightGroup?.FlashTint(new Color(1f, 0.95f, 0.82f), 1.12f, 0.16f, 7f);
    }

    public void OnEnemyHit(int amount)
    {
        if (amount <= 0)
            return;

        PlayCue(enemyHitCue);
        // Full strength comes at 8 damage. A hit of 4 gives 0.5, which puts the colour halfway
        // from violet to cyan and sets the glow to 2.7. The arena peak becomes 1.29 and the accent
        // peak 1.195. The room group is not flashed.
        float intensity01 = Mathf.Clamp01(amount / 8f);
        Color hitColor = Color.Lerp(new Color(0.75f, 0.35f, 1f), new Color(0.55f, 0.9f, 1f), intensity01);
        float glowIntensity = Mathf.Lerp(2.1f, 3.3f, intensity01);

        PulseAllGlows(hitColor, glowIntensity, enemyHitHold, enemyHitFadeIn, enemyHitFadeOut);
        arenaLightGroup?.FlashTint(hitColor, 1.20f + intensity01 * 0.18f, 0.12f, 9f);
        accentLightGroup?.FlashTint(hitColor, 1.12f + intensity01 * 0.15f, 0.12f, 9f);
    }

    public void OnEnemyWeaknessHit(int amount)
    {
        if (amount <= 0)
            return;

        PlayCue(enemyWeaknessHitCue);
        // Only the glow intensity scales here, from 3 up to 4 at 10 damage or more. The colour,
        // flashes and shake are fixed.
        float intensity01 = Mathf.Clamp01(amount / 10f);
        Color weaknessColor = new Color(0.45f, 1f, 0.95f);
        PulseAllGlows(weaknessColor, 3f + intensity01, weaknessHold, weaknessFadeIn, weaknessFadeOut);
        arenaLightGroup?.FlashTint(weaknessColor, 1.45f, 0.18f, 10f);
        accentLightGroup?.FlashTint(weaknessColor, 1.30f, 0.18f, 10f);
        arenaLightGroup?.Shake(0.26f, 2.2f, 26f);
    }

    public void OnEnemyResistanceHit(int amount)
    {
        if (amount <= 0)
            return;

        PlayCue(enemyResistanceHitCue);
        // Resistance hits use only fixed values; the amount just decides whether anything plays.
        // Peaks below 1 dim the arena and accent lights for a moment instead of brightening them.
        Color resistanceColor = new Color(0.55f, 0.55f, 0.75f);
        PulseAllGlows(resistanceColor, 1.7f, resistanceHold, resistanceFadeIn, resistanceFadeOut);
        arenaLightGroup?.FlashTint(resistanceColor, 0.92f, 0.14f, 8f);
        accentLightGroup?.FlashTint(resistanceColor, 0.95f, 0.14f, 8f);
    }

    private void CaptureGlowDefaults()
    {
        if (summonCircleGlow != null)
            summonCircleGlow.CaptureCurrentBaseAsDefault();

        if (extraCombatGlows == null)
            return;

        // The array may be null and may contain null entries; both are skipped.
        for (int i = 0; i < extraCombatGlows.Length; i++)
        {
            if (extraCombatGlows[i] != null)
                extraCombatGlows[i].CaptureCurrentBaseAsDefault();
        }
    }

    /// <summary>
    /// Hands the same colour, intensity and timings to the summon circle and to every non-null
    /// extra glow. The final true is passed to each of them.
    /// </summary>
    private void PulseAllGlows(Color color, float intensity, float hold, float fadeIn, float fadeOut)
    {
        if (summonCircleGlow != null)
            summonCircleGlow.PlayTemporaryOverride(color, intensity, hold, fadeIn, fadeOut, true);

        if (extraCombatGlows == null)
            return;

        for (int i = 0; i < extraCombatGlows.Length; i++)
        {
            if (extraCombatGlows[i] != null)
                extraCombatGlows[i].PlayTemporaryOverride(color, intensity, hold, fadeIn, fadeOut, true);
        }
    }

    /// <summary>
    /// Unlike PulseAllGlows, this changes the glows' lasting base state rather than playing a timed
    /// override.
    /// </summary>
    private void SetAllGlowBase(Color color, float intensity, bool idleEnabled)
    {
        if (summonCircleGlow != null)
        {
            summonCircleGlow.SetBaseState(color, intensity);
            summonCircleGlow.SetIdleEnabled(idleEnabled);
        }

        if (extraCombatGlows == null)
            return;

        for (int i = 0; i < extraCombatGlows.Length; i++)
        {
            if (extraCombatGlows[i] == null)
                continue;

            extraCombatGlows[i].SetBaseState(color, intensity);
            extraCombatGlows[i].SetIdleEnabled(idleEnabled);
        }
    }

    private void PlayCue(SoundCue cue)
    {
        // A missing cue or audio manager leaves the visuals playing without sound.
        if (cue == null || AudioManager.Instance == null)
            return;

        AudioManager.Instance.PlayCue(cue);
    }
}
