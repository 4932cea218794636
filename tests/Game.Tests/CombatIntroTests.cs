/*
 * Checks what the combat intro shows when its name banner appears, with only a screen fader, the
 * banner and an inactive enemy in the scene. MakeBanner builds the banner, active or not.
 * BlackWhileTheNameShows spawns the fader, director and enemy, starts PlayIntroRoutine, and steps
 * up to 600 frames. It returns the fader's alpha on the first frame the banner is active and over
 * 0.99 opaque. Both tests expect a fully clear screen (0) then, with no shots and with one shot.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The intro's fades and name banner, with just the fader, the banner and the enemy.
    /// </summary>
    public class CombatIntroTests : WorldTest
    {
        private CanvasGroup black;
        private CombatIntroNameBanner banner;
        private CanvasGroup bannerGroup;

        /// <summary>
        /// Plays the intro with the given shots and returns the screen's blackness while the
        /// enemy's name shows (NaN if it never shows).
        /// </summary>
        private float BlackWhileTheNameShows(List<CombatIntroShot> shots)
        {
            black = new GameObject("Fade").AddComponent<CanvasGroup>();
            Spawn<ScreenFader>("Screen Fader", ("canvasGroup", black));
            var director = Spawn<CombatIntroDirector>("Intro", ("shots", shots), ("nameBanner", banner));
            var enemy = Spawn<EnemyUnit>("Enemy", ("enemyName", "Hollow Wretch"));
            enemy.gameObject.SetActive(false);

            director.StartCoroutine(director.PlayIntroRoutine(enemy, null));
            for (int frame = 0; frame < 600; frame++)
            {
                PlayerLoop.Step();
                // Alpha above 0.99 counts as fully shown, so the sample is taken once the banner's
                // fade-in is complete.
                if (banner.gameObject.activeInHierarchy && bannerGroup.alpha > 0.99f)
                    return black.alpha;
            }
            return float.NaN;
        }

        private void MakeBanner(bool startsActive)
        {
            var go = new GameObject("Name Banner");
            // The object stays inactive while the components are added and canvasGroup is set, so
            // the field is in place before the object can become active.
            go.SetActive(false);
            bannerGroup = go.AddComponent<CanvasGroup>();
            banner = go.AddComponent<CombatIntroNameBanner>();
            SceneFile.Set(banner, "canvasGroup", bannerGroup);
            go.SetActive(startsActive);
        }

        [Fact]
        public void WithoutShots_TheScreenFadesBackInForTheReveal()
        {
            MakeBanner(startsActive: true);

            Assert.Equal(0f, BlackWhileTheNameShows(new List<CombatIntroShot>()));
        }

        [Fact]
        public void ABannerThatStartsInactive_ShowsTheNameTheFirstTime()
        {
            MakeBanner(startsActive: false);
            // The shot needs only its two end transforms; both stand at the origin.
            var shot = new CombatIntroShot { fromPoint = new GameObject("From").transform, toPoint = new GameObject("To").transform };

            Assert.Equal(0f, BlackWhileTheNameShows(new List<CombatIntroShot> { shot }));
        }
    }
}
