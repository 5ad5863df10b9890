/*
 * Drives the options screen of the menu. It loads per-profile settings from PlayerPrefs, lays out
 * six option rows with a left and a right arrow each on a 1024x768 canvas, and draws them on every
 * GUI pass. An arrow click goes through ProcessButtonAction, which records the direction and calls
 * the row's delegate; each toggle flips a flag and writes it under a key made of the current
 * profile index plus the setting name, such as "0SOUND_ON". Nickname edits land in
 * m_szCachedNickname from the text area, and Update copies them into m_szNickName and PlayerPrefs.
 * OnEnter must run first, since it builds the rectangles, delegates, styles and translated labels
 * that OnGUIManual reads.
 */
using UnityEngine;

public class MenuStateOptions : MenuState {
    /// <summary>
    /// Profile indices run from 0 to MAX_PROFILES - 1, and ChangePlayerSlotDelegate wraps within
    /// that range.
    /// </summary>
    public const int MAX_PROFILES = 3;
    private bool m_bShowTimer;
    private bool m_bHelperOn;
    private bool m_bLeftButtonPressed;
    private bool m_bIsPopup;
    private int m_iCurrProfile;
    /// <summary>
    /// Seconds left on the pressed-arrow highlight. ProcessButtonAction sets it to 0.1, and Update
    /// counts it down and clears m_iPressedButton once it drops below zero.
    /// </summary>
    private float m_fTimeClicked;
    private Vector2 m_LastScreenSize;
    /// <summary>
    /// One rect per option row. The index matches the row's label, action delegate and text
    /// delegate.
    /// </summary>
    private Rect[] m_ButtonsRect = new Rect[6];
    /// <summary>
    /// Arrow rects: index i is row i's left arrow and i + 6 is its right arrow, so i &lt; 6 means
    /// left and i % 6 gives the row.
    /// </summary>
    private Rect[] m_ClickButtons = new Rect[12];
    /// <summary>
    /// Popup frame, message area, confirm button and cancel button, in that order.
    /// </summary>
    private Rect[] mPopupRects = new Rect[4];
    private int m_iPressedButton = -1;

    //Language
    private string[] mLocTextsTable = new string[6];
    /// <summary>
    /// Label keys for the six rows, in row order; TranslateTexts fills mLocTextsTable from them.
    /// </summary>
    private static string[] sLocTextsTable = new string[] {
        "LTXT_LANG",
        "LTXT_SOUND",
        "LTXT_HELPER",
        "LTXT_SHOW_TIMER",
        "LTXT_FULL_SCREEN",
        "LTXT_PLAYER"
    };

    //Style
    private GUIStyle mRoundButtonStyle;
    private GUIStyle mTitlesStyle;
    private GUIStyle mOptionsStyle;

