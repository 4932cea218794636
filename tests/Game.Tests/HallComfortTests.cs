/*
 * Builds a HallComfortManager whose level visuals each enable one new prop. It checks level, bonus
 * and prop visibility after upgrading, setting and starting. The props and visuals lists are
 * shared by the builder, the prop check and the duplicate spawn.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class HallComfortTests : WorldTest
    {
        private readonly List<GameObject> props = new List<GameObject>();
        private readonly List<HallComfortLevelVisual> visuals = new List<HallComfortLevelVisual>();

        private HallComfortManager StartHall(int savedLevel, int visualCount = 3, float bonusPerLevel = 1f)
        {
            for (int i = 0; i < visualCount; i++)
            {
                var prop = new GameObject("Comfort prop " + i);
                props.Add(prop);
                // Visual i enables prop i, so level n should show props 0 to n-1.
                visuals.Add(new HallComfortLevelVisual { levelName = "Level " + (i + 1), objectsToEnable = { prop } });
            }

            return Spawn<HallComfortManager>("Hall comfort",
                ("levelVisuals", visuals), ("comfortLevel", savedLevel), ("bonusPerLevel", bonusPerLevel));
        }

        private void AssertPropsShownUpTo(int level)
        {
            // Example: level 2 with 3 props expects true, true, false.
            Assert.Equal(props.Select((p, i) => i < level), props.Select(p => p.activeSelf));
        }

        [Theory]
        [InlineData(3, 3, false, 3)]
        [InlineData(0, 50, true, 51)]
        public void TryUpgrade_StopsAtTheLastVisual_UnlimitedWithoutVisuals(int visualCount, int level, bool upgraded, int newLevel)
        {
            // Three visuals at level 3 refuse, log the max message and keep bonus 7.5; with no
            // visuals, 50 climbs to 51, bonus 127.5.
            var hall = StartHall(level, visualCount, bonusPerLevel: 2.5f);

            Assert.Equal(upgraded, hall.TryUpgradeComfortLevel());

            Assert.Equal(newLevel, hall.GetComfortLevel());
            Assert.Equal(newLevel * 2.5f, hall.GetHallComfortBonus());
            AssertPropsShownUpTo(newLevel);
            Assert.Equal(!upgraded, Logs.Any(l => l.text.Contains("Max comfort level reached")));
        }

        [Theory]
        [InlineData(0, -2, 0)]
        [InlineData(3, 2, 2)]
        [InlineData(4, 7, 4)]
        [InlineData(0, 7, 7)]
        public void SetComfortLevel_FloorsAtZeroAndCapsAtVisualCount(int visualCount, int requested, int expected)
        {
            // Cases: -2 floors to 0, 2 fits under 3, 7 caps at 4, and 7 stays 7 when there are no
            // visuals.
            var hall = StartHall(savedLevel: 1, visualCount);

            hall.SetComfortLevel(requested);

            Assert.Equal(expected, hall.GetComfortLevel());
            AssertPropsShownUpTo(expected);
        }

        [Fact]
        public void SceneStart_ShowsOnlyTheVisualsOfTheSavedLevel_AndADuplicateIsDestroyedWithoutTouchingThem()
        {
            var first = StartHall(savedLevel: 2);
            AssertPropsShownUpTo(2);

            // The copy, saved at level 0, must be destroyed after one frame (Unity's == null is
            // true for it) without hiding the level-2 props.
            var duplicate = Spawn<HallComfortManager>("Hall comfort copy", ("levelVisuals", visuals), ("comfortLevel", 0));
            PlayerLoop.Step();

            Assert.Same(first, HallComfortManager.Instance);
            Assert.True(duplicate == null);
            AssertPropsShownUpTo(2);
        }
    }
}
