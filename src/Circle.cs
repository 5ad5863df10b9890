/*
 * A ring of balls that the player drags round; it snaps to whole slots and checks whether the
 * balls of other colours sit on the right shared corners. Awake gathers children on the "ball"
 * layer into two lists, and Start derives the slot angle and a spacing factor from the ball count
 * in PlayerPrefs. A drag runs StartMoving, then Update each frame while m_bMove is set, then
 * StopMoving, which sets the leftover angle to the nearest slot. Update eases that angle away,
 * then asks GameplayManager to launch rays to shared balls and check for a win. RemoveBall,
 * AddSharedBall and RemoveSharedBall let other code change which balls this ring holds or tags.
 */
using System.Collections.Generic;
using UnityEngine;

public class Circle : MonoBehaviour
{
	//==================================================
	// Exposed variables
	//==================================================
	public 	Ball.EBallType					m_eBallType;
	public 	GameplayManager.ECirclePosition	m_eCirclePosition;

	public 	AudioClip						m_AudioClick;
	//==================================================
	// Non Exposed variables
	//==================================================
	// Members
	GameplayManager m_GameplayManager;
	/// <summary>
	/// Parallel lists: index i in m_BallsTransform and m_Balls is the same ball, so every add or
	/// remove touches both.
	/// </summary>
	List<Transform> m_BallsTransform;
	List<Ball>		m_Balls;

	// Move Circle Managment
	bool m_bMove = false;
	bool m_bCorrectPosition = false;
	Vector3 m_OldPos;
	Transform m_Transform;

	// Current Profile
	int m_iCurrProfile;

	// Initial rotation
	Vector3 m_InitialRotation;

	// Rotation control
	float	m_fAngleSign = 1.0f;
	/// <summary>
	/// m_fAngleAdded sums drag steps that StopMoving reads as radians; m_fAngleCorrect holds the
	/// positive number of degrees still to undo, and m_fAngleSign holds its direction.
	/// </summary>
	float   m_fAngleAdded = 0.0f;
	float	m_fAngleCorrect = 0.0f;
	float	m_fOffsetAngle = 0.0f;
	float	m_fDistance = 0.0f;
	int		m_iNumSlots = 0;


	//==================================================
	// UnityEngine
	//==================================================
	/************************************************************
	 * Reset
	 ***********************************************************/
	void Reset()
	{
		// Editor-only defaults taken from the object name, tested as Left, then Right, then
		// Center, so a name holding more than one takes the first; with none of them, type and
		// position keep their values.
		bool contains_left = name.Contains( "Left" );
		bool contains_right = name.Contains( "Right" );
		bool contains_center = name.Contains( "Center" );
		
		// TYPE & POSITION //
		if( contains_left )
		{
			m_eBallType = Ball.EBallType.RED;
			m_eCirclePosition = GameplayManager.ECirclePosition.ECIRCLE_LEFT;
		}
		else if( contains_right )
		{
			m_eBallType = Ball.EBallType.BLUE;
			m_eCirclePosition = GameplayManager.ECirclePosition.ECIRCLE_RIGHT;
		}
		else if( contains_center )
		{
			m_eBallType = Ball.EBallType.GREEN;
			m_eCirclePosition = GameplayManager.ECirclePosition.ECIRCLE_CENTER;
		}
		
		// Loop throuh all objects and set new ball
		int iChildCount = transform.childCount;
		for( int i=0; i<iChildCount; ++i)
		{
			Transform ballTransform = transform.GetChild(i);
			// Adds a Ball component to every child that has none, whatever its layer, and colours
			// it after the ring.
			if( ballTransform.GetComponent<Ball>() == null )
				ballTransform.gameObject.AddComponent<Ball>();
				
			Ball ball = ballTransform.GetComponent<Ball> ();
			if (contains_right)
			{
				ball.m_eType = Ball.EBallType.BLUE;
			}
			else if( contains_left )
			{
				ball.m_eType = Ball.EBallType.RED;
			}
			else if( contains_center )
			{
				ball.m_eType = Ball.EBallType.GREEN;
			}
		}
	}

