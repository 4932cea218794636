using System.Collections.Generic;
using System.IO;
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

        /// <summary>A new run of the game: what the session remembered in memory is gone, the PlayerPrefs file stays.</summary>
        private static void Restart()
        {
            var seen = (HashSet<string>)typeof(VisitorDialogueMemory).GetField("seenVisitorIds", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            seen.Clear();
        }

        private static string PrefsFile() => File.ReadAllText(Path.Combine(System.Environment.GetEnvironmentVariable("UNITY_PREFS_DIR"), "PlayerPrefs.txt"));

        [Fact]
        public void GreetedVisitors_AreRememberedAcrossRestarts_AndForgottenOnReset()
        {
            Assert.False(VisitorDialogueMemory.HasSeenFirstEncounter("wanderer"));

            VisitorDialogueMemory.MarkFirstEncounterSeen("wanderer");
            Assert.Contains("VisitorFirstEncounter_wanderer", PrefsFile());

            Restart();
            Assert.True(VisitorDialogueMemory.HasSeenFirstEncounter("wanderer"));
            Assert.False(VisitorDialogueMemory.HasSeenFirstEncounter("widow"));

            VisitorDialogueMemory.ResetAll();
            Assert.False(VisitorDialogueMemory.HasSeenFirstEncounter("wanderer"));
            Restart();
            Assert.False(VisitorDialogueMemory.HasSeenFirstEncounter("wanderer"));
            Assert.DoesNotContain("VisitorFirstEncounter_wanderer", PrefsFile());
        }

        [Fact]
        public void AWhitespaceId_IsNeverRemembered()
        {
            const string id = "   ";
            VisitorDialogueMemory.MarkFirstEncounterSeen(id);

            Assert.False(VisitorDialogueMemory.HasSeenFirstEncounter(id));
            Assert.False(PlayerPrefs.HasKey("VisitorFirstEncounter_" + id));
        }
    }
}
