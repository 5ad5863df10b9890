/*
 * Drives a tutorial marker's material. StartVibration switches it to the "BallsPack/ToonLight
 * Color Flicker" shader and restarts a one-second timer. When started, Update swaps to
 * "BallsPack/ToonLight Color" with m_TextureOn once that timer runs out. Show only toggles the
 * renderer.
 */
using UnityEngine;

public class Indicator : MonoBehaviour 
{
	GameplayManager	mGame;

	bool			m_HasToChange;
	
	public Texture	m_TextureOn;
	public Texture  m_TextureOff;

	/// <summary>
	/// Seconds left before the steady shader is applied; StartVibration resets it to 1.
	/// </summary>
	float			mTimeToChange;

	void Awake()
	{
	}

	// Use this for initialization
	void Start () 
	{
		mGame									= (GameplayManager)FindObjectOfType(typeof(GameplayManager));
		m_HasToChange							= false;
		mTimeToChange							= 1.0f;
	}
	
	// Update is called once per frame
	void Update () 
	{
		if(m_HasToChange == false)
		{
			return;
		}
		
		mTimeToChange							-= Time.deltaTime;
		
		// The material settings and steady shader are set once the timer runs out.
		if(mTimeToChange < 0.0f)
		{
			renderer.material.SetTexture("_LightTex", null);
			renderer.material.EnableKeyword("NONORMALMAP");
			renderer.material.SetColor("_SpecColor", new Color(1,1,1,0));
			
			renderer.material.shader				= Shader.Find("BallsPack/ToonLight Color");
			
			m_HasToChange						= false;
			renderer.material.SetTexture("_MainTex", m_TextureOn);
		}
	}
	
	/// <summary>
	/// Stopping also shows m_TextureOff unless the mesh is named "NewIndicatorPlane". Both calls
	/// leave the flicker shader on.
	/// </summary>
	public void StartVibration(bool bStart)
	{
		m_HasToChange							= bStart;
		mTimeToChange							= 1.0f;

        if(m_HasToChange == false && GetComponent<MeshFilter>().sharedMesh.name != "NewIndicatorPlane")
        {
            renderer.material.SetTexture("_MainTex", m_TextureOff);
        }
		
		renderer.material.shader				= Shader.Find("BallsPack/ToonLight Color Flicker");
		
		renderer.material.SetTexture("_LightTex", null);
		renderer.material.EnableKeyword("NONORMALMAP");
		renderer.material.SetColor("_SpecColor", new Color(1,1,1,0));
	}

	public void Show(bool bShow)
	{
		renderer.enabled						= bShow;
	}
}