	/************************************************************
	 * Awake
	 ***********************************************************/
	void Awake()
	{
		m_Transform = transform;
		m_InitialRotation = m_Transform.eulerAngles;

		// Get components
		int iChildCount = m_Transform.childCount;
		m_BallsTransform = new List<Transform>(iChildCount);
		m_Balls = new List<Ball>(iChildCount);

		// Loop
		for( int i=0; i< iChildCount; ++i)
		{
			Transform childTransform = m_Transform.GetChild(i);
			// Only children on the "ball" layer enter the lists; CheckWinCondition and RotateBalls
			// walk every child instead.
			if( childTransform.gameObject.layer == LayerMask.NameToLayer( "ball" ) )
			{
				m_BallsTransform.Add( childTransform );
				m_Balls.Add( childTransform.GetComponent<Ball>() );
			}
		}
	}

	/************************************************************
	 * Start
	 ***********************************************************/
	void Start()
	{
		// The profile number prefixes keys, so profile 2 reads "2NUM_BALLS", defaulting to 10
		// balls.
		m_iCurrProfile = PlayerPrefs.GetInt("PROFILE", 0);
		m_GameplayManager = FindObjectOfType( typeof(GameplayManager) ) as GameplayManager;

		int numBalls = PlayerPrefs.GetInt(m_iCurrProfile + "NUM_BALLS", 10);

		// Adventure mode outside the tutorial uses its own ball count
		if( PlayerPrefs.GetInt("RELAX_MODE", 1) == 0 && PlayerPrefs.GetInt("TUTORIAL", 0) == 0)
		{
			numBalls = PlayerPrefs.GetInt("NUM_BALLS_ADVENTURE");
		}

		// Slot angle and spacing come from the ball count: 10 balls give 36 degrees per slot and a
		// factor of 5*10/31, about 1.61; 31 balls give about 11.6 degrees and 5.0.
		m_fOffsetAngle = 360.0f / numBalls;
		m_fDistance = (5.0f * numBalls / 31.0f);		// 5.0f  is the desired radious with 31 balls.
	}
	/************************************************************
	 * ChangeShader
	 ***********************************************************/
	public void ChangeShader( string sShaderName )
	{
		// Only the first child's shared material is touched, which reaches every renderer using
		// that material.
		Transform firstball = m_Transform.GetChild(0);
		firstball.renderer.sharedMaterial.shader = Shader.Find( sShaderName );
	}

	/************************************************************
	 * GetCircleType
	 ***********************************************************/
	public Ball.EBallType GetCircleType()							{return m_eBallType;}

	/// <summary>
	/// Skips balls of this ring's own colour; every other ball must be shared and sit on a corner
	/// whose colour rule it meets, and the first failure ends the loop with false. With three rings
	/// NE and SW need GREEN, NW needs RED and SE needs BLUE; with two, NE and NW need RED and SE
	/// and SW need BLUE. Example with two rings: a RED ball at SHARED_NE passes, but at SHARED_SE
	/// it fails. Ring counts other than two or three check nothing and return true.
	/// </summary>
	public bool CheckWinCondition()
	{
		bool bMatch = true;
		// Relax mode, on by default, reads the per-profile ring count; otherwise the adventure
		// count is used, and both default to two.
		int numRings = PlayerPrefs.GetInt("RELAX_MODE", 1) == 1 ? PlayerPrefs.GetInt(m_iCurrProfile + "NUM_RINGS", 2) : PlayerPrefs.GetInt("NUM_RINGS_ADVENTURE", 2);
		int childCount = m_Transform.childCount;
		for (int i=0;i<childCount;++i)
		{
			Transform ball = m_Transform.GetChild(i);
			Ball ballComponent = ball.GetComponent<Ball> ();

			// Skip same
			if( ballComponent.GetBallType() != m_eBallType )
			{
				if( numRings == 3 )
				{
					if( ballComponent.GetShared() == Ball.ESharedLocation.NO_SHARED || 
					   (ballComponent.GetShared() == Ball.ESharedLocation.SHARED_NE && ballComponent.GetBallType() != Ball.EBallType.GREEN) ||
					   (ballComponent.GetShared() == Ball.ESharedLocation.SHARED_NW && ballComponent.GetBallType() != Ball.EBallType.RED) || 
					   (ballComponent.GetShared() == Ball.ESharedLocation.SHARED_SE && ballComponent.GetBallType() != Ball.EBallType.BLUE ) ||
					   (ballComponent.GetShared() == Ball.ESharedLocation.SHARED_SW && ballComponent.GetBallType() != Ball.EBallType.GREEN) )
					{
						bMatch = false;
						break;
					}
				}
				else if( numRings == 2 )
				{
					if( ballComponent.GetShared() == Ball.ESharedLocation.NO_SHARED || 
					   (ballComponent.GetShared() == Ball.ESharedLocation.SHARED_NE && ballComponent.GetBallType() != Ball.EBallType.RED) ||
					   (ballComponent.GetShared() == Ball.ESharedLocation.SHARED_NW && ballComponent.GetBallType() != Ball.EBallType.RED) || 
					   (ballComponent.GetShared() == Ball.ESharedLocation.SHARED_SE && ballComponent.GetBallType() != Ball.EBallType.BLUE ) ||
					   (ballComponent.GetShared() == Ball.ESharedLocation.SHARED_SW && ballComponent.GetBallType() != Ball.EBallType.BLUE) )
					{
						bMatch = false;
						break;
					}
				}
			}
		}
		return bMatch;
	}

