using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Shows a chapter's pages one at a time, each turned by its animation after the on-screen button
/// is pressed. Page textures are loaded from StreamingAssets, and each profile's chapter is marked
/// as seen once all its pages have played.
/// </summary>
public class Pergamino : MonoBehaviour
{
	private MainMenu m_Menu;
	public Animation[] m_Pages;
	public Renderer[] m_PagesRenderers;
	private int m_iCurrPage;
	private bool m_bIsPlayingPage;
	private bool m_bPagesFinished;
	private bool m_bNextPressed;
	public AudioClip m_Audio;
	private SoundManager m_Sound;
	
	//Pages texture loading
	
	private int[] m_NumPages = {2, 1, 2, 2};
	private WWW m_WWWLoader;
	private int m_iCurrChapter = -1;
	private int m_iTotalPages = -1;
	private bool m_bIsShowing;

	/// <summary>
	/// The level that opens each chapter. When the saved level is 24, chapter 2 is chosen, which
	/// has m_NumPages[2] = 2 pages.
	/// </summary>
	public static int[] m_iLevels = {0,12,24,36};
	public static int TOTAL_CHAPTERS = 4;
	private void Start()
	{
		m_Sound = FindObjectOfType(typeof(SoundManager)) as SoundManager;
		m_Menu = FindObjectOfType(typeof(MainMenu)) as MainMenu;
		
		for (int i = 0; i < m_Pages.Length; i++)
		{
			// Page-turn animations play at half speed.
			m_Pages[i].animation["Take 001"].speed = 0.5f;
		}
	}
	
	/// <summary>
	/// A negative iChapter uses the saved CURR_LEVEL and shows the chapter only if this profile has
	/// not seen it yet. Passing 0 to 3 forces that chapter to show. Passing m_iLevels.Length (4)
	/// shows the single final-message page.
	/// </summary>
	public void RefreshPergamino(int iChapter)
	{
		bool bIsForcedChapter = iChapter >= 0;
		bool bIsFinalMessage = iChapter == m_iLevels.Length;
		Debug.Log ("Is final message: " + bIsFinalMessage + ", is forced show page " + bIsForcedChapter);
		
		// Pages still loading for an earlier chapter are dropped.
		StopAllCoroutines();
		// Every renderer stays hidden until SetupPage reveals the page its texture went to.
		HideAll (true);
		
		m_bPagesFinished = true;
		m_bIsPlayingPage = false;
		m_iCurrPage = 0;
		
		for (int i = 0; i < m_Pages.Length; i++)
		{
			m_Pages[i].Rewind();
			// Sampling at time 0 puts each page back in its unturned pose before anything is
			// shown.
			m_Pages[i].gameObject.SampleAnimation(m_Pages[i].clip, 0);
		}

		int iProfile = PlayerPrefs.GetInt("PROFILE");
		int iLevel = -1;
		m_iTotalPages	= -1;
		m_iCurrChapter	= -1;
		if (!bIsFinalMessage){
			iLevel = bIsForcedChapter ? m_iLevels[iChapter] : PlayerPrefs.GetInt("CURR_LEVEL");
		}
		

		Debug.Log ("Checking pergaminos: Curr level is " + iLevel);
		Debug.Log ("Checking pergaminos: Curr profile is " + iProfile);
		Debug.Log ("Checking pergaminos: Num Pages is " + m_NumPages.Length);
		
		if (bIsFinalMessage)
		{
			m_iTotalPages = 1;
			m_iCurrChapter = TOTAL_CHAPTERS;
		}
		else
		{
			for (int i = 0; i < m_iLevels.Length; i++)
			{
				// When no level matches, m_iCurrChapter stays -1 and m_iTotalPages stays -1, so
				// nothing loads or shows.
				if (m_iLevels[i] == iLevel && i < m_NumPages.Length && i >= 0)
				{
					m_iTotalPages = m_NumPages[i];
					m_iCurrChapter = i;
				}
			}
		}
		
		Debug.Log ("Checking pergaminos: Curr Chapter is " + m_iCurrChapter);
		Debug.Log ("Checking pergaminos: Total pages is " + m_iTotalPages);
		if (m_iCurrChapter >= 0)
		{
			if (m_PagesRenderers.Length != m_Pages.Length || m_iTotalPages > m_Pages.Length)
				Debug.LogError("Hace falta poner más páginas de pergamino o mas renderers!!!");
			
			// The key joins the profile and chapter numbers; profile 1 and chapter 2 give
			// "1PERGAMINO_2".
			if (PlayerPrefs.GetInt(iProfile + "PERGAMINO_" + m_iCurrChapter, 0) == 0 || bIsForcedChapter)
			{
				string sTexturePath = "Pergaminos/";
				
				LocalizationManager locMgr = FindObjectOfType(typeof(LocalizationManager)) as LocalizationManager;
				
				// Any other language leaves the path as "Pergaminos/" with no suffix.
				if (locMgr.GetLanguage() == "english")
					sTexturePath += "EN";
				else if (locMgr.GetLanguage() == "spanish")
					sTexturePath += "ES";
				else if (locMgr.GetLanguage() == "catalan")
					sTexturePath += "CT";

				StartCoroutine(LoadPergaminosTextures(sTexturePath, bIsFinalMessage));
			}
			else
			{
				// A chapter this profile has already seen gets zero pages, so neither Update nor
				// the GUI does anything.
				m_iTotalPages = 0;
			}
		}
		
		// This turns on the continue button before any texture has loaded, but Update waits
		// because m_bPagesFinished stays true until the first SetupPage.
		m_bIsShowing = m_iTotalPages > 0;
		
		Debug.Log ("================> Is showing pergaminos " + m_iTotalPages);
	}
	
