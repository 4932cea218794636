/*
 * Drives the hall scene from its start, stepping the player loop or running Play scripts, and
 * checks four side features. Shelf decorations animate on their own, a dropped skull plays its
 * impact clip, a dropdown sample writes its result text, and a crystal reserve lends crystals to a
 * combat bar and takes them back. Each test reads scene state only after the steps or waits it
 * allows, so a step count or a wait length sets the window in which the behaviour must appear.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The rest of the hall, driven from the start: idle decorations, the skull's knock, the
    /// dropdown sample, the crystal reserve.
    /// </summary>
    public class RestJobsTests : HallTest
    {
        /// <summary>
        /// The name is resolved as a path under "Back Shelf", so "Owl Statue/Closed Eyes" reaches a
        /// grandchild. It is looked up again on each call rather than cached.
        /// </summary>
        private static Transform Shelf(string name) => Find("Back Shelf").transform.Find(name);

        [Fact]
        public void IdleDecorationsMoveBlinkAndCycleOverTime()
        {
            string[] movers = { "Hanging Charm", "Hanging Bell", "Lantern", "Pendulum", "Sunflower Head" };
            var startPos = movers.ToDictionary(n => n, n => Shelf(n).localPosition);
            Quaternion chimeStart = Shelf("Wind Chime").localRotation;
            Quaternion sunflowerStart = Shelf("Sunflower Head").localRotation;
            Vector3 sackStart = Shelf("Breathing Sack").localScale;
            GameObject eyes = Shelf("Owl Statue/Closed Eyes").gameObject;
            GameObject flame = Shelf("Candle/Flame").gameObject;
            GameObject[] wings = Enumerable.Range(0, 3).Select(i => Shelf("Moth/Wings " + i).gameObject).ToArray();
            Assert.False(eyes.activeSelf);
            Assert.True(flame.activeSelf);

            // Each flag is OR-ed across frames, so a single frame showing the change is enough.
            // maxOffset keeps, per mover, the largest absolute displacement on each axis.
            bool blinked = false, flickered = false, rotated = false, breathed = false, tilted = false;
            var frames = new HashSet<int>();
            var maxOffset = movers.ToDictionary(n => n, n => Vector3.zero);
            // 720 steps give every periodic effect room to show at least once.
            for (int frame = 0; frame < 12 * 60; frame++)
            {
                PlayerLoop.Step();
                blinked |= eyes.activeSelf;
                flickered |= !flame.activeSelf;
                rotated |= Quaternion.Angle(chimeStart, Shelf("Wind Chime").localRotation) > 1f;
                tilted |= Quaternion.Angle(sunflowerStart, Shelf("Sunflower Head").localRotation) > 1f;
                breathed |= Mathf.Abs(Shelf("Breathing Sack").localScale.x - sackStart.x) > 0.02f;
                // Exactly one wing object must be active on every step. Collecting its index
                // across steps then proves that frames 0, 1 and 2 all appear.
                Assert.Single(wings, w => w.activeSelf);
                frames.Add(System.Array.FindIndex(wings, w => w.activeSelf));
                foreach (string n in movers)
                {
                    Vector3 d = Shelf(n).localPosition - startPos[n];
                    Vector3 m = maxOffset[n];
                    // Worked example: offsets of (0, -0.07, 0) and then (0, 0.03, 0) leave (0,
                    // 0.07, 0). A bob must end with y above 0.05 and x still exactly 0.
                    maxOffset[n] = new Vector3(Mathf.Max(m.x, Mathf.Abs(d.x)), Mathf.Max(m.y, Mathf.Abs(d.y)), Mathf.Max(m.z, Mathf.Abs(d.z)));
                }
            }

            Assert.True(blinked, "the owl never closed its eyes");
            Assert.True(flickered, "the candle flame never went out");
            Assert.True(rotated && tilted && breathed);
            Assert.Equal(new[] { 0, 1, 2 }, frames.OrderBy(i => i));
            // Bobs go up and down, side moves go left and right, the sunflower sways and bobs.
            Assert.True(maxOffset["Hanging Charm"].y > 0.05f && maxOffset["Hanging Charm"].x == 0f);
            Assert.True(maxOffset["Hanging Bell"].y > 0.05f && maxOffset["Hanging Bell"].x == 0f);
            // The exact zero checks mean a side mover may not drift at all on its other axis, not
            // even slightly.
            Assert.True(maxOffset["Lantern"].x > 0.03f && maxOffset["Lantern"].y == 0f);
            Assert.True(maxOffset["Pendulum"].x > 0.05f && maxOffset["Pendulum"].y == 0f);
            Assert.True(maxOffset["Sunflower Head"].x > 0.04f && maxOffset["Sunflower Head"].y > 0.01f);
        }

        [Fact]
        public void DroppedSkullKnocksOnTheFloor()
        {
            // Looks one way, presses to grab, turns back and releases after half a second, which
            // drops the held object.
            Play("look 900 0", "mousedown", "look -900 0", "wait 0.5", "mouseup");
            bool knocked = false;
            // Stops at the first of up to 90 steps on which any playing AudioSource has a clip
            // named "Skull Impact".
            for (int frame = 0; frame < 90 && !knocked; frame++)
            {
                PlayerLoop.Step();
                knocked = Object.FindObjectsByType<AudioSource>(FindObjectsSortMode.None).Any(s => s.isPlaying && s.clip.name == "Skull Impact");
            }
            Assert.True(knocked);
        }

        [Fact]
        public void DropdownSampleWritesBothValuesOrAsksForASelection()
        {
            // With no selection made, the result text must be the error prompt.
            Assert.Contains("text Dropdown Sample Result: Error: Please make a selection", Play("ui Show Selection", "screen"));

            string chosen = Play("dropdown Dropdown Without Placeholder Green", "dropdown Dropdown With Placeholder Blue", "ui Show Selection", "screen");
            // After Green and Blue are picked in the two dropdowns, the result line must match
            // this text exactly, showing both values.
            Assert.Contains("text Dropdown Sample Result: Selected values: / 1 - 2", chosen);
        }

        [Fact]
        public void CrystalReserveLendsItsCrystalsToACombatBarAndTakesThemBack()
        {
            Transform bowl = Find("Crystal Reserve").transform;
            // Records each bowl child's world position before anything is lent, keyed by
            // transform, in the bowl's child order.
            var home = Enumerable.Range(0, bowl.childCount).Select(i => bowl.GetChild(i)).ToDictionary(t => t, t => t.position);
            // Sets the bar's sceneReserveId field to "player_hp"; the test expects the bowl to be
            // the reserve that answers to it.
            var bar = Spawn<DiegeticCrystalBar>("HP Bar", ("sceneReserveId", "player_hp"));
            bar.transform.position = new Vector3(0f, 1.5f, 2f);

            // Asks for five crystals, three of them filled, which the assertions below check.
            bar.SetState(3, 5, instant: false);
            Play("wait 1");

            // A crystal counts as lent when it has no parent, meaning it has left the bowl.
            var lent = home.Keys.Where(t => t.parent == null).ToList();
            // The five lent crystals must be the bowl's first five children, in the same order.
            Assert.Equal(home.Keys.Take(5), lent);
            Assert.All(lent, t => Assert.True(Vector3.Distance(t.position, bar.transform.position) < 1f));
            Assert.Equal(3, lent.Count(t => t.GetComponent<DiegeticCrystalUnit>().IsFilled));

            bar.HideAll(instant: false);
            Play("wait 1.5");

            // After HideAll and 1.5 seconds, each crystal must be back under the bowl at exactly
            // the position recorded for it.
            Assert.All(home, p => Assert.Equal((bowl, p.Value), (p.Key.parent, p.Key.position)));
        }
    }
}
