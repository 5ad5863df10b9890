/*
 * Draws a fixed two-panel HUD, with the score on the right and the moves on the left, laid out on
 * a 640×480 grid that the GUI matrix scales to the screen. The numbers shown are the constant
 * strings "850" and "15".
 */
using UnityEngine;

/// <summary>
/// Simple HUD example.
/// 
/// </summary>
public class GUIBuilder : MonoBehaviour
{
    public GUISkin  m_GuiSkin;
    public Texture  m_TextureScoreBack;

    private void OnGUI()
    {
        GUI.matrix = Matrix4x4.TRS( new Vector3(0,0,0) , Quaternion.identity, new Vector3( Screen.width / 640f , Screen.height / 480f , 1 ) );

        // SCORE
        GUI.DrawTexture(new Rect(500, 5, 130, 50), m_TextureScoreBack);
        GUI.Label(new Rect(518, 18, 100, 30), "SCORE", m_GuiSkin.GetStyle("TIMES14"));  
        GUI.Label(new Rect(535, 16, 100, 30), "850",   m_GuiSkin.GetStyle("TIMES BOLD")); 
        // MOVES
        GUI.DrawTexture(new Rect(10, 5, 130, 50), m_TextureScoreBack);
        GUI.Label(new Rect(28, 18, 100, 30), "MOVES", m_GuiSkin.GetStyle("TIMES14"));  
        GUI.Label(new Rect(45, 16, 100, 30), "15",   m_GuiSkin.GetStyle("TIMES BOLD")); 
    }
}
