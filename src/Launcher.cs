/*
 * Plays a localized splash image, then a full-screen movie, then loads the level named in
 * m_LevelName. The splash PNG is chosen by language and loaded from StreamingAssets in a
 * coroutine. When its timer runs low or the screen is clicked, the fader's fade-in callback
 * switches to the video. The movie's audio volume follows m_FadeTime. A click, the end of playback
 * or less than one second left starts the exit fade, whose callback loads the level.
 */
using UnityEngine;
using System.Collections;

public class Launcher : MonoBehaviour
{
	public string m_LevelName;

	public MovieTexture m_Video;

	public FadeManager m_Fader;
	
	public AudioSource m_AudioSource;

	private float m_FadeTime = 0.0f;
	private float m_SplashTime = 5.0f;

	private bool m_bShowingSplash = true;
	private bool m_bIsExiting = false;
	
	private Texture2D m_TextureSplash;
	
	bool m_bMute = false;
	
	void Start()
	{
		if( m_bShowingSplash )
		{
			string szFileName = "PellaRa/";
			int iProfileSelected = PlayerPrefs.GetInt( "PROFILE", 0 );
			// 100 is the value read when the profile has no saved language; the system language
			// then picks the folder. Otherwise a saved 0 means English and any other saved index
			// means Spanish.
			int iLanguage = PlayerPrefs.GetInt( iProfileSelected + "LANGUAGE", 100 );
			if( iLanguage == 100 )
			{
				SystemLanguage sys = Application.systemLanguage;

				switch( sys )
				{
				case SystemLanguage.Portuguese:
					szFileName += "Portuguese/";
					break;
				case SystemLanguage.Danish:
					szFileName += "Danish/";
					break;
				case SystemLanguage.Dutch:
					szFileName += "Dutch/";
					break;
				case SystemLanguage.French:
					szFileName += "French/";
					break;
				case SystemLanguage.German:
					szFileName += "German/";
					break;
				case SystemLanguage.Italian:
					szFileName += "Italian/";
					break;
				case SystemLanguage.Japanese:
					szFileName += "Japanese/";
					break;
				case SystemLanguage.Spanish:
				case SystemLanguage.Catalan:
					szFileName += "Spanish/";
					break;
				case SystemLanguage.Swedish:
					szFileName += "Swedish/";
					break;
				default:
					szFileName += "English/";
					break;
				}
			}
			else if( iLanguage == 0 ) // english
			{
				szFileName += "English/";
			}
			else
				szFileName += "Spanish/";
			
			// For a German system with no saved choice, the path becomes
			// PellaRa/German/_Black/splash_1024x768. LoadPellaRaTexture turns it into a file URL
			// ending in .png.
			szFileName += "_Black/splash_1024x768";
			StartCoroutine( LoadPellaRaTexture( szFileName ) );
		}
		else
		{
			PlayVideo();
		}
	}

	void OnDisable()
	{
		if( m_TextureSplash )
			Destroy( m_TextureSplash );

		m_TextureSplash = null;
	}

	IEnumerator LoadPellaRaTexture( string szPath )
	{
	    string szTotalPath = "file://" + Application.streamingAssetsPath + "/" + szPath + ".png";     
	    WWW www = new WWW( szTotalPath );
            
	    Debug.Log( "========================> Loading background " + szTotalPath );
	    yield return www;
	    if( www.isDone )
	    {
		Debug.Log("=======================> This is the error (" + www.error + ")" );
	    // The texture is created at 1024x768 to match the virtual space that OnGUI draws the
	    // splash in.
	    m_TextureSplash = new Texture2D(1024, 768, TextureFormat.ARGB32, false);
	    www.LoadImageIntoTexture(m_TextureSplash);
	    www = null;
	     }		
	}
	
	void PlayVideo()
	{
		m_Video.Play();
		Debug.Log("Muting the video " + m_bMute.ToString());
		// When sound is allowed, the clip starts at volume 0 and Update raises it with m_FadeTime,
		// which gives about a one-second fade in.
		if( !m_bMute )
		{
			m_AudioSource.volume = 0;
			m_AudioSource.clip = m_Video.audioClip;
			m_AudioSource.Play();
		}
		
		// Counted down in Update so the exit can start a second before the movie ends.
		mfVideoDuration = m_Video.duration;

		m_FadeTime = 0.0f;
	}
	
	void OnFinishFadeSplash( bool bFadeIn )
	{
		if( bFadeIn )
		{
			m_bShowingSplash = false;
			PlayVideo();

			m_Fader.FadeOut( 0.5f );
		}
	}
	
	void LaunchLevel( bool bFadeIn )
	{
		m_Video.Stop();
		Application.LoadLevel( m_LevelName );
	}

	public void MuteVideo( bool aMute )
	{
		m_bMute = aMute;

		if( aMute )
		{
			m_AudioSource.volume = 0;
			m_AudioSource.Stop();
			
			Debug.Log("Muting the video !!!");
		}
		else
		{
			m_AudioSource.volume = 0;
			m_AudioSource.clip = m_Video.audioClip;
			m_AudioSource.Play();

			Debug.Log("Playing the sound of the video !!!");
		}
	}
	
	float mfVideoDuration = 0f;
	void Update ()
	{
		if( m_bShowingSplash )
		{
			UpdateShowSplash();
		}
		else
		{
		
		
		mfVideoDuration -= Time.deltaTime;
		
		if( m_bIsExiting )
		{
			m_FadeTime -= Time.deltaTime;
		}
		else
		{
			m_FadeTime += Time.deltaTime;
		}

		
		if( !m_bMute )
		{
			m_AudioSource.volume = Mathf.Clamp01( m_FadeTime );
		}
		
		if( !m_bIsExiting )
		{
			if( Input.GetMouseButtonDown(0) || (m_Video.isPlaying == false) || mfVideoDuration<1.0f) // means this has finished playing
			{
				if( !m_Fader.IsFading() )
				{
					m_Fader.FadeIn( 0.8f, new FadeManager.OnFinishFade( LaunchLevel ) );
					m_bIsExiting = true;
					// m_FadeTime now falls from 0.7 at one per second, so the audio reaches
					// silence in 0.7 s. That is before the 0.8 s screen fade ends and LaunchLevel
					// runs.
					m_FadeTime = 0.7f;
				}
			}
		}
		}
	}
	
	void UpdateShowSplash()
	{
		m_SplashTime -= Time.deltaTime;
		
		if( m_SplashTime < 1.0f || Input.GetMouseButtonDown(0) )
		{			
			m_Fader.FadeIn( 0.9f, new FadeManager.OnFinishFade( OnFinishFadeSplash ) );
		}
	}

	void OnGUI()
	{
		if( m_bShowingSplash )
		{
			if( m_TextureSplash )
			{
				// Scales the 1024x768 layout to the screen; on a 2048x1536 screen each axis is
				// scaled by 2.
				GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(Screen.width / 1024.0f, Screen.height / 768.0f, 1));
				
				GUI.DrawTexture( new Rect( 0, 0, 1024, 768 ), m_TextureSplash );
			}
		}
		else
		{
			GUI.DrawTexture( new Rect( 0, 0, Screen.width, Screen.height ), m_Video );
		}

		if( !m_bShowingSplash )
			GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(Screen.width / 1024.0f, Screen.height / 768.0f, 1));

		// Draws the fade
		m_Fader.OnGUIManual();
	}
}
