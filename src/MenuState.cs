/*
 * Base class of the menu screens: MainMenu calls OnEnter with itself, then Update and OnGUIManual
 * each frame, and OnExit when switching away; subclasses override these and GetMenuType.
 */
using UnityEngine;
using System.Timers;

public class MenuState
{
    public enum MenuType
    {
        MENU_INVALID,
        MENU_PAUSE,
        MENU_MAIN,
        MENU_CREDITS,
        MENU_SELECTOR,
        MENU_OPTIONS,
        MENU_LEVELS,
        MENU_HELP_MAIN,
        MENU_END_OF_GAME
    }

    public MainMenu m_Menu;
    public GUIStyle m_GuiStyle;
    private MenuType m_eType;
    /// <summary>
    /// Screen size captured when the state object is constructed.
    /// </summary>
    public float nativeX = Screen.width;
    public float nativeY = Screen.height;
    
	// Use this for initialization
	public virtual void OnEnter (MainMenu menu) 
    {
        m_Menu = menu;
	}
    public virtual void OnExit() 
    {
        
    }
	
	// Update is called once per frame
    public virtual void Update() 
    {
        
    }

    public virtual MenuType GetMenuType()
    {
        return MenuType.MENU_INVALID;
    }

    public virtual void OnGUIManual() 
    {
        
    }
}
