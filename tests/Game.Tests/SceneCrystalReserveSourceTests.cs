/*
 * Tests the static, id-keyed lending API of SceneCrystalReserveSource. The tests cover lending in
 * child order including hidden crystals, refusing blank or unknown ids, taking a lent crystal back
 * for reuse while destroying foreign ones, and reporting a blank id. StartReserve sets the id
 * before activating the bowl, so the reserve registers with it on activation.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class SceneCrystalReserveSourceTests : WorldTest
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own GUID-based id.
        /// Registrations left by one test therefore cannot answer another test's TryTake.
        /// </summary>
        private readonly string reserveId = "reserve-" + Guid.NewGuid().ToString("N");

        /// <summary>
        /// A reserve with the given crystals under it (the last one hidden), registered on Awake.
        /// </summary>
        private SceneCrystalReserveSource StartReserve(int count, string id)
        {
            // The bowl stays inactive until the source and its reserveId are set. Its Awake then
            // runs on SetActive(true) with the id already in place.
            var bowl = new GameObject("Crystal Reserve");
            bowl.SetActive(false);
            for (int i = 0; i < count; i++)
            {
                var crystal = new GameObject("Crystal " + i);
                crystal.transform.SetParent(bowl.transform, false);
                crystal.transform.localPosition = new Vector3(i, 0f, 0f);
                crystal.AddComponent<DiegeticCrystalUnit>();
                // Only the last crystal is hidden; for count 3 that is "Crystal 2".
                if (i == count - 1)
                    crystal.SetActive(false);
            }
            var source = bowl.AddComponent<SceneCrystalReserveSource>();
            SceneFile.Set(source, "reserveId", id);
            bowl.SetActive(true);
            return source;
        }

        [Fact]
        public void TryTake_LendsEachCrystalOnceInOrder_IncludingHiddenOnes_ThenNothing()
        {
            var source = StartReserve(3, reserveId);
            // Registers the children again after the automatic registration. The assertions show
            // that no crystal is lent twice.
            source.RegisterChildren();

            // Takes four times from a three-crystal reserve, so the fourth take must return null.
            var taken = Enumerable.Range(0, 4).Select(_ => SceneCrystalReserveSource.TryTake(reserveId)).ToList();

            Assert.Equal(new[] { "Crystal 0", "Crystal 1", "Crystal 2", null }, taken.Select(u => u?.name));
            // Each lent crystal comes out active and unparented, including the one that was
            // hidden.
            Assert.All(taken.Take(3), u => Assert.True(u.gameObject.activeSelf && u.transform.parent == null));
        }

        [Theory]
        [InlineData("")]
        [InlineData("unknown")]
        public void TryTake_FromABlankOrUnknownReserve_GivesNothing(string id)
        {
            StartReserve(2, reserveId);

            Assert.Null(SceneCrystalReserveSource.TryTake(id));
        }

        [Fact]
        public void ReturnedCrystalsGoHomeAndCanBeLentAgain_OthersAreDestroyed()
        {
            StartReserve(1, reserveId);
            var unit = SceneCrystalReserveSource.TryTake(reserveId);
            var stranger = new GameObject("Stranger").AddComponent<DiegeticCrystalUnit>();

            SceneCrystalReserveSource.ReturnToReserve(reserveId, unit);
            // The stranger was never a child of this reserve, so it is expected to be destroyed
            // rather than parented.
            SceneCrystalReserveSource.ReturnToReserve(reserveId, stranger);
            // One step passes before checking, so a destruction deferred to the end of the frame
            // has already happened.
            PlayerLoop.Step();

            Assert.Equal("Crystal Reserve", unit.transform.parent.name);
            Assert.Same(unit, SceneCrystalReserveSource.TryTake(reserveId));
            // Uses == because Unity's overloaded equality reports a destroyed object as null.
            Assert.True(stranger == null);
        }

        [Fact]
        public void ABlankReserveId_IsReportedAndRegistersNothing()
        {
            var source = StartReserve(1, "");

            Assert.Contains(Logs, l => l.type == LogType.Error && l.text.Contains("reserveId is empty"));
            // With a blank id the crystal stays under the bowl and is not marked available.
            Assert.True(source.GetComponentInChildren<DiegeticCrystalUnit>(true).transform.parent == source.transform);
            Assert.False(source.GetComponentInChildren<DiegeticCrystalUnit>(true).IsAvailableInReserve);
        }
    }
}
