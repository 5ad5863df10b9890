/*
 * Controls one level-selection tile: its sprite, four text meshes, a highlight, a lock and up to
 * three stars. Awake looks up fixed child paths and starts the sprite and level-number text
 * transparent. While the shared FadeManager is fading, Update sets their alpha to the inverse of
 * the fader's alpha. Setters fill in texts and layout, and Vibrate plays a one-second pulse around
 * the scale last set by SetSize.
 */
using UnityEngine;

public class LevelWindow : MonoBehaviour
{
	private PackedSprite m_Sprite;
	
	private TextMesh m_TextNumBalls;
	private TextMesh m_TextNumMoves;
	private TextMesh m_TextNumRings;
	private TextMesh m_TextNumber;
	
	private MeshRenderer mAurea;

	public MeshRenderer []m_Stars = new MeshRenderer[3];

	private PackedSprite m_Lock;
	
	private FadeManager m_Fader;
	
	private Transform m_Transform;
	
	private float m_fTimer = 1.0f;
	
	private Vector3 m_vScale = Vector3.one;
	
	private bool m_bVibrate = false;

	void Awake()
	{
		m_Transform = transform;

		m_Sprite = GetComponent<PackedSprite>();
		m_TextNumBalls = m_Transform.FindChild("Texts/Num Balls").GetComponent<TextMesh>();
		m_TextNumMoves = m_Transform.FindChild("Texts/Num Moves").GetComponent<TextMesh>();
		m_TextNumRings = m_Transform.FindChild("Texts/Num Rings").GetComponent<TextMesh>();
		m_TextNumber = m_Transform.FindChild("Texts/LevelNumber").GetComponent<TextMesh>();
		
		mAurea = m_Transform.FindChild("Aurea").GetComponent<MeshRenderer>();
		
		m_Lock = m_Transform.FindChild("Locker").GetComponent<PackedSprite>();
		
		m_Sprite.renderCamera = Camera.main; // to render on pixel units, not world units
		
		m_Fader = FindObjectOfType(typeof(FadeManager)) as FadeManager;
		
		Color TempColor = m_Sprite.color;
		TempColor.a = 0;
		m_Sprite.SetColor( TempColor );
		
		// This alpha is set on the shared material, so it affects every renderer that uses that
		// material, not just this tile.
		TempColor = m_TextNumber.renderer.sharedMaterial.GetColor( "_Color" );
		TempColor.a = 0;
		m_TextNumber.renderer.sharedMaterial.SetColor( "_Color", TempColor );
	}
	
	public void OnDestroy()
	{
		// Reading renderer.material, as SetColorText does, gives each text its own material
		// instance. These instances are destroyed here along with the sprites.
		if( m_TextNumBalls )
			Destroy( m_TextNumBalls.renderer.material );
		if( m_TextNumMoves )
			Destroy( m_TextNumMoves.renderer.material );
		if( m_TextNumRings )
			Destroy( m_TextNumRings.renderer.material );
		if( m_TextNumber )
			Destroy( m_TextNumber.renderer.material );

		m_Sprite.Delete();
		m_Lock.Delete();
		
		if( gameObject )
			Destroy( gameObject );			
	}

	public void ShowLock( bool show )
	{
		m_Lock.Hide( !show );
	}

	public bool IsLocked()
	{
		return !m_Lock.IsHidden();
	}

	public void EnableStars( int points )
	{
		// For example, points = 2 turns on the first two stars, and zero or less turns all of them
		// off.
		m_Stars[0].enabled = points>0;
		m_Stars[1].enabled = points>1;
		m_Stars[2].enabled = points>2;
	}
	
	public void SetNumBallsText( string balls )
	{
		m_TextNumBalls.text = balls;
	}
	
	public void SetNumRingsText( string rings )
	{
		m_TextNumRings.text = rings;
	} 
	
	public void SetColorText( Color c )
	{
		m_TextNumBalls.renderer.material.SetColor( "_Color", c );
		m_TextNumMoves.renderer.material.SetColor( "_Color", c );
		m_TextNumRings.renderer.material.SetColor( "_Color", c );
		m_TextNumber.renderer.material.SetColor( "_Color", c );
	}
	
	public void DrawAurea( bool bDraw )
	{
		mAurea.enabled = bDraw;	
	}
	
	public void SetNumMovesText( string moves )
	{
		m_TextNumMoves.text = moves;
	}

	public void SetNumberText( string number )
	{
		m_TextNumber.text = number;
	}
	
	public void SetPos( float x, float y )
	{
		// Coordinates are truncated to whole pixels.
		m_Sprite.PositionOnScreen( (int)x, (int)y, 20.0f );
	}

	public void SetSize( float fFactor )
	{
		m_Transform.localScale = Vector3.one*fFactor;

		// Stored as the rest scale that Vibrate swings around and then restores, so call SetSize
		// before Vibrate.
		m_vScale = m_Transform.localScale;
	}
	
	public void Vibrate()
	{
		m_bVibrate = true;
		m_fTimer = 1.0f;
	}
	
	void Update()
	{
		if( m_bVibrate )
		{
			m_fTimer -= Time.deltaTime;
			// The factor starts at 1.1 when the timer is 1 and swings between 0.9 and 1.1 with a
			// period of about 0.25 s. That gives roughly four pulses over the second.
			float f = 1.0f + Mathf.Cos( (1.0f - m_fTimer)*25.0f )*0.1f;
			
			m_Transform.localScale = m_vScale*f;
			
			// When the timer runs out the scale is put back to m_vScale.
			if( m_fTimer < 0 )
			{
				m_bVibrate = false;
				m_Transform.localScale = m_vScale;
			}
		}
		
		if( m_Fader.IsFading() )
		{
			Color TempColor = m_Sprite.color;
			// At a fader alpha of 0.25 the tile alpha is 0.75, so the tile fades out as the fader
			// becomes opaque and back in as it clears.
			TempColor.a = 1.0f - m_Fader.m_fAlpha;
			m_Sprite.SetColor( TempColor );
			
			TempColor = m_TextNumber.renderer.sharedMaterial.GetColor( "_Color" );
			TempColor.a = 1.0f - m_Fader.m_fAlpha;
			m_TextNumber.renderer.sharedMaterial.SetColor( "_Color", TempColor );
		}
	}
}
