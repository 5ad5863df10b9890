// The command interpreter of the host: wait, click, down, move, up, key, type, pause, resume, screen,
// quit. Usable in the same process, so the tests run the game as the player does.
using System;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

namespace GamePlayer
{
    /// <summary>
    /// Turns each text command into Input and Engine calls; the mouse and key commands set the
    /// input first and then advance one frame (click two), so the game reads that input during the
    /// frame.
    /// </summary>
    public class Player
    {
        readonly TextWriter m_Output;
        /// <summary>
        /// While set, Frame returns at once, so wait, click and the other input commands advance
        /// nothing until resume clears it.
        /// </summary>
        bool m_Paused;

        /// <summary>
        /// Set once by Quit; from then on Execute ignores every line and the loop in Program stops
        /// reading.
        /// </summary>
        public bool Finished { get; private set; }

        public Player(int width, int height, string dataPath, TextWriter output)
        {
            m_Output = output;
            Engine.Reset();
            Engine.SetScreen(width, height);
            Application.dataPath = dataPath;
            // Scenes.Register has to run before LoadLevel(0): it registers the scenes in build
            // order, Launcher first.
            Scenes.Register();
            Engine.LoadLevel(0);
        }

        public void Execute(string line)
        {
            // Only spaces separate words and runs of them count as one, so "wait   2" works; a
            // blank or all-space line gives no words and is ignored.
            string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || Finished) return;
            switch (words[0])
            {
                case "wait":
                    // Seconds become frames at 30 per second, rounded: "wait 0.5" runs 15 frames,
                    // "wait 0.01" runs none. A missing or unreadable number throws out of Execute,
                    // since Number catches nothing.
                    int frames = (int)Math.Round(Number(words, 1) * 30);
                    // The loop also ends as soon as a frame makes the game quit.
                    for (int i = 0; i < frames && !Finished; i++) Frame();
                    break;
                case "click":
                    // Press and release land in separate frames, so the game sees the button go
                    // down in one frame and come up in the next.
                    Mouse(words);
                    Input.PressMouse();
                    Frame();
                    Input.ReleaseMouse();
                    Frame();
                    break;
                // down, move and up let a drag be scripted step by step, each step running one
                // frame at the new mouse position.
                case "down":
                    Mouse(words);
                    Input.PressMouse();
                    Frame();
                    break;
                case "move":
                    Mouse(words);
                    Frame();
                    break;
                case "up":
                    Mouse(words);
                    Input.ReleaseMouse();
                    Frame();
                    break;
                case "key":
                    KeyCode key;
                    // Parsing ignores case, so "key escape" finds KeyCode.Escape; an unknown name
                    // gets a reply and runs no frame.
                    if (words.Length < 2 || !Enum.TryParse(words[1], true, out key))
                    {
                        m_Output.WriteLine("unknown key");
                        break;
                    }
                    Input.PressKey(key);
                    Frame();
                    break;
                case "type":
                    // The text comes from the raw line so inner spaces survive: "  type hello
                    // world" gives "hello world", and a bare "type" gives an empty string.
                    string typed = line.TrimStart();
                    Input.TypeText(typed.Length > 5 ? typed.Substring(5) : string.Empty);
                    Frame();
                    break;
                case "pause":
                    // pause and resume run no frame themselves; they tell the game through
                    // OnApplicationPause and switch whether Frame advances.
                    Engine.Broadcast("OnApplicationPause", true);
                    m_Paused = true;
                    break;
                case "resume":
                    m_Paused = false;
                    Engine.Broadcast("OnApplicationPause", false);
                    break;
                case "screen":
                    m_Output.Write(Screen());
                    break;
                case "quit":
                    Quit();
                    break;
                default:
                    m_Output.WriteLine("unknown command: " + words[0]);
                    break;
            }
            // Flushing after every command lets a program reading the output see each reply before
            // it sends the next line.
            m_Output.Flush();
        }

        static float Number(string[] words, int index)
        {
            return float.Parse(words[index], CultureInfo.InvariantCulture);
        }

        static void Mouse(string[] words)
        {
            // Commands count y down from the top of the screen, and the mouse position counts it
            // up from the bottom: at height 768, "click 100 10" puts the mouse at 100,758.
            Input.SetMousePosition(Number(words, 1), UnityEngine.Screen.height - Number(words, 2));
        }

        /// <summary>Runs one frame unless paused; a quit asked for by the game ends the run.</summary>
        void Frame()
        {
            if (m_Paused) return;
            Engine.Frame();
            if (Engine.IsQuitRequested) Quit();
        }

        void Quit()
        {
            // Quit can come from the quit command or from a game request seen in Frame; the guard
            // makes Engine.Quit run once.
            if (Finished) return;
            Finished = true;
            Engine.Quit();
        }

        /// <summary>The last frame: GUI items with their rects, visible renderers at their screen points, playing sounds.</summary>
        public string Screen()
        {
            StringBuilder sb = new StringBuilder();
            int w = UnityEngine.Screen.width, h = UnityEngine.Screen.height;
            sb.AppendLine("screen " + w + "x" + h + ", scene " + Application.loadedLevelName + ", frame " + Engine.FrameCount);
            foreach (GUIDrawn d in GUI.Drawn)
            {
                // Items with alpha under 0.01 count as invisible and are left out; alpha is
                // printed only below 0.99, for example " alpha 0.50".
                if (d.alpha < 0.01f) continue;
                sb.AppendFormat(CultureInfo.InvariantCulture, "{0} \"{1}\" at {2:0},{3:0} size {4:0}x{5:0}{6}{7}\n", d.kind, d.text,
                    d.rect.x, d.rect.y, d.rect.width, d.rect.height, d.enabled ? "" : " disabled", d.alpha < 0.99f ? string.Format(CultureInfo.InvariantCulture, " alpha {0:0.00}", d.alpha) : "");
            }
            Camera camera = Camera.main;
            foreach (GameObject go in Engine.Objects)
            {
                Renderer r = go.GetComponent<Renderer>();
                // An object is listed only if there is a main camera and the object has an enabled
                // renderer and is active along with all its parents.
                if (camera == null || r == null || !r.enabled || !go.activeInHierarchy) continue;
                Vector3 p = camera.WorldToScreenPoint(go.transform.position);
                // Points behind the camera (z not above 0) or off the screen are dropped; points
                // on the screen edges still count.
                if (p.z <= 0 || p.x < 0 || p.y < 0 || p.x > w || p.y > h) continue;
                TextMesh text = go.GetComponent<TextMesh>();
                Ball ball = go.GetComponent<Ball>();
                string what = text != null ? " \"" + text.text + "\"" : ball != null ? " " + ball.GetBallType() : "";
                // The y value is flipped back to count from the top, the same convention the mouse
                // commands use, so a listed point can be clicked as it stands.
                sb.AppendFormat(CultureInfo.InvariantCulture, "object \"{0}\"{1} at {2:0},{3:0}\n", go.name, what, p.x, h - p.y);
            }
            foreach (GameObject go in Engine.Objects)
                foreach (AudioSource source in go.GetComponents<AudioSource>())
                    if (source.isPlaying)
                        sb.AppendFormat(CultureInfo.InvariantCulture, "sound \"{0}\" volume {1:0.00} pitch {2:0.00}\n", source.clip.name, source.volume, source.pitch);
            return sb.ToString();
        }
    }
}