	//==================================================
	// Rotation Related
	//==================================================
	/************************************************************
	 * GetAngleOffset
	 ***********************************************************/
	public float GetAngleOffset()						{return m_fOffsetAngle;}

	/************************************************************
	 * ResetLogic
	 ***********************************************************/
	public void ResetLogic()
	{
		// Reset rotation
		m_Transform.eulerAngles = m_InitialRotation;

		// Balls are reset first because Ball.ResetLogic restores each ball's original parent,
		// which changes this ring's children; the lists are then rebuilt from the children as they
		// now stand.
		for( int i=0;i<m_BallsTransform.Count;++i)
		{
			m_Balls[i].ResetLogic();
		}

		m_BallsTransform.Clear();
		m_Balls.Clear();

		// Loop throuh all objects and set new ball
		int iChildCount = m_Transform.childCount;
		for( int i=0; i< iChildCount; ++i)
		{
			Transform childTransform = m_Transform.GetChild(i);
			if( childTransform.gameObject.layer == LayerMask.NameToLayer( "ball" ) )
			{
				m_BallsTransform.Add(childTransform);
				m_Balls.Add(childTransform.GetComponent<Ball>());
			}
		}
	}

	/************************************************************
	 * SwitchBallTextures
	 ***********************************************************/
	public void SwitchBallTextures( Texture ball1, Texture ball2, Texture ball3 )
	{
		// Change Ball
		for( int i=0 ; i<m_Balls.Count ; ++i)
		{
			// Get ball
			if( m_Balls[i].GetBallType() == Ball.EBallType.BLUE )
			{
				// ball1 goes to RED, ball2 to GREEN and ball3 to BLUE; since the material is
				// shared, one write can reach all balls of that colour.
				m_Balls[i].renderer.sharedMaterial.SetTexture("_MainTex", ball3 );
			}
			else if( m_Balls[i].GetBallType() == Ball.EBallType.RED )
			{
				m_Balls[i].renderer.sharedMaterial.SetTexture("_MainTex", ball1 );			
			}
			else if( m_Balls[i].GetBallType() == Ball.EBallType.GREEN )
			{
				m_Balls[i].renderer.sharedMaterial.SetTexture("_MainTex", ball2 );
			}
		}
	}

	/************************************************************
	 * RemoveBall. Removes this ball from the circle lists
	 ***********************************************************/
	public void RemoveBall( Ball ball )
	{
		// Remove from lists
		m_BallsTransform.Remove(ball.transform);
		// List.Remove drops the first match and does nothing when the ball is absent.
		m_Balls.Remove(ball);
	}

