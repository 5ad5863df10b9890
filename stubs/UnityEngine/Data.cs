// Stand-in for the Unity engine: application, screen, time, input, preferences, resources, file loading
// and the log.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, OSXWebPlayer = 3, OSXDashboardPlayer = 4,
        WindowsWebPlayer = 5, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13
    }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English,
        Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian,
        Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian,
        SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, Unknown
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276
    }

    public static class Application
    {
        internal static int s_LoadedLevel;
        static string s_DataPath;

        public static int loadedLevel { get { return s_LoadedLevel; } }
        public static string loadedLevelName { get { return Engine.SceneName(s_LoadedLevel); } }
        /// <summary>
        /// Always reports LinuxPlayer, whatever machine runs the program, unlike Unity, which
        /// reports the platform the player actually runs on.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }

        /// <summary>Set by the host; by default a Data folder beside the program.</summary>
        public static string dataPath
        {
            // Unity's dataPath is read-only; this stub lets the host set it and falls back to a
            // Data folder beside the program.
            get { return s_DataPath ?? Path.Combine(AppContext.BaseDirectory, "Data"); }
            set { s_DataPath = value; }
        }

        public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }

        /// <summary>The machine's language, from the culture the program runs in.</summary>
        public static SystemLanguage systemLanguage
        {
            get
            {
                // Only these ten language codes are recognised, and every other culture gives
                // English, unlike Unity, which also reports languages such as Russian or Chinese
                // and gives Unknown for unrecognised ones.
                switch (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName)
                {
                    case "es": return SystemLanguage.Spanish;
                    case "ca": return SystemLanguage.Catalan;
                    case "pt": return SystemLanguage.Portuguese;
                    case "da": return SystemLanguage.Danish;
                    case "nl": return SystemLanguage.Dutch;
                    case "fr": return SystemLanguage.French;
                    case "de": return SystemLanguage.German;
                    case "it": return SystemLanguage.Italian;
                    case "ja": return SystemLanguage.Japanese;
                    case "sv": return SystemLanguage.Swedish;
                    default: return SystemLanguage.English;
                }
            }
        }

        public static void LoadLevel(int index) { Engine.RequestLoad(index); }
        public static void LoadLevel(string name) { Engine.RequestLoad(Engine.SceneIndex(name)); }
        /// <summary>
        /// Only raises a flag that the host reads through Engine.IsQuitRequested, whereas Unity's
        /// Quit closes the player.
        /// </summary>
        public static void Quit() { Engine.QuitRequested = true; }
    }

    public static class Screen
    {
        internal static int s_Width = 1024, s_Height = 768;
        public static int width { get { return s_Width; } }
        public static int height { get { return s_Height; } }
        public static bool fullScreen = true;
    }

    public static class Time
    {
        internal static float s_Time;
        /// <summary>
        /// Fixed at one thirtieth of a second however long a frame really takes, unlike Unity,
        /// which measures the time since the last frame.
        /// </summary>
        public static float deltaTime { get { return 1f / 30f; } }
        public static float time { get { return s_Time; } }
    }

    /// <summary>Mouse (pixels from the bottom-left) and keys as the host sets them for the next frame.</summary>
    public static class Input
    {
        static Vector3 s_Mouse;
        static bool s_Held, s_Down, s_Up;
        static readonly HashSet<KeyCode> s_KeysDown = new HashSet<KeyCode>();
        internal static Vector3 s_PressPosition;
        internal static string s_Typed = string.Empty;

        public static bool multiTouchEnabled;
        public static Vector3 mousePosition { get { return s_Mouse; } }

        /// <summary>
        /// Only button 0 is tracked, so the right and middle buttons always read false here, unlike
        /// Unity.
        /// </summary>
        public static bool GetMouseButton(int button) { return button == 0 && s_Held; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && s_Down; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && s_Up; }
        public static bool GetKeyDown(KeyCode key) { return s_KeysDown.Contains(key); }

        public static void SetMousePosition(float x, float y) { s_Mouse = new Vector3(x, y, 0); }

        public static void PressMouse()
        {
            s_Held = s_Down = true;
            s_PressPosition = s_Mouse;
        }

        public static void ReleaseMouse()
        {
            s_Held = false;
            s_Up = true;
        }

        public static void PressKey(KeyCode key) { s_KeysDown.Add(key); }
        public static void TypeText(string text) { s_Typed += text; }

        internal static void EndFrame()
        {
            s_Down = s_Up = false;
            s_KeysDown.Clear();
        }

        internal static void Reset()
        {
            EndFrame();
            s_Held = false;
            s_Mouse = s_PressPosition = Vector3.zero;
            s_Typed = string.Empty;
        }
    }

    /// <summary>Kept in memory for the run; typed reads of a missing key or another type give the default.</summary>
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> s_Values = new Dictionary<string, object>();

        public static void DeleteAll() { s_Values.Clear(); }

        public static void SetInt(string key, int value) { s_Values[key] = value; }
        public static void SetFloat(string key, float value) { s_Values[key] = value; }
        public static void SetString(string key, string value) { s_Values[key] = value; }

        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { object v; return s_Values.TryGetValue(key, out v) && v is int i ? i : defaultValue; }
        public static float GetFloat(string key, float defaultValue) { object v; return s_Values.TryGetValue(key, out v) && v is float f ? f : defaultValue; }
        public static string GetString(string key) { return GetString(key, string.Empty); }
        public static string GetString(string key, string defaultValue) { object v; return s_Values.TryGetValue(key, out v) && v is string s ? s : defaultValue; }
    }

    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;

        public TextAsset(string name, byte[] bytes)
        {
            this.name = name;
            m_Bytes = bytes;
        }

        public byte[] bytes { get { return m_Bytes; } }

        public string text
        {
            get
            {
                using (StreamReader reader = new StreamReader(new MemoryStream(m_Bytes), Encoding.UTF8, true))
                    return reader.ReadToEnd();
            }
        }
    }

    /// <summary>Reads Resources/ beside the program: .xml, .txt and .bytes as TextAsset, .wav as AudioClip.</summary>
    public static class Resources
    {
        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static Object Load(string path, Type systemTypeInstance)
        {
            string basePath = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            string name = Path.GetFileName(path);
            foreach (string ext in new[] { ".xml", ".txt", ".bytes", ".wav" })
            {
                string file = basePath + ext;
                if (!File.Exists(file)) continue;
                Object asset = ext == ".wav" ? (Object)LoadWav(name, File.ReadAllBytes(file)) : new TextAsset(name, File.ReadAllBytes(file));
                if (systemTypeInstance.IsInstanceOfType(asset)) return asset;
            }
            return null;
        }

        /// <summary>The clip's length comes from the RIFF header: data bytes over bytes a second.</summary>
        static AudioClip LoadWav(string name, byte[] data)
        {
            int byteRate = BitConverter.ToInt32(data, 28);
            int pos = 12, dataSize = 0;
            while (pos + 8 <= data.Length)
            {
                int size = BitConverter.ToInt32(data, pos + 4);
                if (Encoding.ASCII.GetString(data, pos, 4) == "data") { dataSize = size; break; }
                pos += 8 + size;
            }
            return new AudioClip(name, byteRate > 0 ? (float)dataSize / byteRate : 0);
        }

        /// <summary>
        /// Does nothing here, while Unity unloads unreferenced assets and returns an
        /// AsyncOperation.
        /// </summary>
        public static void UnloadUnusedAssets() { }
    }

    /// <summary>Reads a file:// address at once; error is set when the file is missing.</summary>
    public class WWW : IDisposable
    {
        byte[] m_Bytes;
        readonly string m_Error;
        readonly string m_Name;

        public WWW(string url)
        {
            string path = url.StartsWith("file://") ? url.Substring(7) : url;
            m_Name = path.StartsWith(Application.streamingAssetsPath) ? path.Substring(Application.streamingAssetsPath.Length + 1) : path;
            if (File.Exists(path)) m_Bytes = File.ReadAllBytes(path);
            else m_Error = "Couldn't open file " + path;
        }

        public bool isDone { get { return true; } }
        public string error { get { return m_Error; } }

        /// <summary>Lets the loaded bytes go.</summary>
        public void Dispose() { m_Bytes = null; }

        /// <summary>Sizes the texture from the PNG header and names it after the file; a failed load leaves it as it was.</summary>
        public void LoadImageIntoTexture(Texture2D tex)
        {
            // No pixels are decoded and a JPEG is ignored, whereas Unity decodes both PNG and JPEG
            // data into the texture.
            if (m_Bytes == null || m_Bytes.Length < 24 || m_Bytes[1] != 'P' || m_Bytes[2] != 'N' || m_Bytes[3] != 'G') return;
            tex.Resize(BigEndian(16), BigEndian(20));
            tex.name = m_Name;
        }

        int BigEndian(int offset)
        {
            return (m_Bytes[offset] << 24) | (m_Bytes[offset + 1] << 16) | (m_Bytes[offset + 2] << 8) | m_Bytes[offset + 3];
        }
    }

    /// <summary>Writes to standard error while Engine.LogEnabled; errors are also kept in Engine.Errors.</summary>
    public static class Debug
    {
        public static void Log(object message) { Write(message); }
        public static void LogWarning(object message) { Write(message); }

        public static void LogError(object message)
        {
            Engine.Errors.Add(message + string.Empty);
            Write(message);
        }

        public static void LogException(Exception exception)
        {
            Engine.Errors.Add(exception.ToString());
            Console.Error.WriteLine(exception);
        }

        static void Write(object message)
        {
            if (Engine.LogEnabled) Console.Error.WriteLine(message);
        }
    }
}
