/*
 * Tests the bar that shows a filled-of-max value as crystal units placed in the world. Crystals
 * come from a unit prefab, or first from a scene reserve found by a matching reserve id. SetState
 * lays out max crystals in rows and fills the first ones, either at once or by pulsing each
 * changed crystal in turn over later frames. HideAll sends reserve crystals back to their old
 * parent and position and destroys prefab crystals. Fill is read both from IsFilled and from
 * whether each unit's Visual/Filled child is active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class DiegeticCrystalBarTests : WorldTest
    {
        /// <summary>
        /// Each test instance gets a new id, so a bar matches only the reserve built by the same
        /// test.
        /// </summary>
        private readonly string reserveId = "hp-" + Guid.NewGuid().ToString("N");

        /// <summary>
        /// A crystal as its prefab holds it: a visual root child with filled and empty looks under
        /// it.
        /// </summary>
        private static DiegeticCrystalUnit BuildCrystal(GameObject root)
        {
            // The Visual, Filled and Empty hierarchy gives the same paths that AssertFilledUpTo
            // and the pulse check look up.
            var unit = root.AddComponent<DiegeticCrystalUnit>();
            var visual = new GameObject("Visual");
            visual.transform.SetParent(root.transform, false);
            var filled = new GameObject("Filled");
            filled.transform.SetParent(visual.transform, false);
            var empty = new GameObject("Empty");
            empty.transform.SetParent(visual.transform, false);
            SceneFile.Set(unit, "visualRoot", visual.transform);
            SceneFile.Set(unit, "filledVisual", filled);
            SceneFile.Set(unit, "emptyVisual", empty);
            return unit;
        }

        private static DiegeticCrystalBar StartBar(bool withPrefab = true, string reserve = "", bool keepEmptyVisible = true)
        {
            // The empty reserve id is the default, used by tests that build no reserve.
            var fields = new List<(string, object)> { ("sceneReserveId", reserve), ("keepEmptyVisible", keepEmptyVisible) };
            if (withPrefab)
                fields.Add(("unitPrefab", BuildCrystal(SceneFile.Prefab("Crystal"))));
            var bar = Spawn<DiegeticCrystalBar>("HP bar", fields.ToArray());
            // The row test's expected positions are measured from this height of 1.
            bar.transform.position = new Vector3(0f, 1f, 0f);
            return bar;
        }

        private List<DiegeticCrystalUnit> StartReserve(int count)
        {
            var reserve = new GameObject("Crystal reserve");
            // Kept inactive while crystals and the source component are added, so the source's
            // Awake and OnEnable, which Unity holds back on an inactive object, run only after
            // reserveId is set.
            reserve.SetActive(false);
            var units = new List<DiegeticCrystalUnit>();
            for (int i = 0; i < count; i++)
            {
                var crystal = new GameObject("Reserve crystal " + i);
                crystal.transform.SetParent(reserve.transform, false);
                // Gives each reserve crystal its own home position, which is checked after the bar
                // hides.
                crystal.transform.localPosition = new Vector3(i, -5f, 0f);
                units.Add(BuildCrystal(crystal));
            }
            SceneFile.Set(reserve.AddComponent<SceneCrystalReserveSource>(), "reserveId", reserveId);
            reserve.SetActive(true);
            return units;
        }

        private static DiegeticCrystalUnit[] Units() => UnityEngine.Object.FindObjectsByType<DiegeticCrystalUnit>(FindObjectsSortMode.None);

        private static void AssertFilledUpTo(IList<DiegeticCrystalUnit> units, int filled)
        {
            // Units before the given index must be filled and the rest empty, so filled 2 of 4
            // expects true, true, false, false.
            Assert.Equal(units.Select((u, i) => i < filled), units.Select(u => u.IsFilled));
            Assert.All(units, u => Assert.Equal(u.IsFilled, u.transform.Find("Visual/Filled").gameObject.activeSelf));
        }

        [Theory]
        [InlineData(2, 4, true, 4, 2)]
        [InlineData(-1, 3, true, 3, 0)]
        [InlineData(2, 5, false, 2, 2)]
        public void InstantState_ShowsMaxCrystalsWithTheFirstOnesFilled(int filled, int max, bool keepEmptyVisible, int shown, int shownFilled)
        {
            // Row cases: 2 of 4 shows four crystals with two filled, a fill of -1 shows none
            // filled, and with keepEmptyVisible off 2 of 5 shows only the two filled crystals.
            var bar = StartBar(keepEmptyVisible: keepEmptyVisible);

            bar.SetState(filled, max, instant: true);

            var units = Units();
            Assert.Equal(shown, units.Length);
            AssertFilledUpTo(units, shownFilled);
        }

        [Fact]
        public void Crystals_SitInCentredCurvedRowsThatWrapAtMaxPerRow()
        {
            var bar = StartBar();

            bar.SetState(0, 14, instant: true);
            // Half a second of frames runs before any position is read.
            PlayerLoop.Run(0.5f);

            var units = Units();
            // Row 0 has 12 crystals 0.35 apart; row 1 (2 crystals) sits 0.35 lower and 0.02 deeper.
            AssertNear(new Vector3(-1.925f, 0.98f, -0.1f), units[0].transform.position);
            AssertNear(new Vector3(1.925f, 0.98f, 0.08f), units[11].transform.position);
            AssertNear(new Vector3(-0.175f, 0.63f, -0.005f), units[12].transform.position);
        }

        private static void AssertNear(Vector3 expected, Vector3 actual)
        {
            // Compares each axis to three decimal places.
            Assert.Equal(expected.x, actual.x, 3);
            Assert.Equal(expected.y, actual.y, 3);
            Assert.Equal(expected.z, actual.z, 3);
        }

        [Theory]
        [InlineData(1, 5, 4, new[] { 1, 2, 3 })]
        [InlineData(5, 5, 2, new[] { 4, 3, 2 })]
        [InlineData(5, 3, 4, new[] { 3 })]
        public void AnimatedChange_PulsesEachChangedCrystalInTurn(int from, int fromMax, int to, int[] pulseOrder)
        {
            var bar = StartBar();
            // Row cases: 1 to 4 of 5 pulses slots 1, 2, 3 going up, and 5 to 2 pulses 4, 3, 2
            // going down. From 5 of 3 three crystals are filled, so 4 of 5 changes only slot 3.
            bar.SetState(from, fromMax, instant: true);

            bar.SetState(to, 5, instant: false);
            var units = Units();
            var firstPulseFrame = new int?[units.Length];
            // Each of 30 frames records the first frame in which a crystal's Visual scale passes
            // 1.01, and the pulsed crystals are then ordered by that frame.
            for (int frame = 0; frame < 30; frame++)
            {
                PlayerLoop.Step();
                for (int i = 0; i < units.Length; i++)
                    if (firstPulseFrame[i] == null && units[i].transform.Find("Visual").localScale.x > 1.01f)
                        firstPulseFrame[i] = frame;
            }

            Assert.Equal(pulseOrder, Enumerable.Range(0, units.Length).Where(i => firstPulseFrame[i] != null).OrderBy(i => firstPulseFrame[i]));
            AssertFilledUpTo(units, to);
        }

        [Fact]
        public void QuickSecondChange_EndsWithTheLatestFill()
        {
            var bar = StartBar();
            bar.SetState(2, 5, instant: true);

            bar.SetState(5, 5, instant: false);
            // The second change comes before the first has finished, and only the latest fill of 3
            // must remain.
            bar.SetState(3, 5, instant: false);
            PlayerLoop.Run(0.5f);

            AssertFilledUpTo(Units(), 3);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Shrinking_RemovesTheHighestSlots(bool instant)
        {
            var bar = StartBar();
            bar.SetState(3, 5, instant: true);
            var before = Units();

            bar.SetState(3, 3, instant);
            PlayerLoop.Run(1f);

            // The first three crystals must be the same objects as before, so shrinking keeps the
            // lower slots and removes slots 3 and 4.
            Assert.Equal(before.Take(3), Units());
            AssertFilledUpTo(Units(), 3);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ReserveCrystalsAreUsedFirst_AndGoHomeEmptyOnHide_WhilePrefabCrystalsAreDestroyed(bool instant)
        {
            var reserve = StartReserve(2);
            // Records each reserve crystal's parent and world position before use, for comparison
            // after hiding.
            var home = reserve.Select(u => (u.transform.parent, u.transform.position)).ToList();
            var bar = StartBar(reserve: reserveId);
            SceneFile.Set(bar, "retreatPoint", new GameObject("Retreat").transform);

            // A max of 3 from a two-crystal reserve uses both reserve crystals, unparents them,
            // and takes one crystal from the prefab.
            bar.SetState(3, 3, instant: true);
            Assert.Equal(3, Units().Length);
            Assert.All(reserve, u => Assert.Null(u.transform.parent));

            bar.HideAll(instant);
            PlayerLoop.Run(1f);

            // Only the reserve crystals remain after hiding, so the prefab crystal has been
            // destroyed.
            Assert.Equal(reserve, Units());
            Assert.Equal(home, reserve.Select(u => (u.transform.parent, u.transform.position)));
            Assert.All(reserve, u => Assert.True(u.IsAvailableInReserve && !u.IsFilled));
        }

        [Fact]
        public void ExhaustedReserveWithoutPrefab_LogsAnErrorAndShowsFewerCrystals()
        {
            StartReserve(1);
            var bar = StartBar(withPrefab: false, reserve: reserveId);

            // With one reserve crystal and no prefab, asking for 3 shows a single crystal and logs
            // an error.
            bar.SetState(1, 3, instant: true);

            Assert.Single(Units());
            Assert.Contains(Logs, l => l.type == LogType.Error && l.text.Contains("unitPrefab is missing"));
        }
    }
}
