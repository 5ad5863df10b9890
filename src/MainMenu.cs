/*
 * Hosts the menu screens as a state machine of MenuState objects: it picks the opening screen from
 * one-shot PlayerPrefs flags, forwards Update and OnGUI to the current state, and swaps states or
 * loads scenes behind a FadeManager fade. ChangeState and LoadLevel only store the target and
 * start a fade; the fader callbacks OnFinishFade and OnFinishFadeNewLevel finish the switch, and
 * ChangeStateNow then fades back out. States reach the shared skin, textures, sounds and
 * localization through the public fields here, and call DrawHelpButtons and ShowPopup from their
 * own GUI code. Everything is drawn in a 1024x768 design space that OnGUI scales to the screen.
 */
using UnityEngine;
using System.Timers;


public class MainMenu : MonoBehaviour
{

    private FadeManager m_Fader;
    /// <summary>
    /// Set by LoadLevel and cleared in OnLevelWasLoaded; while it is set, further LoadLevel calls
    /// are ignored.
    /// </summary>
    private bool m_bLoadingLevel;
    public GUISkin m_GuiSkin;
    /// <summary>
    /// Set true when a scene load starts or completes, and set false when the fader reports that a
    /// fade-out has ended.
    /// </summary>
    public bool m_bBlackFade = true;
    public Background m_Background;
    /// <summary>
    /// Scene name held between LoadLevel and the fade callback that actually loads it.
    /// </summary>
    private string m_szNewLevel;
    /// <summary>
    /// State being shown; null while the menu is inactive or after LoadLevelNow.
    /// </summary>
    private MenuState m_CurrState;
    /// <summary>
    /// Target of a pending ChangeState, consumed when the fade-in ends; a second ChangeState before
    /// then replaces it.
    /// </summary>
    private MenuState m_NewState;
    private GUIStyle mHelpButtonStyle;
    public AudioClip m_AudioMusic;
    public AudioClip m_AudioArrows;
    public AudioClip m_AudioButton;
    public AudioClip m_AudioClick;
    public AudioClip m_AudioMotor;
    public AudioClip m_AudioPiano;
    /// <summary>
    /// Gates the forwarding in Update and OnGUI; changed only by Activate and by LoadLevelNow for
    /// the Level scene.
    /// </summary>
    private bool m_bActive;
    /// <summary>
    /// Localized labels for the five help buttons, filled by InitHelpButtons in the order
    /// DrawHelpButtons uses them.
    /// </summary>
    private string[] mHelpButtonLoc = new string[5];
    public Texture m_TextureQuestion;
    public Texture m_TextureTools;
    public Texture m_TextureFB;
    public Texture m_TextureBack;
    public Texture m_TextureContinue;
    public Texture m_TextureGo;
    
    public Texture m_TexturePopup;
    public Texture m_TextureExit;  
    public Texture[] m_TexturesHelp;
    
    public Texture m_TextureRacingMode;  
    public Texture m_TextureRelaxMode;   
    public Texture m_TextureRelaxBack;  

    public Texture m_FinalTexture;

    public Texture[] m_TextureSlogan = new Texture[3];
    public Texture[] m_TextureSloganSmall = new Texture[3];
    public Texture m_TextureSplash;
    public Texture m_TextureBlack;
    public Texture m_TextureOption;
    public Texture m_TextureOptionLeft;
    public Texture m_TextureOptionRight;
    public Texture m_TextureLine;
    private Texture mTextureButton;
    
    public Texture[] m_TextureRings;
    public Texture[] m_TextureNumBalls;
    public Texture[] m_TextureBallTypes2Rings;
    public Texture[] m_TextureBallTypes3Rings;
    public Texture[] m_TextureNumMoves;
    public Texture[] m_TextureMusic;
    
    public Texture m_TextureLogo;
    public Texture m_TextureLogoSmall;

    public RenderTexture m_TexturePergamino;
    public Pergamino m_Pergamino;
    
    public SoundManager m_Sound;

    public GameObject m_LevelWindow;

    public LocalizationManager mLoc;
    /// <summary>
    /// Three rects per help button (background, icon, label), so button i uses indices 3i to 3i+2.
    /// </summary>
    private Rect[] mHelpButtonRect = new Rect[15];


    private void Awake()
    {
        // OnGUI never uses GUILayout, so turning it off skips the layout pass for this component.
        useGUILayout = false;
        Input.multiTouchEnabled = true;
    }

