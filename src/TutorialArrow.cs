/*
 * Draws a pulsing, rotated arrow texture through OnGUI. The arrow sits either at a fixed screen
 * point or on a world Transform plus an offset scaled to screen height. Update re-centres the rect
 * on m_Pos and sets its scale each frame. Arrows start hidden until Hide(false) is called.
 */
using UnityEngine;

public class TutorialArrow : MonoBehaviour
{
	public Texture m_Texture;
	
	void Start()
	{
		// The arrow is 80 pixels at a screen height of 768, so 160 at 1536.
		float ScreenRatio = Screen.height / 768.0f; 
		
		m_Pos   = new Vector2(80.0f * ScreenRatio, 80.0f * ScreenRatio);
		m_Size  = new Vector2(80.0f * ScreenRatio, 80.0f * ScreenRatio);
		m_Scale = new Vector2(1.0f, 1.0f);
		m_Rect  = new Rect(m_Pos.x, m_Pos.y, m_Size.x * m_Scale.x, m_Size.y * m_Scale.y);
	}
	
	public void Setup(float fAngle, Transform obj, Vector2 aOffset)
	{
		m_fAngle  = fAngle;
		m_Object  = obj;
		m_Offset  = aOffset;
	}
	
	public void Setup(Vector2 vPos, float fAngle)
	{
		m_Pos = vPos;
		m_fAngle  = fAngle;
	}
	
	public void Hide(bool bHide)
	{
		m_bHide = bHide;
	}
	
	public void StopDrawing(bool stop)
	{
		m_bStopDrawing = stop;
	}
	
	bool  	m_bStopDrawing;	
	Rect  	m_Rect;	
	Vector2 m_Size;	
	Vector2 m_Scale;
	Vector2 m_Pos;
	Vector2 m_Offset;	
	float 	m_fAngle;	
	Transform m_Object;	
	
	bool	m_bHide = true;	
	
	float m_TimeSpeed = 3.0f;
	private const float MAX_SCALE = 1.6f;
	private const float MIN_SCALE = 0.9f;
	
	// Update is called once per frame
	void Update()
	{
		if (m_bHide) return;
		
		if(m_Object)
		{
			float ScreenRatio = Screen.height / 768.0f; 
									
			Vector2 vWorldPos = Camera.main.WorldToScreenPoint(m_Object.position); //Returns the position of screen point
			// Screen y is flipped because GUI rects grow downward.
			m_Pos = new Vector2(vWorldPos.x, Screen.height - vWorldPos.y) + m_Offset * ScreenRatio;
		}
	
		
		m_Rect.width = m_Size.x * m_Scale.x;
		m_Rect.height = m_Size.y * m_Scale.y;
		m_Rect.x = m_Pos.x - m_Size.x * m_Scale.x * 0.5f;
		m_Rect.y = m_Pos.y - m_Size.y * m_Scale.y * 0.5f;
			
			
		// The squared cosine pulses the scale between 0.9 and 1.6, repeating every π/3 seconds,
		// about 1.05 seconds.
		float scale = Mathf.Cos ((Time.time) * m_TimeSpeed);
		
		m_Scale.x = MIN_SCALE + (MAX_SCALE- MIN_SCALE) * scale * scale;	
		m_Scale.y = MIN_SCALE + (MAX_SCALE- MIN_SCALE) * scale * scale;	
	}
	
    public void OnGUI()
	{		
		if (m_bStopDrawing) return;
		
		GUI.depth = 10;
		
		if (m_bHide == false)
		{			
			// RotateAroundPivot changes GUI.matrix for the rest of this OnGUI call.
			GUIUtility.RotateAroundPivot(m_fAngle, m_Pos);
			GUI.DrawTexture(m_Rect, m_Texture);  
		}
	}
	
}
