// Test helper: one game run through the player's command interpreter, with its own profile folder.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using GamePlayer;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    public sealed class Session
    {
        public readonly Player Player;
        public readonly StringWriter Output = new StringWriter();
        public readonly string DataPath;

        public Session(string dataPath = null, int width = 1024, int height = 768)
        {
            Engine.LogEnabled = false;
            DataPath = dataPath ?? NewDataPath();
            Player = new Player(width, height, DataPath, Output);
        }

        public static string NewDataPath()
        {
            return Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"), "app", "Data");
        }

        /// <summary>Where ConfigGame keeps the profile for this data path.</summary>
        public string ProfileFile { get { return Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(DataPath)), "Documents", "ChallenBall", "profile.txt"); } }

        public void Run(params string[] commands)
        {
            foreach (string c in commands) Player.Execute(c);
        }

        public string Screen() { return Player.Screen(); }

        public static T Find<T>() where T : UnityEngine.Object { return UnityEngine.Object.FindObjectOfType(typeof(T)) as T; }

        public static object Field(object target, string name)
        {
            return target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
        }

        public static GUIDrawn Drawn(string kind, string text)
        {
            return GUI.Drawn.LastOrDefault(d => d.kind == kind && d.text == text);
        }

        /// <summary>Clicks the centre of the enabled button drawn last frame with this text.</summary>
        public void Click(string text, int index = 0)
        {
            GUIDrawn button = GUI.Drawn.Where(d => d.kind == "button" && d.text == text && d.enabled).ElementAtOrDefault(index);
            Assert.True(button != null, "no button \"" + text + "\" on screen:\n" + Screen());
            Run(string.Format(System.Globalization.CultureInfo.InvariantCulture, "click {0:0} {1:0}", button.rect.center.x, button.rect.center.y), "wait 1.2");
        }

        /// <summary>Starts the game and waits until the main menu has faded in.</summary>
        public static Session AtMenu(string dataPath = null)
        {
            Session s = new Session(dataPath);
            s.Run("wait 12");
            Assert.Equal("Menu", Application.loadedLevelName);
            return s;
        }

        public void AssertNoExceptions()
        {
            Assert.DoesNotContain(Engine.Errors, e => e.Contains("Exception"));
        }
    }
}
