/// <summary>
/// Shows the relax-mode help page, reusing the same borrow-and-restore of the shared "TIMES14"
/// alignment. Any left click goes to the selector state, which is where the main menu's relax
/// button also leads.
/// </summary>
public class MenuStateHelpRelax : MenuState {
  private UnityEngine.TextAnchor mOldTextAnchor;
  public MenuStateHelpRelax () {
  }
  public override void OnEnter(MainMenu menu) {
    base.OnEnter(menu);
    this.m_GuiStyle = this.m_Menu.m_GuiSkin.GetStyle("TIMES14");
    // The old value is saved before the change so that OnExit can undo it on the shared style.
    this.mOldTextAnchor = this.m_GuiStyle.alignment;
    this.m_GuiStyle.alignment = UnityEngine.TextAnchor.UpperCenter;
  }
  public override void OnExit() {
    this.m_GuiStyle.alignment = this.mOldTextAnchor;
  }
  public override MenuState.MenuType GetMenuType() {
    return MenuState.MenuType.MENU_HELP_MAIN;
  }
  public override void Update() {
    if (UnityEngine.Input.GetMouseButtonDown(0)) {
      this.m_Menu.m_Sound.PlaySound(this.m_Menu.m_AudioClick, 0.3f, false);
      this.m_Menu.ChangeState(new MenuStateSelector());
    }
  }
  public override void OnGUIManual() {
    UnityEngine.GUI.Label(new UnityEngine.Rect(0f, 0f, 1024f, 112f), this.m_Menu.mLoc.Localize("LTXT_HELP"), this.m_Menu.m_GuiSkin.GetStyle("Titles"));
    UnityEngine.GUI.Label(new UnityEngine.Rect(192f, 192f, 640f, 160f), this.m_Menu.mLoc.Localize("LTXT_HELP_RELAX_DESC"), this.m_GuiStyle);
    // Uses the same two-band layout as the racing help page: an intro from 192 to 832, then
    // full-width lines from 32 to 992.
    UnityEngine.GUI.Label(new UnityEngine.Rect(32f, 272f, 960f, 160f), this.m_Menu.mLoc.Localize("LTXT_HELP_RELAX_DESC2"), this.m_GuiStyle);
    // The five topic lines step down by 35.2 each: 320, 355.2, 390.4, 425.6 and 460.8.
    UnityEngine.GUI.Label(new UnityEngine.Rect(32f, 320f, 960f, 160f), this.m_Menu.mLoc.Localize("LTXT_HELP_RELAX_RINGS"), this.m_GuiStyle);
    UnityEngine.GUI.Label(new UnityEngine.Rect(32f, 355.2f, 960f, 160f), this.m_Menu.mLoc.Localize("LTXT_HELP_RELAX_BALLS"), this.m_GuiStyle);
    UnityEngine.GUI.Label(new UnityEngine.Rect(32f, 390.4f, 960f, 160f), this.m_Menu.mLoc.Localize("LTXT_HELP_RELAX_MOVES"), this.m_GuiStyle);
    UnityEngine.GUI.Label(new UnityEngine.Rect(32f, 425.6f, 960f, 160f), this.m_Menu.mLoc.Localize("LTXT_HELP_RELAX_COLORS"), this.m_GuiStyle);
    UnityEngine.GUI.Label(new UnityEngine.Rect(32f, 460.8f, 960f, 160f), this.m_Menu.mLoc.Localize("LTXT_HELP_RELAX_MUSIC"), this.m_GuiStyle);
    // The dividers, and the 480-wide sign label between them, match the racing help page exactly.
    UnityEngine.GUI.DrawTexture(new UnityEngine.Rect(16f, 568f, 284.8f, 12.8f), this.m_Menu.m_TextureLine);
    UnityEngine.GUI.DrawTexture(new UnityEngine.Rect(723.2f, 568f, 284.8f, 12.8f), this.m_Menu.m_TextureLine);
    UnityEngine.GUI.Label(new UnityEngine.Rect(272f, 560f, 480f, 64f), this.m_Menu.mLoc.Localize("LTXT_BUTTON_SIGN"), this.m_GuiStyle);
    this.m_Menu.DrawHelpButtons();
  }
}