    public override void OnEnter(MainMenu menu) {
        base.OnEnter(menu);
        m_LastScreenSize = new Vector2(1024, 768);

        m_iCurrProfile = PlayerPrefs.GetInt("PROFILE", 0);
        // With no stored value, full screen, helper and sound default to on and the timer defaults
        // to off.
        m_bFullScreen = PlayerPrefs.GetInt(m_iCurrProfile + "FULL_SCREEN", 1) == 1;
        m_bShowTimer = PlayerPrefs.GetInt(m_iCurrProfile + "SHOW_TIMER", 0) == 1;
        m_bHelperOn = PlayerPrefs.GetInt(m_iCurrProfile + "HELPER_ON", 1) == 1;
        m_bSoundOn = PlayerPrefs.GetInt(m_iCurrProfile + "SOUND_ON", 1) == 1;

        uint iSet = 0;
        float x = 16f;
        float y = 24f;
        float w = 510.4f;
        float h = 133.6f;
        
        // Rows 0-2 fill the left column and rows 3-5 the right one. Each column starts at y 184
        // and steps by 133.6 * 0.95 = 126.92, so row 1 sits at y 310.92 and row 3 at x 512, y 184.
        // Each row's arrows are 80 wide, 40 below the row's top, at x + 22.4 and at x + 406.4.
        for (int i = 0; i < m_ButtonsRect.Length; i++)
        {
            if (i == 3) { x = 512f; y = 24f; iSet = 0; }
            m_ButtonsRect[i] = new Rect(x, 160 + y, w, h);
            y += h * 0.95f;

            m_ClickButtons[i + iSet] = new Rect(m_ButtonsRect[i].x + 22.4f, m_ButtonsRect[i].y + 40, 80, 81.6f);
            m_ClickButtons[i + 6 + iSet] = new Rect(m_ButtonsRect[i].x + w - 104f, m_ButtonsRect[i].y + 40, 80, 81.6f);
        }

        mActionsArray[0] = ChangeLanguageDelegate;
        mActionsArray[1] = ChangeSoundModeDelegate;
        mActionsArray[2] = ChangeHintModeDelegate;
        mActionsArray[3] = ChangeShowTimerDelegate;
        mActionsArray[4] = ChangeFullScreenDelegate;
        mActionsArray[5] = ChangePlayerSlotDelegate;

        // Row 5 has no text delegate, because OnGUIManual draws the nickname text area there
        // instead, so this array is one entry shorter.
        mActionsButtonText[0] = GetLanguageTextDelegate;
        mActionsButtonText[1] = GetSoundTextDelegate;
        mActionsButtonText[2] = GetHelperTextDelegate;
        mActionsButtonText[3] = GetShowTimerTextDelegate;
        mActionsButtonText[4] = GetFullScreenTextDelegate;

        // The popup is centred on the 1024x768 canvas. The frame spans x 192 to 832 and y 224 to
        // 544, and both buttons sit at y 432, with confirm at x 288 and cancel at x 528.
        float PopUpWidth = 640;
        float PopUpHeight = 320;
        float PopupLeft = 512 - (PopUpWidth * 0.5f);
        float PopupTop = 384 - (PopUpHeight * 0.5f);
        mPopupRects[0] = new Rect(PopupLeft, PopupTop, PopUpWidth, PopUpHeight);
        mPopupRects[1] = new Rect(PopupLeft + 64, PopupTop + 32, PopUpWidth - 128, PopUpHeight - 160);
        mPopupRects[2] = new Rect(512 - (PopUpWidth * 0.5f) + 96, 384 + (PopUpHeight * 0.5f) - 112, 208, 80);
        mPopupRects[3] = new Rect(512 + (PopUpWidth * 0.5f) - 304, 384 + (PopUpHeight * 0.5f) - 112, 208, 80);

        mRoundButtonStyle = m_Menu.m_GuiSkin.GetStyle("RoundButton");
        mTitlesStyle = m_Menu.m_GuiSkin.GetStyle("Titles");
        mOptionsStyle = m_Menu.m_GuiSkin.GetStyle("Options");

        // TranslateTexts also normalizes every profile's stored nickname, so the read below sees
        // the normalized value.
        TranslateTexts();

        string szPlayer = m_Menu.mLoc.Localize("LTXT_PLAYER") + " " + (m_iCurrProfile + 1);
        string szNickName = PlayerPrefs.GetString(m_iCurrProfile + "NICK", szPlayer); //Name
        // A stored "#_#" falls back to the default name. Both name fields start equal so Update
        // has nothing to save, and the name is written back so the key exists.
        m_szNickName = szNickName == "#_#" ? szPlayer : szNickName; //It's reserved
        m_szCachedNickname = m_szNickName;
        PlayerPrefs.SetString(m_iCurrProfile + "NICK", m_szNickName);
    }

    private void TranslateTexts() {
        for (int i = 0; i < MenuStateOptions.sLocTextsTable.Length; i++) {
            mLocTextsTable[i] = m_Menu.mLoc.Localize(MenuStateOptions.sLocTextsTable[i]);
        }

        m_Menu.InitHelpButtons();

        // Stored names containing "JUGADOR " or "PLAYER " are treated as default names and
        // rewritten in the current language, so a language switch renames them. After the loop,
        // m_szNickName holds the last profile's name, and Update then restores the current
        // profile's name from m_szCachedNickname.
        for (int i = 0; i < MenuStateOptions.MAX_PROFILES; i++) {
            string szPlayer = m_Menu.mLoc.Localize("LTXT_PLAYER") + " " + (i + 1);
            string szNickName = PlayerPrefs.GetString(i + "NICK", szPlayer); //Name
            bool spanishplayerName = szNickName.Contains("JUGADOR ");
            bool englishplayerName = szNickName.Contains("PLAYER ");
            m_szNickName = (szNickName == "#_#" || spanishplayerName || englishplayerName) ? szPlayer : szNickName; //It's reserved
            if (m_iCurrProfile == i) {
                m_szCachedNickname = m_szNickName;
            }
            PlayerPrefs.SetString(i + "NICK", m_szNickName);
        }
    }

