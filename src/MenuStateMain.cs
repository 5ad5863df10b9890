/// <summary>
/// Draws the main menu. OnEnter fixes every button and texture rect in the 1024-wide layout, mutes
/// sound if the profile turned it off, and caches the localized labels. Each GUI pass then draws
/// the logo, the slogan and six buttons. The racing and relax buttons switch to their menu states,
/// the tutorial button writes its settings to PlayerPrefs and loads a scene directly, and the three
/// round buttons open options, quit the application, or open the help menu.
/// </summary>
public class MenuStateMain : MenuState {
  private UnityEngine.GUIStyle mRoundButtonStyle;
  private UnityEngine.Rect[] m_ButtonsRect;
  private UnityEngine.Rect[] m_TextureRects;
  /// <summary>
  /// Filled once in OnEnter, so a language change made while this state is active only shows after
  /// the state is entered again.
  /// </summary>
  private string[] m_Localizations;
  public MenuStateMain () {
    this.m_ButtonsRect = new UnityEngine.Rect[6];
    this.m_TextureRects = new UnityEngine.Rect[5];
    this.m_Localizations = new string[4];
  }
  public override void OnEnter(MainMenu menu) {
    base.OnEnter(menu);
    UnityEngine.Debug.Log("===============> Entering Main Menu");
    float buttonWidth = 348.8f;
    float buttonHeight = 120f;
    // Buttons 0 and 1 (racing and relax) are stacked, 348.8 wide and centered on x 512. Button 2
    // is the tutorial button at 70% size: 244.16 by 84, starting at x 389.92.
    this.m_ButtonsRect[0] = new UnityEngine.Rect(512f - (buttonWidth * 0.5f), 240f, buttonWidth, buttonHeight);
    this.m_ButtonsRect[1] = new UnityEngine.Rect(512f - (buttonWidth * 0.5f), 360f, buttonWidth, buttonHeight);
    this.m_ButtonsRect[2] = new UnityEngine.Rect(512f - ((buttonWidth * 0.5f) * 0.7f), 504f, buttonWidth * 0.7f, buttonHeight * 0.7f);
    // The round buttons are 3 for help in the middle (452.4 + 59.6 = 512), 4 for quit on the left
    // and 5 for options on the right.
    this.m_ButtonsRect[3] = new UnityEngine.Rect(452.4f, 640f, 119.2f, 119.2f);
    this.m_ButtonsRect[4] = new UnityEngine.Rect(28f, 640f, 119.2f, 119.2f);
    this.m_ButtonsRect[5] = new UnityEngine.Rect(879.2f, 640f, 119.2f, 119.2f);
    float textureWidth = 745.6f;
    float textureHeight = 269.6f;
    this.m_TextureRects[0] = new UnityEngine.Rect(512f - (textureWidth * 0.5f), 0f, textureWidth, textureHeight);
    textureWidth = 404f;
    textureHeight = 32f;
    this.m_TextureRects[1] = new UnityEngine.Rect(512f - (textureWidth * 0.5f), 166.4f, textureWidth, textureHeight);
    // The icons are 50.4 square at y 674.4, which puts their centers at 699.6, the vertical middle
    // of the round buttons.
    this.m_TextureRects[2] = new UnityEngine.Rect(912f, 674.4f, 50.4f, 50.4f);
    this.m_TextureRects[3] = new UnityEngine.Rect(60f, 674.4f, 50.4f, 50.4f);
    this.m_TextureRects[4] = new UnityEngine.Rect(484f, 674.4f, 50.4f, 50.4f);
    int profile = UnityEngine.PlayerPrefs.GetInt("PROFILE", 0);
    // A stored 0 means sound is off, and a missing key reads as on. This code only mutes; it never
    // raises the volume.
    if (UnityEngine.PlayerPrefs.GetInt(profile + "SOUND_ON", 1) == 0) {
      SoundManager soundManager = UnityEngine.Object.FindObjectOfType(typeof(SoundManager)) as SoundManager;
      soundManager.SetMusicVolume(0f);
      soundManager.SetSoundsVolume(0f);
    }
    this.m_Localizations[0] = this.m_Menu.mLoc.Localize("LTXT_RACING_MODE");
    this.m_Localizations[1] = this.m_Menu.mLoc.Localize("LTXT_RELAX_MODE");
    this.m_Localizations[2] = this.m_Menu.mLoc.Localize("LTXT_TUTORIAL");
    this.m_Localizations[3] = this.m_Menu.mLoc.Localize("LTXT_OPTIONS");
    this.mRoundButtonStyle = this.m_Menu.m_GuiSkin.GetStyle("RoundButton");
  }
  public override void OnExit() {
  }
  public override MenuState.MenuType GetMenuType() {
    return MenuState.MenuType.MENU_MAIN;
  }
  public override void OnGUIManual() {
    UnityEngine.GUI.DrawTexture(this.m_TextureRects[0], this.m_Menu.m_TextureLogo);
    UnityEngine.GUI.DrawTexture(this.m_TextureRects[1], this.m_Menu.m_TextureSlogan[this.m_Menu.mLoc.GetLanguageIndex()]);
    if (UnityEngine.GUI.Button(this.m_ButtonsRect[0], this.m_Localizations[0], this.m_Menu.m_GuiSkin.button)) {
      this.m_Menu.m_Sound.PlaySoundToEnd(this.m_Menu.m_AudioMotor);
      // Both mode buttons clear the TUTORIAL flag that the tutorial button sets to 1.
      UnityEngine.PlayerPrefs.SetInt("TUTORIAL", 0);
      this.m_Menu.ChangeState(new MenuStateLevels(false, false));
    }
    if (UnityEngine.GUI.Button(this.m_ButtonsRect[1], this.m_Localizations[1], this.m_Menu.m_GuiSkin.button)) {
      this.m_Menu.m_Sound.PlaySoundToEnd(this.m_Menu.m_AudioPiano);
      UnityEngine.PlayerPrefs.SetInt("TUTORIAL", 0);
      this.m_Menu.ChangeState(new MenuStateSelector());
    }
    if (UnityEngine.GUI.Button(this.m_ButtonsRect[2], this.m_Localizations[2], this.m_Menu.m_GuiSkin.button)) {
      this.m_Menu.m_Sound.PlaySound(this.m_Menu.m_AudioClick, 0.3f, false);
      UnityEngine.PlayerPrefs.SetInt("TUTORIAL", 1);
      UnityEngine.PlayerPrefs.SetInt("RELAX_MODE", 0);
      UnityEngine.PlayerPrefs.SetInt("RACING_MODE", 0);
      int profile = UnityEngine.PlayerPrefs.GetInt("PROFILE", 0);
      // Unlike the level picker's ADVENTURE keys, these keys are prefixed with the profile number.
      // The scene name has the same Level_ form, but with fixed numbers.
      UnityEngine.PlayerPrefs.SetInt(profile + "NUM_BALLS", 10);
      UnityEngine.PlayerPrefs.SetInt(profile + "NUM_MOVES", 2);
      this.m_Menu.LoadLevel("Level_10_2");
    }
    if (UnityEngine.GUI.Button(this.m_ButtonsRect[5], this.m_Localizations[3], this.mRoundButtonStyle)) {
      this.m_Menu.m_Sound.PlaySound(this.m_Menu.m_AudioClick, 0.3f, false);
      this.m_Menu.ChangeState(new MenuStateOptions());
    }
    UnityEngine.GUI.DrawTexture(this.m_TextureRects[2], this.m_Menu.m_TextureTools);
    // This button always quits, even on iPhone, where the icon drawn over it is the FB texture
    // instead of the exit texture.
    if (UnityEngine.GUI.Button(this.m_ButtonsRect[4], "LEFT", this.mRoundButtonStyle)) {
      this.m_Menu.m_Sound.PlaySound(this.m_Menu.m_AudioClick, 0.3f, false);
      UnityEngine.Application.Quit();
    }
    UnityEngine.GUI.DrawTexture(this.m_TextureRects[3], (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.IPhonePlayer) ? this.m_Menu.m_TextureFB : this.m_Menu.m_TextureExit);
    if (UnityEngine.GUI.Button(this.m_ButtonsRect[3], "RIGHT", this.mRoundButtonStyle)) {
      this.m_Menu.m_Sound.PlaySound(this.m_Menu.m_AudioClick, 0.3f, false);
      this.m_Menu.ChangeState(new MenuStateHelpMain());
    }
    UnityEngine.GUI.DrawTexture(this.m_TextureRects[4], this.m_Menu.m_TextureQuestion);
  }
}
