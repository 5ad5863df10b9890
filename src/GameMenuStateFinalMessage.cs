/*
 * Shows the closing screen after the last chapter. On entry it chooses a language folder, starts a
 * coroutine on the menu that loads a PNG from streaming assets, records the final scroll in
 * PlayerPrefs, and fades in music. Update waits ten seconds before OnGUILast shows a continue
 * button, which opens the results menu and fades out. OnExit drops the clip, unloads unused
 * assets, resumes gameplay music if a GameplayManager exists, and destroys the texture.
 */
using UnityEngine;
using System.Collections;

public class GameMenuStateFinalMessage : GameMenuState {

	public GameMenuStateFinalMessage() {
		
	}
	
	public override void OnEnter( GameMenu menu ) {
		base.OnEnter(menu);
		
		m_bAllowContinue = false;
		m_GuiStyle = m_Menu.m_GuiSkin.GetStyle("Final text");
		m_GuiStyle.alignment = TextAnchor.UpperCenter;
		
		
		// English is the fallback, so any language other than spanish or catalan uses this folder.
		string sPath = "Pergaminos/EN";
		
		LocalizationManager locMgr = (LocalizationManager)GameObject.FindObjectOfType(typeof(LocalizationManager));
		if( locMgr.GetLanguage() =="spanish" ) {
			sPath = "Pergaminos/ES";	
		} else if( locMgr.GetLanguage() =="catalan" ) {
			sPath = "Pergaminos/CT";
		}
		
		// The texture arrives some frames later, and OnGUILast draws nothing for it until
		// m_FinalTexture is set.
		menu.StartCoroutine(LoadTexture(sPath));
		
		Debug.Log("===================> Loading level 24 texture: " + sPath + "_Level24");
		

// Keys are prefixed with the active profile index, so each profile keeps its own won scrolls;
// the index after the last chapter marks this final one.
int iProfile = PlayerPrefs.GetInt("PROFILE",0);		
		PlayerPrefs.SetInt(iProfile + "PERGAMINO_" + Pergamino.TOTAL_CHAPTERS, 1);
		
		m_Text = m_Menu.mLoc.Localize("LTXT_GAME_OVER_ALL");	
		
		Debug.Log(m_Text);
		
		// "#ENTER" markers in the localized text become real line breaks.
		m_Text = m_Text.Replace("#ENTER","\n");
		
		Debug.Log(m_Text);
		
		PlayMusic();
		
		// Resetting the timer makes the button wait the full delay on every entry.
		m_TimeElapsed = 0f;
	}
	
	/// <summary>
	/// Builds a file URL such as streamingAssets/Pergaminos/ES_Level24.png, waits for the WWW
	/// request, then copies the decoded image into a new texture.
	/// </summary>
	private IEnumerator LoadTexture(string sPath) {
		string sFinalPath = "file://" + Application.streamingAssetsPath + "/" + sPath + "_Level24.png";
		
		m_WWWLoader = new WWW(sFinalPath);
		yield return m_WWWLoader;
		
		if(m_WWWLoader.isDone) {
			m_FinalTexture = new Texture2D(1024,757, TextureFormat.ARGB32, false);
			m_WWWLoader.LoadImageIntoTexture(m_FinalTexture);
			m_WWWLoader = null;
		}
		
	}
	
	public override void OnExit() {
		
		// Clearing the reference lets UnloadUnusedAssets release the clip; PlayMusic loads it
		// again on the next entry.
		mAudioMusic = null;
		
		Resources.UnloadUnusedAssets();
		
		GameplayManager gameplayMgr = (GameplayManager)GameObject.FindObjectOfType(typeof(GameplayManager));
	
		if(gameplayMgr) {
			gameplayMgr.PlaySelectedMusic();
		}
		
		GameObject.Destroy(m_FinalTexture);
		
		m_FinalTexture = null;
		
	}
	
	public override GameMenuState.MenuType GetMenuType() {
		return GameMenuState.MenuType.GAME_MENU_FINAL_MESSAGE;
	}
	
	public void PlayMusic() {
		
		// The clip is loaded only when no reference is held, then faded in over two seconds.
		if( mAudioMusic == null ) {
			mAudioMusic = Resources.Load("Music/New/WC-05") as AudioClip;	
		}
		m_Menu.m_Sound.FadeMusic(mAudioMusic,2f,0.3f, false);
	}
	public override void Update() {
		// Once the timer passes ten seconds the flag stays true until OnEnter clears it.
		if( m_bAllowContinue == false ) {
			m_TimeElapsed += Time.deltaTime;
			
			if( m_TimeElapsed > 10.0f ) {
				m_bAllowContinue = true;	
			}
		}
	}
	
	public override void OnGUILast () {
		if( m_FinalTexture ) {
			GUI.DrawTexture(new Rect( 0, 0, 1024, 768 ), m_FinalTexture );
		}
		if(m_bAllowContinue) {
			// The click switches to the results menu and starts a one-second fade out.
			if(GUI.Button(new Rect(879.20f,640f,119.20f,119.20f), "", m_Menu.m_GuiSkin.GetStyle("RoundButton"))) {
				m_Menu.ShowResultsMenu(true);
				FadeManager fader = (FadeManager)GameObject.FindObjectOfType(typeof(FadeManager));
				fader.FadeOut(1f,null);
			}
			
			GUI.DrawTexture(new Rect(912f,674.4f,50.40f,50.40f), m_Menu.m_TextureContinue);
		}
	}
	
    private AudioClip mAudioMusic = null;
	
	private Texture2D m_FinalTexture = null;
	
    private float m_TimeElapsed = 0;
	private string m_Text;
	private bool m_bAllowContinue = false;
	
	private WWW m_WWWLoader = null; 

}