	private IEnumerator LoadPergaminosTextures(string sPath, bool bIsFinalMessage)
	{
		//We first destroy previously loaded textures to make some room
		OnDisable();
		
		if (bIsFinalMessage)
		{
			string sFinalPath = "file://" + Application.streamingAssetsPath + "/" + sPath + "_Level24" + ".png"; 
			
			m_WWWLoader = new WWW(sFinalPath);
			
			yield return m_WWWLoader;
			
			if (m_WWWLoader.isDone)
			{
				SetupPage(0);
			}
		}
		else
		{
			Debug.Log ("=============================> Loading pergamino textures " + sPath + ", pages " + m_iTotalPages);
			for (int iPage = 0; iPage < m_iTotalPages; iPage++)
			{
				// Chapter 2, page 0 gives "_C03_P01", so with English the file is
				// "Pergaminos/EN_C03_P01.png".
				string sName = "_C0" + (m_iCurrChapter + 1) + "_P0" + (iPage + 1);
				string sFinalPath = "file://" + Application.streamingAssetsPath + "/" + sPath + sName + ".png"; 
				
				m_WWWLoader = new WWW(sFinalPath);
				
				Debug.Log ("=============================> Loading pergamino " + sFinalPath);
				yield return m_WWWLoader;
				
				if (m_WWWLoader.isDone)
				{
					Debug.Log ("=============================> Pergamino Loaded! " + iPage + ", error (" + m_WWWLoader.error + ")");
					SetupPage(iPage);
				}
			}
		}
		
	}
	
	private void SetupPage(int aIndex)
	{
		HidePage(aIndex, false);
		
		m_bPagesFinished = false;
		
		// The list was cleared at the start of the coroutine and pages load in order, so the new
		// texture sits at position aIndex.
		m_LoadedTextures.Add(new Texture2D(1024, 757, TextureFormat.ARGB32, false));
		
		m_WWWLoader.LoadImageIntoTexture(m_LoadedTextures[aIndex]);
		
		// The page art goes into the renderer's second material slot.
		m_PagesRenderers[aIndex].materials[1].mainTexture = m_LoadedTextures[aIndex];
		
		m_WWWLoader.Dispose();
		m_WWWLoader = null;
	}

	public void ShowChapter(int iChapter)
	{
		// The upper bound accepts m_NumPages.Length, which RefreshPergamino treats as the final
		// message.
		if (iChapter >= 0 && iChapter <= m_NumPages.Length)
		{
		    RefreshPergamino(iChapter);
		}
	}
	
	List<Texture2D> m_LoadedTextures = new List<Texture2D>();
	
	private void OnDisable()
	{
		for (int i = 0; i < m_LoadedTextures.Count; i++)
		{
			Destroy(m_LoadedTextures[i]);
		}
		
		m_LoadedTextures.Clear();
	}

	public void HideAll(bool hide)
	{
		Debug.Log ("Hiding all: " + hide);
		// This relies on m_PagesRenderers having at least as many entries as m_Pages.
		for (int i = 0; i < m_Pages.Length; i++)
		{
			m_PagesRenderers[i].enabled = !hide;
		}
	}
	
	public void HidePage(int iPageNum, bool hide)
	{
		if (iPageNum < m_Pages.Length && iPageNum >= 0)
		{
			Debug.Log ((hide ? "HIDING" : "SHOWING") + " page " + iPageNum);
			
			m_PagesRenderers[iPageNum].enabled = !hide;
		}
	}
	
	public bool ArePagesFinished()
	{
		return m_bPagesFinished;
	}

	/// <summary>
	/// Runs as a small state machine: a button press starts the current page's animation, and when
	/// that animation stops the page advances. After the last page, the chapter's flag is stored
	/// for the profile.
	/// </summary>
	private void Update()
	{
		if (!m_bPagesFinished)
		{
			if (m_iTotalPages > 0)
			{
				if (m_bIsPlayingPage)
				{
					if (!m_Pages[m_iCurrPage].isPlaying)
					{
						m_bIsPlayingPage = false;
						m_iCurrPage++;
						
						if (m_iCurrPage >= m_iTotalPages)
						{
							m_bPagesFinished = true;
							m_bIsShowing = false;
							
							int iProfile = PlayerPrefs.GetInt("PROFILE");
							
							PlayerPrefs.SetInt(iProfile + "PERGAMINO_" + m_iCurrChapter, 1);
						}
					}
				}
				else if (m_bNextPressed)
				{
					m_Pages[m_iCurrPage].Play();
					m_bIsPlayingPage = true;
					
					m_Sound.PlaySound(m_Audio);
					m_bNextPressed = false;
					
					// The button hides as soon as the last page starts turning, so it cannot be
					// pressed again.
					if (m_iCurrPage == m_iTotalPages - 1)
					{
						m_bIsShowing = false;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Draws in a 1024x768 space scaled to the real screen, so the button keeps its place at any
	/// resolution.
	/// </summary>
	public void OnGUIManual()
	{
		GUI.depth = -10;
		
		if (m_bIsShowing)
		{
			GUI.matrix = Matrix4x4.TRS (Vector3.zero, Quaternion.identity, new Vector3 
										(	Screen.width / 1024.0f, 
											Screen.height / 768.0f, 
											1.0f));
			
			if (GUI.Button (new Rect (892 , 640, 119.200005f, 119.200005f), string.Empty, m_Menu.m_GuiSkin.GetStyle("RoundButton")))
			{
				m_bNextPressed = true;
			}

			GUI.DrawTexture(new Rect(924.8f, 674.4f, 50.4f, 50.4f), m_Menu.m_TextureContinue); 
		}
	}
}
