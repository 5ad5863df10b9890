/*
 * Runs the in-game menus as one active GameMenuState at a time, with the shared FadeManager
 * covering each switch. ChangeState and Hide start a 0.2 s fade to opaque; when it ends, the
 * callback swaps in the pending state or clears the current one, then fades back out.
 * ShowResultsMenu switches at once, without a fade, and picks between the results and
 * final-message states from the level just played and its stars. OnGUI draws on a 1024×768 grid
 * scaled to the screen: the background, then the state, then the fade overlay, then the state's
 * last layer above it.
 */
using UnityEngine;

public class GameMenu : MonoBehaviour
{
    private LevelManager        m_LevelManager;
    private GameplayManager     mGameplayManager;
    private FadeManager         m_Fader;

    private GameMenuState   m_CurrState  = null;
    private GameMenuState   m_NewState   = null;
    
    public  Texture m_TextureContinue;
    public  Texture m_TexturePopup;
    public  Texture m_TextureLine;
    public  Texture mBackground = null;
    public  Texture[]   m_TextureStar = new Texture[3];
    public  Texture     m_TextureResults;
    public  GUISkin     m_GuiSkin;
    
    private bool m_bShowBack            = false;
    private bool m_bActive              = false;

    public  bool m_bBlackFade           = true;

    public  SoundManager    m_Sound;
    public  AudioClip       mAudioResults;

    public LocalizationManager mLoc;

    // Awake is called when the script instance is being loaded.
    void Awake()
    {
        useGUILayout = false;
    }

    public bool IsActive() { return m_bActive; }

    void OnDisable()
    {
    }

    // Use this for initialization
    void Start()
    {
        mGameplayManager    = FindObjectOfType(typeof(GameplayManager)) as GameplayManager;     // Faster access
        mLoc                = FindObjectOfType(typeof(LocalizationManager)) as LocalizationManager;
        m_Sound             = FindObjectOfType(typeof(SoundManager)) as SoundManager;
        m_Fader             = FindObjectOfType(typeof(FadeManager)) as FadeManager;
        m_LevelManager      = FindObjectOfType(typeof(LevelManager)) as LevelManager;

        m_bActive           = false;
        m_bShowBack         = true;
    }

    public void ShowResultsMenu(bool aForce)
    {
        m_bActive       = true;
        m_bShowBack     = false;

        // Get the current achievements.
        int iScore          = mGameplayManager.CalculateNumberOfStars();
        
        // Get our level set.
        int iLevel = PlayerPrefs.GetInt("CURR_LEVEL");
        // CURR_LEVEL is zero-based, so adding one gives the number of levels up to and including
        // this one. With 10 stages and CURR_LEVEL 9, iLevel becomes 10 and the level counts as the
        // last.
        iLevel++;

        bool bIsMaxScore    = (iScore == 3);
        bool bIsLastLevel   = (iLevel >= m_LevelManager.GetNumStages());

        Debug.Log("Showing result menu, is last level " + bIsLastLevel + ", max score? " + bIsMaxScore);

        // The final message appears only when aForce is false and the last level ended with three
        // stars; otherwise the results state shows. SHOW_POPUP_FINAL_MSG is 1 exactly when the
        // last level ended with fewer than three stars.
        if (false == aForce && bIsLastLevel && bIsMaxScore)
        {
            ChangeStateNow(new GameMenuStateFinalMessage(), false);
        }
        else
        {
            PlayerPrefs.SetInt("SHOW_POPUP_FINAL_MSG", (bIsLastLevel && !bIsMaxScore) ? 1 : 0);

            m_Sound.PlaySoundToEnd(mAudioResults, 1.0f, false);
            
            ChangeStateNow(new GameMenuStateResults(), false);
        }
        

    }

    public void ShowHelpMenu()
    {
        m_bShowBack     = true;
        m_bActive       = true;

        ChangeState(new GameMenuStateHelp());
    }

    public GameMenuState GetCurrentState()
    {
        return m_CurrState;
    }

    public void Hide()
    {
        // Hiding waits until the screen is covered; OnFinishFadeDisable then clears the state and
        // fades back out. If a fade is already running, FadeIn ignores this request.
        m_Fader.FadeIn(0.2f, OnFinishFadeDisable);
    }
    
    /// <summary>
    /// Calls OnExit on the current state before dropping it, and also discards any state still
    /// waiting for a fade.
    /// </summary>
    public void HideImmediate()
    {
        m_bActive       = false;

        // Clear state
        if (m_CurrState != null)
            m_CurrState.OnExit();
        m_CurrState     = null;
        m_NewState      = null;
    }

    public FadeManager GetFader()
    {
        return m_Fader;
    }
    
    public void ChangeState(GameMenuState newMenu)
    {
        // The new state is held until the fade to opaque ends, so the swap happens while the
        // screen is covered.
        m_NewState = newMenu;
        m_Fader.FadeIn(0.2f,OnFinishFade);
    }
    private void OnFinishFadeDisable(bool fadeIn)
    {
        if ( fadeIn )
        {
            HideImmediate();
            m_Fader.FadeOut(0.2f,null);
        }
    }

    private void OnFinishFade(bool fadeIn)
    {
        if ( fadeIn )
        {
            if (m_NewState != null)
            {
                ChangeStateNow(m_NewState, true);
                m_NewState = null;
            }
        }
        else
        {
            // Reached when a fade-out started by ChangeStateNow with bWithFade finishes.
            m_bBlackFade = false;
        }
    }