    // Use this for initialization
    void Start()
    {
        // Managers are looked up once here; Activate and InitHelpButtons below need m_Sound,
        // m_Fader and mLoc to be found first.
        mLoc = FindObjectOfType(typeof(LocalizationManager)) as LocalizationManager;
        m_Sound = FindObjectOfType(typeof(SoundManager)) as SoundManager;
        m_Fader = FindObjectOfType(typeof(FadeManager)) as FadeManager;
        
        Activate(true);
        InitHelpButtons();
    }
    public void InitHelpButtons()
    {
        // Five columns 204.8 apart from x=40: 40, 244.8, 449.6, 654.4, 859.2. Icons sit 32 in from
        // the button corner; labels start 3.2 above the button's bottom edge and are 14.4 wider,
        // overhanging 7.2 on each side.
        float basewidth = 119.2f;
        float baseheight = 119.2f;
        float increment = 204.8f;
        float x = 40.0f;
        float y = 592.0f;

        mHelpButtonRect[0] = new Rect(x, y, basewidth, baseheight);
        mHelpButtonRect[1] = new Rect(x + 32.0f, y + 32.0f, 50.4f, 50.4f);
        mHelpButtonRect[2] = new Rect(x - 7.2f, y + baseheight - 3.2f, basewidth + 14.4f, baseheight);

        x += increment;
        mHelpButtonRect[3] = new Rect(x, y, 119.2f, 119.2f);
        mHelpButtonRect[4] = new Rect(x + 32.0f, y + 32.0f, 50.4f, 50.4f);
        mHelpButtonRect[5] = new Rect(x - 7.2f, y + baseheight - 3.2f, basewidth + 14.4f, baseheight);

        x += increment;
        mHelpButtonRect[6] = new Rect(x, y, 119.2f, 119.2f);
        mHelpButtonRect[7] = new Rect(x + 32.0f, y + 32.0f, 50.4f, 50.4f);
        mHelpButtonRect[8] = new Rect(x - 7.2f, y + baseheight - 3.2f, basewidth + 14.4f, baseheight);

        x += increment;
        mHelpButtonRect[9] = new Rect(x, y, 119.2f, 119.2f);
        mHelpButtonRect[10] = new Rect(x + 32.0f, y + 32.0f, 50.4f, 50.4f);
        mHelpButtonRect[11] = new Rect(x - 7.2f, y + baseheight - 3.2f, basewidth + 14.4f, baseheight);

        x += increment;
        mHelpButtonRect[12] = new Rect(x, y, 119.2f, 119.2f);
        mHelpButtonRect[13] = new Rect(x + 32.0f, y + 32.0f, 50.4f, 50.4f);
        mHelpButtonRect[14] = new Rect(x - 7.2f, y + baseheight - 3.2f, basewidth + 14.4f, baseheight);

        // Needs m_GuiSkin to define the RoundButton and TIMES12 styles and mLoc to be set; Start
        // calls this after finding the localization manager.
        mTextureButton = m_GuiSkin.GetStyle("RoundButton").normal.background;
        mHelpButtonStyle = m_GuiSkin.GetStyle("TIMES12");
        mHelpButtonLoc[0] = mLoc.Localize("LTXT_BUTTON_BACK_SIGN");
        mHelpButtonLoc[1] = mLoc.Localize("LTXT_BUTTON_FB_SIGN");
        mHelpButtonLoc[2] = mLoc.Localize("LTXT_BUTTON_OPTIONS_SIGN");
        mHelpButtonLoc[3] = mLoc.Localize("LTXT_BUTTON_HELP_SIGN");
        mHelpButtonLoc[4] = mLoc.Localize("LTXT_BUTTON_GO_SIGN");
    }
    public void Activate(bool activate)
    {
        // Only a real change of activity does anything; Activate(true) while already active keeps
        // the current state.
        if (m_bActive == true && activate == false)
        {
            m_bActive = false;
            m_CurrState = null;
            m_NewState = null;
        }
        else if (m_bActive == false && activate == true)
        {
            // These flags are one-shot: they are read and then reset to 0, so the next activation
            // opens the main menu unless something sets them again.
            bool relax = PlayerPrefs.GetInt("RELAX_MENU", 0) == 1;
            bool gotolevelmenu = PlayerPrefs.GetInt("LEVEL_MENU", 0) == 1;  
            bool gamefinished = PlayerPrefs.GetInt("GAME_FINISHED", 0) == 1;
            bool show48levelpopup = PlayerPrefs.GetInt("SHOW_48LEVEL_POPUP", 0) == 1;
            bool show48levelpopupfinal = PlayerPrefs.GetInt("SHOW_POPUP_FINAL_MSG", 0) == 1;

            PlayerPrefs.SetInt("LEVEL_MENU", 0);
            PlayerPrefs.SetInt("RELAX_MENU", 0);
            PlayerPrefs.SetInt("SHOW_48LEVEL_POPUP", 0);
            PlayerPrefs.SetInt("SHOW_POPUP_FINAL_MSG", 0);

            // Priority when several flags are set: game finished, then level menu, then relax
            // selector, then main menu. The two popup flags only matter for the level menu but are
            // cleared in every case.
            if (gamefinished == true)
            {
                m_Sound.FadeMusic(m_AudioMusic, 2.0f, 0.5f);
                PlayerPrefs.SetInt("GAME_FINISHED", 0);
                // Vamos al menu principal
                ChangeStateNow(new MenuStateMain());
            }
            else if (gotolevelmenu == true)
            {
                m_Sound.FadeMusic(m_AudioMusic, 2.0f, 0.5f);
                //Vamos al menu de los levels
                ChangeStateNow(new MenuStateLevels(show48levelpopup, show48levelpopupfinal));
            }
            else if (relax == true)
            {
                m_Sound.FadeMusic(m_AudioMusic, 2.0f, 0.5f);
                // Vamos al menu de racing o relax
                ChangeStateNow(new MenuStateSelector());
            }
            else
            {
                m_Sound.FadeMusic(m_AudioMusic, 2.0f, 0.5f);
                // Vamos al menu principal
                ChangeStateNow(new MenuStateMain());
            }
            m_bActive = true;
        }
    }

