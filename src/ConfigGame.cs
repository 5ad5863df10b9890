/*
 * Keeps the game's settings and per-profile progress in PlayerPrefs and mirrors them to a binary
 * file on disk. Awake clears PlayerPrefs, and Start refills them from the file through Load. Save
 * writes them back when the component is disabled or the application quits, so the file, not
 * PlayerPrefs, carries data from one run to the next. Per-profile keys are the profile number
 * followed by a name, so profile 2's score on level 5 is stored under "2SCORE_LEVEL_5". The query
 * and unlock helpers work on whichever profile the "PROFILE" key selects, and they take the level
 * count from the level manager's stages.
 */
using UnityEngine;
using System;
using System.IO;
using IO = System.IO;

/// <summary>
/// Game configuration.
/// </summary>
public class ConfigGame : MonoBehaviour
{
    public Launcher     m_Launcher;
    public LevelManager m_LevelManager;

    /// <summary>
    /// Format number written first in the save file. Load ignores any file whose number differs, so
    /// a file written with another layout is rejected only when this number differs too.
    /// </summary>
    private static int m_iSaveDataVersion = 7;

    // Awake is called when the script instance is being loaded.
    void Awake()
    {
        // Kept across scene loads so that a single object holds the configuration for the whole
        // run.
        DontDestroyOnLoad(gameObject);

        // Clearing happens before Start calls Load. Every value read afterwards therefore comes
        // either from the file or from the defaults passed to GetInt and GetString, never from
        // PlayerPrefs left over from an earlier run.
        PlayerPrefs.DeleteAll();
    }
    
    // Use this for initialization
    void Start ()
    {
        // Load must run first, because the sound and full-screen values read next come from the
        // file it copies into PlayerPrefs.
        Load();

        int profile = PlayerPrefs.GetInt("PROFILE", 0);
        // 1 means on and is also the default for a missing key; a stored 0 mutes the launcher's
        // video.
        int s = PlayerPrefs.GetInt(profile + "SOUND_ON", 1);
        Debug.Log("The profile is " + profile + " and music index is " + s);
        Debug.Log("The music is " + (s == 1 ? "on" : "off"));
        m_Launcher.MuteVideo(s == 0);
        // Full screen unless the profile stored a value other than 1.
        Screen.fullScreen = PlayerPrefs.GetInt(profile + "FULL_SCREEN", 1) == 1;
    }

    void OnDisable()
    {
        // Saving here as well as on quit writes the file whenever the component is turned off, not
        // only at exit.
        Save();
    }

    void OnApplicationQuit()
    {
        Save();
    }

    public int GetNumLevels() { return m_LevelManager.GetNumStages(); }
    
    public int GetLevelScore(int iLevel)
    {
        int profile = PlayerPrefs.GetInt("PROFILE", 0);
        // Score of a zero-based level for the active profile, or 0 if it was never set.
        return PlayerPrefs.GetInt(profile + "SCORE_LEVEL_" + iLevel, 0);
    }

    /// <summary>
    /// Checks levels 0 to n-2 and leaves out the last one. Scores of 3 or more pass. With one level
    /// or none, the loop is empty and the result is true.
    /// </summary>
    public bool AreAllLevelsExceptFinalWith3Stars()
    {
        int profile     = PlayerPrefs.GetInt("PROFILE", 0);
        int iNumLevels  = GetNumLevels();
        for (int c = 0; c < iNumLevels - 1; c++)
        {
            int Score   = PlayerPrefs.GetInt(profile + "SCORE_LEVEL_" + c, 0);
            if (Score < 3)
                return false;
        }
        return true;
    }

    /// <summary>
    /// Same check, but the last level is included; with no levels it returns true.
    /// </summary>
    public bool AreAllLevelsWith3Stars()
    {
        int profile     = PlayerPrefs.GetInt("PROFILE", 0);
        int iNumLevels  = GetNumLevels();
        for (int c = 0; c < iNumLevels; c++)
        {
            int Score = PlayerPrefs.GetInt(profile + "SCORE_LEVEL_" + c, 0);
            if (Score < 3)
                return false;
        }
        return true;
    }

    /// <summary>
    /// Only the active profile's scores are zeroed; its best times, chapter flags and BEST_LEVEL
    /// stay as they are.
    /// </summary>
    public void ResetScores()
    {
        int profile     = PlayerPrefs.GetInt("PROFILE", 0);
        int iNumLevels  = GetNumLevels();
        for (int c = 0; c < iNumLevels; c++)
        {
            PlayerPrefs.SetInt(profile + "SCORE_LEVEL_" + c, 0);
        }
    }