    /// <summary>
    /// The old state's OnExit runs before the new state's OnEnter. With bWithFade, the screen,
    /// already covered by an earlier fade-in, fades back out.
    /// </summary>
    public void ChangeStateNow(GameMenuState newMenu, bool bWithFade)
    {
        if (m_CurrState != null)
            m_CurrState.OnExit();

        m_CurrState = newMenu;
        m_CurrState.OnEnter(this);

        if (bWithFade)
            m_Fader.FadeOut(0.2f, OnFinishFade);
    }


    void Update()
    {
        if (!m_bActive)
            return;

        if (m_CurrState != null)
        {
            m_CurrState.Update();            
        }
    }

    public bool IsShowingResults()
    {
        return (m_CurrState != null && m_CurrState.GetMenuType() == GameMenuState.MenuType.GAME_MENU_RESULTS);
    }

    public bool IsShowingFinalMessage()
    {
        return (m_CurrState != null && m_CurrState.GetMenuType() == GameMenuState.MenuType.GAME_MENU_FINAL_MESSAGE);
    }

    private void OnGUI()
    {
        GUI.matrix  = Matrix4x4.TRS( 
                                    new Vector3(0,0,0) , 
                                    Quaternion.identity, 
                                    new Vector3( Screen.width / 1024f , Screen.height / 768f , 1 ) );
        // Depth 10 places this GUI behind any GUI drawn with a lower depth value.
        GUI.depth   = 10;


        if (m_bActive && m_CurrState != null)
        {
            if (m_bShowBack)
                GUI.DrawTexture(new Rect(0, 0, 1024, 768), mBackground);

            m_CurrState.OnGUIManual();
        }

        // The fader draws after the state so the overlay covers it; OnGUILast then draws over the
        // overlay.
        m_Fader.OnGUIManual();

        OnGUILast();
    }

    public void OnGUILast()
    {
        GUI.matrix  = Matrix4x4.TRS( 
                                    new Vector3(0,0,0) , 
                                    Quaternion.identity, 
                                    new Vector3( Screen.width / 1024f , Screen.height / 768f , 1 ) );
        GUI.depth   = 10;        


        if (m_bActive && m_CurrState != null)
        {
            m_CurrState.OnGUILast();
        }

    }

    /// <summary>
    /// Six round buttons in one row at y 592, each 119.2 square (1.2 × 99.33) and 170.67 apart (1.2
    /// × 142.22). Their x values run 24, 194.67, 365.33, 536, 706.67 and 877.33, so the last ends
    /// at 996.5, inside the 1024 width.
    /// </summary>
    public void DrawHelpButtons()
    {
        float width     = 1.2f * 99.33334f;
        float height    = 1.2f * 99.33334f;
        float fSeparation = 1.2f * 142.22222f;
        float x = 24, y = 592f;
        Texture2D tex   = m_GuiSkin.GetStyle("RoundButton2").normal.background;
        GUIStyle style  = m_GuiSkin.GetStyle("TIMES12");

        // Home
        GUI.DrawTexture(new Rect(x, y, width, height), tex);
        GUI.DrawTexture(new Rect(x + 33.600002f, y + 32f, 50.4f, 50.4f), mGameplayManager.m_TextureHome);
        GUI.Label(new Rect(x - 4f, y + height - 3.2f, width + 8f, height), mLoc.Localize("LTXT_BUTTON_HOME"),style);

        x += fSeparation;
        // Solve
        GUI.DrawTexture(new Rect(x, y, 99.33334f * 1.2f, 99.33334f * 1.2f), tex );
        GUI.DrawTexture(new Rect(x + 33.600002f, y + 32f, 50.4f, 50.4f), mGameplayManager.m_TextureSolve);
        GUI.Label(new Rect(x - 4f, y + height - 3.2f, width + 8f, height), mLoc.Localize("LTXT_BUTTON_RESOLVE"),style);
        
        x += fSeparation;
        // Help
        GUI.DrawTexture(new Rect(x, y, 99.33334f * 1.2f, 99.33334f * 1.2f), tex );
        GUI.DrawTexture(new Rect(x + 33.600002f, y + 32f, 50.4f, 50.4f), mGameplayManager.m_TextureQuestion);
        GUI.Label(new Rect(x - 4f, y + height - 3.2f, width + 8f, height), mLoc.Localize("LTXT_BUTTON_HELP_SIGN"),style);

        x += fSeparation;
        // Undo
        GUI.DrawTexture(new Rect(x, y, 99.33334f * 1.2f, 99.33334f * 1.2f), tex );
        GUI.DrawTexture(new Rect(x + 33.600002f, y + 32f, 50.4f, 50.4f), mGameplayManager.m_TextureUndo);
        GUI.Label(new Rect(x - 4f, y + height - 3.2f, width + 8f, height), mLoc.Localize("LTXT_BUTTON_UNDO"),style);

        x += fSeparation;
        // New
        GUI.DrawTexture(new Rect(x, y, 99.33334f * 1.2f, 99.33334f * 1.2f), tex );
        GUI.DrawTexture(new Rect(x + 33.600002f, y + 32f, 50.4f, 50.4f), mGameplayManager.m_TextureRestart);
        GUI.Label(new Rect(x - 4f, y + height - 3.2f, width + 8f, height), mLoc.Localize("LTXT_BUTTON_REGENERATE"),style);

        x += fSeparation;
        // Restart
        GUI.DrawTexture(new Rect(x, y, 99.33334f * 1.2f, 99.33334f * 1.2f), tex );
        GUI.DrawTexture(new Rect(x + 33.600002f, y + 32f, 50.4f, 50.4f), mGameplayManager.m_TextureReplay);
        // This last label is widened by 16 on each side instead of 4.
        GUI.Label(new Rect(x - 16f, y + height - 3.2f, width + 32f, height), mLoc.Localize("LTXT_BUTTON_RESET"),style);
    }
}
