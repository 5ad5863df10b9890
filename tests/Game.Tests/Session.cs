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

        /// <summary>The profile ConfigGame saved for this data path (under Documents, two folders up), or null.</summary>
        public string ProfileFile
        {
            get
            {
                string documents = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(DataPath)), "Documents");
                return Directory.Exists(documents) ? Directory.GetFiles(documents, "profile.txt", SearchOption.AllDirectories).FirstOrDefault() : null;
            }
        }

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

        /// <summary>The splash drawn last frame comes from this language's folder.</summary>
        public static bool SplashFrom(string language)
        {
            return GUI.Drawn.Any(d => d.kind == "texture" && d.text.EndsWith("/" + language + "/_Black/splash_1024x768.png"));
        }

        /// <summary>Clicks the centre of a rect drawn last frame.</summary>
        public void ClickCentre(Rect rect)
        {
            Run(string.Format(System.Globalization.CultureInfo.InvariantCulture, "click {0:0} {1:0}", rect.x + rect.width / 2, rect.y + rect.height / 2));
        }

        /// <summary>Clicks the centre of the enabled button drawn last frame with this text.</summary>
        public void Click(string text, int index = 0)
        {
            GUIDrawn button = GUI.Drawn.Where(d => d.kind == "button" && d.text == text && d.enabled).ElementAtOrDefault(index);
            Assert.True(button != null, "no button \"" + text + "\" on screen:\n" + Screen());
            ClickCentre(button.rect);
            Run("wait 1.2");
        }

        /// <summary>Clicks the centre of the nth button drawn with no text (options arrows: left 0-5, right 6-11).</summary>
        public void Arrow(int index)
        {
            GUIDrawn arrow = GUI.Drawn.Where(d => d.kind == "button" && d.text == "").ElementAt(index);
            ClickCentre(arrow.rect);
            Run("wait 0.2");
        }

        /// <summary>Starts the game and waits until the main menu has faded in.</summary>
        public static Session AtMenu(string dataPath = null, string screen = "1024x768")
        {
            string[] size = screen.Split('x');
            Session s = new Session(dataPath, int.Parse(size[0]), int.Parse(size[1]));
            s.Run("wait 12");
            Assert.Equal("Menu", Application.loadedLevelName);
            return s;
        }

        /// <summary>
        /// Drags a ring by the given world angle (degrees, counter-clockwise on screen) from its outermost
        /// unshared ball, along an arc around the ring's centre. The ring turns 0.01 radians a degree of
        /// mouse sweep, so the mouse sweeps about 1.75 times the angle.
        /// </summary>
        public void DragRing(int ring, float degrees, Action afterEachMove = null)
        {
            Circle circle = Find<GameplayManager>().GetCircles()[ring];
            Camera camera = Camera.main;
            Transform ball = null;
            foreach (Ball b in UnityEngine.Object.FindObjectsOfType(typeof(Ball)))
                if (b.transform.parent == circle.transform && !b.IsShared() && (ball == null || b.transform.position.sqrMagnitude > ball.position.sqrMagnitude))
                    ball = b.transform;
            Vector3 centre = camera.WorldToScreenPoint(circle.transform.position);
            Vector3 start = camera.WorldToScreenPoint(ball.position) - centre;
            float radius = start.magnitude, from = (float)Math.Atan2(start.y, start.x);
            float sweep = degrees / (0.01f * Mathf.Rad2Deg) * Mathf.Deg2Rad;
            int steps = (int)Math.Ceiling(Mathf.Abs(sweep) / 0.3f);
            Run(Mouse("down", centre, radius, from), Mouse("move", centre, radius, from));
            for (int i = 1; i <= steps; i++)
            {
                Run(Mouse("move", centre, radius, from + sweep * i / steps));
                if (afterEachMove != null) afterEachMove();
            }
            Run(Mouse("up", centre, radius, from + sweep), "wait 1.5");
        }

        static string Mouse(string command, Vector3 centre, float radius, float angle)
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} {1:0.###} {2:0.###}", command,
                centre.x + radius * Mathf.Cos(angle), UnityEngine.Screen.height - (centre.y + radius * Mathf.Sin(angle)));
        }

        /// <summary>The scramble the game made: ring, angle and sign of each move, as it applied them.</summary>
        public static (int ring, float angle)[] Scramble()
        {
            Array moves = (Array)Field(Find<GameplayManager>(), "m_SolutionMovements");
            var result = new (int, float)[moves.Length];
            for (int i = 0; i < moves.Length; i++)
            {
                object m = moves.GetValue(i);
                result[i] = ((int)Field(m, "eCirclePos"), (float)Field(m, "fAngleMove") * (float)Field(m, "fAngleSign"));
            }
            return result;
        }

        /// <summary>Undoes the scramble by dragging each ring back, last move first, a little past the slot.</summary>
        public void SolveByDragging(Action beforeLastMove = null)
        {
            var moves = Scramble();
            for (int i = moves.Length - 1; i >= 0; i--)
            {
                if (i == 0 && beforeLastMove != null) beforeLastMove();
                DragRing(moves[i].ring, moves[i].angle + 5f * Mathf.Sign(moves[i].angle));
            }
        }

        public static string State() { return Field(Find<GameplayManager>(), "m_eGameState").ToString(); }

        /// <summary>
        /// A relax game from the main menu, set up through the columns' DOWN buttons (drawn balls, ball
        /// look, moves, music, rings), once the scramble has played in.
        /// </summary>
        public static Session RelaxGame(int ringsDown = 0, int ballsDown = 0, int movesDown = 0)
        {
            Session s = AtMenu();
            s.Click("Relax mode");
            for (int i = 0; i < ringsDown; i++) s.Click("DOWN", 4);
            for (int i = 0; i < ballsDown; i++) s.Click("DOWN", 0);
            for (int i = 0; i < movesDown; i++) s.Click("DOWN", 2);
            s.Click("GO!");
            s.Run("wait 10");
            Assert.Equal("ESTATE_PLAYING", State());
            return s;
        }

        public void AssertNoExceptions()
        {
            Assert.DoesNotContain(Engine.Errors, e => e.Contains("Exception"));
        }
    }
}