	/// <summary>
	/// Clears the shared tag on every listed ball at loc but leaves those balls in the lists.
	/// </summary>
	public void RemoveSharedBall( Ball.ESharedLocation loc )
	{
		// Loop
		for( int i=0; i<  m_BallsTransform.Count; ++i)
		{
			// Get current ball
			Ball current = m_Balls[i];

			// Check
			if( current.GetShared() == loc )
			{
				// Remove
				current.SetShared(Ball.ESharedLocation.NO_SHARED);
			}
		}
	}

	/// <summary>
	/// Ignores null and balls already listed, compared by reference, so each ball appears at most
	/// once.
	/// </summary>
	public void AddSharedBall( Ball ball )
	{
		// Check
		if( ball == null )
		{
			return;
		}
		// Check if this ball is already inside this circle
		int count = m_Balls.Count;
		bool found = false;
		for( int i=0;i<count; ++i )
		{
			if( ball == m_Balls[i] )
			{
				found = true;
				break;
			}
		}
				
		// If it is, do not add again
		if( !found )
		{
			// Add
			m_BallsTransform.Add(ball.transform);
			m_Balls.Add (ball);
		}
	}

	/************************************************************
	 * GetSharedBalls
	 ***********************************************************/
	public void GetSharedBalls( ref List<Ball> sharedBalls )
	{
		// Appends to the caller's list without clearing it, so calls on several rings collect into
		// one list.
		for( int i=0; i<  m_Balls.Count; ++i)
		{
			if( m_Balls[i].IsShared() )
			{
				sharedBalls.Add(m_Balls[i]);
			}
		}
	}


	/************************************************************
	 * GetOtherBalls
	 ***********************************************************/
	public void GetOtherBalls( ref List<Ball> otherBalls )
	{
		// Appends, without clearing, every listed ball whose colour differs from this ring's.
		for( int i=0; i<  m_Balls.Count; ++i)
		{
			if( m_Balls[i].GetBallType() != m_eBallType )
			{
				otherBalls.Add(m_Balls[i]);
			}
		}
	}

	public void ActivatePhysX(bool bActivate)
	{
		for( int i=0;i<m_Balls.Count;++i)
		{
			m_Balls[i].ActivatePhysX( bActivate );
		}
	}

	//==================================================
	// Rotation Related
	//==================================================
	/************************************************************
	 * StartMoving
	 ***********************************************************/
	public void StartMoving()
	{
		// Set start moving & rotating position
		m_bMove = true;
		// The mouse position is the point Update measures the first drag step from;
		// KeepSharedBalls then puts shared balls under this ring so they turn with it.
		m_OldPos = Input.mousePosition;
		KeepSharedBalls();
	}

	/************************************************************
	 * KeepSharedBalls
	 ***********************************************************/
	public void KeepSharedBalls()
	{
		//************************//
		// INSIDE BALLS
		//************************//
		int numRings = PlayerPrefs.GetInt("RELAX_MODE", 1) == 1 ? PlayerPrefs.GetInt(m_iCurrProfile + "NUM_RINGS", 2) : PlayerPrefs.GetInt("NUM_RINGS_ADVENTURE", 2);
		// With two rings, any shared ball held by another parent comes here. With three, the
		// centre ring takes them all, the left ring only NW and SW, and the right ring only NE and
		// SE. && binds tighter than ||, which forms these groups.
		for( int i=0;i<m_BallsTransform.Count;++i)
		{
			if( m_Balls[i].IsShared() && m_BallsTransform[i].parent != m_Transform )
			{
				if( numRings == 3 && m_eCirclePosition == GameplayManager.ECirclePosition.ECIRCLE_CENTER ||
					m_eCirclePosition == GameplayManager.ECirclePosition.ECIRCLE_LEFT &&  (m_Balls[i].GetShared() == Ball.ESharedLocation.SHARED_NW || m_Balls[i].GetShared() == Ball.ESharedLocation.SHARED_SW) ||
					m_eCirclePosition == GameplayManager.ECirclePosition.ECIRCLE_RIGHT && (m_Balls[i].GetShared() == Ball.ESharedLocation.SHARED_NE || m_Balls[i].GetShared() == Ball.ESharedLocation.SHARED_SE) ||
					numRings == 2 )
				{
					m_BallsTransform[i].parent = m_Transform;
				}
			}
		}
	}

