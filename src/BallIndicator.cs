/*
 * Fades and pulses an indicator placed under a Ball object. Awake calls Show(true), which fades
 * alpha from 0 to 0.7. Update then runs a pulse that swings alpha and scale until
 * StartVibration(false) sets full alpha and the initial scale. Show(false) fades alpha out, then
 * disables the renderer and stops all updates.
 */
using UnityEngine;

public class BallIndicator : MonoBehaviour
{
	private bool m_bHiding = false;
	private bool m_bShowing = false;
	private bool m_bActive = false;
	
	public bool m_bVibrate = true;
	public bool m_bStatic = false;
	public bool m_CanScale = true;

	private Ball m_Ball;
	
	private float m_fDir = 1.0f;
	private float m_fAlpha = 0.0f;
	private float m_fDirScale = 1.0f;
	
	public float m_fSpeed = 0.5f;

	private float m_fScaleFactor = 1.0f;

	private Vector3 m_vInitialScale;
	private Quaternion m_InitialRot;
	
	private Transform m_Transform;
	
	public Color m_Color;
	
	private Material m_Material;
	
	void Awake()
	{
		m_Transform = transform;

		m_InitialRot = m_Transform.rotation;
		
		// Takes the renderer's own material instance, so colour changes affect only this
		// indicator; OnDisable destroys it.
		m_Material = renderer.material;

		m_vInitialScale = m_Transform.localScale;

		if( m_Transform.parent != null )
			m_Ball = m_Transform.parent.GetComponent<Ball>();

		Show( true );
		StartVibration( true );
	}
	
	void OnDisable()
	{
		Destroy( m_Material );
	}

	public Ball GetBall()
	{
		return m_Ball;
	}
	
	//===================================
	public void StartVibration( bool bStart )
	{
		m_bVibrate = bStart;
		
		if( !m_bVibrate )
		{
			m_Color.a = 1.0f;
			m_Material.SetColor( "_Color", m_Color );
			m_Transform.localScale = m_vInitialScale;
		}
	}

	//===================================
	public void Show( bool bShow )
	{
		m_bHiding = !bShow;
		m_bShowing = bShow;

		if( bShow )
		{
			m_Color.a = 0.0f;
			m_Material.SetColor( "_Color", m_Color );

			m_bActive = true;

			renderer.enabled = bShow;
		}
	}
	
	
	// Update is called once per frame
	void Update ()
	{
		if( !m_bActive )
			return;
		
		// This branch needs a parent transform. Resetting the rotation each frame cancels any spin
		// inherited from that parent.
		if( !m_bStatic )
		{
			m_Transform.rotation = m_InitialRot;
			float f = m_Transform.position.z;
			Vector3 v = m_Transform.parent.position - Vector3.forward*0.02f; // small offset to render later;
			v.z = f;

			m_Transform.position = v;
		}

		// Fading out runs at 2 alpha per second, so from 0.7 it reaches zero in about 0.35 s. On
		// the next frame it hides the renderer and clears m_bActive, so Update does nothing until
		// Show(true).
		if( m_bHiding )
		{
			if( m_Color.a > 0.0f )
			{
				m_Color.a -= Time.deltaTime*2.0f;
				m_Material.SetColor( "_Color", m_Color );
			}
			else if( m_Color.a < 0.2f )
			{
				renderer.enabled = false;
				m_bHiding = false;
				m_bActive = false;
			}
		}
		else if( m_bShowing )
		{
			if( m_Color.a < 0.7f )
			{
				m_Color.a += Time.deltaTime*2.0f;
				m_Material.SetColor( "_Color", m_Color );				
			}
			else
			{
				m_bShowing = false;
			}
		}
		else if( m_bVibrate )
		{
			// Alpha turns around near 0.6 and 0.3, and the scale factor near 1.0 and 0.8. The
			// bounds are checked before stepping, so each value can pass its bound by one frame's
			// step.
			if( m_fDir > 0 && m_fAlpha > 0.6f )
				m_fDir = - 1.0f;
			else
			if( m_fDir < 0 && m_fAlpha < 0.3f )
				m_fDir = 1.0f;

			if( m_fScaleFactor > 1.0f )
				m_fDirScale = -1.0f;
			else
			if( m_fScaleFactor < 0.8f )
				m_fDirScale = 1.0f;

			// Alpha speed is multiplied by the current scale factor, so alpha changes more slowly
			// while the indicator is small.
			m_fScaleFactor += Time.deltaTime * m_fDirScale * m_fSpeed;			
			m_fAlpha += m_fDir * Time.deltaTime * m_fScaleFactor;
			m_Color.a = m_fAlpha;

			m_Material.SetColor( "_Color", m_Color );
			
			if( m_CanScale )
				m_Transform.localScale = m_vInitialScale*m_fScaleFactor;
		}
	}
}
