/*
 * Shows the in-game help page. On entry it reads the relax-mode flag, centres a shared skin style
 * while remembering its old alignment, and pauses every tutorial arrow. OnGUIManual draws the
 * title, the description lines and the help buttons. Any left click closes the menu, and OnExit
 * restores the alignment and resumes the arrows.
 */
using UnityEngine;

public class GameMenuStateHelp : GameMenuState {

	public GameMenuStateHelp() {
		
	}
	
	public override void OnEnter( GameMenu menu ) {
		
		base.OnEnter(menu);
		
		// A missing key counts as relax mode, because the default is 1.
		m_bIsRelaxMode = PlayerPrefs.GetInt("RELAX_MODE",1) == 1;

		m_GuiStyle = m_Menu.m_GuiSkin.GetStyle("TIMES14");
	 	// The style comes from the shared skin, so its alignment is saved and OnExit puts it back
	 	// for other users of "TIMES14".
	 	mOldTextAnchor = m_GuiStyle.alignment;
		m_GuiStyle.alignment = TextAnchor.UpperCenter;
		
		// StopDrawing(true) here is matched by StopDrawing(false) in OnExit, so the two loops must
		// stay paired.
		TutorialArrow[] arrows = (TutorialArrow[])GameObject.FindObjectsOfType(typeof(TutorialArrow));
		for(int a = 0; a<arrows.Length; ++a) {
			arrows[a].StopDrawing(true); 	
		}
	}
	
	public override void OnExit() {
		
		m_GuiStyle.alignment = mOldTextAnchor;
		
		Debug.Log ("=================================> Callling on exit of the state");
		
		TutorialArrow[] arrows = (TutorialArrow[])GameObject.FindObjectsOfType(typeof(TutorialArrow));
		for(int a = 0; a<arrows.Length; ++a) {
			arrows[a].StopDrawing(false); 
		}
	}
	
	public override GameMenuState.MenuType GetMenuType() {
		return GameMenuState.MenuType.GAME_MENU_HELP;
	}
	
	public override void Update() {
		// A press anywhere closes help, including over the buttons drawn by OnGUIManual.
		if(Input.GetMouseButtonDown(0)) {
			m_Menu.Hide();
		}
	}
	
	public override void OnGUIManual()
	{
		GUI.Label(new Rect(0,0,1024,112), m_Menu.mLoc.Localize("LTXT_HELP"),m_Menu.m_GuiSkin.GetStyle("Titles"));
		
		// Relax mode leaves out the general description, so its three lines start lower, at y 224
		// instead of 192.
		if( m_bIsRelaxMode ) {
			GUI.Label(new Rect(112,224,800,160), m_Menu.mLoc.Localize("LTXT_HELP_INGAME_DESC1"), m_GuiStyle);
			GUI.Label(new Rect(112,312,800,160), m_Menu.mLoc.Localize("LTXT_HELP_INGAME_DESC2"), m_GuiStyle);
			GUI.Label(new Rect(112,384,800,160), m_Menu.mLoc.Localize("LTXT_HELP_INGAME_DESC3"), m_GuiStyle);
		} else {
			GUI.Label(new Rect(112,192,800,160), m_Menu.mLoc.Localize("LTXT_HELP_INGAME_DESC"), m_GuiStyle);
			GUI.Label(new Rect(112,288,800,160), m_Menu.mLoc.Localize("LTXT_HELP_INGAME_DESC1"), m_GuiStyle);
			GUI.Label(new Rect(112,360,800,160), m_Menu.mLoc.Localize("LTXT_HELP_INGAME_DESC2"), m_GuiStyle);
			GUI.Label(new Rect(112,432,800,160), m_Menu.mLoc.Localize("LTXT_HELP_INGAME_DESC3"), m_GuiStyle);
		}
		
		// The two lines mirror each other: the left runs from 16 to 300.8 and the right from 723.2
		// to 1008, leaving a 16-pixel margin on each side.
		GUI.DrawTexture(new Rect(16,568,284.8f,12.8f), m_Menu.m_TextureLine);
		GUI.DrawTexture(new Rect(723.2f,568,284.8f,12.8f), m_Menu.m_TextureLine);
		
		GUI.Label(new Rect(272,560,480,64), m_Menu.mLoc.Localize("LTXT_BUTTON_SIGN"), m_GuiStyle);
		
		m_Menu.DrawHelpButtons();
	}
	
	private TextAnchor mOldTextAnchor;
	
	private bool m_bIsRelaxMode = false;
}
