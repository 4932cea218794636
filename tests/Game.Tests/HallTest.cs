using System.Linq;
using UnityEngine;

namespace Game.Tests
{
    /// <summary>
    /// The hall built by the start, driven with the Player's commands.
    /// </summary>
    public abstract class HallTest : WorldTest
    {
        protected HallTest()
        {
            UnityPlayer.Boot();
        }

        /// <summary>
        /// Runs the commands in order and returns what the last one printed.
        /// </summary>
        protected static string Play(params string[] commands)
        {
            string output = "";
            foreach (string command in commands)
                output = UnityPlayer.Execute(command);
            return output;
        }

        protected static GameObject Find(string name) => GameObject.Find(name);

        protected static T The<T>() where T : Object => Object.FindFirstObjectByType<T>();

        protected bool Logged(string text) => Logs.Any(l => l.text.Contains(text));
    }
}