    public bool IsLoadingLevel()
    {
        return m_bLoadingLevel;
    }

    /// <summary>
    /// Ignores the call while m_bLoadingLevel is set, or while a fade would ignore the fade to
    /// black; the actual load waits for that fade to finish.
    /// </summary>
    public void LoadLevel(string name)
    {
        if (!m_bLoadingLevel && !m_Fader.IsFading())
        {
            m_bLoadingLevel = true;
            m_Sound.StopAll(5.0f);
            m_bBlackFade = true;
            m_szNewLevel = name;
            m_Fader.FadeIn(0.5f, OnFinishFadeNewLevel);
        }
    }
    public void LoadLevelNow(string name)
    {
        // Unlike LoadLevel this loads at once, with no fade and no reentry guard; the current
        // state gets its OnExit before the scene changes.
        m_Fader.SetLoading(true);
        
        if (m_CurrState != null)
        {
            m_CurrState.OnExit();
        }
        m_CurrState = null;
        m_NewState = null;
        m_Sound.StopAll();
        Application.LoadLevel(name);
        // Only the Level scene deactivates the menu; after any other scene the component stays
        // active but has no current state to forward to.
        if (name == "Level")
        {
            m_bActive = false;
        }
    }
    void OnLevelWasLoaded(int i)
    {
        m_bBlackFade = true;

        // Clearing the flag here lets LoadLevel run again once the new scene is in.
        m_bLoadingLevel = false;
    }

    void OnDisable()
    {
    }

    public FadeManager GetFader()
    {
        return m_Fader;
    }
    public MenuState.MenuType GetCurrentStateType()
    {
        // Requires a current state; it is null after Activate(false) or LoadLevelNow.
        return m_CurrState.GetMenuType();
    }
    public void ChangeState(MenuState newMenu)
    {
        // Deferred switch: the state is only stored here and entered by OnFinishFade when the
        // fade-in ends.
        m_NewState = newMenu;
        m_Fader.FadeIn(0.5f, OnFinishFade);
    }
    private void OnFinishFadeNewLevel(bool fadeIn)
    {
        // A true callback ends the covering fade started in LoadLevel and triggers the load; a
        // false one marks the screen as uncovered.
        if (fadeIn == true)
        {
            LoadLevelNow(m_szNewLevel);
            m_szNewLevel = string.Empty;
        }
        else
        {
            m_bBlackFade = false;
        }
    }
    private void OnFinishFade(bool fadeIn)
    {
        // On fade-in end the pending state replaces the current one; ChangeStateNow then starts a
        // fade-out with this same callback, whose false branch clears m_bBlackFade.
        if (fadeIn == true)
        {
            if (m_NewState != null)
            {
                ChangeStateNow(m_NewState);
                // Cleared after the switch, so a later callback with no new ChangeState does not
                // enter the same state again.
                m_NewState = null;
            }
        }
        else
        {
            m_bBlackFade = false;
        }
    }
    public void ChangeStateNow(MenuState newMenu)
    {
        // OnExit runs before the new OnEnter, so a state that changes shared styles, as
        // MenuStateHelpMain does, restores them before the next state reads them.
        if (m_CurrState != null)
        {
            m_CurrState.OnExit();
        }
        m_CurrState = newMenu;
        m_CurrState.OnEnter(this);
        // Pause menus skip the fade-out; every other state fades the screen back in after being
        // entered.
        if (newMenu.GetMenuType() != MenuState.MenuType.MENU_PAUSE)
        {
            m_Fader.FadeOut(0.5f, OnFinishFade);
        }

        m_Background.SwitchTexture();
    }

