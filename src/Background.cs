/*
 * Scales a background plane to the screen, swaps its material's main texture while the main menu
 * is showing, and picks between this plane and mPlaneiPhone by aspect ratio. SwitchTexture saves
 * the material's texture in m_OldTexture before its first swap. A later call outside the main
 * menu, or OnDisable, writes that texture back.
 */
using UnityEngine;

public class Background : MonoBehaviour {

	public bool mUseRelativeSize = false;
	public GameObject mPlaneiPhone;
	public Texture m_TextureMain;
	Texture m_OldTexture;
	bool m_TextureModified = false;

	void Start () {
		// If use relative size, calculate dif and multiply current scale
		if (mUseRelativeSize)
		{
			// Calculate difference between loaded level and required one
			float fHeightRelativeDif = (Screen.height / 768.0f);
			// Ratios against a 1024x768 reference: at 2048x1536 both are 2 and the scale doubles,
			// while at 1024x768 nothing changes.
			float fWidthRelativeDif = (Screen.width / 1024.0f);

			// Multiply both scales
			Vector3 scale = transform.localScale;
			scale.x *= fWidthRelativeDif;
			scale.y *= fHeightRelativeDif;
			transform.localScale = scale;
		}
	}
	
	public void SwitchTexture()
	{
		MainMenu mainMenu = FindObjectOfType( typeof(MainMenu) ) as MainMenu;
		if( mainMenu != null && mainMenu.GetCurrentStateType() == MenuState.MenuType.MENU_MAIN )
		{
			if( m_OldTexture == null )
				m_OldTexture = renderer.sharedMaterial.GetTexture("_MainTex");
			// The write goes to the shared material, so every renderer using it shows
			// m_TextureMain until m_OldTexture is written back.
			renderer.sharedMaterial.SetTexture("_MainTex", m_TextureMain);
			m_TextureModified = true;
		}
		else if( m_OldTexture != null )
		{
			renderer.sharedMaterial.SetTexture("_MainTex", m_OldTexture);
			m_OldTexture = null;
		}
	}


	void OnDisable()
	{
		if( m_TextureModified && m_OldTexture != null )
		{
			renderer.sharedMaterial.SetTexture("_MainTex", m_OldTexture);
			m_OldTexture = null;
		}
	}

	public void Hide()
	{
		mPlaneiPhone.renderer.enabled = false;
		renderer.enabled = false;
	}

	public void RefreshVisibleState()
	{
		float currentAspectRatio = (float)Screen.width / Screen.height;
		float ratio = (960.0f/640.0f);
		// Approximately allows only a tiny tolerance, so only an exact 3:2 screen such as 960x640
		// or 480x320 shows mPlaneiPhone; 1024x768 (1.33) shows this plane.
		bool bIsiPhone = Mathf.Approximately(currentAspectRatio, ratio );
		mPlaneiPhone.renderer.enabled = bIsiPhone;
		renderer.enabled = !bIsiPhone;
	}
}
