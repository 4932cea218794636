/*
 * Drives a LightGroupController holding one lamp under a rotated pivot, stepping the player loop
 * to check how fades, tints, flashes, blackouts and shakes change the lamp. Every test builds a
 * fresh group with StartGroup. AssertLamp then compares the lamp with its starting intensity and
 * color scaled by the expected multiplier and tint. Several tests start a second call while a
 * flash or blackout runs and check which earlier target the lamp settles back to.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class LightGroupTests : WorldTest
    {
        /// <summary>
        /// The color is not white, so a tint shows per channel: magenta (1, 0, 1) must turn it into
        /// (1, 0, 0.25).
        /// </summary>
        private static readonly Color BaseColor = new Color(1f, 0.5f, 0.25f);

        private Light lamp;
        private Transform pivot;

        private LightGroupController StartGroup()
        {
            pivot = new GameObject("Lamp pivot").transform;
            // The 30° yaw gives the pivot a starting rotation other than identity, and the shake
            // test measures its swing against that rotation.
            pivot.localEulerAngles = new Vector3(0f, 30f, 0f);
            lamp = new GameObject("Lamp").AddComponent<Light>();
            // Passing false keeps the lamp at zero local offset under the pivot, so rotating the
            // pivot swings the lamp with it.
            lamp.transform.SetParent(pivot, false);
            // Intensity 2 is the base every multiplier scales: 0.5 gives 1, and 0.3 gives 0.6.
            lamp.intensity = 2f;
            lamp.color = BaseColor;

            // The shake transform is the pivot, so Shake rotates the pivot and the lamp only
            // through its parent.
            var unit = new LightGroupController.LightUnit { lightRef = lamp, shakeTransform = pivot };
            return Spawn<LightGroupController>("Room lights", ("lights", new[] { unit }));
        }

        private void AssertLamp(float intensity, Color tint)
        {
            // The values must match to two decimal places, so the blends have to have settled and
            // not just come near.
            Assert.Equal(intensity, lamp.intensity, 2);
            Assert.Equal(BaseColor.r * tint.r, lamp.color.r, 2);
            Assert.Equal(BaseColor.g * tint.g, lamp.color.g, 2);
            Assert.Equal(BaseColor.b * tint.b, lamp.color.b, 2);
        }

        [Fact]
        public void FadeAndTint_BlendOverFramesTowardBaseTimesTarget()
        {
            var group = StartGroup();

            group.FadeToMultiplier(0.5f);
            group.TintTo(Color.magenta);
            PlayerLoop.Step();

            // After one frame the intensity must lie well between the start of 2 and the target of
            // 2 × 0.5 = 1, which shows a blend and not a jump.
            Assert.InRange(lamp.intensity, 1.05f, 1.95f);
            PlayerLoop.Run(3f);
            AssertLamp(1f, Color.magenta);
        }

        [Fact]
        public void Flash_PeaksThenReturnsToTheTargetItInterrupted()
        {
            var group = StartGroup();
            // This sets a target intensity of 2 × 0.5 = 1 without a blend.
            group.SetMultiplierImmediate(0.5f);

            group.FlashTint(Color.red, peakMultiplier: 2f, holdTime: 0.2f);
            PlayerLoop.Run(0.2f);
            // At the end of the 0.2 s hold, the lamp is brighter than even its base of 2.
            Assert.True(lamp.intensity > 2f);

            PlayerLoop.Run(3f);
            // The flash settles back to the 0.5 multiplier it interrupted and drops the red,
            // leaving the untinted base color.
            AssertLamp(1f, Color.white);
        }

        [Fact]
        public void FlashWithoutHold_NeverShowsThePeak_AndTheNextFlashSavesTheNewTarget()
        {
            var group = StartGroup();

            group.Flash(peakMultiplier: 3f, holdTime: 0f);
            PlayerLoop.Step();
            // With a zero hold, one frame later the lamp already shows intensity 2 and no tint.
            AssertLamp(2f, Color.white);

            group.FadeToMultiplier(0.5f);
            // This flash starts during the fade to 0.5 and must settle at that new target
            // (intensity 1), not at the multiplier 1 the first flash saved.
            group.Flash(peakMultiplier: 3f, holdTime: 0f);
            PlayerLoop.Run(3f);
            AssertLamp(1f, Color.white);
        }

        [Fact]
        public void OverlappingFlashes_ReturnToTheTargetBeforeTheFirst()
        {
            var group = StartGroup();

            group.FlashTint(Color.cyan, peakMultiplier: 1.5f, holdTime: 0.15f);
            PlayerLoop.Step();
            // The red flash starts one frame into the cyan one, yet the lamp must end at the
            // untinted base of 2 and not at any mid-flash value.
            group.FlashTint(Color.red, peakMultiplier: 1.3f, holdTime: 0.15f);
            PlayerLoop.Run(3f);

            AssertLamp(2f, Color.white);
        }

        [Fact]
        public void ReturnToBase_CancelsARunningFlashAndTheTargetItSaved()
        {
            var group = StartGroup();
            group.SetMultiplierImmediate(0.3f);

            group.Flash(peakMultiplier: 2f, holdTime: 0.5f);
            PlayerLoop.Step();
            // ReturnToBase drops the 0.3 target the first flash saved, so the second flash saves
            // multiplier 1 and the lamp ends at 2.
            group.ReturnToBase();
            group.Flash(peakMultiplier: 1.5f, holdTime: 0.1f);
            PlayerLoop.Run(3f);

            AssertLamp(2f, Color.white);
        }

        [Fact]
        public void OverloadBlackout_DimsFlickersThenRestoresTheTargetsItFound()
        {
            var group = StartGroup();
            group.SetMultiplierImmediate(0.5f);

            group.PlayOverloadBlackout(blackoutMultiplier: 0f, blackoutHold: 0.2f, flickerCount: 2, overloadTint: Color.red);
            PlayerLoop.Run(0.2f);
            // While the blackout holds, the intensity stays under 0.6 of the target 1.
            Assert.True(lamp.intensity < 0.6f);

            PlayerLoop.Run(3f);
            AssertLamp(1f, Color.white);
        }

        [Fact]
        public void OverlappingBlackouts_RestoreTheTargetsBeforeTheFirst()
        {
            var group = StartGroup();
            group.SetMultiplierImmediate(0.5f);

            group.PlayOverloadBlackout(blackoutMultiplier: 0f, blackoutHold: 0.2f, flickerCount: 2, overloadTint: Color.red);
            PlayerLoop.Step();
            // This second blackout starts one frame into the first, and the lamp must still end at
            // the 0.5 target that was set before both.
            group.PlayOverloadBlackout(blackoutMultiplier: 0f, blackoutHold: 0.2f, flickerCount: 2, overloadTint: Color.red);
            PlayerLoop.Run(3f);

            AssertLamp(1f, Color.white);
        }

        [Fact]
        public void Shake_SwingsTheLightAndPutsItBack()
        {
            var group = StartGroup();
            var baseRotation = pivot.localRotation;

            // This is a 0.3 s shake: 0.1 s in, the pivot is more than 1° off its start, and by 0.6
            // s in total it is back within 0.1°.
            group.Shake(duration: 0.3f, amplitude: 6f, frequency: 18f);
            PlayerLoop.Run(0.1f);
            Assert.True(Quaternion.Angle(baseRotation, pivot.localRotation) > 1f);

            PlayerLoop.Run(0.5f);
            Assert.True(Quaternion.Angle(baseRotation, pivot.localRotation) < 0.1f);
        }
    }
}