	/************************************************************
	 * PrintBallAngles. Debug only
	 ***********************************************************/
	public void PrintBallAngles()
	{
		// Get rotation to balls
		Transform ball = m_Transform.GetChild(0);

		Debug.Log ("===========================================================");
		Debug.Log ("Checking Circle " + m_eCirclePosition + " with angle offset " + m_fOffsetAngle );
		// Debug output: the angle of each child from the first, around the ring centre, in the XY
		// plane.
		Vector3 relativePos = ball.position - m_Transform.position;
		relativePos.z = 0.0f;
		Debug.Log ("(0) Angle of " + ball.name + " is 0");
		
		// Loop
		for( int i=1 ; i<m_Transform.GetChildCount();++i)
		{
			ball = m_Transform.GetChild(i);
			Vector3 relativePos2 = ball.position - m_Transform.position;
			relativePos2.z = 0.0f;
			// AngleBetween returns radians, hence the Rad2Deg.
			float fAngle = Vector3.AngleBetween( relativePos, relativePos2 );
			Debug.Log ("(" + i + ") Angle of " + ball.name + " is " + fAngle * Mathf.Rad2Deg );
		}
	}


	/************************************************************
	 * FinishAngleCorrection
	 ***********************************************************/
	public void FinishAngleCorrection()
	{
		// Check if correcting rotation
		if( IsCorrectingRotation() )
		{
			// Applies the rest of the correction at once; clearing the flag first stops Update
			// from also stepping it, and unlike Update's finish it neither launches rays nor
			// checks for a win.
			Debug.Log( "Correct angle inmediately");
			m_bCorrectPosition = false;
			
			// Move inside balls
			for( int i=0 ; i<m_BallsTransform.Count ; ++i)
			{
				// The sign and scale match the per-frame correction in Update (through RotateBalls),
				// so the balls end up as if the correction had run to its end.
				m_BallsTransform[i].RotateAround( m_BallsTransform[i].position - m_Transform.position, -m_fAngleSign * m_fAngleCorrect * Mathf.Deg2Rad * 2 * m_fDistance * 1.3f );
			}
						
			// Correct angle
			m_Transform.RotateAroundLocal( Vector3.forward, m_fAngleSign * m_fAngleCorrect * Mathf.Deg2Rad );
		}
	}

	/************************************************************
	 * RotateBalls
	 ***********************************************************/
	public void RotateBalls( float angle )
	{
		// Move inside balls
		for( int i=0 ; i<m_Transform.GetChildCount() ; ++i)
		{
			// Turns every child, not only listed balls, about its in-plane offset from the ring
			// centre, by the angle scaled by m_fDistance * 1.3.
			Transform ball = m_Transform.GetChild(i);
			Vector3 relativePos = ball.position - m_Transform.position;
			relativePos.z = 0.0f;
			ball.RotateAround( relativePos, angle * m_fDistance * 1.3f );
		}
	}

	/************************************************************
	 * IsCorrectingRotation
	 ***********************************************************/
	public bool IsCorrectingRotation()
	{
		return m_bCorrectPosition;
	}	
	
