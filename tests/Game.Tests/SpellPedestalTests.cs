/*
 * Tests that raising a spell pedestal's active slot count lets it take cards already dropped on
 * it. StartPedestal builds the pedestal with a trigger zone, DropCards releases cards into that
 * zone and lets physics run, and LaidCount counts the cards the test treats as laid in a slot.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class SpellPedestalTests : WorldTest
    {
        private readonly List<CardItem> cards = new List<CardItem>();

        private static SpellPedestal StartPedestal(int activeSlots)
        {
            var pedestal = Spawn<SpellPedestal>("Spell pedestal",
                ("maxSlots", activeSlots),
                ("firstSlotLocalPosition", new Vector3(-0.6f, 0.5f, 0f)),
                ("slotLocalSpacing", new Vector3(0.2f, 0f, 0f)));
            // The trigger box spans x and z from -1 to 1 and y from 0 to 1 around the pedestal, so
            // every card DropCards places starts inside it.
            var zone = pedestal.gameObject.AddComponent<BoxCollider>();
            zone.isTrigger = true;
            zone.center = new Vector3(0f, 0.5f, 0f);
            zone.size = new Vector3(2f, 1f, 2f);
            return pedestal;
        }

        /// <summary>
        /// Drops that many cards just above the pedestal, as the player lets go of them there.
        /// </summary>
        private void DropCards(int count)
        {
            for (int i = 0; i < count; i++)
            {
                var go = new GameObject("Card " + i);
                // Cards sit 0.3 apart from x = -0.6, so the fourth card is at x = 0.3; all start
                // at y = 0.8, inside the zone.
                go.transform.position = new Vector3(-0.6f + 0.3f * i, 0.8f, 0.5f);
                go.AddComponent<BoxCollider>().size = new Vector3(0.1f, 0.02f, 0.15f);
                go.AddComponent<Rigidbody>();
                go.AddComponent<DraggableObject>();
                var card = go.AddComponent<CardItem>();
                card.cardData = ScriptableObject.CreateInstance<SpellCardData>();
                card.cardData.displayName = "Spell " + i;
                cards.Add(card);
            }

            PlayerLoop.Run(0.2f);
        }

        /// <summary>
        /// A card counts as laid while it still exists and its Rigidbody has gravity turned off.
        /// </summary>
        private int LaidCount => cards.Count(c => c != null && !c.GetComponent<Rigidbody>().useGravity);

        [Fact]
        public void SetActiveSlotsCount_TakesWaitingCardsUpToIt()
        {
            var pedestal = StartPedestal(activeSlots: 3);
            // Four cards against three slots leaves one card for the raised count to take.
            DropCards(4);

            pedestal.SetActiveSlotsCount(4);
            PlayerLoop.Run(0.2f);

            Assert.Equal(4, pedestal.maxSlots);
            Assert.Equal(4, pedestal.GetPreparedCards().Count);
            Assert.Equal(4, LaidCount);
        }
    }
}
