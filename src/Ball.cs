/*
 * A ball that records its spawn position, rotation, shared tag and parent in Awake so that
 * ResetLogic can put them back. Awake also adds a child named "selector" on the "selector" layer,
 * with a sphere collider larger than the ball's own. ActivatePhysX toggles that child and
 * OnDisable destroys it. ESharedLocation tags a ball by corner, and NO_SHARED means untagged.
 */
using UnityEngine;

[RequireComponent( typeof(Rigidbody) )]
[RequireComponent( typeof(SphereCollider) )]
public class Ball : MonoBehaviour {
	
	//==================================================
	// Enums
	//==================================================
	public enum ESharedLocation
	{
		NO_SHARED,
		SHARED_NE,
		SHARED_SE,
		SHARED_NW,
		SHARED_SW,
	};
	public enum EBallType
	{
		RED,
		BLUE,
		GREEN,
		INVALID
	};

	public EBallType 		m_eType = EBallType.BLUE;
	public ESharedLocation 	m_eSharedLocation;

	Vector3 m_InitialPos;
	Vector3 m_InitialRot;
	ESharedLocation m_InitialLoc;
	Transform m_Parent;
	//==================================================
	// UnityEngine
	//==================================================
	void Reset()
	{
		// Reset runs in the editor when the component is added or reset; Awake switches gravity
		// off again at runtime.
		GetComponent<Rigidbody>().useGravity = false;
		GetComponent<SphereCollider>().center = Vector3.zero;
	}
	void Awake()
	{
		rigidbody.useGravity = false;
		
		// Get Parent
		m_Parent = transform.parent;
		
		// Set Ball Layer
		gameObject.layer = LayerMask.NameToLayer("ball");
		
		// Create a larger selector collider
		GameObject planeSelector = new GameObject("selector");
		planeSelector.layer = LayerMask.NameToLayer("selector");
		
		// Locate planeSelector and set local scale to 1
		planeSelector.transform.position = transform.position;
		planeSelector.transform.parent = transform;
		planeSelector.transform.localScale = Vector3.one;

		SphereCollider selector = planeSelector.AddComponent<SphereCollider>();
		// The child has local scale one, so its collider follows the ball's scale; a ball radius
		// of 0.5 gives a selector radius of 0.7.
		selector.radius = GetComponent<SphereCollider>().radius * 1.4f;

		m_InitialPos = transform.position;
		m_InitialRot = transform.eulerAngles;
		m_InitialLoc = m_eSharedLocation;
	}

	void OnDisable() {

		// The child is found by name, so it must keep the name "selector".
		Destroy(transform.FindChild( "selector" ).gameObject);
	}

	public void ResetLogic()
	{
		transform.position = m_InitialPos;
		transform.eulerAngles = m_InitialRot;
		m_eSharedLocation = m_InitialLoc;
		// Restoring the parent undoes Circle.KeepSharedBalls, which moves shared balls under
		// another ring.
		transform.parent = m_Parent;
	}

	public void ActivatePhysX(bool activate )
	{
		SphereCollider planeSelector = transform.FindChild( "selector").GetComponent<SphereCollider>();
		planeSelector.gameObject.active = activate;
	}
	//==================================================
	// Public functions
	//==================================================
	public void SetShared( ESharedLocation loc )
	{
		m_eSharedLocation = loc;
	}
	public ESharedLocation GetShared()
	{
		return m_eSharedLocation;
	}
	
	public EBallType GetBallType()
	{
		return m_eType;
	}
	
	public bool IsShared()
	{
		return m_eSharedLocation != ESharedLocation.NO_SHARED;
	}
}