	/************************************************************
	 * Update
	 ***********************************************************/
	void Update()
	{
		if (m_bCorrectPosition)
		{
			// Decrement correct angle
			float angle = Time.deltaTime * 100;
			// Eases at 100 degrees per second, never past what is left: at 60 fps each step is
			// about 1.67 degrees, so 15.57 degrees take about 10 frames.
			angle = Mathf.Min( angle, m_fAngleCorrect );
			m_fAngleCorrect -= angle;
			
			// We have finished correcting the position
			if( m_fAngleCorrect < 0.1f )
			{
				// Launch rays to shared balls and check gameover conditions
				m_GameplayManager.LaunchRaysToShared();
				
				// Reset correct position flag
				m_bCorrectPosition = false;
				
				// Check win condition
				if( m_GameplayManager.CheckWinCondition() && !m_GameplayManager.IsTutorial() )
				{
					m_GameplayManager.GoToYouWin();
				}
			}
			
			m_fAngleCorrect = Mathf.Max(0, m_fAngleCorrect);
			
			// Rotate
			RotateBalls(-m_fAngleSign * angle * Mathf.Deg2Rad * 2 );
			// The ring turns back by the step about its local z axis, while the balls get twice
			// the step in the opposite sign, scaled inside RotateBalls.
			m_Transform.RotateAroundLocal( Vector3.forward, m_fAngleSign * angle * Mathf.Deg2Rad );	
		}
		
		// The drag part runs only between StartMoving and StopMoving.
		if( !m_bMove )
		{
			return;
		}
		
		Debug.Log( "===============> Moving circle with mouse");
		Vector3 screenPointCircle	= Camera.main.WorldToScreenPoint( m_Transform.position);
		Vector3 currentPos 			= Input.mousePosition;
		
		// Both vectors run from the ring's screen position to the current and previous mouse
		// points; their angle is the drag step, and the sign of their cross product's z gives the
		// direction.
		Vector3 v1 					= currentPos - screenPointCircle;
		Vector3 v2 					= m_OldPos - screenPointCircle;
		
		// Compute angle difference
		float fDragAngle 	= Vector3.Angle( v2, v1 );
		
		// Compute sign
		float fSign 	= Mathf.Sign( Vector3.Dot( Vector3.Cross( v2, v1 ), Vector3.forward ) );
		
		// Set old post to current pos
		m_OldPos = currentPos;
		
		// Check if angle bigger than X grades
		if( fDragAngle > 0.1f )
		{
			// Steps of 0.1 degrees or less are ignored; larger ones are scaled by 0.01 and summed
			// in m_fAngleAdded, which StopMoving treats as radians, so a 30 degree drag adds 0.3,
			// about 17.2 degrees.
			float fAngle = fDragAngle * fSign * 0.01f;
			m_Transform.RotateAround( Vector3.forward, fAngle );
			RotateBalls(fAngle * 2);
			
			// Add angle
			m_fAngleAdded += fAngle;
		}
	}

	/************************************************************
	 * StopMoving
	 ***********************************************************/
	public void StopMoving()
	{
		m_bMove = false;
		Debug.Log( "==============> Stop Moving Circle");
		
		// Convert from radians to degrees
		m_fAngleAdded *= Mathf.Rad2Deg;
		
		// Compute closes slot.
		m_iNumSlots = Mathf.Abs( Mathf.RoundToInt( m_fAngleAdded / m_fOffsetAngle ) );
		// Nearest whole slot: with 36-degree slots and m_fAngleAdded of 0.9 (about 51.57 degrees),
		// 51.57/36 rounds to 1 slot, fFinalAngle is 36, and 15.57 degrees are left to undo.
		float fFinalAngle = Mathf.Sign(m_fAngleAdded) * m_iNumSlots * m_fOffsetAngle;
		
		m_fAngleCorrect = m_fAngleAdded - fFinalAngle;
		
		// Compute sign of angle
		m_fAngleSign = Mathf.Sign(m_fAngleCorrect);
		// Direction and size are split: -15.57 becomes sign -1 and 15.57, so Update and
		// FinishAngleCorrection can count down a positive amount.
		m_fAngleCorrect *= m_fAngleSign;
		
		// Check if we need to correct position ( be careful about the threshold )
		m_bCorrectPosition = Mathf.Abs(m_fAngleCorrect) > 0.1f;
		
		Debug.Log( "Correct angle " + m_fAngleCorrect + " - Num moved slot: " + m_iNumSlots);
		
		// Add movement to history
		if( m_iNumSlots > 0 )
		{
			// History is recorded only when at least one slot moved, with the negated final angle
			// and whether GameplayManager's last moving circle type equals this ring's colour.
			Ball.EBallType type = m_GameplayManager.GetLastMovingCircleType();
			m_GameplayManager.AddMovement( m_eCirclePosition, -fFinalAngle, type == m_eBallType );
		}
		
		// Reset added angles
		m_fAngleAdded = 0;
	}	
};
