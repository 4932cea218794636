/*
 * Tests the idle animation components by building each on an inactive object, setting its fields
 * through SceneFile.Set, then activating it so Awake sees the set values. Frames are stepped one
 * at a time through PlayerLoop, taken as 60 per second. After each step the test samples which
 * parts are active or reads the transform. Blink, reverse blink and the visual cycle toggle child
 * parts. The bobbing, rotating, breathing and sunflower components move, turn or scale the object
 * itself about its starting pose, mostly with default settings.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class IdleAnimationTests : WorldTest
    {
        /// <summary>
        /// Children keep a local zero pose (worldPositionStays false) and are returned in creation
        /// order, the order the components are given.
        /// </summary>
        private static List<GameObject> Parts(GameObject owner, string name, int count)
        {
            var parts = new List<GameObject>();
            for (int i = 0; i < count; i++)
            {
                var part = new GameObject(name + " " + i);
                part.transform.SetParent(owner.transform, false);
                parts.Add(part);
            }
            return parts;
        }

        /// <summary>
        /// An idle component on a new object with the given parts, set up before Awake as a scene
        /// holds it.
        /// </summary>
        private static T Start<T>(string listField, int parts, out List<GameObject> list, params (string, object)[] fields) where T : Component
        {
            var go = new GameObject(typeof(T).Name);
            // AddComponent on an inactive object holds back Awake until SetActive(true), so the
            // list and fields set below are in place first.
            go.SetActive(false);
            list = Parts(go, "Part", parts);
            var component = go.AddComponent<T>();
            SceneFile.Set(component, listField, list);
            foreach (var (field, value) in fields)
                SceneFile.Set(component, field, value);
            go.SetActive(true);
            return component;
        }

        /// <summary>
        /// Frame by frame for the given time: how many parts were active at each frame.
        /// </summary>
        private static List<int> ActiveCounts(List<GameObject> parts, float seconds)
        {
            var counts = new List<int>();
            // The frame count is seconds × 60 rounded, so 2 s gives 120 samples, each taken after
            // its step; sample i is at about (i + 1)/60 s.
            for (int frame = 0; frame < Mathf.RoundToInt(seconds * 60f); frame++)
            {
                PlayerLoop.Step();
                counts.Add(parts.Count(p => p.activeSelf));
            }
            return counts;
        }

        [Fact]
        public void Blink_ClosesTheEyesForBlinkDurationAfterEachInterval()
        {
            Start<IdleBlink>("closedEyesObjects", 2, out var eyes,
                ("randomizeStartDelay", false), ("minBlinkInterval", 1f), ("maxBlinkInterval", 1f), ("blinkDuration", 0.25f));

            List<int> closed = ActiveCounts(eyes, 2f);

            // Both eyes closed together from 1.0 to 1.25 s (15 frames); the next blink is at 2.25 s.
            Assert.InRange(closed.Count(c => c == 2), 14, 16);
            // No frame with exactly one closed eye: both switch together.
            Assert.DoesNotContain(1, closed);
            // Sample 50 is about 0.85 s, before the blink; 66 is about 1.12 s, inside it; 100 is
            // about 1.68 s, after it and before the next.
            Assert.Equal(0, closed[50]);
            Assert.Equal(2, closed[66]);
            Assert.Equal(0, closed[100]);
        }

        [Fact]
        public void SequentialBlink_ClosesOneEyeAtATime()
        {
            Start<IdleBlink>("closedEyesObjects", 3, out var eyes,
                ("randomizeStartDelay", false), ("minBlinkInterval", 0.5f), ("maxBlinkInterval", 0.5f), ("blinkAllAtOnce", false));
            var everClosed = new HashSet<GameObject>();
            for (int frame = 0; frame < 90; frame++)
            {
                PlayerLoop.Step();
                Assert.True(eyes.Count(e => e.activeSelf) <= 1);
                everClosed.UnionWith(eyes.Where(e => e.activeSelf));
            }
            // Ordering the set by list index turns this into a check that every eye closed at
            // least once; it says nothing about the order they closed in.
            Assert.Equal(eyes, everClosed.OrderBy(e => eyes.IndexOf(e)));
        }

        [Fact]
        public void ReverseBlink_HidesTheObjectsBrieflyAfterEachInterval()
        {
            Start<IdleReverseBlink>("visibleObjects", 2, out var shown,
                ("randomizeStartDelay", false), ("minBlinkInterval", 1f), ("maxBlinkInterval", 1f), ("blinkDuration", 0.25f));

            List<int> visible = ActiveCounts(shown, 2f);

            // This mirrors the blink test: about 15 frames with both hidden, never just one.
            Assert.InRange(visible.Count(c => c == 0), 14, 16);
            Assert.DoesNotContain(1, visible);
            Assert.Equal(2, visible[50]);
            Assert.Equal(0, visible[66]);
            Assert.Equal(2, visible[100]);
        }

        [Fact]
        public void BlinksCutShortByADisable_LeaveEyesOpenAndObjectsShown()
        {
            // A one-second blink after a 0.5 s interval is still running at 0.75 s.
            var blink = Start<IdleBlink>("closedEyesObjects", 1, out var eyes,
                ("randomizeStartDelay", false), ("minBlinkInterval", 0.5f), ("maxBlinkInterval", 0.5f), ("blinkDuration", 1f));
            var reverse = Start<IdleReverseBlink>("visibleObjects", 1, out var shown,
                ("randomizeStartDelay", false), ("minBlinkInterval", 0.5f), ("maxBlinkInterval", 0.5f), ("blinkDuration", 1f));
            PlayerLoop.Run(0.75f);
            Assert.True(eyes[0].activeSelf);
            Assert.False(shown[0].activeSelf);

            // Disabling alone, with no further frame, must end the blink: the closed eye hidden
            // and the shown object back.
            blink.enabled = false;
            reverse.enabled = false;

            Assert.False(eyes[0].activeSelf);
            Assert.True(shown[0].activeSelf);
        }

        [Fact]
        public void VisualCycle_ShowsOneFrameAtATimeInOrder_AndWrapsAround()
        {
            // At 0.25 s a frame, 66 steps (1.1 s) pass frames 0, 1 and 2, back to 0 at 0.75 s and
            // 1 at 1.0 s.
            Start<IdleVisualCycle>("visuals", 3, out var frames, ("frameDuration", 0.25f));

            var shown = new List<int>();
            for (int frame = 0; frame < 66; frame++)
            {
                PlayerLoop.Step();
                Assert.Single(frames, f => f.activeSelf);
                int index = frames.FindIndex(f => f.activeSelf);
                // Only changes are recorded, so each frame index appears once per stretch.
                if (shown.Count == 0 || shown.Last() != index)
                    shown.Add(index);
            }

            Assert.Equal(new[] { 0, 1, 2, 0, 1 }, shown);
        }

        [Theory]
        [InlineData(2, 2)]
        [InlineData(-3, 0)]
        [InlineData(10, 3)]
        public void VisualCycle_SetFrameShowsTheClampedFrame_StopHoldsIt_PlayGoesOn(int frame, int shownIndex)
        {
            // SetFrame clamps to 0..3: -3 shows 0 and 10 shows 3. Stop holds it through 0.5 s,
            // then Play for 0.15 s moves one step, wrapping 3 to 0.
            var cycle = Start<IdleVisualCycle>("visuals", 4, out var frames, ("frameDuration", 0.1f));

            cycle.Stop();
            cycle.SetFrame(frame);
            PlayerLoop.Run(0.5f);
            Assert.Equal(new[] { shownIndex }, Enumerable.Range(0, 4).Where(i => frames[i].activeSelf));

            cycle.Play();
            PlayerLoop.Run(0.15f);
            Assert.Equal(new[] { (shownIndex + 1) % 4 }, Enumerable.Range(0, 4).Where(i => frames[i].activeSelf));
        }

        [Fact]
        public void VisualCycle_WithoutPlayOnEnable_ShowsTheFirstFrameUntilPlay()
        {
            var cycle = Start<IdleVisualCycle>("visuals", 3, out var frames, ("frameDuration", 0.1f), ("playOnEnable", false));

            PlayerLoop.Run(0.5f);
            // Without playOnEnable the first frame stays shown through 0.5 s; Play then advances
            // to the second.
            Assert.Equal(new[] { true, false, false }, frames.Select(f => f.activeSelf));

            cycle.Play();
            PlayerLoop.Run(0.15f);
            Assert.Equal(new[] { false, true, false }, frames.Select(f => f.activeSelf));
        }

        [Theory]
        [InlineData(typeof(IdleBob), 0f, 0.1f)]
        [InlineData(typeof(IdleBobWithOffset), 0f, 0.1f)]
        [InlineData(typeof(IdleSideBob), 0.05f, 0f)]
        [InlineData(typeof(IdleSideMove), 0.1f, 0f)]
        public void Movers_SwingAboutTheStartOnTheirAxisByTheAmplitude(System.Type mover, float swingX, float swingY)
        {
            var go = new GameObject(mover.Name);
            go.SetActive(false);
            go.transform.localPosition = new Vector3(1f, 2f, 3f);
            // Added with default settings; 600 frames (10 s) are sampled. The extremes about the
            // start (1, 2, 3) give each mover's axis and amplitude, while z stays 3.
            go.AddComponent(mover);
            go.SetActive(true);

            var xs = new List<float>();
            var ys = new List<float>();
            for (int frame = 0; frame < 60 * 10; frame++)
            {
                PlayerLoop.Step();
                xs.Add(go.transform.localPosition.x);
                ys.Add(go.transform.localPosition.y);
                Assert.Equal(3f, go.transform.localPosition.z);
            }

            Assert.Equal(1f + swingX, xs.Max(), 2);
            Assert.Equal(1f - swingX, xs.Min(), 2);
            Assert.Equal(2f + swingY, ys.Max(), 2);
            Assert.Equal(2f - swingY, ys.Min(), 2);
        }

        [Theory]
        [InlineData(IdleRotate.Axis.X, 0)]
        [InlineData(IdleRotate.Axis.Y, 1)]
        [InlineData(IdleRotate.Axis.Z, 2)]
        public void Rotate_SwingsAboutItsOwnAxisByTheAngle(IdleRotate.Axis axis, int axisIndex)
        {
            var go = new GameObject("Chime");
            go.SetActive(false);
            // Starting turned 90 degrees about y makes the object's own x and z differ from its
            // parent's, so the X and Z cases can tell the two apart.
            Quaternion start = Quaternion.Euler(0f, 90f, 0f);
            go.transform.localRotation = start;
            var rotate = go.AddComponent<IdleRotate>();
            SceneFile.Set(rotate, "axis", axis);
            SceneFile.Set(rotate, "frequency", 2f);
            go.SetActive(true);

            float max = 0f;
            for (int frame = 0; frame < 60 * 4; frame++)
            {
                PlayerLoop.Step();
                // The turn relative to the start, in the object's own frame.
                Vector3 ownAxis = new Vector3(axisIndex == 0 ? 1f : 0f, axisIndex == 1 ? 1f : 0f, axisIndex == 2 ? 1f : 0f);
                Quaternion relative = Quaternion.Inverse(start) * go.transform.localRotation;
                // A rotation leaves a vector in place only when it turns about that vector, so the
                // own axis must come back unchanged within 1e-3.
                Vector3 kept = relative * ownAxis;
                Assert.True(Vector3.Distance(kept, ownAxis) < 1e-3f, "turned off its own axis");
                max = Mathf.Max(max, Quaternion.Angle(start, go.transform.localRotation));
            }
            // Over 4 s the largest angle from the start is 5 degrees, to one decimal.
            Assert.Equal(5f, max, 1);
        }

        [Fact]
        public void ScaleBreath_SwellsTheWidthAboutTheStartScale()
        {
            var go = new GameObject("Sack");
            go.SetActive(false);
            go.transform.localScale = new Vector3(2f, 3f, 4f);
            go.AddComponent<IdleScaleBreath>();
            go.SetActive(true);

            var widths = new List<float>();
            for (int frame = 0; frame < 60 * 13; frame++)
            {
                PlayerLoop.Step();
                widths.Add(go.transform.localScale.x);
                // Only x breathes: width swings from 1.9 to 2.1 about the start 2, while y stays
                // 3.
                Assert.Equal(3f, go.transform.localScale.y);
            }
            Assert.Equal(2.1f, widths.Max(), 2);
            Assert.Equal(1.9f, widths.Min(), 2);
        }

        [Fact]
        public void SunflowerHead_SwaysSideToSideTiltingWithTheSwayAndBobsOnlyUpward()
        {
            var go = new GameObject("Sunflower Head");
            go.SetActive(false);
            go.transform.localPosition = new Vector3(0f, 1f, 0f);
            SceneFile.Set(go.AddComponent<SunflowerHeadIdlePunchy>(), "randomizePhase", false);
            go.SetActive(true);

            var xs = new List<float>();
            for (int frame = 0; frame < 60 * 5; frame++)
            {
                PlayerLoop.Step();
                Vector3 p = go.transform.localPosition;
                xs.Add(p.x);
                // The bob only lifts: y stays from 1 up to just over 1.025.
                Assert.InRange(p.y, 1f, 1.0251f);
                // Swaying right (x > 0) tilts the head clockwise about z: tilt = -sway / side amplitude * 9 degrees.
                float tilt = Mathf.DeltaAngle(0f, go.transform.localRotation.eulerAngles.z);
                // Example: x 0.08 gives -9 degrees and x -0.04 gives 4.5, compared to one decimal.
                Assert.Equal(-p.x / 0.08f * 9f, tilt, 1);
            }
            Assert.Equal(0.08f, xs.Max(), 2);
            Assert.Equal(-0.08f, xs.Min(), 2);
        }
    }
}
