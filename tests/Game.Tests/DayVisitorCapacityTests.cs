/*
 * Tests the visitor capacity manager. Each purchased upgrade adds one regular visitor a day, up to
 * a maximum number of levels, and the count stays between the base and the base plus that maximum.
 * A second instance is removed along with its whole game object.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class DayVisitorCapacityTests : WorldTest
    {
        private static DayVisitorCapacityManager StartCapacity(int baseVisitors, int maxLevels, int purchased) =>
            Spawn<DayVisitorCapacityManager>("Visitor capacity",
                ("baseRegularVisitorsPerDay", baseVisitors), ("maxUpgradeLevels", maxLevels), ("purchasedUpgradeLevels", purchased));

        [Fact]
        public void TryBuyUpgrade_AddsOneVisitorPerLevelUntilTheMax()
        {
            var capacity = StartCapacity(baseVisitors: 3, maxLevels: 2, purchased: 0);

            // With a maximum of 2, the third purchase is refused and logs, giving 3 + 2 = 5
            // visitors and next level 3.
            Assert.True(capacity.TryBuyUpgrade());
            Assert.True(capacity.TryBuyUpgrade());
            Assert.False(capacity.TryBuyUpgrade());

            Assert.Equal(5, capacity.CurrentRegularVisitorsPerDay);
            Assert.Equal(3, capacity.GetNextLevelNumber());
            Assert.Contains(Logs, l => l.text.Contains("Max visitor capacity upgrade reached"));
        }

        [Theory]
        [InlineData(9, 10)]
        [InlineData(-2, 3)]
        public void VisitorsPerDay_StayBetweenBaseAndBasePlusMax(int purchased, int expected)
        {
            // 9 purchased levels with a maximum of 7 give 3 + 7 = 10, and -2 gives the base of 3.
            var capacity = StartCapacity(baseVisitors: 3, maxLevels: 7, purchased);

            Assert.Equal(expected, capacity.CurrentRegularVisitorsPerDay);
        }

        [Fact]
        public void Duplicate_DestroysItsWholeObject()
        {
            var first = StartCapacity(3, 7, 0);

            var duplicate = StartCapacity(5, 7, 0);
            // The added Light shows that the whole object goes, not only the component, once one
            // loop step has run and Unity's null check sees it destroyed.
            var other = duplicate.gameObject.AddComponent<Light>();
            PlayerLoop.Step();

            Assert.Same(first, DayVisitorCapacityManager.Instance);
            Assert.True(other == null);
        }
    }
}
