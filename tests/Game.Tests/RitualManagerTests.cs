/*
 * Checks that a ritual started from a pedestal holding two spell cards opens combat with exactly
 * those two cards in the player's hand. It also checks that a second ritual is refused, with a
 * reason, while combat runs. The helper builds the pedestal with a trigger zone and lets cards
 * fall onto it through physics before the ritual manager is spawned.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class RitualManagerTests : WorldTest
    {
        /// <summary>
        /// A pedestal holding that many cards, laid by dropping them on it.
        /// </summary>
        private static SpellPedestal PedestalWithCards(int count)
        {
            var pedestal = Spawn<SpellPedestal>("Spell pedestal", ("firstSlotLocalPosition", new Vector3(0f, 0.5f, 0f)));
            // The trigger box spans 2 by 2 in plan and 0 to 1 above the pedestal, so cards spawned
            // at height 0.8 start inside it.
            var zone = pedestal.gameObject.AddComponent<BoxCollider>();
            zone.isTrigger = true;
            zone.center = new Vector3(0f, 0.5f, 0f);
            zone.size = new Vector3(2f, 1f, 2f);

            for (int i = 0; i < count; i++)
            {
                var go = new GameObject("Card " + i);
                // Cards are spaced 0.3 apart along x. With a half-width of 1, up to four cards (x
                // ≤ 0.9) start within the box.
                go.transform.position = new Vector3(0.3f * i, 0.8f, 0f);
                go.AddComponent<BoxCollider>().size = new Vector3(0.1f, 0.02f, 0.15f);
                go.AddComponent<Rigidbody>();
                var card = go.AddComponent<CardItem>();
                card.cardData = ScriptableObject.CreateInstance<SpellCardData>();
            }

            // Running 0.2 lets the rigidbodies fall and the pedestal take the cards before the
            // pedestal is returned.
            PlayerLoop.Run(0.2f);
            return pedestal;
        }

        [Fact]
        public void TryPerformRitual_StartsCombatWithThePedestalCards_AndNoSecondWhileItRuns()
        {
            Spawn<CombatManager>("Combat");
            var ritual = Spawn<RitualManager>("Ritual", ("pedestal", PedestalWithCards(2)), ("enemyPrefab", SceneFile.Prefab("Ritual enemy")));
            Assert.True(ritual.CanStartRitual(out string before));
            // When a ritual is allowed, the reason it reports is an empty string.
            Assert.Equal("", before);

            Assert.True(ritual.TryPerformRitual());

            Assert.True(CombatManager.Instance.IsInCombat());
            Assert.Equal(2, CombatManager.Instance.GetPlayerHand().Count);
            Assert.False(ritual.CanStartRitual(out string during));
            Assert.Equal("Combat is already running.", during);
        }
    }
}
