using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class RitualManagerTests : WorldTest
    {
        /// <summary>A pedestal holding that many cards, laid by dropping them on it.</summary>
        private static SpellPedestal PedestalWithCards(int count)
        {
            var pedestal = Spawn<SpellPedestal>("Spell pedestal", ("firstSlotLocalPosition", new Vector3(0f, 0.5f, 0f)));
            var zone = pedestal.gameObject.AddComponent<BoxCollider>();
            zone.isTrigger = true;
            zone.center = new Vector3(0f, 0.5f, 0f);
            zone.size = new Vector3(2f, 1f, 2f);

            for (int i = 0; i < count; i++)
            {
                var go = new GameObject("Card " + i);
                go.transform.position = new Vector3(0.3f * i, 0.8f, 0f);
                go.AddComponent<BoxCollider>().size = new Vector3(0.1f, 0.02f, 0.15f);
                go.AddComponent<Rigidbody>();
                var card = go.AddComponent<CardItem>();
                card.cardData = ScriptableObject.CreateInstance<SpellCardData>();
            }

            PlayerLoop.Run(0.2f);
            return pedestal;
        }

        private static RitualManager StartRitual(bool combat, bool enemy, bool pedestal, int cards)
        {
            if (combat)
                Spawn<CombatManager>("Combat");

            return Spawn<RitualManager>("Ritual",
                ("pedestal", pedestal ? PedestalWithCards(cards) : null),
                ("enemyPrefab", enemy ? SceneFile.Prefab("Ritual enemy") : null));
        }

        [Theory]
        [InlineData(false, true, true, 2, "No CombatManager")]
        [InlineData(true, false, true, 2, "No enemy")]
        [InlineData(true, true, false, 0, "No spell pedestal")]
        public void Ritual_IsRefusedWithTheMissingPieceAsReason(bool combat, bool enemy, bool pedestal, int cards, string reasonStart)
        {
            var ritual = StartRitual(combat, enemy, pedestal, cards);

            Assert.False(ritual.CanStartRitual(out string reason));
            Assert.StartsWith(reasonStart, reason);

            Assert.False(ritual.TryPerformRitual());
            Assert.Contains(Logs, l => l.text == "[RitualManager] Ritual refused: " + reason);
            Assert.True(CombatManager.Instance == null || !CombatManager.Instance.IsInCombat());
        }

        [Fact]
        public void TryPerformRitual_StartsCombatWithThePedestalCards_AndNoSecondWhileItRuns()
        {
            var ritual = StartRitual(combat: true, enemy: true, pedestal: true, cards: 2);
            Assert.True(ritual.CanStartRitual(out string before));
            Assert.Equal("", before);

            Assert.True(ritual.TryPerformRitual());

            Assert.True(CombatManager.Instance.IsInCombat());
            Assert.Equal(2, CombatManager.Instance.GetPlayerHand().Count);
            Assert.False(ritual.CanStartRitual(out string during));
            Assert.Equal("Combat is already running.", during);
        }
    }
}