    void OnApplicationPause(bool bPaused)
    {
        // Sound stops while the app is paused, and the menu music restarts on resume.
        if (bPaused)
        {
            // Estamos pausados.
            m_Sound.StopAll();
        }
        else
        {
            // Estamos resumidos.
            // vamos a reproducir la melodia del menu.
            m_Sound.FadeMusic(m_AudioMusic, 2.0f, 0.5f);
        }
    }
    // Update is called once per frame
    void Update()
    {
        if (m_bActive)
        {

            if (m_CurrState != null)
            {
                m_CurrState.Update();
            }
        }
    }
    void OnGUI()
    {
        // Scales the 1024x768 design space to the screen: on a 2048x1536 display both factors are
        // 2, so a rect at x=40 lands at pixel 80. All rect constants in the menu states are in
        // these units.
        GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(Screen.width / 1024.0f, Screen.height / 768.0f, 1.0f));
        GUI.depth = 10;
        if (m_bActive == true)
        {
            if (m_CurrState != null)
            {
                m_CurrState.OnGUIManual();
            }
        }
        // Drawn after the state's GUI, so the parchment render texture and Pergamino overlay sit
        // on top of it; GUI.enabled is reset in case the state turned it off. The fader is drawn
        // last so a fade covers everything.
        GUI.enabled = true;
        GUI.DrawTexture(new Rect(0, 0, 1024.0f, 768.0f), m_TexturePergamino);
        m_Pergamino.OnGUIManual();

        m_Fader.OnGUIManual();

    }
    /// <summary>
    /// Draws the five help buttons left to right, button i using rects 3i to 3i+2 and label
    /// mHelpButtonLoc[i]; these are only textures and labels, so no clicks are handled here.
    /// </summary>
    public void DrawHelpButtons()
    {
        // Back
        GUI.DrawTexture(mHelpButtonRect[0], mTextureButton);
        GUI.DrawTexture(mHelpButtonRect[1], m_TextureBack);
        GUI.Label(mHelpButtonRect[2], mHelpButtonLoc[0], mHelpButtonStyle);

        // Exit
        GUI.DrawTexture(mHelpButtonRect[3], mTextureButton);
        GUI.DrawTexture(mHelpButtonRect[4], m_TextureExit);
        GUI.Label(mHelpButtonRect[5], mHelpButtonLoc[1], mHelpButtonStyle);

        // Herramientas
        GUI.DrawTexture(mHelpButtonRect[6], mTextureButton);
        GUI.DrawTexture(mHelpButtonRect[7], m_TextureTools);
        GUI.Label(mHelpButtonRect[8], mHelpButtonLoc[2], mHelpButtonStyle);

        // Help
        GUI.DrawTexture(mHelpButtonRect[9], mTextureButton);
        GUI.DrawTexture(mHelpButtonRect[10], m_TextureQuestion);
        GUI.Label(mHelpButtonRect[11], mHelpButtonLoc[3], mHelpButtonStyle);

        // Go!
        GUI.DrawTexture(mHelpButtonRect[12], mTextureButton);
        GUI.DrawTexture(mHelpButtonRect[13], m_TextureGo);
        GUI.Label(mHelpButtonRect[14], mHelpButtonLoc[4], mHelpButtonStyle);
    }

    public void ShowPopup()
    {
        // Picks the help texture by the language index, so m_TexturesHelp needs an entry for every
        // index the localization manager can return.
        GUI.DrawTexture(new Rect(486.4f, 649.6f, 393.6f, 102.4f), m_TexturesHelp[mLoc.GetLanguageIndex()]);
    }
        
}
