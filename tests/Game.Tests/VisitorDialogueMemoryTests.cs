/*
 * Tests that a first encounter marked for a visitor id is kept in PlayerPrefs across restarts and
 * cleared by ResetAll. Each test starts from ResetAll, and Restart clears only the in-memory set,
 * as a new run of the game would.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class VisitorDialogueMemoryTests : WorldTest
    {
        public VisitorDialogueMemoryTests()
        {
            VisitorDialogueMemory.ResetAll();
        }

        /// <summary>
        /// A new run of the game: what the session remembered in memory is gone, PlayerPrefs stay.
        /// </summary>
        private static void Restart()
        {
            // The private static set is reached by reflection; clearing it leaves PlayerPrefs
            // untouched.
            var seen = (HashSet<string>)typeof(VisitorDialogueMemory).GetField("seenVisitorIds", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            seen.Clear();
        }

        [Fact]
        public void GreetedVisitors_AreRememberedAcrossRestarts_AndForgottenOnReset()
        {
            Assert.False(VisitorDialogueMemory.HasSeenFirstEncounter("wanderer"));

            VisitorDialogueMemory.MarkFirstEncounterSeen("wanderer");
            Assert.Equal(1, PlayerPrefs.GetInt("VisitorFirstEncounter_wanderer", 0));

            Restart();
            // After the restart the id is found again through its PlayerPrefs key, which holds 1.
            Assert.True(VisitorDialogueMemory.HasSeenFirstEncounter("wanderer"));
            Assert.False(VisitorDialogueMemory.HasSeenFirstEncounter("widow"));

            VisitorDialogueMemory.ResetAll();
            Assert.False(VisitorDialogueMemory.HasSeenFirstEncounter("wanderer"));
            // The restart leaves only PlayerPrefs to remember the id, so this shows ResetAll
            // cleared the key as well.
            Restart();
            Assert.False(VisitorDialogueMemory.HasSeenFirstEncounter("wanderer"));
            Assert.Equal(0, PlayerPrefs.GetInt("VisitorFirstEncounter_wanderer", 0));
        }

        [Fact]
        public void AWhitespaceId_IsNeverRemembered()
        {
            const string id = "   ";
            VisitorDialogueMemory.MarkFirstEncounterSeen(id);

            // A blank id is neither remembered nor written under its key.
            Assert.False(VisitorDialogueMemory.HasSeenFirstEncounter(id));
            Assert.Equal(0, PlayerPrefs.GetInt("VisitorFirstEncounter_" + id, 0));
        }
    }
}
