/*
 * Shows the help screen: localized headings and texts for racing mode, relax mode and tutorial in
 * fixed rects, two separator lines, a caption, and the help button row from MainMenu. OnEnter
 * changes the skin's shared TIMES14 style to upper-centre alignment and OnExit restores it,
 * relying on MainMenu calling OnExit before the next state's OnEnter. Any left click or tap
 * returns to the main menu.
 */
using UnityEngine;
using System.Timers;

public class MenuStateHelpMain : MenuState
{
    private TextAnchor mOldTextAnchor;
    private Rect[] mRects = new Rect[10];
    private GUIStyle mStyleTitles;
    private string[] mLocalizations = new string[8];

	// Use this for initialization
    public override void OnEnter (MainMenu menu) 
	{
        base.OnEnter(menu);
        // The style comes from the shared skin, so the alignment change affects every user of
        // TIMES14 until OnExit puts the saved value back.
        m_GuiStyle = m_Menu.m_GuiSkin.GetStyle("TIMES14");
        mOldTextAnchor = m_GuiStyle.alignment;
        m_GuiStyle.alignment = TextAnchor.UpperCenter;
        // Rect 0 is the title; 1 to 6 alternate heading and body text in steps of 32 then 64; 7
        // and 8 are the side lines and 9 is the caption between them.
        mRects[0] = new Rect(0.0f, 0.0f, 1024.0f, 112.0f);
        mRects[1] = new Rect(32.0f, 224.0f, 960.0f, 160.0f);
        mRects[2] = new Rect(32.0f, 256.0f, 960.0f, 160.0f);
        mRects[3] = new Rect(32.0f, 320.0f, 960.0f, 160.0f);
        mRects[4] = new Rect(32.0f, 352.0f, 960.0f, 160.0f);
        mRects[5] = new Rect(32.0f, 416.0f, 960.0f, 160.0f);
        mRects[6] = new Rect(32.0f, 448.0f, 960.0f, 160.0f);
        mRects[7] = new Rect(16.0f, 568, 284.8f, 12.8f);
        mRects[8] = new Rect(723.2f, 568, 284.8f, 12.8f);
        mRects[9] = new Rect(272.0f, 560, 480.0f, 64.0f);
        mStyleTitles = m_Menu.m_GuiSkin.GetStyle("Titles");
        mLocalizations[0] = m_Menu.mLoc.Localize("LTXT_HELP");
        mLocalizations[1] = m_Menu.mLoc.Localize("LTXT_RACING_MODE");
        mLocalizations[2] = m_Menu.mLoc.Localize("LTXT_RACING_MODE_TEXT");
        mLocalizations[3] = m_Menu.mLoc.Localize("LTXT_RELAX_MODE");
        mLocalizations[4] = m_Menu.mLoc.Localize("LTXT_RELAX_MODE_TEXT");
        mLocalizations[5] = m_Menu.mLoc.Localize("LTXT_TUTORIAL");
        mLocalizations[6] = m_Menu.mLoc.Localize("LTXT_TUTORIAL_TEXT");
        mLocalizations[7] = m_Menu.mLoc.Localize("LTXT_BUTTON_SIGN");
       
	}

    public override void OnExit() 
    {
        m_GuiStyle.alignment = mOldTextAnchor;
    }
    
    public override MenuType GetMenuType()
    {
        return MenuType.MENU_HELP_MAIN;
    }

    public override void Update() 
    { 
        // A press anywhere leaves the screen; the drawn help buttons are not tested one by one.
        if (Input.GetMouseButtonDown(0))
        {
            m_Menu.m_Sound.PlaySound(m_Menu.m_AudioClick, 0.3f);
            m_Menu.ChangeState(new MenuStateMain());
        }
    }

    public override void OnGUIManual()
    {
        GUI.Label(mRects[0], mLocalizations[0], mStyleTitles);
        GUI.Label(mRects[1], mLocalizations[1], m_GuiStyle);
        GUI.Label(mRects[2], mLocalizations[2], m_GuiStyle);
        GUI.Label(mRects[3], mLocalizations[3], m_GuiStyle);
        GUI.Label(mRects[4], mLocalizations[4], m_GuiStyle);
        GUI.Label(mRects[5], mLocalizations[5], m_GuiStyle);
        GUI.Label(mRects[6], mLocalizations[6], m_GuiStyle);
        GUI.DrawTexture(mRects[7], m_Menu.m_TextureLine);
        GUI.DrawTexture(mRects[8], m_Menu.m_TextureLine);
        GUI.Label(mRects[9], mLocalizations[7], m_GuiStyle);
        
        m_Menu.DrawHelpButtons();
    }
}