    private delegate void ButtonActionDelegate();
    private delegate string ButtonActionTextDelegate();

    /// <summary>
    /// Each text delegate returns the localized value shown under its row label, and it is called
    /// on every GUI pass.
    /// </summary>
    private string GetSoundTextDelegate() { return m_Menu.mLoc.Localize(m_bSoundOn ? "LTXT_ON" : "LTXT_OFF"); }
    private string GetProfileTextDelegate() { return PlayerPrefs.GetString(m_iCurrProfile + "NICK", "cacota"); }
    /// <summary>
    /// The language key is "LTXT_" followed by whatever GetLanguage returns.
    /// </summary>
    private string GetLanguageTextDelegate() { return m_Menu.mLoc.Localize("LTXT_" + m_Menu.mLoc.GetLanguage()); }
    private string GetHelperTextDelegate() { return m_Menu.mLoc.Localize(m_bHelperOn ? "LTXT_ON" : "LTXT_OFF"); }
    private string GetShowTimerTextDelegate() { return m_Menu.mLoc.Localize(m_bShowTimer ? "LTXT_ON" : "LTXT_OFF"); }
    private string GetFullScreenTextDelegate() { return m_Menu.mLoc.Localize(m_bFullScreen ? "LTXT_ON" : "LTXT_OFF"); }

    private MenuStateOptions.ButtonActionDelegate[] mActionsArray = new MenuStateOptions.ButtonActionDelegate[6];
    private MenuStateOptions.ButtonActionTextDelegate[] mActionsButtonText = new MenuStateOptions.ButtonActionTextDelegate[5];

    private string m_szCachedNickname = "Unnamed";
    private string m_szNickName = "Unnamed";
    private bool m_bFullScreen = true;
    private bool m_bSoundOn = true;

    private void ChangeLanguageDelegate() {
        this.m_Menu.m_Sound.PlaySound(this.m_Menu.m_AudioClick, 0.3f, false);
        // The left arrow passes true, so the switch direction follows the flag set in
        // ProcessButtonAction. The labels are retranslated right after.
        this.m_Menu.mLoc.SwitchLanguage(this.m_bLeftButtonPressed);
        this.TranslateTexts();
    }

    private void ChangeShowTimerDelegate() {
        this.m_bShowTimer = !this.m_bShowTimer;
        PlayerPrefs.SetInt(this.m_iCurrProfile + "SHOW_TIMER", this.m_bShowTimer ? 1 : 0);
    }

    private void ChangeFullScreenDelegate() {
        this.m_bFullScreen = !this.m_bFullScreen;
        PlayerPrefs.SetInt(this.m_iCurrProfile + "FULL_SCREEN", this.m_bFullScreen ? 1 : 0);
        Screen.fullScreen = this.m_bFullScreen;
    }

    private void ChangeSoundModeDelegate() {
        this.m_Menu.m_Sound.PlaySound(this.m_Menu.m_AudioClick, 0.3f, false);
        this.m_bSoundOn = !this.m_bSoundOn;
        PlayerPrefs.SetInt(this.m_iCurrProfile + "SOUND_ON", this.m_bSoundOn ? 1 : 0);
        // Music and effects volume are set together, both to full or both to zero.
        SoundManager sManager = Object.FindObjectOfType(typeof(SoundManager)) as SoundManager;
        sManager.SetMusicVolume(this.m_bSoundOn ? 1 : 0);
        sManager.SetSoundsVolume(this.m_bSoundOn ? 1 : 0);
    }

    private void ChangeHintModeDelegate() {
        this.m_Menu.m_Sound.PlaySound(this.m_Menu.m_AudioClick, 0.3f, false);
        this.m_bHelperOn = !this.m_bHelperOn;
        PlayerPrefs.SetInt(this.m_iCurrProfile + "HELPER_ON", this.m_bHelperOn ? 1 : 0);
    }

