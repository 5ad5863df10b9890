/*
 * Base for the menu states that GameMenu runs. Every hook is virtual and does nothing by default,
 * except OnEnter, which stores the owning menu, and GetMenuType, which reports GAME_MENU_INVALID
 * unless a subclass overrides it for GameMenu's IsShowingResults and IsShowingFinalMessage checks.
 */
using UnityEngine;

public class GameMenuState
{
    public enum MenuType
    {
        GAME_MENU_INVALID,
        GAME_MENU_HELP,
        GAME_MENU_RESULTS,
        GAME_MENU_FINAL_MESSAGE
    }
   
    public  GameMenu    m_Menu;
    public  GUIStyle    m_GuiStyle;

    public float nativeX = Screen.width;
    public float nativeY = Screen.height;
    
    private MenuType    m_eType     = MenuType.GAME_MENU_INVALID;
    
    public virtual void OnEnter( GameMenu menu )
    {
        m_Menu = menu;
    }

    public virtual void OnExit()
    {
    }

    public virtual void Update()
    {
    }

    public virtual MenuType GetMenuType()
    {
        return MenuType.GAME_MENU_INVALID;
    }

    public virtual void OnGUIManual()
    {
    }

    public virtual void OnGUILast()
    {
        
    }
}