    public void UnlockAllLevelsExceptLast()
    {
        int profile     = PlayerPrefs.GetInt("PROFILE", 0);
        int iNumLevels  = GetNumLevels();

        // With 10 levels, BEST_LEVEL becomes 9 and levels 0 to 8 get 3, while level 9's score is
        // left as it was.
        PlayerPrefs.SetInt(profile + "BEST_LEVEL", iNumLevels - 1);
        for (int c = 0; c < iNumLevels - 1; c++)
        {
            PlayerPrefs.SetInt(profile + "SCORE_LEVEL_" + c, 3);
        }
    }

    public void UnlockAllLevelsLastWithOneStar()
    {
        int profile     = PlayerPrefs.GetInt("PROFILE", 0);
        // iNumLevels is one less than the level count here. With 10 levels it is 9, so BEST_LEVEL
        // becomes 8, levels 0 to 7 get 3, level 8 gets 1 and level 9 is not written.
        int iNumLevels  = GetNumLevels() - 1;

        PlayerPrefs.SetInt(profile + "BEST_LEVEL", iNumLevels - 1);
        for (int c = 0; c < iNumLevels; c++)
        {
            if (c == iNumLevels - 1)
            {
                PlayerPrefs.SetInt(profile + "SCORE_LEVEL_" + c, 1);
            }
            else
            {
                PlayerPrefs.SetInt(profile + "SCORE_LEVEL_" + c, 3);
            }
        }

        // Sets the flags of the chapters, not of the final scroll that follows them.
        for (int c = 0; c < Pergamino.TOTAL_CHAPTERS; c++)
        {
            // Writes flags 0 to TOTAL_CHAPTERS-1; Save and Load also carry the flag at index
            // TOTAL_CHAPTERS.
            PlayerPrefs.SetInt(profile + "PERGAMINO_" + c, 1);
        }   
    }

    /// <summary>
    /// Sums the active profile's level scores; three levels scored 3, 2 and 0 give 5.
    /// </summary>
    public int GetTotalScore()
    {
        int profile     = PlayerPrefs.GetInt("PROFILE", 0);
        int iNumLevels  = GetNumLevels();
        int iScore      = 0;
        for (int c = 0; c < iNumLevels; c++)
        {
            iScore += PlayerPrefs.GetInt(profile + "SCORE_LEVEL_" + c, 0);
        }
        return iScore;
    }

    /// <summary>
    /// Save and Load use this path on the iPhone and on every platform other than the OS X and
    /// Windows players, the editor included.
    /// </summary>
    public static string GetiPhoneDocumentsPath()
    {
        // Use the standard Documents path!
        string path = Application.dataPath.Substring(0, Application.dataPath.Length - 5); //. Remove "/Data"
        // Drops the last five characters and then the last folder: "/a/b/Game.app/Data" becomes
        // "/a/b/Game.app" and then "/a/b", and the documents folder is appended to that.
        path        = path.Substring(0, path.LastIndexOf('/'));
        return path + "/Documents/ChallenBall";
    }

    public static string GetMACDocumentsPath()
    {
        string path     = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
        // Cuts the personal folder at its last slash, so "/a/b" becomes "/a", and then appends a
        // folder under Library.
        path            = path.Remove(path.LastIndexOf('/') , path.Length - path.LastIndexOf('/'));
        return path + "/Library/ChallenBall";
    }

    public static string GetPCDocumentsPath()
    {
        // Use the application data path
        string path     = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
        // Appends the game's folder to the user's roaming application-data folder.
        return path + "/ChallenBall";
    }

    /// <summary>
    /// Resets the profile given by iProfile, not the active one: its scores, best times, chapter
    /// flags, help flag and best level. LEVEL_PAGE and CURR_LEVEL carry no profile prefix, so
    /// resetting them affects every profile.
    /// </summary>
    public void ResetProfile(int iProfile)
    {
        int iNumLevels = GetNumLevels();

        // Set scores
        for (int s = 0; s < iNumLevels; s++)
        {
            PlayerPrefs.SetInt(iProfile + "SCORE_LEVEL_" + s, 0);
            PlayerPrefs.SetFloat(iProfile + "BEST_TIME_RESOLVE_" + s, 0);
        }
        
        for (int c = 0; c < Pergamino.TOTAL_CHAPTERS; c++)
        {
           // Only chapters 0 to TOTAL_CHAPTERS-1 are cleared here; the extra flag at
           // TOTAL_CHAPTERS that Save and Load carry is left alone.
           PlayerPrefs.SetInt(iProfile + "PERGAMINO_" + c, 0);
        }

        PlayerPrefs.SetInt(iProfile + "SHOW_HELP", 0);
        PlayerPrefs.SetInt(iProfile + "BEST_LEVEL", 0);
        PlayerPrefs.SetInt("LEVEL_PAGE", 0);
        PlayerPrefs.SetInt("CURR_LEVEL", 0);
    }