    private void ChangePlayerSlotDelegate() {
        if (this.m_bLeftButtonPressed) {
            this.m_iCurrProfile--;
        } else {
            this.m_iCurrProfile++;
        }
        // The slot wraps both ways. From slot 2 the right arrow gives 3 and then 0; from slot 0
        // the left arrow gives -1 and then 2.
        if (this.m_iCurrProfile == MAX_PROFILES) {
            this.m_iCurrProfile = 0;
        } else if (this.m_iCurrProfile < 0) {
            this.m_iCurrProfile = MAX_PROFILES - 1;
        }

        string szPlayer = m_Menu.mLoc.Localize("LTXT_PLAYER") + " " + (this.m_iCurrProfile + 1);
        string szNickName = PlayerPrefs.GetString(this.m_iCurrProfile + "NICK", szPlayer); //Name
        m_szNickName = szNickName == "#_#" ? szPlayer : szNickName; //It's reserved
        // Both name fields get the loaded name, so Update does not write the old profile's name
        // over it.
        m_szCachedNickname = m_szNickName;
        PlayerPrefs.SetString(this.m_iCurrProfile + "NICK", m_szNickName);

        Debug.Log("Changing profile to " + szPlayer + " with nick " + m_szNickName);
        // Stored so that the next OnEnter starts on this slot.
        PlayerPrefs.SetInt("PROFILE", this.m_iCurrProfile);
    }

    public override void OnExit() {

    }

    public override MenuState.MenuType GetMenuType() {
        return MenuState.MenuType.MENU_OPTIONS;
    }

    public override void Update() {
        m_fTimeClicked -= Time.deltaTime;
        if (m_fTimeClicked < 0) {
            m_iPressedButton = -1;
        }

        // The text area writes into m_szCachedNickname. Any difference is copied into m_szNickName
        // and saved under the current profile's NICK key, which also persists names set by the
        // popup and by the empty-name check.
        if (m_szCachedNickname != m_szNickName) {
            m_szNickName = m_szCachedNickname;
            PlayerPrefs.SetString(m_iCurrProfile + "NICK", m_szNickName);
        }
    }

    void ProcessButtonAction(int iAction) {
        m_Menu.m_Sound.PlaySound(m_Menu.m_AudioClick, 0.3f, false);
        // Indices 0-5 are left arrows. For example, 11 is the player row's right arrow: the
        // direction is right and the action is 11 % 6 = 5, ChangePlayerSlotDelegate.
        m_bLeftButtonPressed = (iAction < 6);
        m_fTimeClicked = 0.1f;
        m_iPressedButton = iAction;
        mActionsArray[iAction % 6]();

        // This runs for the player row's arrows (5 and 11), after the slot change. A nickname that
        // is empty or all spaces is replaced by the localized default name.
        if (iAction % 6 == 5) {
            // An empty string also counts as empty, since the loop never clears the flag.
            bool bEmpty = true;
            for (int j = 0; j < m_szCachedNickname.Length; j++) {
                if (m_szCachedNickname[j] != ' ') {
                    bEmpty = false;
                    break;
                }
            }

            if (bEmpty) {
                string szPlayer = m_Menu.mLoc.Localize("LTXT_PLAYER") + " " + (m_iCurrProfile + 1);
                m_szCachedNickname = szPlayer;
            }
        }
    }

    private void ShowPopup() {
        GUI.DrawTexture(mPopupRects[0], m_Menu.m_TexturePopup);

        GUI.Label(mPopupRects[1], m_Menu.mLoc.Localize("LTXT_DELETE_MSG"), m_Menu.m_GuiSkin.label);

        if (GUI.Button(mPopupRects[2], m_Menu.mLoc.Localize("LTXT_CONFIRM"), m_Menu.m_GuiSkin.button)) {
            this.m_Menu.m_Sound.PlaySound(this.m_Menu.m_AudioClick, 0.3f, false);

            //Reset profile
            ConfigGame config = Object.FindObjectOfType(typeof(ConfigGame)) as ConfigGame;
            // ResetProfile receives the current slot index.
            config.ResetProfile(m_iCurrProfile);

            //Reset name Profile
            string szPlayer = m_Menu.mLoc.Localize("LTXT_PLAYER") + " " + (m_iCurrProfile + 1);
            // Only the cached name is set here; Update saves it on the next frame.
            m_szCachedNickname = szPlayer;

            m_bIsPopup = false;
        }

        if (GUI.Button(mPopupRects[3], m_Menu.mLoc.Localize("LTXT_CANCEL"), m_Menu.m_GuiSkin.button)) {
            m_bIsPopup = false;
        }
    }

