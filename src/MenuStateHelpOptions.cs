/// <summary>
/// Shows the help page for the options screen. OnEnter borrows the skin's shared "TIMES14" style
/// and centers its text, and OnExit puts the old alignment back. While the page is up, OnGUIManual
/// draws a title, twelve localized paragraphs in two columns and a footer, and Update sends any
/// left click on to the options menu.
/// </summary>
public class MenuStateHelpOptions : MenuState {
  /// <summary>
  /// Alignment the style had before OnEnter. It is only valid after OnEnter has run, and OnExit
  /// writes it back.
  /// </summary>
  private UnityEngine.TextAnchor mOldTextAnchor;
  public MenuStateHelpOptions () {
  }
  public override void OnEnter(MainMenu menu) {
    base.OnEnter(menu);
    // GetStyle returns the skin's own style object, so the alignment change below is seen by every
    // user of "TIMES14" until OnExit undoes it.
    this.m_GuiStyle = this.m_Menu.m_GuiSkin.GetStyle("TIMES14");
    this.mOldTextAnchor = this.m_GuiStyle.alignment;
    this.m_GuiStyle.alignment = UnityEngine.TextAnchor.UpperCenter;
  }
  public override void OnExit() {
    this.m_GuiStyle.alignment = this.mOldTextAnchor;
  }
  /// <summary>
  /// Reports the same menu type as the racing and relax help pages in this document.
  /// </summary>
  public override MenuState.MenuType GetMenuType() {
    return MenuState.MenuType.MENU_HELP_MAIN;
  }
  public override void Update() {
    // A click anywhere leaves the page, because there is no hit test.
    if (UnityEngine.Input.GetMouseButtonDown(0)) {
      this.m_Menu.m_Sound.PlaySound(this.m_Menu.m_AudioClick, 0.3f, false);
      this.m_Menu.ChangeState(new MenuStateOptions());
    }
  }
  public override void OnGUIManual() {
    UnityEngine.GUI.Label(new UnityEngine.Rect(0f, 0f, 1024f, 112f), this.m_Menu.mLoc.Localize("LTXT_HELP"), this.m_Menu.m_GuiSkin.GetStyle("Titles"));
    // The left column is at x 16 and the right column at x 512, each 464 wide, paired row by row
    // at y 192, 224, 304, 336, 400 and 432. The last row of each column is 32 narrower.
    UnityEngine.GUI.Label(new UnityEngine.Rect(16f, 192f, 464f, 160f), this.m_Menu.mLoc.Localize("LTXT_HELP_OPTIONS_DESC"), this.m_GuiStyle);
    UnityEngine.GUI.Label(new UnityEngine.Rect(16f, 224f, 464f, 160f), this.m_Menu.mLoc.Localize("LTXT_HELP_OPTIONS_DESC2"), this.m_GuiStyle);
    UnityEngine.GUI.Label(new UnityEngine.Rect(16f, 304f, 464f, 160f), this.m_Menu.mLoc.Localize("LTXT_HELP_OPTIONS_DESC3"), this.m_GuiStyle);
    UnityEngine.GUI.Label(new UnityEngine.Rect(16f, 336f, 464f, 160f), this.m_Menu.mLoc.Localize("LTXT_HELP_OPTIONS_DESC4"), this.m_GuiStyle);
    UnityEngine.GUI.Label(new UnityEngine.Rect(16f, 400f, 464f, 160f), this.m_Menu.mLoc.Localize("LTXT_HELP_OPTIONS_DESC5"), this.m_GuiStyle);
    UnityEngine.GUI.Label(new UnityEngine.Rect(16f, 432f, 432f, 160f), this.m_Menu.mLoc.Localize("LTXT_HELP_OPTIONS_DESC6"), this.m_GuiStyle);
    UnityEngine.GUI.Label(new UnityEngine.Rect(512f, 192f, 464f, 160f), this.m_Menu.mLoc.Localize("LTXT_HELP_OPTIONS_DESC7"), this.m_GuiStyle);
    UnityEngine.GUI.Label(new UnityEngine.Rect(512f, 224f, 464f, 160f), this.m_Menu.mLoc.Localize("LTXT_HELP_OPTIONS_DESC8"), this.m_GuiStyle);
    UnityEngine.GUI.Label(new UnityEngine.Rect(512f, 304f, 464f, 160f), this.m_Menu.mLoc.Localize("LTXT_HELP_OPTIONS_DESC9"), this.m_GuiStyle);
    UnityEngine.GUI.Label(new UnityEngine.Rect(512f, 336f, 464f, 160f), this.m_Menu.mLoc.Localize("LTXT_HELP_OPTIONS_DESC10"), this.m_GuiStyle);
    UnityEngine.GUI.Label(new UnityEngine.Rect(512f, 400f, 464f, 160f), this.m_Menu.mLoc.Localize("LTXT_HELP_OPTIONS_DESC11"), this.m_GuiStyle);
    UnityEngine.GUI.Label(new UnityEngine.Rect(512f, 432f, 432f, 160f), this.m_Menu.mLoc.Localize("LTXT_HELP_OPTIONS_DESC12"), this.m_GuiStyle);
    // The two divider lines mirror each other: the left spans 16 to 300.8 and the right spans
    // 723.2 to 1008, each 16 in from an edge of the 1024-wide title band.
    UnityEngine.GUI.DrawTexture(new UnityEngine.Rect(16f, 568f, 284.8f, 12.8f), this.m_Menu.m_TextureLine);
    UnityEngine.GUI.DrawTexture(new UnityEngine.Rect(723.2f, 568f, 284.8f, 12.8f), this.m_Menu.m_TextureLine);
    // The 368-wide label runs from 328 to 696, centered on x 512 between the two lines.
    UnityEngine.GUI.Label(new UnityEngine.Rect(328f, 560f, 368f, 64f), this.m_Menu.mLoc.Localize("LTXT_BUTTON_SIGN"), this.m_GuiStyle);
    this.m_Menu.DrawHelpButtons();
  }
}