    /// <summary>
    /// Writes every profile in a fixed order of fields that Load reads back one by one. Any change
    /// to that order or to a field's type has to be made in both methods.
    /// </summary>
    public void Save()
    {
        // Not supported
        if (Application.platform == RuntimePlatform.WindowsWebPlayer ||
            Application.platform == RuntimePlatform.OSXWebPlayer)
            return;

        Debug.Log("[ConfigGame:Save] Starting save file");

        string Path = string.Empty;
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            Path = GetiPhoneDocumentsPath();
        }
        else if (Application.platform == RuntimePlatform.OSXPlayer)
        {
            Path = GetMACDocumentsPath();
        }
        else if (Application.platform == RuntimePlatform.WindowsPlayer)
        {
            Path = GetPCDocumentsPath();
        }
        else
        {
            // Any other platform, such as the editor, falls back to the iPhone-style path.
            Path = GetiPhoneDocumentsPath();
        }

        // FileMode.Open needs the file to exist already; Load creates it at start-up with
        // OpenOrCreate. Writing starts at the beginning of the existing file.
        IO.Stream stream        = new FileStream(Path + "/profile.txt", FileMode.Open);
        if (stream != null)
        {
            BinaryWriter writer = new BinaryWriter(stream);
            // The writer and the file are closed even when a write fails.
            try
            {
                // The version goes first so that Load can reject an older layout before it reads
                // anything else.
                writer.Write(m_iSaveDataVersion);

                for (int p = 0; p < MenuStateOptions.MAX_PROFILES; p++)
                {
                    // BinaryWriter stores the string with a length prefix, which ReadString in
                    // Load expects. A profile with no nick set is written with the default "#_#".
                    string nickString = PlayerPrefs.GetString(p + "NICK", "#_#");
                    writer.Write(nickString);
                    writer.Flush();

                    int iNumRings = PlayerPrefs.GetInt(p + "NUM_RINGS", 2);
                    writer.Write(iNumRings);
                    writer.Flush();

                    int iNumRingsIdx = PlayerPrefs.GetInt(p + "NUM_RINGS_IDX", 0);
                    writer.Write(iNumRingsIdx);
                    writer.Flush();

                    int iNumBalls = PlayerPrefs.GetInt(p + "NUM_BALLS", 10);
                    writer.Write(iNumBalls);
                    writer.Flush();

                    int iNumMoves = PlayerPrefs.GetInt(p + "NUM_MOVES", 3);
                    writer.Write(iNumMoves);
                    writer.Flush();

                    int iMusic = PlayerPrefs.GetInt(p + "MUSIC", 0);
                    writer.Write(iMusic);
                    writer.Flush();

                    int iBallType = PlayerPrefs.GetInt(p + "BALL_TYPE", 0);
                    writer.Write(iBallType);
                    writer.Flush();

                    int iHelpOn = PlayerPrefs.GetInt(p + "HELPER_ON", 1);
                    writer.Write(iHelpOn);
                    writer.Flush();

                    int iSoundOn = PlayerPrefs.GetInt(p + "SOUND_ON", 1);
                    writer.Write(iSoundOn);
                    writer.Flush();

                    int iBackground = PlayerPrefs.GetInt(p + "BACKGROUND_COLOR", 0);
                    writer.Write(iBackground);
                    writer.Flush();

                    // The level count is written for each profile so that Load knows how many
                    // score and time pairs follow, even if the stage count changes between runs.
                    int iNumLevels = GetNumLevels();

                    writer.Write(iNumLevels);
                    writer.Flush();

                    for (int i = 0; i < iNumLevels; i++)
                    {
                        // Each level adds an int score followed by a float best time.
                        int iScore = PlayerPrefs.GetInt(p + "SCORE_LEVEL_" + i, 0);
                        writer.Write(iScore);
                        writer.Flush();

                        float fTime = PlayerPrefs.GetFloat(p + "BEST_TIME_RESOLVE_" + i, 0);
                        writer.Write(fTime);
                        writer.Flush();
                    }

                    int iBestLevel = PlayerPrefs.GetInt(p + "BEST_LEVEL", 0);
                    writer.Write(iBestLevel);
                    writer.Flush();

                    int iLanguageIdx = PlayerPrefs.GetInt(p + "LANGUAGE", 100);
                    writer.Write(iLanguageIdx);
                    writer.Flush();

                    int iShowTimer = PlayerPrefs.GetInt(p + "SHOW_TIMER", 0);
                    writer.Write(iShowTimer);
                    writer.Flush();

                    Debug.Log("==========> Saving full screen " + PlayerPrefs.GetInt(p + "FULL_SCREEN", 1));
                    int iFullScreen = PlayerPrefs.GetInt(p + "FULL_SCREEN", 1);
                    writer.Write(iFullScreen);
                    writer.Flush();

                    // The <= writes TOTAL_CHAPTERS + 1 flags, the chapters plus one after them;
                    // Load reads the same number.
                    for (int c = 0; c <= Pergamino.TOTAL_CHAPTERS; c++)
                    {
                        int iPergamino = PlayerPrefs.GetInt(p + "PERGAMINO_" + c, 0);
                        writer.Write(iPergamino);
                        writer.Flush();
                    }

                    int iShowHelp = PlayerPrefs.GetInt(p + "SHOW_HELP", 0);
                    writer.Write(iShowHelp);
                    writer.Flush();
                }

                // Global values with no profile prefix follow all the profiles, and the active
                // profile number comes last.
                int iFinalFBMessage = PlayerPrefs.GetInt("FINAL_FB_MESSAGE", 0);
                writer.Write(iFinalFBMessage);
                writer.Flush();

                int iFirstFBConnect = PlayerPrefs.GetInt("FIRST_FB_CONNECT", 0);
                writer.Write(iFirstFBConnect);
                writer.Flush();

                Debug.Log("Saving profile " + PlayerPrefs.GetInt("PROFILE", 0));
                int iProfile = PlayerPrefs.GetInt("PROFILE", 0);
                writer.Write(iProfile);
                writer.Flush();
      
            }
            finally
            {
                writer.Close();
                stream.Close();
                stream.Dispose();
            }
        }
        else
        {
            Debug.Log("[ConfigGame:Save] Error file not found!");
        }
    }

    /// <summary>
    /// Copies profile.txt back into PlayerPrefs in the order Save wrote it, creating the folder and
    /// an empty file if they are missing. PlayerPrefs stay as Awake cleared them, so later defaults
    /// apply, in these cases: an empty file, a version other than m_iSaveDataVersion, or a web
    /// player.
    /// </summary>
    private void Load()
    {
        // Not supported
        if (Application.platform == RuntimePlatform.WindowsWebPlayer ||
            Application.platform == RuntimePlatform.OSXWebPlayer)
            return;

        string Path = string.Empty;
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            Path = GetiPhoneDocumentsPath();
        }
        else if (Application.platform == RuntimePlatform.OSXPlayer)
        {
            Path = GetMACDocumentsPath();
        }
        else if (Application.platform == RuntimePlatform.WindowsPlayer)
        {
            Path = GetPCDocumentsPath();
        }
        else
        {
            Path = GetiPhoneDocumentsPath();
        }

        // First, ensure that our directory exist.

        if (!Directory.Exists(Path))
        {
            Directory.CreateDirectory(Path);
        }

        // Finally, retrieve the version.

        IO.Stream stream = new FileStream(Path + "/profile.txt",FileMode.OpenOrCreate);
        Debug.Log("[ConfigGame:Load] Loading File:" + Path + "/profile.txt");

        if (stream != null)
        {
            long Length = stream.Length;
            // A zero length means the file is empty, for example because it was just created, so
            // there is nothing to read.
            if (Length > 0)
            {
                Debug.Log("[ConfigGame:Load] File seems correctLoading.");
                BinaryReader reader = new BinaryReader(stream);
                try
                {
                    int iReadFileVersion = reader.ReadInt32();
                    Debug.Log("Reading file version " + iReadFileVersion + ", current version " + m_iSaveDataVersion);
                    if (iReadFileVersion == m_iSaveDataVersion)
                    {
                        for (int p = 0; p < MenuStateOptions.MAX_PROFILES; p++)
                        {
                            PlayerPrefs.SetString(p + "NICK", reader.ReadString());
                            PlayerPrefs.SetInt(p + "NUM_RINGS", reader.ReadInt32());
                            PlayerPrefs.SetInt(p + "NUM_RINGS_IDX", reader.ReadInt32());
                            PlayerPrefs.SetInt(p + "NUM_BALLS", reader.ReadInt32());
                            PlayerPrefs.SetInt(p + "NUM_MOVES", reader.ReadInt32());
                            PlayerPrefs.SetInt(p + "MUSIC", reader.ReadInt32());
                            PlayerPrefs.SetInt(p + "BALL_TYPE", reader.ReadInt32());
                            PlayerPrefs.SetInt(p + "HELPER_ON", reader.ReadInt32());
                            PlayerPrefs.SetInt(p + "SOUND_ON", reader.ReadInt32());
                            PlayerPrefs.SetInt(p + "BACKGROUND_COLOR", reader.ReadInt32());

                            // Get the number of levels in our save file
                            int iNumLevels      = reader.ReadInt32();
                            // Stage count of the current build, which can differ from the count
                            // stored in the file.
                            int iNumTotalLevels = GetNumLevels();

                            // Get our level scores.
                            for (int i = 0; i < iNumLevels; i++)
                            {
                                // If the file holds more levels than the build has stages, all of
                                // them are still copied into PlayerPrefs.
                                int iScore = reader.ReadInt32();
                                PlayerPrefs.SetInt(p + "SCORE_LEVEL_" + i, iScore);

                                float fTime = reader.ReadSingle();
                                PlayerPrefs.SetFloat(p + "BEST_TIME_RESOLVE_" + i, fTime);

                            }

                            // Fill in with zeroes in case the levels are larger.
                            for (int i = iNumLevels; i < iNumTotalLevels; i++)
                            {
                                // Example: a file with 20 levels and a build with 24 stages gets
                                // scores 20 to 23 set to 0.
                                PlayerPrefs.SetInt(p + "SCORE_LEVEL_" + i, 0);
                            }

                            PlayerPrefs.SetInt(p + "BEST_LEVEL", reader.ReadInt32());
                            PlayerPrefs.SetInt(p + "LANGUAGE", reader.ReadInt32());
                            PlayerPrefs.SetInt(p + "SHOW_TIMER", reader.ReadInt32());
                            PlayerPrefs.SetInt(p + "FULL_SCREEN", reader.ReadInt32());
                            Debug.Log("==========> Loading full screen " + PlayerPrefs.GetInt(p + "FULL_SCREEN", 1));
                            // Reads TOTAL_CHAPTERS + 1 flags to match the <= loop in Save.
                            for (int c = 0; c <= Pergamino.TOTAL_CHAPTERS; c++)
                            {
                                PlayerPrefs.SetInt(p + "PERGAMINO_" + c, reader.ReadInt32());
                            }

                            // SHOW_HELP, the last per-profile field of this layout, is read only
                            // for format 7 or later.
                            if (iReadFileVersion >= 7)
                                PlayerPrefs.SetInt(p + "SHOW_HELP", reader.ReadInt32());

                            Debug.Log("==========> Loading full screen " + PlayerPrefs.GetInt(p + "FULL_SCREEN", 1));
                        }

                        PlayerPrefs.SetInt("FINAL_FB_MESSAGE", reader.ReadInt32());
                        PlayerPrefs.SetInt("FIRST_FB_CONNECT", reader.ReadInt32());

                        // Restores the active profile, which Start and the helpers read next.
                        PlayerPrefs.SetInt("PROFILE", reader.ReadInt32());
                    }
                    else
                    {
                        Debug.Log("Ignoring saved data because is out of date!");
                    }
                }
                catch (IO.EndOfStreamException)
                {
                    // A file cut short keeps what was read before its end.
                    Debug.Log("Saved data ends too early!");
                }

                // End of the data. Close.
                reader.Close();
            }

            // Close the file.
            stream.Close();
        }
        else
        {
            Debug.Log("[ConfigGame:Load] The file CANNOT be created.");
        }

        int profile = PlayerPrefs.GetInt("PROFILE", 0);
        Debug.Log("===============> Loading saved file.  Balls " +
            PlayerPrefs.GetInt(profile + "NUM_BALLS") + ", rings " +
            PlayerPrefs.GetInt(profile + "NUM_RINGS") + ", moves " +
            PlayerPrefs.GetInt(profile + "NUM_MOVES"));
    }

    // Update is called once per frame
    void Update()
    {
    }
}
