/// <summary>
/// Runs the racing-mode level picker. It shows twelve level windows per page in a 4 by 3 grid and
/// locks them according to per-profile progress in PlayerPrefs. When an unlocked window is clicked,
/// it writes that stage's settings to PlayerPrefs and loads a scene named from the stage's ball and
/// ring counts. OnEnter must run first, because it reads progress, builds the grid and creates the
/// window objects, which OnExit destroys. Level clicks are ignored while the Pergamino object
/// reports unfinished pages or while either popup is showing.
/// </summary>
public class MenuStateLevels : MenuState {
  /// <summary>
  /// Slots per page. With 4 columns, 12 slots make 3 rows.
  /// </summary>
  public const int MAX_LEVELS_WINDOW = 12;
  private int m_iNumLevels;
  private int m_iBestLevel;
  private UnityEngine.Rect[] m_ButtonRectsLevels;
  /// <summary>
  /// Holds one instantiated window per slot for the whole visit. Changing page only rebinds their
  /// contents through RefreshLevelWindows.
  /// </summary>
  private LevelWindow[] m_Windows;
  private Pergamino m_Pergamino;
  private UnityEngine.Rect m_RectGoBack;
  private bool m_bShowFinalMessagePopup;
  private bool m_bShowPopup;
  /// <summary>
  /// Set by the click that closes a popup. The popup flags are cleared on the next Update, so that
  /// same click cannot also reach a level window.
  /// </summary>
  private bool m_bWaitOneFrame;
  /// <summary>
  /// Once this is set, later clicks are ignored, and every Update retries the load while the menu
  /// reports no level loading.
  /// </summary>
  private bool m_bSelected;
  private bool m_bShowHelp;
  private int m_iLevelSelected;
  private ConfigGame m_Config;
  private int m_iCurrPage;
  private int m_iCurrProfile;
  public MenuStateLevels (bool _bShowPopup, bool _bShowFinalMessagePopup) {
    this.m_bShowPopup = _bShowPopup;
    this.m_bShowFinalMessagePopup = _bShowFinalMessagePopup;
  }
  public override void OnEnter(MainMenu menu) {
    base.OnEnter(menu);
    UnityEngine.Debug.Log("===============> Entering Racing Mode");
    // Progress keys are the profile number joined to a name, so profile 2 reads "2SHOW_HELP" and
    // "2BEST_LEVEL".
    this.m_iCurrProfile = UnityEngine.PlayerPrefs.GetInt("PROFILE", 0);
    // Help shows only on a profile's first entry: the flag is read as 0 and then stored as 1 for
    // later visits.
    this.m_bShowHelp = UnityEngine.PlayerPrefs.GetInt(this.m_iCurrProfile + "SHOW_HELP", 0) == 0;
    UnityEngine.PlayerPrefs.SetInt(this.m_iCurrProfile + "SHOW_HELP", 1);
    UnityEngine.PlayerPrefs.SetInt("LEVEL_MENU", 0);
    this.m_Config = UnityEngine.Object.FindObjectOfType(typeof(ConfigGame)) as ConfigGame;
    // When no key is stored this is 0, so only the first level starts unlocked.
    this.m_iBestLevel = UnityEngine.PlayerPrefs.GetInt(this.m_iCurrProfile + "BEST_LEVEL");
    // The page is not stored per profile. UpdateLevels saves it when a level is picked, so the
    // next OnEnter reopens that page.
    this.m_iCurrPage = UnityEngine.PlayerPrefs.GetInt("LEVEL_PAGE", 0);
    // The paging arrows and the locked-final-level popup use this count, while window contents use
    // LevelManager.GetNumStages().
    this.m_iNumLevels = this.m_Config.GetNumLevels();
    this.m_ButtonRectsLevels = new UnityEngine.Rect[MenuStateLevels.MAX_LEVELS_WINDOW];
    this.m_Windows = new LevelWindow[MenuStateLevels.MAX_LEVELS_WINDOW];
    this.m_Pergamino = UnityEngine.Object.FindObjectOfType(typeof(Pergamino)) as Pergamino;
    this.m_Pergamino.RefreshPergamino(-1);
    this.GenerateLevelWindows();
  }
  private void GenerateLevelWindows() {
    // At 1024 by 768 both scales are 1. Buttons are then 147.75 by 146.2, and the column gap is
    // (1024 − 4·147.75 − 360) / 3 ≈ 24.33. The grid runs from x 180 to 844, leaving 180 on each
    // side.
    float scaleY = UnityEngine.Screen.height / 768f;
    float scaleX = UnityEngine.Screen.width / 1024f;
    float startY = 230f * scaleY;
    int columns = 4;
    float buttonWidth = (98.5f * scaleX) * 1.5f;
    float buttonHeight = (86f * scaleY) * 1.7f;
    float marginX = 180f * scaleX;
    float spacingX = (((1024f * scaleX) - (buttonWidth * columns)) - (marginX * 2)) / (columns - 1);
    float posX = marginX;
    float posY = startY;
    for (int index = 0; index < MenuStateLevels.MAX_LEVELS_WINDOW; index++) {
      // posX and posY are slot centers. Slot 0 gives 180 + 73.875 = 253.875, and the rect below
      // subtracts half a button to get its corner.
      posX = (marginX + ((index % columns) * buttonWidth)) + ((index % columns) * spacingX) + (buttonWidth * 0.5f);
      // Integer division already yields the row index. The 20-pixel row gap is not scaled, so at
      // 768 pixels high the rows sit 166.2 apart, starting at y 230.
      posY = ((buttonHeight + 20f) * UnityEngine.Mathf.FloorToInt(index / columns)) + startY;
      this.m_ButtonRectsLevels[index] = new UnityEngine.Rect(posX - (buttonWidth * 0.5f), posY - (buttonHeight * 0.5f), buttonWidth, buttonHeight);
      UnityEngine.GameObject windowObject = UnityEngine.Object.Instantiate(this.m_Menu.m_LevelWindow, this.m_Menu.transform.position, UnityEngine.Quaternion.identity) as UnityEngine.GameObject;
      this.m_Windows[index] = windowObject.GetComponent<LevelWindow>();
      this.m_Windows[index].SetSize(scaleY * 0.82f);
      this.m_Windows[index].SetPos(posX, posY);
    }
    this.RefreshLevelWindows();
  }
  private void RefreshLevelWindows() {
    LevelManager levelManager = UnityEngine.Object.FindObjectOfType(typeof(LevelManager)) as LevelManager;
    for (int slot = 0; slot < MenuStateLevels.MAX_LEVELS_WINDOW; slot++) {
      // For example, page 1, slot 3 shows level index 15, and its label reads 16 because of the +1
      // below.
      int levelIndex = (MenuStateLevels.MAX_LEVELS_WINDOW * this.m_iCurrPage) + slot;
      // A slot past the last level (a last page that is not full) is hidden and locked.
      bool hasLevel = levelIndex < levelManager.GetNumStages();
      this.m_Windows[slot].gameObject.active = hasLevel;
      if (!hasLevel) {
        this.m_Windows[slot].ShowLock(true);
        continue;
      }
      // The last stage stays locked unless every earlier stage has a stored score of at least 3,
      // even when BEST_LEVEL already reaches it. Otherwise an index is unlocked when it is at most
      // BEST_LEVEL.
      bool isFinalLevel = (levelManager.GetNumStages() - 1) == levelIndex;
      bool isLocked = levelIndex > this.m_iBestLevel;
      if (isFinalLevel) {
        for (int prevLevel = 0; prevLevel < (levelManager.GetNumStages() - 1); prevLevel++) {
          if (UnityEngine.PlayerPrefs.GetInt(this.m_iCurrProfile + "SCORE_LEVEL_" + prevLevel, 0) < 3) {
            isLocked = true;
          }
        }
      }
      this.m_Windows[slot].ShowLock(isLocked);
      int score = UnityEngine.PlayerPrefs.GetInt(this.m_iCurrProfile + "SCORE_LEVEL_" + levelIndex, 0);
      this.m_Windows[slot].EnableStars(score);
      this.m_Windows[slot].SetNumberText(this.m_Menu.mLoc.Localize("LTXT_LEVEL") + " " + (levelIndex + 1).ToString());
      this.m_Windows[slot].SetColorText(isLocked ? UnityEngine.Color.black : UnityEngine.Color.white);
      LevelManager.SStageData stageData = levelManager.GetStageData(levelIndex);
      this.m_Windows[slot].SetNumBallsText(stageData.iNumBalls + " " + this.m_Menu.mLoc.Localize("LTXT_BALLS"));
      this.m_Windows[slot].SetNumRingsText(stageData.iNumCercles + " " + this.m_Menu.mLoc.Localize("LTXT_RINGS"));
      this.m_Windows[slot].SetNumMovesText(stageData.Moves.Count + " " + this.m_Menu.mLoc.Localize("LTXT_MOVES").ToUpper());
      this.m_Windows[slot].DrawAurea(isFinalLevel);
    }
  }
  public override void OnExit() {
    for (int index = 0; index < this.m_Windows.Length; index++) {
      // The check skips window objects that Unity has already destroyed.
      if (this.m_Windows[index]) {
        this.m_Windows[index].OnDestroy();
      }
    }
    this.m_Pergamino.HideAll(true);
    this.m_Windows = null;
  }
  public override MenuState.MenuType GetMenuType() {
    return MenuState.MenuType.MENU_LEVELS;
  }
  private void UpdateLevels() {
    if (this.m_bSelected) {
      if (!this.m_Menu.IsLoadingLevel()) {
        // Everything the gameplay scene reads is passed through PlayerPrefs before LoadLevel: the
        // level index, the mode flags, and the stage's ball, move and ring counts.
        UnityEngine.PlayerPrefs.SetInt("CURR_LEVEL", this.m_iLevelSelected);
        LevelManager levelManager = UnityEngine.Object.FindObjectOfType(typeof(LevelManager)) as LevelManager;
        LevelManager.SStageData stageData = levelManager.GetStageData(this.m_iLevelSelected);
        int numBalls = stageData.iNumBalls;
        int numRings = stageData.iNumCercles;
        // The scene name depends only on the ball and ring counts, so 6 balls and 3 rings give
        // "Level_6_3". The move count is passed separately.
        string levelName = "Level_" + numBalls + "_" + numRings;
        UnityEngine.PlayerPrefs.SetInt("RELAX_MODE", 0);
        UnityEngine.PlayerPrefs.SetInt("RACING_MODE", 1);
        UnityEngine.PlayerPrefs.SetInt("NUM_BALLS_ADVENTURE", numBalls);
        UnityEngine.PlayerPrefs.SetInt("NUM_MOVES_ADVENTURE", stageData.Moves.Count);
        UnityEngine.PlayerPrefs.SetInt("NUM_RINGS_ADVENTURE", numRings);
        UnityEngine.PlayerPrefs.SetInt("LEVEL_PAGE", this.m_iCurrPage);
        UnityEngine.Debug.Log("===============> Level Selected " + this.m_iLevelSelected + ", name: " + levelName + ", num balls " + numBalls + ", Num rings " + numRings + ", num moves " + stageData.Moves.Count);
        this.m_Menu.LoadLevel(levelName);
      }
    }
    else {
      if (UnityEngine.Input.GetMouseButtonDown(0) && this.m_Pergamino.ArePagesFinished() && !this.m_bShowPopup && !this.m_bShowFinalMessagePopup) {
        // Input.mousePosition counts y from the bottom while the rects count from the top, so y is
        // flipped.
        UnityEngine.Vector3 mousePos = new UnityEngine.Vector3(UnityEngine.Input.mousePosition.x, UnityEngine.Screen.height - UnityEngine.Input.mousePosition.y, 0f);
        for (int slot = 0; slot < MenuStateLevels.MAX_LEVELS_WINDOW; slot++) {
          if (this.m_ButtonRectsLevels[slot].Contains(mousePos)) {
            bool isLocked = this.m_Windows[slot].IsLocked();
            if (isLocked) {
              // Only the last level, as counted by m_iNumLevels, opens the locked popup; other
              // locked levels do nothing. The return stops the loop, but Update still calls
              // UpdateGoBack.
              if ((this.m_iCurrPage * MenuStateLevels.MAX_LEVELS_WINDOW) + slot == (this.m_iNumLevels - 1)) {
                this.m_bShowPopup = true;
              }
              return;
            }
            this.m_Menu.m_Sound.PlaySoundWithPitch(this.m_Menu.m_AudioButton, 0.5f, false, 1f);
            this.m_Windows[slot].Vibrate();
            this.m_bSelected = true;
            this.m_iLevelSelected = (this.m_iCurrPage * MenuStateLevels.MAX_LEVELS_WINDOW) + slot;
          }
        }
      }
    }
  }
  public override void Update() {
    if (UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.R)) {
      // Pressing R stores a best level equal to the level count. This unlocks every index from the
      // next OnEnter, because m_iBestLevel is not changed here, and the final level still needs
      // its scores.
      UnityEngine.PlayerPrefs.SetInt(this.m_iCurrProfile + "BEST_LEVEL", this.m_iNumLevels);
    }
    // This runs before the popup check, so flags marked by the previous frame's click are cleared
    // one frame after that click.
    if (this.m_bWaitOneFrame) {
      this.m_bShowPopup = false;
      this.m_bShowFinalMessagePopup = false;
      this.m_bWaitOneFrame = false;
    }
    if (this.m_bShowPopup || this.m_bShowFinalMessagePopup) {
      if (UnityEngine.Input.GetMouseButtonDown(0)) {
        this.m_bWaitOneFrame = true;
      }
    }
    this.UpdateLevels();
    this.UpdateGoBack();
  }
  private void UpdateGoBack() {
    // Unlike level clicks, this check does not wait for the popups to close.
    if (UnityEngine.Input.GetMouseButtonDown(0) && this.m_Pergamino.ArePagesFinished()) {
      UnityEngine.Vector3 mousePos = new UnityEngine.Vector3(UnityEngine.Input.mousePosition.x, UnityEngine.Screen.height - UnityEngine.Input.mousePosition.y, 0f);
      if (this.m_RectGoBack.Contains(mousePos)) {
        this.m_Menu.m_Sound.PlaySound(this.m_Menu.m_AudioClick, 0.3f, false);
        this.m_Menu.m_Sound.PlaySoundWithPitch(this.m_Menu.m_AudioButton, 0.5f, false, 1.2f);
        this.m_Menu.ChangeState(new MenuStateMain());
      }
    }
  }
  private void UpdateShowPopup() {
    if (this.m_bShowPopup) {
      // The 500 by 200 box at (262, 284) is centered on a 1024 by 768 screen, with the text inset
      // 50 across and 25 down.
      UnityEngine.GUI.DrawTexture(new UnityEngine.Rect(262f, 284f, 500f, 200f), this.m_Menu.m_TexturePopup);
      UnityEngine.GUI.Label(new UnityEngine.Rect(312f, 309f, 400f, 150f), this.m_Menu.mLoc.Localize("LTXT_LEVEL_LOCKED"), this.m_Menu.m_GuiSkin.label);
    }
    if (this.m_bShowFinalMessagePopup) {
      UnityEngine.GUI.DrawTexture(new UnityEngine.Rect(262f, 284f, 500f, 200f), this.m_Menu.m_TexturePopup);
      UnityEngine.GUI.Label(new UnityEngine.Rect(312f, 309f, 400f, 150f), this.m_Menu.mLoc.Localize("LTXT_FINAL_MSG_LOCKED"), this.m_Menu.m_GuiSkin.label);
    }
  }
  public override void OnGUIManual() {
    this.UpdateShowPopup();
    // Everything drawn after this line is inert while the Pergamino pages are unfinished or a
    // popup is open.
    UnityEngine.GUI.enabled = this.m_Pergamino.ArePagesFinished() && !this.m_bShowPopup && !this.m_bShowFinalMessagePopup;
    UnityEngine.GUI.DrawTexture(new UnityEngine.Rect(139.2f, 0f, 745.6f, 221.6f), this.m_Menu.m_TextureRacingMode);
    float width = 268.8f;
    float height = 96.96f;
    // The small logo starts at 1024 − 268.8 + 24 = 779.2, so it runs 24 past the right edge.
    UnityEngine.GUI.DrawTexture(new UnityEngine.Rect(1024f - width + 24f, 0f, width, height), this.m_Menu.m_TextureLogoSmall);
    width = 161.92f;
    height = 12.8f;
    UnityEngine.GUI.DrawTexture(new UnityEngine.Rect(1024f - width - 32f, 64f, width, height), this.m_Menu.m_TextureSloganSmall[this.m_Menu.mLoc.GetLanguageIndex()]);
    if (this.m_iCurrPage > 0) {
      if (UnityEngine.GUI.Button(new UnityEngine.Rect(16f, 336f, 96f, 104f), string.Empty, this.m_Menu.m_GuiSkin.GetStyle("LeftButton"))) {
        this.m_Menu.m_Sound.PlaySound(this.m_Menu.m_AudioClick, 0.3f, false);
        this.m_iCurrPage--;
        this.RefreshLevelWindows();
      }
    }
    // With 30 levels, pages 0 and 1 show the right arrow (12 and 24 are below 30) and page 2 does
    // not (36 is not), which gives three pages.
    if (((this.m_iCurrPage + 1) * MenuStateLevels.MAX_LEVELS_WINDOW) < this.m_iNumLevels) {
      if (UnityEngine.GUI.Button(new UnityEngine.Rect(912f, 336f, 96f, 104f), string.Empty, this.m_Menu.m_GuiSkin.GetStyle("RightButton"))) {
        this.m_Menu.m_Sound.PlaySound(this.m_Menu.m_AudioClick, 0.3f, false);
        this.m_iCurrPage++;
        this.RefreshLevelWindows();
      }
    }
    if (UnityEngine.GUI.Button(new UnityEngine.Rect(16f, 640f, 119.2f, 119.2f), string.Empty, this.m_Menu.m_GuiSkin.GetStyle("RoundButton"))) {
      this.m_Menu.m_Sound.PlaySound(this.m_Menu.m_AudioClick, 0.3f, false);
      this.m_Menu.ChangeState(new MenuStateMain());
    }
    UnityEngine.GUI.DrawTexture(new UnityEngine.Rect(48f, 674.4f, 50.4f, 50.4f), this.m_Menu.m_TextureBack);
    if (UnityEngine.GUI.Button(new UnityEngine.Rect(891.2f, 640f, 119.2f, 119.2f), "RIGHT", this.m_Menu.m_GuiSkin.GetStyle("RoundButton"))) {
      this.m_Menu.m_Sound.PlaySound(this.m_Menu.m_AudioClick, 0.3f, false);
      this.m_Menu.ChangeState(new MenuStateHelpRacing());
    }
    UnityEngine.GUI.DrawTexture(new UnityEngine.Rect(924f, 674.4f, 50.4f, 50.4f), this.m_Menu.m_TextureQuestion);
    // The enabled state is saved so that each chapter can combine it with its own unlock flag, and
    // so it can be restored after the loop.
    bool guiEnabled = UnityEngine.GUI.enabled;
    float chapterWidth = 147.2f;
    float chapterY = 662.4f;
    // The bound is inclusive, so there are TOTAL_CHAPTERS + 1 buttons. Chapter n sits at x 128 +
    // 147.2·n, and the last one is 35.2 wider.
    for (int chapter = 0; chapter <= Pergamino.TOTAL_CHAPTERS; chapter++) {
      // A chapter button works only when the profile's "PERGAMINO_<n>" key is 1.
      UnityEngine.GUI.enabled = guiEnabled && UnityEngine.PlayerPrefs.GetInt(this.m_iCurrProfile + "PERGAMINO_" + chapter, 0) == 1;
      string chapterText = this.m_Menu.mLoc.Localize("LTXT_CHAPTER_" + chapter);
      if (UnityEngine.GUI.Button(new UnityEngine.Rect(128f + (chapterWidth * chapter), chapterY, (chapter == Pergamino.TOTAL_CHAPTERS) ? chapterWidth + 35.2f : chapterWidth, 72f), chapterText, this.m_Menu.m_GuiSkin.GetStyle("buttonchapter"))) {
        this.m_Pergamino.ShowChapter(chapter);
      }
    }
    UnityEngine.GUI.enabled = guiEnabled;
    // The flag stays true for the whole visit, so ShowPopup is called on every GUI pass.
    if (this.m_bShowHelp) {
      this.m_Menu.ShowPopup();
    }
  }
}