    public override void OnGUIManual() {

        GUI.Label(new Rect(-32, -24, 1024, 112), m_Menu.mLoc.Localize("LTXT_OPTIONS"), mTitlesStyle);

        float w1 = 537.6f * 0.5f;
        float h1 = 193.92f * 0.5f;
        GUI.DrawTexture(new Rect(1024 - w1 + 24, 0, w1, h1), m_Menu.m_TextureLogoSmall);

        w1 = 323.84f * 0.5f;
        h1 = 25.60f * 0.5f;
        // The slogan texture is picked by the current language index.
        GUI.DrawTexture(new Rect(1024 - w1 - 32, 64, w1, h1), m_Menu.m_TextureSloganSmall[m_Menu.mLoc.GetLanguageIndex()]);

        // x serves both as the label's offset from the row's left edge and as the label's width.
        float x = 168f;
        for (int i = 0; i < m_ButtonsRect.Length; i++) {
            GUI.DrawTexture(m_ButtonsRect[i], m_Menu.m_TextureOption);
            GUI.Label(new Rect(m_ButtonsRect[i].x + x, m_ButtonsRect[i].y - 6.4f, x, 256 * 0.25f), mLocTextsTable[i], mOptionsStyle);

            if (i == 5) {
                GUI.SetNextControlName("NickArea");
                // Input is capped at 10 characters, and the control is named "NickArea" for GUI
                // focus calls.
                m_szCachedNickname = GUI.TextArea(new Rect(m_ButtonsRect[i].x + x - 56, m_ButtonsRect[i].y + 51.2f, 544 * 0.5f, 128 * 0.5f), m_szCachedNickname, 10, m_Menu.m_GuiSkin.textArea);
            } else {
                GUI.Label(new Rect(m_ButtonsRect[i].x + x, m_ButtonsRect[i].y + 51.2f, x, 256 * 0.25f), mActionsButtonText[i](), m_Menu.m_GuiSkin.label);
            }
        }

        // The arrows, credits, reset, back and help are disabled while the popup is open.
        GUI.enabled = !m_bIsPopup;
        for (int i = 0; i < m_ClickButtons.Length; i++) {
            // Buttons below index 6 use the left-arrow style and the rest use the right-arrow
            // style.
            if (GUI.Button(m_ClickButtons[i], string.Empty, m_Menu.m_GuiSkin.GetStyle(i < 6 ? "buttonoptionsleft" : "buttonoptionsright"))) {
                ProcessButtonAction(i);
            }
        }

        // Credits and back both save ConfigGame before leaving this state.
        if (GUI.Button(new Rect(240, 624, 256, 96), m_Menu.mLoc.Localize("LTXT_CREDITS"), m_Menu.m_GuiSkin.button)) {
            this.m_Menu.m_Sound.PlaySound(this.m_Menu.m_AudioClick, 0.3f, false);
            ConfigGame config = Object.FindObjectOfType(typeof(ConfigGame)) as ConfigGame;
            config.Save();
            m_Menu.ChangeState(new MenuStateCredits());
        }

        if (GUI.Button(new Rect(512 + 4, 624, 280, 96), m_Menu.mLoc.Localize("LTXT_RESET_PLAYER"), m_Menu.m_GuiSkin.button)) {
            // This only opens the popup; the reset happens on the popup's confirm button.
            m_bIsPopup = true;
        }

        if (GUI.Button(new Rect(28, 640, 149 * 0.8f, 149 * 0.8f), "BACK", mRoundButtonStyle)) {
            this.m_Menu.m_Sound.PlaySound(this.m_Menu.m_AudioClick, 0.3f, false);
            ConfigGame config = Object.FindObjectOfType(typeof(ConfigGame)) as ConfigGame;
            config.Save();
            m_Menu.ChangeState(new MenuStateMain());
        }
        GUI.DrawTexture(new Rect(60, 673.6f, 63 * 0.8f, 63 * 0.8f), m_Menu.m_TextureBack);

        if (GUI.Button(new Rect(876.8f, 640, 149 * 0.8f, 149 * 0.8f), "HELP", mRoundButtonStyle)) {
            this.m_Menu.m_Sound.PlaySound(this.m_Menu.m_AudioClick, 0.3f, false);
            this.m_Menu.ChangeState(new MenuStateHelpOptions());
        }
        GUI.DrawTexture(new Rect(912, 673.6f, 63 * 0.8f, 63 * 0.8f), m_Menu.m_TextureQuestion);

        // GUI is re-enabled before the popup is drawn, so its confirm and cancel buttons stay
        // clickable, and drawing the popup last places it over the screen.
        GUI.enabled = true;
        if (m_bIsPopup) {
            ShowPopup();
        }
    }
}
