/*
 * Runs one round of a puzzle made of rotating rings of balls. Start reads the mode and profile
 * settings from PlayerPrefs and lays out the HUD. It then picks music, ball textures and a
 * background, snapshots the board into a minimap, and builds a list of scramble moves. Update then
 * dispatches on m_eGameState: generation applies the scramble moves to the rings, play turns the
 * ring picked with the mouse, and undo, replay and solve animate moves kept in m_SavedMovements.
 * OnGUI draws a HUD laid out for 1024x768, and a win writes stars, best time and level unlocks
 * back to PlayerPrefs.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class GameplayManager : MonoBehaviour
{
	/// <summary>
	/// Update switches on this state every frame. ESTATE_INVALID is the field's default value, and
	/// it is also handled as a state in which only the minimap fades in.
	/// </summary>
	enum				eGameState			{ ESTATE_INVALID, ESTATE_GENERATING_GAME, ESTATE_PLAYING, ESTATE_REPLAYING, ESTATE_YOU_WIN, ESTATE_UNDO, ESTATE_RESOLVING, ESTATE_BALLS_FALLING };
	/// <summary>
	/// Values are cast to and from m_Circles indices, so LEFT is ring 0, RIGHT ring 1 and CENTER
	/// ring 2. Stage and generated moves store their ring number through this cast.
	/// </summary>
	public enum			ECirclePosition		{ ECIRCLE_LEFT, ECIRCLE_RIGHT, ECIRCLE_CENTER, ECIRCLE_INVALID };
	/// <summary>
	/// Action type that DrawButton invokes when an enabled button is clicked.
	/// </summary>
	public delegate void				OnExecuteButtonAction		();

	/// <summary>
	/// Ring order must match ECirclePosition. The array length (2 or 3) decides which ball texture
	/// sets, background images and drag-to-ring mapping are used.
	/// </summary>
	public Circle[]		m_Circles;
	public GameMenu		mMenu;

	/// <summary>
	/// Ring currently driven by the mouse. It is kept after release so that a press on another ring
	/// can first finish this ring's angle correction. UndoLastMove points it at the ring of the
	/// move before the undone one.
	/// </summary>
	Circle				m_MovingCircle;
	/// <summary>
	/// Ring that was moving before the current one; GetLastMovingCircleType reports its type.
	/// </summary>
	Circle				m_LastMovingCircle;
	/// <summary>
	/// Arrows 0 and 1 are placed by ShowArrows and hidden by the tutorial checks in UpdatePlaying.
	/// </summary>
	public TutorialArrow[]	m_TutorialArrow;
	/// <summary>
	/// Anchors 0 to 2 that ShowArrows attaches the arrows to.
	/// </summary>
	public Transform[]	m_TutorialBalls;

	public GUISkin		m_GuiSkin;

	/// <summary>
	/// Clips played by GoToYouWin.
	/// </summary>
	public AudioClip[]	m_AudioWin;
	public AudioClip	m_AudioBalls;

	/// <summary>
	/// Clip for the current track. When it is null, PlaySelectedMusic and the resume path in
	/// UpdateMusic play nothing.
	/// </summary>
	AudioClip			m_AudioMusicSelected;
	/// <summary>
	/// Index into MUSIC_SONGS. A value equal to MUSIC_SONGS.Length is the relax-mode choice of no
	/// music, and UpdateMusic never advances from it.
	/// </summary>
	int					m_iSelectedMusic;
	/// <summary>
	/// Clip names loaded from Resources under "Music/New/"; UpdateMusic cycles through them in this
	/// order.
	/// </summary>
	static string[]		MUSIC_SONGS					= {"Na-04", "Ch-09", "Na-09", "Ch-05", "LF-26-IG", "Ch-39-IG"};

	
	/// <summary>
	/// Scene managers looked up once in Start.
	/// </summary>
	LevelManager		m_LevelManager;
	SoundManager		m_SoundManager;
	FadeManager			m_Fader;
	LocalizationManager mLoc;
	
	/// <summary>
	/// Camera that UpdateYouWin eases toward m_CameraPositioning.
	/// </summary>
	public Transform	m_CameraTransform;
	/// <summary>
	/// Z offsets added to the main camera for the minimap snapshot, indexed by
	/// Application.loadedLevel - 2. Scene indices 2 to 9 map to the eight entries.
	/// </summary>
	static float[]		CAMERA_POS_WHEN_PICTURE		= {0.4f, 0.5f, -0.1f, 0.3f, -0.1f, 0f, 0.1f, -0.2f};
	
	/// <summary>
	/// True from a press on a ring until the mouse button is released. While it is set,
	/// UpdatePlaying drives m_MovingCircle instead of looking for new presses.
	/// </summary>
	bool				m_bStartPressing;
	/// <summary>
	/// Set when a shared ball is pressed. The ring to turn is chosen only after the drag has moved
	/// more than 2 pixels.
	/// </summary>
	bool				m_bCheckCircleToMove;
    /// <summary>
    /// Set once only the last scramble move remains, which switches generation to the animated
    /// path.
    /// </summary>
    bool                m_bSlowGeneration;
    /// <summary>
    /// Profile option. When it is off, the final scramble move is applied in one step instead of
    /// being animated.
    /// </summary>
    bool                m_bHelperOn = true;
	bool				m_bIsRelaxMode;
	bool				m_bIsRacingMode;
	/// <summary>
	/// Also true in racing mode at level 0 (see Start); InitGame still prefers relax mode when both
	/// flags hold.
	/// </summary>
	bool				m_bIsTutorial;
    /// <summary>
    /// During animated generation, requests one shared-ball refresh at the start of the move being
    /// animated.
    /// </summary>
    bool                m_LaunchRays;
	
	/// <summary>
	/// Labels localized once in InitTranslatedTexts. m_TimeText is rebuilt every playing frame
	/// while the timer option is on.
	/// </summary>
	string				m_ScoreText;
	string				m_InGameMovesText;
	string				m_TimeText;
	string				m_LevelText;
	
	/// <summary>
	/// Styles fetched from m_GuiSkin by name; the "OFF" style draws disabled buttons.
	/// </summary>
	GUIStyle			m_StyleTimes12;
	GUIStyle			m_StyleTimesBold;
	GUIStyle			m_StyleRoundButton2;
	GUIStyle			m_StyleRoundButton2OFF;
	
	/// <summary>
	/// Rects in the 1024x768 layout space that OnGUI scales to the screen. Indices 6 to 8 are
	/// filled only outside relax mode.
	/// </summary>
	Rect[]				m_RectTopHUD				= new Rect[9];
	/// <summary>
	/// Button and icon pairs in the order home, help, undo, restart.
	/// </summary>
	Rect[]				m_RectRacingMode			= new Rect[8];
	/// <summary>
	/// Six button and icon pairs that DrawRelaxModeButtons uses in the order home, solve, help,
	/// undo, new, restart.
	/// </summary>
	Rect[]				m_RectRelaxMode				= new Rect[12];
	/// <summary>
	/// Popup, text and continue-button rects for the tutorial, set in InitIndicators.
	/// </summary>
	Rect[]              m_RectTutorial			    = new Rect[3];

	public Texture		m_TextureScoreBack;
	public Texture		m_TextureHome;
	public Texture		m_TextureUndo;
	public Texture		m_TextureSolve;
	public Texture		m_TextureQuestion;
	public Texture		m_TextureReplay;
	public Texture		m_TextureContinue;
	public Texture		m_TextureRestart;

	/// <summary>
	/// Target transform for the camera in UpdateYouWin.
	/// </summary>
	public	Transform	m_CameraPositioning;

	/// <summary>
	/// Ball textures stored in consecutive sets of two or three; see SwitchTextures.
	/// </summary>
	public  Texture[]	m_TextureBalls2Rings;
	public  Texture[]	m_TextureBalls3Rings;
    Texture             m_TextureBackground;
    /// <summary>
    /// Minimap snapshot made in InitMiniMapTexture and destroyed in OnDisable or when it is
    /// retaken.
    /// </summary>
    Texture2D           m_TexturePhoto;
    /// <summary>
    /// Board renderer whose shared material receives the loaded background texture.
    /// </summary>
    public  Renderer    m_Background;
    /// <summary>
    /// Minimap image and its frame. They are hidden during generation, enabled when play starts and
    /// faded with m_fAlpha.
    /// </summary>
    public  GUITexture  m_MiniMap, m_MiniMap_Frame;
    
    /// <summary>
    /// Entries 0 to 3 are the two-ring backgrounds and 4 to 7 the three-ring ones. A .png with the
    /// same name is read from StreamingAssets/BackgroundTextures.
    /// </summary>
    static string[]		m_BackColorNames			= {   "VelvetWoodTable_2Rings",
		
														  "VelvetRedTable_2Rings",
														  
														  "VelvetBlueTable_2Rings",
														  
														  "VelvetGreenTable_2Rings",
														  
														  
														  "VelvetWoodTable_3Rings",
                                                          
														  "VelvetRedTable_3Rings",
														  
														  "VelvetBlueTable_3Rings",
														  
														  "VelvetGreenTable_3Rings"};

	/// <summary>
	/// Screen position where a shared ball was pressed; the drag vector is measured from it.
	/// </summary>
	Vector3				m_MousePos;
	/// <summary>
	/// Shared ball waiting for a drag direction.
	/// </summary>
	Ball				m_PressedBall;
	/// <summary>
	/// Shared alpha for the HUD and the minimap. It rises by 2 per second, so a fade from 0 takes
	/// half a second.
	/// </summary>
	float				m_fAlpha;
	/// <summary>
	/// Seconds spent in the playing state since play began. It drives the timer text and the
	/// 900-second star limit.
	/// </summary>
	float				m_fTimeToResolve;
	int					m_iCurrProfile;
	/// <summary>
	/// Starts at 1000 and loses 100 per undo and per move beyond the scramble length, clamped to
	/// 0..1000. For example, two undos and one extra move leave 700.
	/// </summary>
	int					m_iPoints					= MAX_POINTS;
	int					m_iUndosDone;
	static int			MAX_POINTS					= 1000;

	/// <summary>
	/// Tutorial step: 0 until the first goal move succeeds, then 1.
	/// </summary>
	int					m_iTutorialIndex;
	/// <summary>
	/// Suffix of the LTXT_TUTORIAL_ key shown in the popup. ShowPopup advances it, and a failed
	/// tutorial move steps it back by one.
	/// </summary>
	int					m_iTutorialTextsIdx;
	/// <summary>
	/// While set, the tutorial popup is drawn and new presses are ignored.
	/// </summary>
	bool				m_bIsPopup;
	/// <summary>
	/// Set on pause so that UpdateMusic restarts the music once on the next frame.
	/// </summary>
	bool				m_bWasPaused;
	/// <summary>
	/// Countdown that delays StartMoving by one pressing frame. It is set to 1 on a press, reaches
	/// 0 on the next frame, and then goes negative so the start is not repeated.
	/// </summary>
	int					m_iOneFrame					= 1;

	/// <summary>
	/// Tutorial indicators. InitIndicators hides them, and the tutorial start shows the first two.
	/// </summary>
	public Indicator[]	mIndicators					= new Indicator[3];
	/// <summary>
	/// Balls whose shared location decides whether each tutorial step succeeded.
	/// </summary>
	public Ball[]		mIndicatorBalls				= new Ball[2];

	/// <summary>
	/// Per-ball state for the falling intro. The ball is pushed 4 units along -z and moved back
	/// until fMovedDistance reaches 4.
	/// </summary>
	struct SFallingBall
	{
		public Transform ball;
		public bool bIsMoving;
		public float fMovedDistance;
	}



	/// <summary>
	/// While this is false, generation ends through the fade and camera animation and the falling
	/// intro never runs.
	/// </summary>
	static bool         ACTIVATE_BALLS_FALLING      = false;
	/// <summary>
	/// One list per ring, filled from the ring's child transforms.
	/// </summary>
	List < List < SFallingBall > > m_FallingBalls;
	/// <summary>
	/// Time since the last ball was released to fall.
	/// </summary>
	float							m_fTimeToFall;

	/// <summary>
	/// One ring turn: which ring, the size in degrees kept non-negative, and the direction as +1 or
	/// -1. The signed angle is fAngleMove * fAngleSign. Unity's Mathf.Sign returns 1 for 0, so a
	/// zero turn is stored as positive. m_SavedMovements holds the player's turns in this form.
	/// </summary>
	struct SMovement
	{	public SMovement(ECirclePosition ePos, float fAngle, float fSign)
		{
			eCirclePos = ePos;
			fAngleMove = fAngle;
			fAngleSign = fSign;
		}

		public ECirclePosition eCirclePos;
		public float fAngleMove;
		public float fAngleSign;
	}

	// Game settings
	List < SMovement >	m_SavedMovements;
	/// <summary>
	/// Scramble applied during generation. Its length is the move target shown in the HUD and the
	/// count after which extra moves cost points.
	/// </summary>
	SMovement[]			m_SolutionMovements;
	/// <summary>
	/// Degrees per ball slot, 360 divided by the ball count; 10 balls give 36.
	/// </summary>
	float				m_fAngleOffset;
    /// <summary>
    /// Slot counts for 10, 12, 14, 16, 18 and 20 balls. GenerateSolutionMovements moves off such a
    /// count when a random turn lands on it.
    /// </summary>
    static int[]        SLOTS_TO_INTERSECTION       = {3, 4, 4, 4, 5, 5};
	/// <summary>
	/// Index of the next scramble move to apply while generating.
	/// </summary>
	int					m_iNumMoves;
	/// <summary>
	/// Delay before the next generation step.
	/// </summary>
	float				m_fGenerationTime			= 0.1f;
	int					m_iCurrLevel;
	/// <summary>
	/// Move count of the stage, used for the star rating.
	/// </summary>
	int					m_iAllowedMoves;


	// Gui control to Replay and Resolve
	int					m_iCurrMovement;
	/// <summary>
	/// Pause after a replay or solve reset before the first move turns.
	/// </summary>
	float				m_fTimeReplay				= 1.5f;
	/// <summary>
	/// Degrees still to turn in the current animation, shared by undo, replay, solve and the
	/// animated final scramble move.
	/// </summary>
	float				m_fCurrAngle;
	/// <summary>
	/// Pause between replayed moves.
	/// </summary>
	float				m_fWaitNextMove				= 0.3f;
	/// <summary>
	/// Set by ResetToLastGame. Generation then ends in the replay or solve state instead of play,
	/// and UpdateReplaying first waits m_fTimeReplay.
	/// </summary>
	bool				m_bWaitForReplay;
	bool				m_bWaitForResolve;

	eGameState			m_eGameState;
	/// <summary>
	/// State that UpdateReplaying returns to when it runs out of moves. Only GoToYouWin assigns it,
	/// so before any win it holds ESTATE_INVALID.
	/// </summary>
	eGameState			m_eOldGameState;

	void Awake()
	{

	}

	/// <summary>
	/// Looks up the managers, reads the profile and mode flags, and then runs the setup steps in
	/// order. InitBallTextures, InitBackgroundBoard and InitMusic rely on the mode flags read
	/// first. The minimap snapshot is taken here, before the first Update applies any scramble
	/// move. m_SavedMovements is created only after InitGame, which is why the generators check it
	/// for null.
	/// </summary>
	void Start ()
	{
		m_Fader = FindObjectOfType(typeof(FadeManager)) as FadeManager;
		m_SoundManager = FindObjectOfType(typeof(SoundManager)) as SoundManager;
		m_LevelManager = FindObjectOfType(typeof(LevelManager)) as LevelManager;
		mLoc = FindObjectOfType(typeof(LocalizationManager)) as LocalizationManager;
		mMenu = FindObjectOfType(typeof(GameMenu)) as GameMenu;

		m_iCurrProfile = PlayerPrefs.GetInt("PROFILE");

		// Relax mode is the default when no mode was stored.
		m_bIsRelaxMode = PlayerPrefs.GetInt("RELAX_MODE", 1) == 1;
		m_bIsRacingMode = PlayerPrefs.GetInt("RACING_MODE", 0) == 1;
        m_bHelperOn = PlayerPrefs.GetInt(m_iCurrProfile + "HELPER_ON", 1) == 1;

		Debug.Log("Is Racing " + m_bIsRacingMode + ", level " + PlayerPrefs.GetInt("CURR_LEVEL"));

		m_bIsTutorial = PlayerPrefs.GetInt("TUTORIAL", 0) == 1 || (m_bIsRacingMode && PlayerPrefs.GetInt("CURR_LEVEL") == 0);

		InitTranslatedTexts();
		InitGUIStyles();
		InitTopHUDRects();
		InitAllModesRects();
		InitMusic();
		InitBallTextures();
		InitBackgroundBoard();
		InitIndicators();
		InitMiniMapTexture();
		InitGame();

		m_iPoints				= MAX_POINTS;
		m_SavedMovements		= new List < SMovement > ();
	}

	/// <summary>
	/// Hides and stops each assigned indicator, then lays out the tutorial popup. The panel is
	/// 480x208, centred on x 512 (so x 272) at y 560. The text area is inset 32 on each side (x
	/// 304, 416x144). The 232x64 continue button sits at (404, 686.4).
	/// </summary>
	void InitIndicators()
	{
		if(mIndicators != null && mIndicators.Length > 0)
		{
			for(int i = 0; i < mIndicators.Length; i++)
			{
				if(mIndicators[i] != null)
				{
					mIndicators[i].StartVibration(false);
					mIndicators[i].Show(false);
				}
			}
		}

		float width					= 480;
		float height				= 208;
		float x						= 512.0f - width * 0.5f;
		float y						= 560;
		m_RectTutorial[0]           = new Rect(x, y, width, height);
		m_RectTutorial[1]			= new Rect(x + 32, y, width - 64, height - 64);
		m_RectTutorial[2]			= new Rect(404, y + 126.4f, 232, 64);
    }

	/// <summary>
	/// Relax mode wins over the tutorial flag: it generates a random game from the profile's ball
	/// and move counts (10 and 2 if unset). Otherwise the tutorial, or the stage stored in
	/// CURR_LEVEL, is built.
	/// </summary>
	void InitGame()
	{
		if(m_bIsRelaxMode)
		{
			int iNumBalls			= PlayerPrefs.GetInt(m_iCurrProfile + "NUM_BALLS", 10);
			int iNumMoves			= PlayerPrefs.GetInt(m_iCurrProfile + "NUM_MOVES", 2);

			Debug.Log("Generate game with " + iNumBalls + " balls and " + iNumMoves + " moves");

			GenerateGame(iNumBalls, iNumMoves, false);
		}
		else if(m_bIsTutorial == true)
		{
			GenerateTutorial();
		}
		else
		{
			int iSelectedLevel = PlayerPrefs.GetInt("CURR_LEVEL");
			GenerateGame(iSelectedLevel);
		}
	}
	
	/// <summary>
	/// Relax mode uses the profile's colour index directly. Other modes pick one of four colours at
	/// random and add 4 unless there are exactly two rings, which moves the pick into the
	/// three-ring half of m_BackColorNames.
	/// </summary>
	void InitBackgroundBoard()
	{
        int iSelectedBackColor          = PlayerPrefs.GetInt(m_iCurrProfile + "BACKGROUND_COLOR", 0);

		if(m_bIsRelaxMode == false)
		{
            // Random.value lies in [0,1], so the product lies in 0..10000 and the modulo gives 0
            // to 3.
            int iBackValue              = (int)((UnityEngine.Random.value * 10000) % 4);
			iSelectedBackColor          = m_Circles.Length == 2 ? iBackValue : iBackValue + 4;
		}

        string aBackImagePath           = "BackgroundTextures/" + m_BackColorNames[iSelectedBackColor];

		// The texture arrives asynchronously; the board keeps its current texture until the
		// coroutine finishes.
		StartCoroutine(LoadBlackboardTexture(aBackImagePath));
	}

	IEnumerator LoadBlackboardTexture(string szPath)
	{
        string szTotalPath				= "file://" + Application.streamingAssetsPath + "/" + szPath + ".png";

		WWW www							= new WWW(szTotalPath);

		Debug.Log("========================> Loading background " + szTotalPath);

		yield return www;
		
		if(www.isDone)
		{
			Debug.Log("=======================> This is the error (" + www.error + ")");
			
			// LoadImageIntoTexture replaces the placeholder's 1024x1024 size and contents with
			// those of the decoded image.
			Texture2D lTempTexture = new Texture2D(1024, 1024, TextureFormat.ARGB32, false);
			www.LoadImageIntoTexture(lTempTexture);
			// Setting the texture on sharedMaterial changes every renderer that uses that
			// material.
			m_Background.sharedMaterial.SetTexture("_MainTex", lTempTexture);
			www = null;
			lTempTexture = null;
		}
	}

	/// <summary>
	/// Relax mode uses the profile's BALL_TYPE set, the tutorial always uses set 0, and other modes
	/// pick a random set. The set count is the texture count divided by the rings per set. For
	/// example, 12 three-ring textures give Random.Range(0, 4), which returns 0 to 3 because the
	/// int overload excludes its maximum.
	/// </summary>
	void InitBallTextures()
	{
		int iIndex = PlayerPrefs.GetInt(m_iCurrProfile + "BALL_TYPE", 0);

		if(m_bIsRelaxMode == false)
		{
            if(m_bIsTutorial == true)
            {
                iIndex = 0;
            }
            else if(m_Circles.Length == 3)
			{
				iIndex = UnityEngine.Random.Range(0, (int)(m_TextureBalls3Rings.Length / 3.0f));
			}
			else
			{
				iIndex = UnityEngine.Random.Range(0, (int)(m_TextureBalls2Rings.Length / 2.0f));
			}
        }

		SwitchTextures(iIndex);
	}

	/// <summary>
	/// Picks a track only when no music is already playing, so a track that is still running keeps
	/// going. Relax mode uses the profile's choice, where MUSIC_SONGS.Length means none; other
	/// modes choose at random. The clip is only loaded here; PlaySelectedMusic starts it when
	/// generation nears its last move.
	/// </summary>
	void InitMusic()
    {
		if(m_bIsRelaxMode == true)
		{
			if(m_SoundManager.IsPlayingMusic() == false)
			{
				m_iSelectedMusic        = PlayerPrefs.GetInt(m_iCurrProfile + "MUSIC", 0);
				
				if(m_iSelectedMusic == MUSIC_SONGS.Length)
				{
					m_AudioMusicSelected = null;
				}
				else
				{
					m_AudioMusicSelected = Resources.Load("Music/New/" + MUSIC_SONGS[m_iSelectedMusic]) as AudioClip;
				}
			}
		}
		else 
		{
			if(m_SoundManager.IsPlayingMusic() == false)
			{
				// Random.value * 2000, truncated and taken modulo the six names, gives an index
				// from 0 to 5.
				m_iSelectedMusic        = ((int)(UnityEngine.Random.value * 2000)) % MUSIC_SONGS.Length;

				Debug.Log("esto es una caca");
				m_AudioMusicSelected    = Resources.Load("Music/New/" + MUSIC_SONGS[m_iSelectedMusic]) as AudioClip;
			}
		}

		Debug.Log("===================> Loading music value " + m_iSelectedMusic);
    }

	/// <summary>
	/// HUD labels are localized once here and reused in every OnGUI frame.
	/// </summary>
	void InitTranslatedTexts()
	{
		m_ScoreText						= mLoc.Localize("LTXT_INGAME_SCORE");
		m_InGameMovesText				= mLoc.Localize("LTXT_INGAME_MOVES");
		m_LevelText						= mLoc.Localize("LTXT_LEVEL");
	}
	
	/// <summary>
	/// Named styles looked up once from m_GuiSkin.
	/// </summary>
	void InitGUIStyles()
	{
		m_StyleTimes12					= m_GuiSkin.GetStyle("TIMES12");
		m_StyleTimesBold				= m_GuiSkin.GetStyle("TIMES BOLD");
		m_StyleRoundButton2				= m_GuiSkin.GetStyle("RoundButton2");
		m_StyleRoundButton2OFF			= m_GuiSkin.GetStyle("RoundButton2OFF");
	}

	/// <summary>
	/// Builds three top panels in layout space: score on the right at x 800, moves at the top left,
	/// and the level panel below it (outside relax mode only). Each panel is a background rect, a
	/// caption rect and a value rect, in that index order.
	/// </summary>
	void InitTopHUDRects()
	{
		// TOP RIGHT RECTS
		float fWidth					= 208;
		float fHeight					= 80;

		float xPos						= 800;
		float yPos						= 8;
		
		m_RectTopHUD[0]					= new Rect(xPos, yPos, fWidth, fHeight);
		
		fWidth							= 160;
		fHeight							= 48;
		
		xPos							= 825.6f;
		yPos							= 28.8f;
		
		m_RectTopHUD[1]					= new Rect(xPos, yPos, fWidth, fHeight);
		
		xPos							= 864;
		yPos							= 25.6f;

		// Height is given fWidth on purpose or not, the label rect is 160 by 160; the bold style
		// draws inside it.
		m_RectTopHUD[2]					= new Rect(xPos, yPos, fWidth, fWidth);

		// TOP LEFT RECTS
		fWidth							= 224;
		fHeight							= 80;
		xPos							= 16;
		yPos							= 8;
		
		m_RectTopHUD[3]					= new Rect(xPos, yPos, fWidth, fHeight);
		
		fWidth							= 160;
		fHeight							= 48;
		
		xPos							= 44.8f;
		yPos							= 28.8f;
		
		m_RectTopHUD[4]					= new Rect(xPos, yPos, fWidth, fHeight);

		xPos							= 88;
		yPos							= 25.6f;

		m_RectTopHUD[5]					= new Rect(xPos, yPos, fWidth, fWidth);

		if(m_bIsRelaxMode == false)
		{
			// SECOND TOP LEFT RECTS
			fWidth						= 176;
			fHeight						= 64;
			xPos						= 16;
			yPos						= 80;
			
			m_RectTopHUD[6]				= new Rect(xPos, yPos, fWidth, fHeight);
			
			fWidth						= 160;
			fHeight						= 48;
			
			xPos						= 44.8f;
			yPos						= 100.8f;
			
			m_RectTopHUD[7]				= new Rect(xPos, yPos, fWidth, fHeight);
			
			xPos						= 80;
			yPos						= 91.2f;
			
			// The level value rect is 16 narrower than its caption, 144x48.
			m_RectTopHUD[8]				= new Rect(xPos, yPos, fWidth - 16, fHeight);
		}
	}

	/// <summary>
	/// Each button rect is 119.2 square and each icon rect 50.4 square, offset 35.2 right and 34.4
	/// down. (119.2 - 50.4) / 2 = 34.4, so the icon sits centred vertically. Every button sits at y
	/// 640 in layout space; even indices are buttons and odd indices their icons.
	/// </summary>
	void InitAllModesRects()
	{
		// RACING MODE RECTS
		float yPos						= 640;
		
		// HOME BUTTON
		float fWidth					= 119.2f;
		float fHeight					= 119.2f;
		
		float xPos						= 56;
		
		m_RectRacingMode[0]				= new Rect(xPos, yPos, fWidth, fHeight);
		
		fWidth							= 50.4f;
		fHeight							= 50.4f;
		xPos							= 91.2f;
		yPos							= 640 + 34.4f;
		
		m_RectRacingMode[1]				= new Rect(xPos, yPos, fWidth, fHeight);
		
		// HELP BUTTON
		fWidth							= 119.2f;
		fHeight							= 119.2f;
		
		xPos							= 216;
		yPos							= 640;
		
		m_RectRacingMode[2]				= new Rect(xPos, yPos, fWidth, fHeight);
		
		fWidth							= 50.4f;
		fHeight							= 50.4f;
		xPos							= 251.2f;
		yPos							= 640 + 34.4f;
		
		m_RectRacingMode[3]				= new Rect(xPos, yPos, fWidth, fHeight);
		
		// UNDO BUTTON
		fWidth							= 119.2f;
		fHeight							= 119.2f;
		
		xPos							= 688.8f;
		yPos							= 640f;
		
		m_RectRacingMode[4]				= new Rect(xPos, yPos, fWidth, fHeight);
		
		fWidth							= 50.4f;
		fHeight							= 50.4f;
		xPos							= 724;
		yPos							= 640 + 34.4f;
		
		m_RectRacingMode[5]				= new Rect(xPos, yPos, fWidth, fHeight);
		
		// RESTART BUTTON
		fWidth							= 119.2f;
		fHeight							= 119.2f;
		
		xPos							= 848.8f;
		yPos							= 640f;
		
		m_RectRacingMode[6]				= new Rect(xPos, yPos, fWidth, fHeight);
		
		fWidth							= 50.4f;
		fHeight							= 50.4f;
		xPos							= 884;
		yPos							= 640 + 34.4f;
		
		m_RectRacingMode[7]				= new Rect(xPos, yPos, fWidth, fHeight);
		
		
		// RELAX MODE RECTS
		yPos							= 640;
		
		// HOME BUTTON
		fWidth							= 119.2f;
		fHeight							= 119.2f;
		
		xPos							= 24;
		
		m_RectRelaxMode[0]				= new Rect(xPos, yPos, fWidth, fHeight);
		
		fWidth							= 50.4f;
		fHeight							= 50.4f;
		xPos							= 59.2f;
		yPos							= 640 + 34.4f;
		
		m_RectRelaxMode[1]				= new Rect(xPos, yPos, fWidth, fHeight);
		
		// SOLVE BUTTON
		fWidth							= 119.2f;
		fHeight							= 119.2f;
		
		xPos							= 152;
		yPos							= 640;
		
		m_RectRelaxMode[2]				= new Rect(xPos, yPos, fWidth, fHeight);
		
		fWidth							= 50.4f;
		fHeight							= 50.4f;
		xPos							= 187.2f;
		yPos							= 640 + 34.4f;
		
		m_RectRelaxMode[3]				= new Rect(xPos, yPos, fWidth, fHeight);
		
		// HELP BUTTON
		fWidth							= 119.2f;
		fHeight							= 119.2f;
		
		xPos							= 280;
		yPos							= 640;
		
		m_RectRelaxMode[4]				= new Rect(xPos, yPos, fWidth, fHeight);
		
		fWidth							= 50.4f;
		fHeight							= 50.4f;
		xPos							= 315.2f;
		yPos							= 640 + 34.4f;
		
		m_RectRelaxMode[5]				= new Rect(xPos, yPos, fWidth, fHeight);
		
		// UNDO BUTTON
		fWidth							= 119.2f;
		fHeight							= 119.2f;
		
		xPos							= 624.8f;
		yPos							= 640f;
		
		m_RectRelaxMode[6]				= new Rect(xPos, yPos, fWidth, fHeight);
		
		fWidth							= 50.4f;
		fHeight							= 50.4f;
		xPos							= 660;
		yPos							= 640 + 34.4f;
		
		m_RectRelaxMode[7]				= new Rect(xPos, yPos, fWidth, fHeight);

		// RESTART BUTTON
		fWidth							= 119.2f;
		fHeight							= 119.2f;
		
		xPos							= 752.8f;
		yPos							= 640f;
		
		m_RectRelaxMode[8]				= new Rect(xPos, yPos, fWidth, fHeight);
		
		fWidth							= 50.4f;
		fHeight							= 50.4f;
		xPos							= 788;
		yPos							= 640 + 34.4f;
		
		m_RectRelaxMode[9]				= new Rect(xPos, yPos, fWidth, fHeight);
		
		// NEW BUTTON
		fWidth							= 119.2f;
		fHeight							= 119.2f;
		
		xPos							= 880.8f;
		yPos							= 640f;
		
		m_RectRelaxMode[10]				= new Rect(xPos, yPos, fWidth, fHeight);
		
		fWidth							= 50.4f;
		fHeight							= 50.4f;
		xPos							= 916;
		yPos							= 640 + 34.4f;
		
		m_RectRelaxMode[11]				= new Rect(xPos, yPos, fWidth, fHeight);	
	}

	/// <summary>
	/// Returns a new texture resized with bilinear filtering when algo is 1; any other algo returns
	/// a blank texture of the requested size. The source is duplicated first, and the duplicate
	/// destroyed at the end.
	/// </summary>
	Texture2D resizeTexture(Texture2D tex, int width, int height, int algo)
	{
		Texture2D			result		= new Texture2D(width, height);
		Texture2D			source		= (Texture2D)Instantiate(tex, Vector3.zero, Quaternion.identity);

		switch(algo)
		{
			case 1: // bilinear filtering
			Color			nC			= new Color();
			Color			c1			= new Color();
			Color			c2			= new Color();
			Color			c3			= new Color();
			
			// Source pixels per destination pixel; shrinking 1024 to 390 gives about 2.63.
			float			_xRatio		= ((float)source.width / width);
			float			_yRatio		= ((float)source.height / height);

			for (int j = 0; j < width; j++)
			{
				for (int k = 0; k < height; k++)
				{
					// Top-left sample cell. The right and lower neighbours are clamped to the last
					// column and row, so edge pixels repeat.
					int						px	= (int)(Mathf.Floor(j * _xRatio));
					int						py	= (int)(Mathf.Floor(k * _yRatio));
					
					int						x	= px+1; 
					if (x>= source.width) 
						x = px;
					
					int						y	= py+1 ; 
					if (y>= source.height) 
						y = py ;

					// Fractional weights: at ratio 1.5, j = 3 gives sample 4.5, so px = 4 and w =
					// 0.5, and the two columns are blended evenly.
					float					w	= (j * _xRatio)-px;
					float					z	= (k * _yRatio)-py;
					float					s	= 1 - w;
					float					q	= 1 - z;

					c1 = source.GetPixel(px, py);
					c2 = source.GetPixel(x, py);
					c3 = source.GetPixel(px, y);
					
					// Blue is blended along rows py and y with weights s and w, then between the
					// two rows with q and z. Green and red follow the same steps.
					float					b	= s * c1.b + w * c2.b;
					float					b2	= s * c3.b + w * source.GetPixel(x,y).b;
					
					float					bCol= q * b + z * b2;

					b	= s * c1.g + w * c2.g;
					b2	= s * c3.g + w * source.GetPixel(x,y).g;
					
					float					gCol= q * b + z * b2;
					
					b	= s * c1.r + w * c2.r;
					b2	= s * c3.r + w * source.GetPixel(x,y).r;

					float					rCol= q * b + z * b2;

					// Alpha is copied from the top-left sample without blending.
					result.SetPixel(j, k, new Color(rCol, gCol, bCol, c1.a));
				}
			}
			// Apply uploads all the SetPixel writes at once.
			result.Apply();
			
			
			break;

			default:
			Debug.Log("not implemented");
			break;
		}

		Destroy(source);
		return result;
	}

	/// <summary>
	/// Drops the music reference and unloads unused assets. It then destroys the minimap snapshot
	/// and the background texture that LoadBlackboardTexture created.
	/// </summary>
	void OnDisable()
	{
		m_AudioMusicSelected	= null;

		Resources.UnloadUnusedAssets();
		Destroy(m_TexturePhoto);
		Destroy(m_Background.sharedMaterial.mainTexture);
		Debug.Log("============================================================> Disabling GameplayManager");
	}

	/// <summary>
	/// Renders the rings alone into an off-screen texture to make the minimap. The rings switch to
	/// a Diffuse shader, the board is hidden, and the camera is limited to the "ball" layer and
	/// moved along z by the per-scene offset. The capture is read back, shrunk and placed at the
	/// top centre of the screen. Afterwards the camera position, culling mask and board come back,
	/// the rings get the bumped specular shader and the camera clears to skybox. The minimap is
	/// left disabled and transparent until play starts.
	/// </summary>
	void InitMiniMapTexture()
    {
        // Change to the correct shader to show
        for (int i = 0; i < m_Circles.Length;i++)
            m_Circles[i].ChangeShader("Diffuse");

        m_Background.GetComponent<Background>().Hide();
        m_Background.renderer.enabled = false;

        // Get the curr background color
        Color aCurrColor    = Camera.main.backgroundColor;
        int aMask           = Camera.main.cullingMask;
        Camera.main.cullingMask = 1 << LayerMask.NameToLayer("ball");

        Vector3 aPos = Camera.main.transform.position;
        Vector3 aNewPos = aPos;
        aNewPos.z += CAMERA_POS_WHEN_PICTURE[Application.loadedLevel - 2];

        Camera.main.transform.position = aNewPos;

        // Screen scale relative to 1024x768; at that size both values are 1.
        float fW = (float)Screen.width  / 1024;
        float fH = (float)Screen.height / 768;

        int aWidth = Screen.width;
        int aHeight = Screen.height;

		if(m_TexturePhoto != null)
		{
			DestroyImmediate (m_TexturePhoto);
		}
		
		m_TexturePhoto = new Texture2D(aWidth, aHeight, TextureFormat.ARGB32, false);

        RenderTexture aTargetTexture = new RenderTexture(aWidth, aHeight, 24, RenderTextureFormat.ARGB32);
        if (aTargetTexture != null)
        {
            Camera.main.targetTexture = aTargetTexture;
            Camera.main.Render();
            RenderTexture.active = aTargetTexture;

            // ReadPixels copies from RenderTexture.active, so the target has to be made active
            // first.
            m_TexturePhoto.ReadPixels(new Rect(0,0,Screen.width,Screen.height),0,0);
            m_TexturePhoto.Apply();

            // Display size. At 1024x768 this is 102*1.2*1.6 = 195.84 by 80*1.2*1.6 = 153.6 pixels.
            float fWidth  = 102 * fW * 1.2f * 1.6f;
            float fHeight = 80  * fH * 1.2f * 1.6f;
            Texture2D aFullPhoto = m_TexturePhoto;
            // Shrinks to twice the display size, truncating first: 195.84 gives 195*2 = 390 and
            // 153.6 gives 153*2 = 306. The full-screen capture is destroyed right after.
            m_TexturePhoto = resizeTexture(m_TexturePhoto, (int)fWidth * 2, (int)fHeight * 2, 1);
            Destroy(aFullPhoto);
            m_TexturePhoto.Compress(true);
            m_TexturePhoto.Apply();

            // The camera target and the active RenderTexture are cleared before the RenderTexture
            // is destroyed.
            Camera.main.targetTexture   = null;
            RenderTexture.active        = null;

            DestroyImmediate(aTargetTexture);

            m_MiniMap.texture = m_TexturePhoto;
            // With the GUITexture at viewport y 1, the negative inset hangs the image from the top
            // edge, centred horizontally. At 1024x768 it starts at x 414.08 and reaches 158.6
            // pixels below the top.
            m_MiniMap.pixelInset = new Rect((Screen.width*0.5f) - fWidth*0.5f, -fHeight-5, fWidth, fHeight);
            m_MiniMap.transform.position = new Vector3(0,1,0);
            // Without the timer, the frame is shifted up 5*1.6 = 8 pixels relative to the
            // minimap's centre.
            float fFrameYMove = PlayerPrefs.GetInt(m_iCurrProfile + "SHOW_TIMER") == 0 ? 5 : 0;
            fFrameYMove *= 1.6f;
            fWidth  = 152 * fW * 1.6f;
            fHeight = 118 * fH * 1.6f;
            // The frame is 152x118 scaled by 1.6 (243.2x188.8 at 1024x768) and centred on the
            // minimap.
            m_MiniMap_Frame.pixelInset = new Rect((m_MiniMap.pixelInset.x+(m_MiniMap.pixelInset.width*0.5f)) - fWidth*0.5f, (m_MiniMap.pixelInset.y + (m_MiniMap.pixelInset.height*0.5f)) - fHeight*0.5f + fFrameYMove, fWidth, fHeight);
            m_MiniMap_Frame.transform.position = new Vector3(0,0.99f,-1);
        }

        Camera.main.transform.position = aPos;

        m_Background.renderer.enabled = true;
        Camera.main.backgroundColor = aCurrColor;

        // Hidden until generation ends; m_fAlpha then fades both in.
        m_MiniMap.enabled = false;
        m_MiniMap_Frame.enabled = false;
        Color aCol = m_MiniMap.color;
        aCol.a = 0;
        m_MiniMap.color = aCol;
        aCol = m_MiniMap_Frame.color;
        aCol.a = 0;
        m_MiniMap_Frame.color = aCol;

        Camera.main.clearFlags = CameraClearFlags.Skybox;
        Camera.main.cullingMask = aMask;

        // Change to the correct shader to show
        for (int i = 0; i < m_Circles.Length;i++)
            m_Circles[i].ChangeShader("Mobile/Bumped Specular (1 Directional Light)");


        m_Background.GetComponent<Background>().RefreshVisibleState();

    }

    void OnApplicationQuit()
    {

    }

    /// <summary>
    /// On pause, stops every sound and sets m_bWasPaused so that UpdateMusic restarts the music
    /// once play resumes. Nothing is done here on unpause.
    /// </summary>
    void OnApplicationPause(bool bPaused)
    {
        if (bPaused)
        {
            m_bWasPaused = true;
            m_SoundManager.StopAll();

        }
    }

	int GetCurrentLevel()
	{
		return m_iCurrLevel;
	}

	/// <summary>
	/// Returns false while already in the win state, so a win is reported once. Otherwise it is
	/// true only if every ring passes its own check, and it stops at the first ring that fails.
	/// </summary>
	public bool CheckWinCondition()
	{
		if(m_eGameState == eGameState.ESTATE_YOU_WIN)
			return false;

		bool bWin = true;
        for (int i = 0; i < m_Circles.Length && bWin; i++)
            bWin = bWin && m_Circles[i].CheckWinCondition();
		
        return bWin;
    }

    /// <summary>
    /// Returns INVALID when no earlier ring has been moved.
    /// </summary>
    public Ball.EBallType GetLastMovingCircleType()
    {
        if (m_LastMovingCircle != null)
        {
            return m_LastMovingCircle.GetCircleType();
        }
        else
        {
            return Ball.EBallType.INVALID;
        }
    }

	// Select the next color for the snooker balls
	void SwitchTextures(int iIndex)
	{
		// Set iIndex starts at iIndex times the ring count, so with three rings set 2 uses
		// textures 6, 7 and 8. Every ring receives the whole set; two-ring boards pass null as the
		// middle texture.
		if(m_Circles.Length == 3)
		{
			Texture[] aSetTextures = {m_TextureBalls3Rings[(iIndex*m_Circles.Length)], m_TextureBalls3Rings[(iIndex*m_Circles.Length)+1], m_TextureBalls3Rings[(iIndex*m_Circles.Length)+2]};

			for(int i = 0; i < m_Circles.Length; i++)
                m_Circles[i].SwitchBallTextures(aSetTextures[0], aSetTextures[1], aSetTextures[2]); 
		}
		else
		{
			Texture[] aSetTextures = {m_TextureBalls2Rings[(iIndex*m_Circles.Length)], m_TextureBalls2Rings[(iIndex*m_Circles.Length)+1]};
			
			for(int i = 0; i < m_Circles.Length; i++)
                m_Circles[i].SwitchBallTextures(aSetTextures[0], null, aSetTextures[1]); 
		}
	}

	// Generate game with the same rules but with a new configuration
    void GenerateGameWithSameRules()
    {
        // Regeneration waits for the fade to cover the screen; OnFinishFadeGenerate then builds
        // the game.
        m_Fader.FadeIn(0.5f, OnFinishFadeGenerate);
        m_Fader.SetLoading(true);
    }

    /// <summary>
    /// Rebuilds a relax game from the ball and move counts that the last GenerateGame call stored
    /// (9 balls and 2 moves if none were stored). USE_OLD_SOLUTION is a one-shot flag set by
    /// RestartGame. It is cleared before generating, so the next "NEW" press scrambles afresh.
    /// </summary>
    void OnFinishFadeGenerate(bool bFadeIn)
    {
        int iMoveAmountSave = PlayerPrefs.GetInt("GEN_GAME_MOVES",2);
        int iBallAmountSave = PlayerPrefs.GetInt("GEN_GAME_BALLS",9);
        bool useExistingSol = PlayerPrefs.GetInt("USE_OLD_SOLUTION",0) == 1;

        PlayerPrefs.SetInt("USE_OLD_SOLUTION", 0);

        GenerateGame(iBallAmountSave, iMoveAmountSave, useExistingSol);

        if (mMenu.IsActive())
            mMenu.Hide();
    }

	/// <summary>
	/// Loads the scene for the stage in CURR_LEVEL, named from its ball and ring counts; 12 balls
	/// and 3 rings give "Level_12_3". Those counts are stored for the next scene first. The racing
	/// restart button also calls this, which reloads the current stage because CURR_LEVEL is
	/// unchanged. The background texture is destroyed before the scene changes.
	/// </summary>
	void OnFadeInGoToNextLevel(bool bFadeIn)
	{
		int iSelectedLevel										= PlayerPrefs.GetInt("CURR_LEVEL");
		LevelManager.SStageData stageData						= m_LevelManager.GetStageData(iSelectedLevel);

		int numNextBalls										= stageData.iNumBalls;
		int numNextRings										= stageData.iNumCercles;
		string aLevelName										= "Level_" + numNextBalls + "_" + numNextRings;

		PlayerPrefs.SetInt("RELAX_MODE", 0);
		PlayerPrefs.SetInt("NUM_BALLS_ADVENTURE", numNextBalls);
		PlayerPrefs.SetInt("NUM_MOVES_ADVENTURE", stageData.Moves.Count);
		PlayerPrefs.SetInt("NUM_RINGS_ADVENTURE", numNextRings);

		Destroy(m_Background.sharedMaterial.mainTexture);
		Application.LoadLevel(aLevelName);
	}

	/// <summary>
	/// Stops all sound before loading the menu scene.
	/// </summary>
	void OnFadeInGoToMenu(bool bFadeIn)
	{
		m_SoundManager.StopAll();
		Application.LoadLevel("Menu");
	}

    /// <summary>
    /// Returns zero before m_SavedMovements exists.
    /// </summary>
    public int GetNumMovementsDone()
    {
        return m_SavedMovements != null ? m_SavedMovements.Count : 0;
    }

    public int GetUndosDone()
    {
        return m_iUndosDone;
    }

    public float GetTimePlaying()
    {
        return m_fTimeToResolve;
    }

    public int GetScore()
    {
        return m_iPoints;
    }

    public bool IsTutorial()
    {
        return m_bIsTutorial;
    }

	/// <summary>
	/// Builds the scramble from a stored stage. It resets the score, undo count, minimap and ring
	/// logic, then turns each stage move's signed slot count into an SMovement. With 10 balls the
	/// slot angle is 36, so iSlotMoves -4 becomes sign -1 and angle 144. The state then switches to
	/// generation so that Update applies the moves.
	/// </summary>
	void GenerateGame(int _iSelectedLevel)
	{
        m_iPoints = MAX_POINTS;
        m_iUndosDone = 0;

        m_MiniMap.enabled = false;
        m_MiniMap_Frame.enabled = false;
        m_bSlowGeneration = false;

        for (int i = 0; i < m_Circles.Length; i++)
        {
            m_Circles[i].ActivatePhysX(false);
        }

		if(m_SolutionMovements != null)
		{
            Array.Clear(m_SolutionMovements, 0, m_SolutionMovements.Length);
			m_SolutionMovements									= null;
		}

		if(m_SavedMovements != null)
		{
			m_SavedMovements.Clear();
		}

        for (int i = 0; i < m_Circles.Length; i++)
        {
            m_Circles[i].ResetLogic();
        }

		LevelManager.SStageData stageData						= m_LevelManager.GetStageData(_iSelectedLevel);

		m_iCurrLevel											= _iSelectedLevel;
		m_iAllowedMoves											= stageData.Moves.Count;

		int numNextBalls										= stageData.iNumBalls;

		m_SolutionMovements										= new SMovement[stageData.Moves.Count];
		m_fAngleOffset											= 360.0f / numNextBalls;
		m_iNumMoves												= 0;
		m_eGameState											= eGameState.ESTATE_GENERATING_GAME;

		for(int i = 0; i < m_SolutionMovements.Length; i++)
		{
			SMovement newMove									= new SMovement();
			newMove.eCirclePos									= (ECirclePosition)stageData.Moves[i].iCircle;
			newMove.fAngleSign									= Mathf.Sign(stageData.Moves[i].iSlotMoves);
			newMove.fAngleMove									= stageData.Moves[i].iSlotMoves * m_fAngleOffset * newMove.fAngleSign;

			if(newMove.fAngleMove > 180.0f)
			{
				newMove.fAngleMove								-= 180.0f;
			}

			m_SolutionMovements[i]								= newMove;
			m_fGenerationTime									= 0.1f;
		}

		Debug.Log("===============> Generating game for level " + _iSelectedLevel + " with balls " + stageData.iNumBalls + ", rings " + stageData.iNumCercles + ", moves " + stageData.Moves.Count + ", angle offset is " + m_fAngleOffset);
	}

	/// <summary>
	/// Works like the stage generator but with a fixed two-ring, 10-ball stage. Ring 0 turns +4
	/// slots and ring 1 turns -4, which at 36 degrees a slot gives two 144-degree moves in opposite
	/// directions. m_iCurrLevel is left unchanged.
	/// </summary>
	void GenerateTutorial()
	{
        m_iPoints = MAX_POINTS;
        m_iUndosDone = 0;

        m_MiniMap.enabled = false;
        m_MiniMap_Frame.enabled = false;
        m_bSlowGeneration = false;

        for (int i = 0; i < m_Circles.Length; i++)
        {
            m_Circles[i].ActivatePhysX(false);
        }

		if(m_SolutionMovements != null)
		{
            Array.Clear(m_SolutionMovements, 0, m_SolutionMovements.Length);
			m_SolutionMovements									= null;
		}

		if(m_SavedMovements != null)
		{
			m_SavedMovements.Clear();
		}

        for (int i = 0; i < m_Circles.Length; i++)
        {
            m_Circles[i].ResetLogic();
        }

		LevelManager.SStageData stageData						= new LevelManager.SStageData();

		stageData.iNumBalls										= 10;
		stageData.iNumCercles									= 2;
		stageData.Moves											= new List < LevelManager.SMovementsData >();

		LevelManager.SMovementsData move						= new LevelManager.SMovementsData();

		move.iCircle											= 0;
		move.iSlotMoves											= 4;
		stageData.Moves.Add(move);
		move													= new LevelManager.SMovementsData();
		move.iCircle											= 1;
		move.iSlotMoves											= -4;
		stageData.Moves.Add(move);

		m_iAllowedMoves											= stageData.Moves.Count;

		int numNextBalls										= stageData.iNumBalls;

		m_SolutionMovements										= new SMovement[stageData.Moves.Count];
		m_fAngleOffset											= 360.0f / numNextBalls;
		m_iNumMoves												= 0;
		m_eGameState											= eGameState.ESTATE_GENERATING_GAME;
		
		for(int i = 0; i < m_SolutionMovements.Length; i++)
		{
			SMovement newMove									= new SMovement();
			newMove.eCirclePos									= (ECirclePosition)stageData.Moves[i].iCircle;
			newMove.fAngleSign									= Mathf.Sign(stageData.Moves[i].iSlotMoves);
			newMove.fAngleMove									= stageData.Moves[i].iSlotMoves * m_fAngleOffset * newMove.fAngleSign;
			
			if(newMove.fAngleMove > 180.0f)
			{
				newMove.fAngleMove								-= 180.0f;
			}
			
			m_SolutionMovements[i]								= newMove;

			Debug.Log("moving circle " + newMove.eCirclePos + " with angle " + newMove.fAngleMove + " and dir " + newMove.fAngleSign);
			m_fGenerationTime									= 0.1f;
		}
	}

	/// <summary>
	/// Starts a relax-mode game. With bUseExistingSolution, the previous m_SolutionMovements and
	/// m_fAngleOffset are reused, which gives the restart button the same scramble; otherwise a new
	/// random scramble is made. The ball and move counts are saved so that OnFinishFadeGenerate can
	/// repeat them.
	/// </summary>
	void GenerateGame(int _iNumBalls, int _iMoves, bool bUseExistingSolution)
	{
        m_iPoints = MAX_POINTS;
        m_iUndosDone = 0;

        m_MiniMap.enabled = false;
        m_MiniMap_Frame.enabled = false;
        m_bSlowGeneration = false;

        for (int i = 0; i < m_Circles.Length; i++)
        {
            m_Circles[i].ActivatePhysX(false);
        }

		if(m_SavedMovements != null)
		{
			m_SavedMovements.Clear();
		}

        for (int i = 0; i < m_Circles.Length; i++)
        {
            m_Circles[i].ResetLogic();
        }

		m_eGameState											= eGameState.ESTATE_GENERATING_GAME;
		
		m_iNumMoves												= 0;
		m_fGenerationTime										= 0.1f;

        if (!bUseExistingSolution)
        {
            GenerateSolutionMovements(_iNumBalls, _iMoves);
        }

		Debug.Log("===============> Generating game with balls " + _iNumBalls + ", rings " + m_Circles.Length + ", moves " +
                  _iMoves + ", using old config? " + bUseExistingSolution + ", angle offset is " + m_fAngleOffset);

        PlayerPrefs.SetInt("GEN_GAME_MOVES", _iMoves);
        PlayerPrefs.SetInt("GEN_GAME_BALLS", _iNumBalls);
	}

    /// <summary>
    /// Maps the even ball counts 10 to 20 to SLOTS_TO_INTERSECTION. Any other count returns 0,
    /// which no generated slot count (at least 1) matches.
    /// </summary>
    int GetNumSlotsIntersectionFromNumBalls(int aNumBalls)
    {
        if(aNumBalls == 10) 
        {
            return SLOTS_TO_INTERSECTION[0];
        }
        else if(aNumBalls == 12)
        {
            return SLOTS_TO_INTERSECTION[1];
        }
        else if(aNumBalls == 14)
        {
            return SLOTS_TO_INTERSECTION[2];
        }
        else if(aNumBalls == 16)
        {
            return SLOTS_TO_INTERSECTION[3];
        }
        else if(aNumBalls == 18)
        {
            return SLOTS_TO_INTERSECTION[4];
        }
        else if(aNumBalls == 20)
        {
            return SLOTS_TO_INTERSECTION[5];
        }

        return 0;
    }

    /// <summary>
    /// Builds _iMoves random moves, each on a ring other than the previous one. On three-ring
    /// boards, ring 2 is forced when the last two moves were rings 0 and 1 in either order. The
    /// initial {3, 3} history matches no ring, so the first two picks are free.
    /// </summary>
    void GenerateSolutionMovements(int _iNumBalls, int _iMoves)
    {
        if (m_SolutionMovements != null)
        {
            Array.Clear(m_SolutionMovements, 0, m_SolutionMovements.Length);
            m_SolutionMovements = null;
        }

        m_SolutionMovements = new SMovement[_iMoves];
        List<int> aPossibleCircles = new List<int>();

        int iPrevCircle = -1;
        m_fAngleOffset = 360.0f / _iNumBalls;
        int[] aPrevMoves = {3, 3};
        
        for (int i = 0; i < _iMoves; i++)
        {
            for (int j = 0; j < m_Circles.Length; j++)
            {
                if (j != iPrevCircle)
                {
                    aPossibleCircles.Add(j);
                }
            }

            int iIndexRandomNewCircle = UnityEngine.Random.Range(0, aPossibleCircles.Count);
            int iRingToMove = aPossibleCircles[iIndexRandomNewCircle];

            if (m_Circles.Length == 3)
            {
                if ((aPrevMoves[0] == 0 && aPrevMoves[1] == 1) || (aPrevMoves[0] == 1 && aPrevMoves[1] == 0))
                {
                    iRingToMove = 2;
                }
            }

            iPrevCircle = iRingToMove;

            aPossibleCircles.Clear();

            // Slot counts run from 1 to half the ball count, so 1 to 5 for 10 balls. A count equal
            // to the table value (4 for 10 balls) is bumped to 5, so 10-ball moves are 1, 2, 3 or
            // 5 slots, that is 36 to 180 degrees.
            int iMaxRandomAngle = Mathf.RoundToInt(_iNumBalls * 0.5f);
            int iRandomAngleInSlots = ((int)((UnityEngine.Random.value * 10000)) % iMaxRandomAngle) + 1;
            int iMaxSlotIntersection = GetNumSlotsIntersectionFromNumBalls(_iNumBalls);

            if (iRandomAngleInSlots == iMaxSlotIntersection)
            {
                iRandomAngleInSlots += 1;
            }

            Debug.Log("Random slots selected " + iRandomAngleInSlots + " max available slots " + iMaxRandomAngle);

            float fAngleToMove = iRandomAngleInSlots * m_fAngleOffset;

            if (fAngleToMove > 180)
            {
                fAngleToMove -= 180;
            }

            // The direction is -1 when Random.value exceeds 0.5, and +1 otherwise.
            int iSelectedDir = UnityEngine.Random.value > 0.5f ? -1 : 1;

            SMovement aMoveToSolve = new SMovement();
            aMoveToSolve.eCirclePos = (ECirclePosition)iRingToMove;
            aMoveToSolve.fAngleMove = fAngleToMove;
            aMoveToSolve.fAngleSign = iSelectedDir;

            m_SolutionMovements[i] = aMoveToSolve;

            Debug.Log("moving circle " + iRingToMove + " with angle " + iSelectedDir * fAngleToMove);
            m_fGenerationTime = 0.1f;

            // Keeps the last two rings for the three-ring rule above.
            aPrevMoves[0] = aPrevMoves[1];
            aPrevMoves[1] = iRingToMove;
        }
    }

	/// <summary>
	/// Resets each ring and reruns generation over the existing m_SolutionMovements from the first
	/// move, leaving m_SavedMovements intact. The two flags decide whether generation ends in
	/// replay, solve or play.
	/// </summary>
	void ResetToLastGame(bool bReplay, bool bResolve)
	{
        m_bSlowGeneration = false;

        for (int i = 0; i < m_Circles.Length; i++)
        {
            m_Circles[i].ActivatePhysX(false);
        }

		m_bWaitForReplay										= bReplay;
		m_bWaitForResolve										= bResolve;

        for (int i = 0; i < m_Circles.Length; i++)
        {
            m_Circles[i].ResetLogic();
        }

		m_fGenerationTime										= 0.1f;
		
		m_iNumMoves												= 0;
		m_eGameState											= eGameState.ESTATE_GENERATING_GAME;
	}

	/// <summary>
	/// Replaces the player's moves with the inverse of the scramble, flipping each sign and
	/// reversing the order. For example, [ring 0 +144, ring 1 -144] becomes [ring 1 +144, ring 0
	/// -144]. Generation then re-applies the scramble, and the resolving state plays these moves to
	/// undo it. The minimap alpha restarts at 0.
	/// </summary>
	void OnFadeEndResolve(bool bFadeIn)
	{
        for (int i = 0; i < m_Circles.Length; i++)
        {
            m_Circles[i].ActivatePhysX(false);
        }

        // There is nothing to solve with an empty scramble.
        if (m_SolutionMovements.Length <= 0)
            return;

		m_SavedMovements.Clear();
		m_SavedMovements.InsertRange(0, m_SolutionMovements);
		
		for(int i = 0; i < GetNumMovementsDone(); i++)
		{
			SMovement aMovement									= m_SavedMovements[i];
			aMovement.fAngleSign								*= -1;
            m_SavedMovements[i]                                 = aMovement;
		}
		
		m_SavedMovements.Reverse();
		
		m_fAlpha												= 0;
		Color													aColor							= m_MiniMap.color;
		aColor.a												= m_fAlpha;
        m_MiniMap.color                                         = aColor;
		aColor													= m_MiniMap_Frame.color;
		aColor.a												= m_fAlpha;
        m_MiniMap_Frame.color                                   = aColor;
		
		ResetToLastGame(false, true);
		m_bWaitForResolve										= true;
		m_fTimeReplay											= 1.5f;

		m_iCurrMovement											= 0;
		m_fCurrAngle											= m_SavedMovements[m_iCurrMovement].fAngleMove;
	}

	/// <summary>
	/// Resets the board to the scramble and then plays the player's recorded moves in order; it
	/// returns early when no moves were made. The minimap keeps its current alpha.
	/// </summary>
	void OnFadeEndReplay(bool bFadeIn)
	{
        for (int i = 0; i < m_Circles.Length; i++)
        {
            m_Circles[i].ActivatePhysX(false);
        }

        if (GetNumMovementsDone() <= 0)
            return;

		Color					aColor							= m_MiniMap.color;
		aColor.a												= m_fAlpha;
		m_MiniMap.color											= aColor;
		aColor													= m_MiniMap_Frame.color;
		aColor.a												= m_fAlpha;
		m_MiniMap_Frame.color									= aColor;

		ResetToLastGame(true, false);
		m_bWaitForReplay										= true;
		m_fTimeReplay											= 1.5f;

		m_iCurrMovement											= 0;
		SMovement newSolutionMove								= m_SavedMovements[m_iCurrMovement];
		m_fCurrAngle											= newSolutionMove.fAngleMove;
	}

	/// <summary>
	/// Replay and Resolve both start a 0.3-second fade, and the fade's callback does the reset.
	/// </summary>
	void Replay()
	{
		m_Fader.FadeIn(0.3f, OnFadeEndReplay);
        Debug.Log("===============> Replay button pressed.");
	}

	void Resolve()
	{
		m_Fader.FadeIn(0.3f, OnFadeEndResolve);
        Debug.Log("===============> Resolve button pressed.");
	}

	/// <summary>
	/// Records a ring turn given as a signed angle. With _bOverrideLast (outside the tutorial, when
	/// a move exists), the angle is merged into the last saved move whatever eCircle is: a last
	/// move of 36 with sign -1 plus 50 becomes 14 with sign +1. Magnitudes over 360 drop whole
	/// turns, so 400 becomes 40. The merge path returns before the penalty, so only new entries
	/// past the scramble length cost 100 points.
	/// </summary>
	public void AddMovement(ECirclePosition eCircle, float fAngleMove, bool _bOverrideLast)
	{
		Debug.Log("=================> Adding movement!!! " + _bOverrideLast);
		if(_bOverrideLast && GetNumMovementsDone() > 0 && !m_bIsTutorial)
		{
			SMovement aExisting			= m_SavedMovements[GetNumMovementsDone()-1];
			float aExistingAngle = aExisting.fAngleMove*aExisting.fAngleSign;
			aExistingAngle += fAngleMove;
			aExisting.fAngleSign		= Mathf.Sign(aExistingAngle);
			aExisting.fAngleMove		= aExistingAngle*aExisting.fAngleSign;

            if (aExisting.fAngleMove > 360.0f)
            {
                float fTurns = Mathf.Floor(aExisting.fAngleMove / 360.0f);
                aExisting.fAngleMove -= fTurns * 360.0f;
            }

            m_SavedMovements[GetNumMovementsDone() - 1] = aExisting;
            return;
		}
		else
		{
			SMovement aNewMovement	= new SMovement();
			aNewMovement.eCirclePos = eCircle;
			aNewMovement.fAngleSign	= Mathf.Sign(fAngleMove);
			aNewMovement.fAngleMove = fAngleMove * aNewMovement.fAngleSign;

            if (aNewMovement.fAngleMove > 360.0f)
            {
                float fTurns = Mathf.Floor(aNewMovement.fAngleMove / 360.0f);
                aNewMovement.fAngleMove -= fTurns * 360.0f;
            }

			m_SavedMovements.Add(aNewMovement);
		}

		// Every move added past the solution length costs 100 points.
		if(m_SavedMovements.Count > m_SolutionMovements.Length)
		{
            m_iPoints -= 100;
            m_iPoints = Mathf.Clamp(m_iPoints, 0, MAX_POINTS);
		}
	}

	/// <summary>
	/// Starts an undo, which needs a recorded move while playing. The last move's angle is loaded
	/// into m_fCurrAngle for UpdateUndo, which turns the ring back and removes the entry.
	/// m_MovingCircle becomes the ring of the move before it, or null. Each undo costs 100 points,
	/// clamped at 0.
	/// </summary>
	void UndoLastMove()
	{
        if (!CanUndo())
            return;

        m_iUndosDone++;

		m_eGameState											= eGameState.ESTATE_UNDO;

		m_MovingCircle											= null;

		if(GetNumMovementsDone() > 1)
		{
			m_MovingCircle										= m_Circles[(int)m_SavedMovements[GetNumMovementsDone()-2].eCirclePos];
		}

		SMovement aUndoMovement									= m_SavedMovements[GetNumMovementsDone()-1];
		m_fCurrAngle											= aUndoMovement.fAngleMove;

        Circle aCircle                                          = m_Circles[(int)m_SavedMovements[GetNumMovementsDone() - 1].eCirclePos];
		aCircle.KeepSharedBalls();

        m_iPoints -= 100;
        m_iPoints = Mathf.Clamp(m_iPoints, 0, MAX_POINTS);

        Debug.Log("===============> Undo button pressed.");
	}

    public Circle[] GetCircles()
    {
        return m_Circles;
    }

	public bool IsPlaying()
	{
		return m_eGameState == eGameState.ESTATE_PLAYING;
	}

	public bool IsGeneratingGame()
	{
		return m_eGameState == eGameState.ESTATE_GENERATING_GAME;
	}

    public bool IsInvalidState()
    {
        return m_eGameState == eGameState.ESTATE_INVALID;
    }

	public bool IsReplaying()
	{
		return m_eGameState == eGameState.ESTATE_REPLAYING;
	}

    bool CanUndo()
    {
        return GetNumMovementsDone() > 0 && m_eGameState == eGameState.ESTATE_PLAYING;
    }

    bool CanReplay()
    {
        // True in the win state, or in ESTATE_INVALID with at least one move, because && binds
        // tighter than ||.
        return m_eGameState == eGameState.ESTATE_YOU_WIN || m_eGameState == eGameState.ESTATE_INVALID && GetNumMovementsDone() > 0;
    }

    bool CanSolve()
    {
        return m_eGameState == eGameState.ESTATE_PLAYING && !m_bIsTutorial;
    }

    bool CanOpenHelp()
    {
        return m_eGameState == eGameState.ESTATE_PLAYING;
    }

    /// <summary>
    /// After a pause, restarts either the final-message music or the selected clip, once.
    /// Otherwise, when the current track has finished outside generation, it drops the old clip,
    /// unloads unused assets and loads the next name in MUSIC_SONGS cyclically (index 5 wraps to
    /// 0). The relax no-music index never advances.
    /// </summary>
    void UpdateMusic()
    {
        if (m_bWasPaused)
        {
            Debug.Log("·················· The music was paused");

            if (mMenu.IsShowingFinalMessage())
            {
                GameMenuStateFinalMessage aStateFinalMessage = mMenu.GetCurrentState() as GameMenuStateFinalMessage;
                aStateFinalMessage.PlayMusic();
            }
            else if (m_AudioMusicSelected)
            {
                m_SoundManager.FadeMusic(m_AudioMusicSelected, 2.0f, 0.5f, false);
            }


            m_bWasPaused = false;
        }
        else if (m_eGameState != eGameState.ESTATE_GENERATING_GAME && m_SoundManager.IsMusicFinished())
        {
            if (!mMenu.IsShowingFinalMessage() && m_iSelectedMusic < MUSIC_SONGS.Length)
            {
                m_iSelectedMusic            = (m_iSelectedMusic + 1) % MUSIC_SONGS.Length;

                m_AudioMusicSelected        = null;
                Resources.UnloadUnusedAssets();

                m_AudioMusicSelected        = Resources.Load("Music/New/" + MUSIC_SONGS[m_iSelectedMusic]) as AudioClip;
                PlaySelectedMusic();
            }
        }
    }

	/// <summary>
	/// Music is handled every frame. The state machine pauses while a menu other than the results
	/// menu is open. Replay and solve share UpdateReplaying.
	/// </summary>
	void Update ()
	{
        UpdateMusic();

        if (mMenu.IsActive() && !mMenu.IsShowingResults())
            return;
		
		switch (m_eGameState)
		{
			case eGameState.ESTATE_PLAYING:
				UpdatePlaying();
				break;
			case eGameState.ESTATE_REPLAYING:
				UpdateReplaying();
				break;
			case eGameState.ESTATE_RESOLVING:
				UpdateReplaying();
				break;
			case eGameState.ESTATE_GENERATING_GAME:
				UpdateGeneratingGame();
				break;
            case eGameState.ESTATE_BALLS_FALLING:
                UpdateBallsFalling();
                break;
			case eGameState.ESTATE_YOU_WIN:
				UpdateYouWin();
				break;
			case eGameState.ESTATE_UNDO:
				UpdateUndo();
				break;
			case eGameState.ESTATE_INVALID:

				// In ESTATE_INVALID only the minimap fades in, at 2 per second.
				m_fAlpha										+= Time.deltaTime * 2.0f;
				
				m_fAlpha										= Mathf.Clamp01(m_fAlpha);
				Color aColor									= m_MiniMap.color;
				aColor.a										= m_fAlpha;
				m_MiniMap.color									= aColor;
				aColor											= m_MiniMap_Frame.color;
				aColor.a										= m_fAlpha;
				m_MiniMap_Frame.color							= aColor;
			break;
		}
	}

	/// <summary>
	/// Turns the ring of the last saved move opposite to its recorded sign at 120 degrees a second,
	/// never past the remaining angle; a 144-degree move takes 1.2 seconds. When under 0.1 degrees
	/// remain, play resumes, the move is removed and shared balls are refreshed.
	/// </summary>
	void UpdateUndo()
	{
		SMovement aUndoMovement									= m_SavedMovements[GetNumMovementsDone()-1];
		Circle aCircle											= m_Circles[(int)aUndoMovement.eCirclePos];

		float aRotAmount										= Time.deltaTime * 120.0f;
		aRotAmount												= Mathf.Min(aRotAmount, m_fCurrAngle);
		m_fCurrAngle											-= aRotAmount;
		
		Transform aCircleTransform								= aCircle.transform;
		aCircleTransform.RotateAroundLocal(-Vector3.forward,	aUndoMovement.fAngleSign*aRotAmount*Mathf.Deg2Rad);
		aCircle.RotateBalls(aUndoMovement.fAngleSign * aRotAmount * Mathf.Deg2Rad * 1.0f);

		if(m_fCurrAngle < 0.1f)
		{
			m_eGameState										= eGameState.ESTATE_PLAYING;
			m_SavedMovements.RemoveAt(GetNumMovementsDone()-1);
			LaunchRaysToShared();
		}
	}
	
	/// <summary>
	/// Each frame the camera covers 4% of its remaining distance to m_CameraPositioning, so the
	/// approach slows as it nears. The minimap fades in alongside.
	/// </summary>
	void UpdateYouWin()
	{
		m_CameraTransform.position								= Vector3.Lerp(m_CameraTransform.position, m_CameraPositioning.position, 0.04f);

		if(m_fAlpha < 1.0f)
		{
			m_fAlpha											+= Time.deltaTime * 2.0f;
			
			m_fAlpha											= Mathf.Clamp01(m_fAlpha);
			Color												aColor							= m_MiniMap.color;
			aColor.a											= m_fAlpha;
			m_MiniMap.color										= aColor;
			aColor												= m_MiniMap_Frame.color;
			aColor.a											= m_fAlpha;
			m_MiniMap_Frame.color								= aColor;
		}
	}

	/// <summary>
	/// For each TriggerShared in the scene, casts a ray 20 units along +z from its position against
	/// the "ball" layer and passes the closest ball hit to ProcessSharedBall. Callers run it
	/// whenever rings have turned, so those triggers see the balls now in front of them.
	/// </summary>
	public void LaunchRaysToShared()
	{
		Vector3					RayDir						= Vector3.forward;
		Vector3					aStart						= Vector3.zero;
		
		TriggerShared[] aSharedBalls						= (TriggerShared[])FindObjectsOfType(typeof(TriggerShared));
		int layer											= 1 << LayerMask.NameToLayer("ball");
		
		for(int i = 0; i < aSharedBalls.Length; i++)
		{
			aStart											= aSharedBalls[i].transform.position;
			RaycastHit hit									= new RaycastHit();
			
			if(Physics.Raycast(aStart, RayDir, out hit, 20.0f, layer))
			{
				aSharedBalls[i].ProcessSharedBall(hit.collider.GetComponent<Ball>());
			}
		}
	}
	
	/// <summary>
	/// Does nothing when no clip is selected.
	/// </summary>
	public void PlaySelectedMusic()
	{
		Debug.Log("·················· PlaySelectedMusic " + m_iSelectedMusic);
		if(m_AudioMusicSelected)
		{
			m_SoundManager.FadeMusic(m_AudioMusicSelected, 2.0f, 0.5f, false);
		}
	}

	/// <summary>
	/// Applies m_SolutionMovements one per step, with most moves snapping instantly 0.2 seconds
	/// apart. Once only one move is left, the fade-out, music and camera animation start. In relax
	/// mode with the helper on, the last move is then animated. When every move is done and the
	/// camera animation has stopped, the state becomes play, replay or solve.
	/// </summary>
	void UpdateGeneratingGame()
	{
        if (m_SolutionMovements == null)
            return;

		// The first step waits 0.1 seconds, and each instant move sets 0.2 before the next.
		m_fGenerationTime										-= Time.deltaTime;
		
		if(m_fGenerationTime > 0.0f)
			return;
		
		if(m_iNumMoves < m_SolutionMovements.Length)
		{
            // Animated path for the final move only.
            if (m_bSlowGeneration && m_bHelperOn && m_bIsRelaxMode)
            {
                SMovement newSolutionMove                               = m_SolutionMovements[m_iNumMoves];
                Circle aCircle                                          = m_Circles[(int)newSolutionMove.eCirclePos];

                if (m_LaunchRays)
                {
                    LaunchRaysToShared();
                    aCircle.KeepSharedBalls();
                    m_LaunchRays = false;
                }

				// The speed is the remaining degrees plus 1.5 per second, so the turn eases out.
				// With 144 degrees left and a 1/60-second frame, it turns about 2.4 degrees; the
				// 1.5 keeps it from stalling near zero.
				float aRotAmount										= Time.deltaTime * (m_fCurrAngle + 1.5f);

                aRotAmount                                              = Mathf.Min(aRotAmount, m_fCurrAngle);
                m_fCurrAngle                                            -= aRotAmount;

                Transform aCircleTransform                              = aCircle.transform;
                aCircleTransform.RotateAroundLocal(Vector3.forward, newSolutionMove.fAngleSign * aRotAmount * Mathf.Deg2Rad);
                aCircle.RotateBalls(-(newSolutionMove.fAngleSign * aRotAmount * Mathf.Deg2Rad * 2.0f));

                // Under 0.1 degrees the move is finished: the index advances, m_LaunchRays is
                // re-armed and shared balls are refreshed.
                if (m_fCurrAngle < 0.1f)
                {
                    m_iNumMoves++;
                    m_LaunchRays = true;

                    LaunchRaysToShared();
                }
            }
            else
            {
                // Instant path: refreshes shared balls, then turns the ring by the full signed
                // angle in one call.
                SMovement newSolutionMove                               = m_SolutionMovements[m_iNumMoves++];
                Circle aCircle                                          = m_Circles[(int)newSolutionMove.eCirclePos];

                LaunchRaysToShared();
                aCircle.KeepSharedBalls();
                aCircle.transform.RotateAroundLocal(Vector3.forward, newSolutionMove.fAngleSign * newSolutionMove.fAngleMove * Mathf.Deg2Rad);
                Debug.Log("Angle to rotate " + newSolutionMove.fAngleSign * newSolutionMove.fAngleMove + ", slot angle " + aCircle.GetAngleOffset());

                m_fGenerationTime = 0.2f;

                // Fires when only one move remains, so the fade-out and camera animation overlap
                // the final animated rotation (after the only move of a one-move scramble); replay
                // and solve skip this.
                if (!ACTIVATE_BALLS_FALLING && m_iNumMoves == Mathf.Max(m_SolutionMovements.Length-1, 1) && !m_bWaitForReplay && !m_bWaitForResolve)
                {
                    if(m_SoundManager.IsPlayingMusic() == false)
                    {
                        PlaySelectedMusic();
                    }

                    // Generation does not finish until this camera animation stops.
                    m_Fader.FadeOut(2.5f, null);
                    Camera.main.animation.Play();
                    m_bSlowGeneration = true;
                    m_LaunchRays = true;
                    // Loads the last move's angle for the animated path.
                    m_fCurrAngle = m_SolutionMovements[m_SolutionMovements.Length-1].fAngleMove;
                }
            }

		}
		else if(Camera.main.animation.isPlaying == false)
		{
            // Reached once every move is applied and the camera animation has stopped. The falling
            // intro runs only when ACTIVATE_BALLS_FALLING is set and this is neither a replay nor
            // a solve.
            if (ACTIVATE_BALLS_FALLING && !m_bWaitForReplay && !m_bWaitForResolve)
            {
                if (m_FallingBalls == null)
                {
                    m_FallingBalls = new List<List<SFallingBall>>();
                }

                m_FallingBalls.Clear();

                for (int i = 0; i < m_Circles.Length; i++)
                {
                    List<SFallingBall> aBallsFalling = new List<SFallingBall>();
                    m_fTimeToFall = 0;
                    Circle aCircle = m_Circles[i];

                    for (int j = 0; j < aCircle.transform.GetChildCount(); j++)
                    {
                        SFallingBall aFallingBall = new SFallingBall();
                        aFallingBall.ball = aCircle.transform.GetChild(j);
                        aFallingBall.bIsMoving = false;
                        aFallingBall.fMovedDistance = 0;
                        // Each ball is pushed 4 units along -z; UpdateBallsFalling moves it back.
                        aFallingBall.ball.position += new Vector3(0, 0, -1) * 4;
                        aBallsFalling.Add(aFallingBall);
                    }

                    m_FallingBalls.Add(aBallsFalling);
                }

                if(m_SoundManager.IsPlayingMusic() == false)
                {
					PlaySelectedMusic();
                }

                m_Fader.FadeOut(0.5f, null);

                m_eGameState = eGameState.ESTATE_BALLS_FALLING;

                return;
            }


			// After a replay or solve reset, lifts the 0.3-second cover.
			if(m_bWaitForReplay || m_bWaitForResolve)
			{
				m_Fader.FadeOut(0.3f, null);
			}
			
			m_iNumMoves											= 0;
			m_eGameState										= eGameState.ESTATE_PLAYING;
			
			// Solve takes precedence over replay.
			if(m_bWaitForResolve)
			{
				m_eGameState									= eGameState.ESTATE_RESOLVING;
			}
			else if(m_bWaitForReplay)
			{
				m_eGameState									= eGameState.ESTATE_REPLAYING;
			}

			// Only a fresh start of play refreshes shared balls, resets the timer, shows the
			// minimap and enables physics.
			if(m_eGameState == eGameState.ESTATE_PLAYING)
			{
				LaunchRaysToShared();
				
				m_fTimeToResolve								= 0;
				m_MiniMap.enabled								= true;
				m_MiniMap_Frame.enabled							= true;

                for (int i = 0; i < m_Circles.Length; i++)
                {
                    m_Circles[i].ActivatePhysX(true);
                }

                // Tutorial opening: arrow layout 0, indicators 0 and 1 shown and flickering,
                // indicator 2 hidden, and the popup with text 0.
                if (m_bIsTutorial)
                {
                    ShowArrows(0);
                    mIndicators[0].Show(true);
                    mIndicators[1].Show(true);
                    mIndicators[2].Show(false);

                    mIndicators[0].StartVibration(true);
                    mIndicators[1].StartVibration(true);
                    mIndicators[2].StartVibration(false);

                    m_bIsPopup = true;
                    m_iTutorialTextsIdx = 0;
                }
			}
		}
	}

    /// <summary>
    /// Releases one waiting ball each time more than 0.04 seconds have passed since the last
    /// release. Released balls move back along +z at 10.6 units a second until each has covered its
    /// 4 units, about 0.38 seconds. When the stop check passes, play starts as at the normal end of
    /// generation.
    /// </summary>
    void UpdateBallsFalling()
    {
        m_fTimeToFall += Time.deltaTime;

        bool bStop = true;
        for (int i = 0; i < m_FallingBalls.Count; i++)
        {
            List<SFallingBall> aBallsFalling = m_FallingBalls[i];
            for (int j = 0; j < aBallsFalling.Count; j++)
            {
                bStop = Mathf.Approximately(aBallsFalling[j].fMovedDistance, 4.0f);
                Debug.Log("Can Stop? " + bStop + " - " + aBallsFalling[j].fMovedDistance + ", 2");
                if(aBallsFalling[j].bIsMoving == true)
                {
                    SFallingBall aFallingBall = aBallsFalling[j];
                    float fMovement = Mathf.Min(10.6f * Time.deltaTime, 4 - aBallsFalling[j].fMovedDistance);
                    aFallingBall.ball.position += new Vector3(0, 0, fMovement);
                    aFallingBall.fMovedDistance += fMovement;
                    aBallsFalling[j] = aFallingBall;
                }
                else if(m_fTimeToFall > 0.04f)
                {
                    m_fTimeToFall = 0;
                    SFallingBall aFallingBall = aBallsFalling[j];
                    aFallingBall.bIsMoving = true;
                    aBallsFalling[j] = aFallingBall;
                }
            }
        }

        if(bStop)
        {
            Debug.Log("=====================> We can start playing!!!!!");
            m_eGameState = eGameState.ESTATE_PLAYING;
            m_fTimeToResolve = 0;
            m_MiniMap.enabled = true;

            for (int i = 0; i < m_Circles.Length; i++)
            {
                m_Circles[i].ActivatePhysX(true);
            }
        }
    }

	/// <summary>
	/// Handles play in three phases: waiting for a press, a pressed shared ball waiting for a drag
	/// direction, and a held ring turning until release. Each frame it also fades in the HUD and
	/// adds to the play timer. On release it checks the tutorial goals or the win.
	/// </summary>
	void UpdatePlaying()
	{
		if(m_fAlpha < 1.0f)
		{
			m_fAlpha											+= Time.deltaTime * 2.0f;
			
			m_fAlpha											= Mathf.Clamp01(m_fAlpha);
			Color												aColor							= m_MiniMap.color;
			aColor.a											= m_fAlpha;
			m_MiniMap.color										= aColor;
			aColor												= m_MiniMap_Frame.color;
			aColor.a											= m_fAlpha;
			m_MiniMap_Frame.color								= aColor;
		}

		bool bMouseUp											= Input.GetMouseButtonUp(0);
		
		m_fTimeToResolve										+= Time.deltaTime;

        if (PlayerPrefs.GetInt(m_iCurrProfile + "SHOW_TIMER") == 1)
        {
            TimeSpan aTimespan                                      = TimeSpan.FromSeconds(m_fTimeToResolve);
            // For example, 75.4 seconds gives "00:01:15".
            m_TimeText                                              = mLoc.Localize("LTXT_TIME") + ": " + aTimespan.Hours.ToString("00") + ":" + aTimespan.Minutes.ToString("00") + ":" + aTimespan.Seconds.ToString("00");
        }
		
		if(m_bStartPressing == false)
		{
			if(m_bCheckCircleToMove)
			{
				Debug.Log("===============> Click done, Checking circle to move");

				Vector3				aDragDir					= Input.mousePosition - m_MousePos;
				
				// Two clicks small distances return
				if(aDragDir.sqrMagnitude > 4.0f)
				{
					// The projections use screen pixels with y up. Both positive means a drag
					// toward the lower right, and both negative toward the upper left. Any other
					// drag, including a purely horizontal or vertical one, takes the second
					// branch.
					float aRightProjection						= Vector3.Dot(new Vector3(aDragDir.x, aDragDir.y, 0), Vector3.right);
					float aDownProjection						= Vector3.Dot(new Vector3(aDragDir.x, aDragDir.y, 0), Vector3.down);

                    Circle aAuxMovingCircle                     = null;

                    // The diagonal and the shared location together pick the ring; three-ring
                    // boards use ring 2 where two-ring boards use ring 0.
                    if ((aRightProjection > 0 && aDownProjection > 0) || (aRightProjection < 0 && aDownProjection < 0))
                    {
						if(m_PressedBall.GetShared() == Ball.ESharedLocation.SHARED_NE)
						{
                            aAuxMovingCircle                    = m_Circles[(m_Circles.Length==3)?2:0];
						}
						else if(m_PressedBall.GetShared() == Ball.ESharedLocation.SHARED_SE)
						{
                            aAuxMovingCircle						= m_Circles[1];
						}
						else if(m_PressedBall.GetShared() == Ball.ESharedLocation.SHARED_NW)
						{
                            aAuxMovingCircle						= m_Circles[0];
						}
						else if(m_PressedBall.GetShared() == Ball.ESharedLocation.SHARED_SW)
						{
                            aAuxMovingCircle						= m_Circles[2];
						}
                    }
                    else
                    {
						if(m_PressedBall.GetShared() == Ball.ESharedLocation.SHARED_NE)
						{
							aAuxMovingCircle					= m_Circles[1];
						}
						else if(m_PressedBall.GetShared() == Ball.ESharedLocation.SHARED_SE)
						{
							aAuxMovingCircle					= m_Circles[(m_Circles.Length==3)?2:0];
						}
						else if(m_PressedBall.GetShared() == Ball.ESharedLocation.SHARED_NW)
						{
							aAuxMovingCircle					= m_Circles[2];
						}
						else if(m_PressedBall.GetShared() == Ball.ESharedLocation.SHARED_SW)
						{
							aAuxMovingCircle					= m_Circles[0];
						}
                    }

					// Before another ring moves, the previous ring finishes its angle correction
					// and shared balls are refreshed.
					if(m_MovingCircle != null && aAuxMovingCircle != m_MovingCircle)
					{
						m_MovingCircle							.FinishAngleCorrection();

						LaunchRaysToShared();
					}

					m_PressedBall								= null;
					m_LastMovingCircle							= m_MovingCircle;
                    m_MovingCircle                              = aAuxMovingCircle;
					// StartMoving waits until the next frame through m_iOneFrame.
					m_iOneFrame									= 1;
					m_bCheckCircleToMove						= false;
					m_bStartPressing							= true;
				}

				// Releasing before a drag of more than 2 pixels cancels the shared-ball press and
				// turns physics back on.
				if(bMouseUp)
				{
					m_bCheckCircleToMove						= false;

                    for (int i = 0; i < m_Circles.Length; i++)
                    {
                        m_Circles[i].ActivatePhysX(true);
                    }
					
					Debug.Log("===============> Mouse up! unselecting circle");
				}
			}
			else if(Input.GetMouseButtonDown(0) && !m_bIsPopup)
			{
				// Picking hits a collider on the "selector" layer, whose parent carries the Ball.
				// Physics is off while a ball is held.
				Ray				ray	            			= Camera.main.ScreenPointToRay(Input.mousePosition);
				RaycastHit		hit								= new RaycastHit();

				if(Physics.Raycast (ray, out hit, 1000, 1 << LayerMask.NameToLayer("selector")))
				{
                    for (int i = 0; i < m_Circles.Length; i++)
                    {
                        m_Circles[i].ActivatePhysX(false);
                    }
					
					Ball				aBall				= hit.collider.transform.parent.GetComponent<Ball>();

					// A shared ball's ring is decided by the drag; any other ball selects its
					// parent ring at once.
					if(aBall.IsShared())
					{
						m_PressedBall							= aBall;
						m_bCheckCircleToMove					= true;
						m_MousePos								= Input.mousePosition;
						Debug.Log("===============> Start selecting a shared ball");
					}
                    else
                    {
						Circle aAuxCircle						= aBall.transform.parent.GetComponent<Circle>();

						if(m_MovingCircle != null && aAuxCircle != m_MovingCircle)
						{
							m_MovingCircle						.FinishAngleCorrection();

							LaunchRaysToShared();
						}

						m_LastMovingCircle						= m_MovingCircle;
						m_MovingCircle							= aAuxCircle;
						m_iOneFrame								= 1;
						m_bStartPressing						= true;

						Debug.Log("===============> Start selecting a normal ball");
					}
				}
			}
		}
		else
		{
			Debug.Log("This is index " + m_iTutorialTextsIdx);
			// Text steps 2 and 4 hide the arrows as soon as the player drags.
			if(m_iTutorialTextsIdx == 2 || m_iTutorialTextsIdx == 4)
			{
				m_TutorialArrow[0].Hide(true);
				m_TutorialArrow[1].Hide(true);
			}

			m_iOneFrame--;

			if(m_iOneFrame == 0)
			{
				LaunchRaysToShared();                
				m_MovingCircle.StartMoving();
				Debug.Log("========> Starting to move circle!!");
			}
			
			// Release ends the drag for both kinds of press.
			if(Input.GetMouseButton(0) == false)
			{
				m_MovingCircle.StopMoving();

                for (int i = 0; i < m_Circles.Length; i++)
                {
                    m_Circles[i].ActivatePhysX(true);
                }
				
				Debug.Log("===============> Mouse up 2! unselecting circle");
				m_bStartPressing						= false;
                m_bCheckCircleToMove                    = false;

                if (m_bIsTutorial)
                {
					LaunchRaysToShared();

					// Tutorial step 0 needs one move that leaves indicator ball 0 shared at
					// SHARED_SE; success then shows indicator 2 and the next popup. Otherwise the
					// move is undone, the text steps back and the arrows return.
					if(m_iTutorialIndex == 0 && GetNumMovementsDone() == 1)
					{
						if(mIndicatorBalls[0].IsShared() && mIndicatorBalls[0].m_eSharedLocation == Ball.ESharedLocation.SHARED_SE)
						{
							mIndicators[1].Show(false);
							mIndicators[2].Show(true);
							mIndicators[2].StartVibration(true);
                            m_iTutorialIndex = 1;
                            m_bIsPopup = true;
							Debug.Log("Next tutorial showing!!!!!!!!!!!!!");
							m_TutorialArrow[0].Hide(true);
							m_TutorialArrow[1].Hide(true);
						}
                        else
                        {
                            UndoLastMove();
                            m_iTutorialTextsIdx--;
                            ShowArrows(1);
                            m_bIsPopup = true;
                        }
                    }
                    else if(m_iTutorialIndex == 1)
                    {
                        // Step 1 undoes a second move made with the right ring, or any second move
                        // that fails to bring indicator ball 1 to SHARED_SE. The success case only
                        // opens the popup; a single move in this step triggers nothing.
                        if(m_MovingCircle != null && m_MovingCircle.m_eCirclePosition == ECirclePosition.ECIRCLE_RIGHT && GetNumMovementsDone() > 1)
                        {
                            UndoLastMove();
                            ShowArrows(2);
                            m_iTutorialTextsIdx--;
                            m_bIsPopup = true;
                        }
                        else if(GetNumMovementsDone() == 2 && mIndicatorBalls[1].IsShared() && mIndicatorBalls[1].m_eSharedLocation == Ball.ESharedLocation.SHARED_SE)
                        {
                            m_bIsPopup = true;
                            mIndicators[1].Show(false);
                            mIndicators[2].Show(false);
                        }
                        else if(GetNumMovementsDone() > 1)
                        {
                            ShowArrows(2);
                            UndoLastMove();
                            m_iTutorialTextsIdx--;
                            m_bIsPopup = true;
                        }
                    }
                }
                else if (CheckWinCondition() || Input.GetKeyDown(KeyCode.R))
                {
                    // Outside the tutorial, a release checks for the win; pressing R in the
                    // release frame also counts as a win.
                    GoToYouWin();
                }
			}
		}
	}

    /// <summary>
    /// Layout 0 points one arrow at the screen centre, a quarter of the height from the top.
    /// Layouts 1 and 2 attach both arrows to tutorial balls with 70-pixel offsets.
    /// </summary>
    void ShowArrows(int iPosition)
    {
        if (iPosition == 0)
        {
            m_TutorialArrow[0].Hide(false);
            m_TutorialArrow[0].Setup(new Vector2(Screen.width * 0.5f, Screen.height * 0.25f), -90);

            m_TutorialArrow[1].Hide(true);
        }
        else if (iPosition == 1)
        {
			m_TutorialArrow[0].Hide(false);
			m_TutorialArrow[0].Setup(180, m_TutorialBalls[1], new Vector2(70, 0));
			m_TutorialArrow[1].Hide(false);
			m_TutorialArrow[1].Setup(90, m_TutorialBalls[0], new Vector2(0, -70));
        }
        else if (iPosition == 2)
        {
			m_TutorialArrow[0].Hide(false);
			m_TutorialArrow[0].Setup(0, m_TutorialBalls[2], new Vector2(-70, 0));
			m_TutorialArrow[1].Hide(false);
			m_TutorialArrow[1].Setup(90, m_TutorialBalls[0], new Vector2(0, -70));
        }
    }

    /// <summary>
    /// Three stars need at most 900 seconds, no undos and no more moves than the stage's count.
    /// Over time or with undos, staying within the count gives 2 stars, otherwise 1. In time with
    /// no undos but too many moves also gives 1. For example, 600 seconds, one undo and 5 of 6
    /// moves give 2.
    /// </summary>
    public int CalculateNumberOfStars()
    {
        int iCurrMovements = GetNumMovementsDone();

        if (m_fTimeToResolve <= 900 && m_iUndosDone == 0 && iCurrMovements <= m_iAllowedMoves)
        {
            return 3;
        }
        else if (m_fTimeToResolve > 900 || m_iUndosDone > 0)
        {
            if(iCurrMovements <= m_iAllowedMoves)
            {
                return 2;
            }
            else
            {
                return 1;
            }
        }

        return 1;
    }

    /// <summary>
    /// Plays at volume 0.5 with the caller's pitch.
    /// </summary>
    public void PlaySound(AudioClip sound, float aPitch)
    {
        m_SoundManager.PlaySoundWithPitch(sound, 0.5f, false, aPitch);
    }

    // Change the game state to You Win message
    public void GoToYouWin()
    {
        // Both state fields are set to the win state, so the replay started below returns to it.
        // Outside relax mode, results are stored per profile: the star score when it beats the
        // stored one, and the best time when none is stored or the new one is faster. BEST_LEVEL
        // becomes one past CURR_LEVEL.
        m_SoundManager.PlaySoundToEnd(m_AudioWin[UnityEngine.Random.Range(0, 1)], 0.3f, false);
        m_eGameState = eGameState.ESTATE_YOU_WIN;
        m_eOldGameState = m_eGameState;
        Debug.Log("===============> You finish the puzzle!");

        Replay();

        // Calculate the number of stars with the current movements, time and undos done
        if (!m_bIsRelaxMode)
        {
            mMenu.ShowResultsMenu(false);
            int iNewScore = CalculateNumberOfStars();

            ConfigGame aConfig = FindObjectOfType(typeof(ConfigGame)) as ConfigGame;
            if (iNewScore > aConfig.GetLevelScore(m_iCurrLevel))
            {
                PlayerPrefs.SetInt(m_iCurrProfile + "SCORE_LEVEL_" + m_iCurrLevel, iNewScore);
            }
            int iBestLevel = PlayerPrefs.GetInt(m_iCurrProfile + "BEST_LEVEL");

            int iCurrLevel = PlayerPrefs.GetInt("CURR_LEVEL");
            float fBestTimeToResolve = PlayerPrefs.GetFloat(m_iCurrProfile + "BEST_TIME_RESOLVE_" + iCurrLevel, 0.0f);
            if (fBestTimeToResolve <= 0.0f || fBestTimeToResolve > m_fTimeToResolve)
            {
                PlayerPrefs.SetFloat(m_iCurrProfile + "BEST_TIME_RESOLVE_" + iCurrLevel, m_fTimeToResolve);
            }

            if (iBestLevel < iCurrLevel+1)
            {
                PlayerPrefs.SetInt(m_iCurrProfile + "BEST_LEVEL", iCurrLevel + 1);
                int iLevelPage = PlayerPrefs.GetInt("LEVEL_PAGE", 0);

                // LEVEL_PAGE advances when the previous best was on or past the last slot of the
                // current page (page * MAX_LEVELS_WINDOW + MAX_LEVELS_WINDOW - 1), and it is
                // capped at 3.
                if (iBestLevel >= iLevelPage * MenuStateLevels.MAX_LEVELS_WINDOW + MenuStateLevels.MAX_LEVELS_WINDOW - 1)
                {
                    iLevelPage++;
                    if (iLevelPage > 3)
                    {
                        iLevelPage = 3;
                    }
                    PlayerPrefs.SetInt("LEVEL_PAGE", iLevelPage);
                }
            }
        }
    }

    /// <summary>
    /// First waits m_fTimeReplay (1.5 seconds) after the reset and prepares the first move's shared
    /// balls. It then turns each move in m_SavedMovements at 60 degrees a second, so 144 degrees
    /// take 2.4 seconds, pausing 0.3 seconds between moves. At the end it restores m_eOldGameState
    /// and physics.
    /// </summary>
    void UpdateReplaying()
    {
        if (m_bWaitForReplay || m_bWaitForResolve)
        {
            m_fTimeReplay -= Time.deltaTime;
            if (m_fTimeReplay < 0)
            {
                m_bWaitForReplay = false;
                m_bWaitForResolve = false;
                SMovement aMovement = m_SavedMovements[m_iCurrMovement];
                Circle aCircle = m_Circles[(int)aMovement.eCirclePos];

                LaunchRaysToShared();
                aCircle.KeepSharedBalls();
            }

            return;
        }

        if (m_iCurrMovement < GetNumMovementsDone())
        {
            m_fWaitNextMove -= Time.deltaTime;

            if (m_fWaitNextMove > 0)
                return;

            SMovement aMovement = m_SavedMovements[m_iCurrMovement];
            Circle aCircle = m_Circles[(int)aMovement.eCirclePos];

            float aRotAmount = Time.deltaTime * (60.0f);
            aRotAmount = Mathf.Min(aRotAmount, m_fCurrAngle);
            m_fCurrAngle -= aRotAmount;

            Transform aCircleTransform = aCircle.transform;
            aCircleTransform.RotateAroundLocal(Vector3.forward, aMovement.fAngleSign * aRotAmount * Mathf.Deg2Rad);
            aCircle.RotateBalls(-(aMovement.fAngleSign * aRotAmount * Mathf.Deg2Rad * 2.0f));

            if (m_fCurrAngle < 0.1f)
            {
                m_iCurrMovement++;
                m_fWaitNextMove = 0.3f;

                if (m_iCurrMovement < GetNumMovementsDone())
                {
                    aMovement = m_SavedMovements[m_iCurrMovement];
                    m_fCurrAngle = aMovement.fAngleMove;
                    aCircle = m_Circles[(int)aMovement.eCirclePos];

                    LaunchRaysToShared();
                    aCircle.KeepSharedBalls();
                }
                else
                {
                    m_eGameState = m_eOldGameState;

                    for (int j = 0; j < m_Circles.Length; j++)
                    {
                        m_Circles[j].ActivatePhysX(true);
                    }
                }
            }
        }
    }

	/// <summary>
	/// Splits seconds into whole hours, minutes and seconds: 3725 gives "1:02:05", 125 gives "2:05"
	/// and 45 gives "45s". alwaysMinutes turns 45 into "0:45", and alwaysFull forces the hour form.
	/// </summary>
	public static string FormatFloatTime(float time, bool alwaysFull, bool alwaysMinutes) 
	{
		int hours = (int) (time / 3600.0f);
		time -= hours * 3600.0f;
		int minutes = (int) (time / 60.0f);
		time -= minutes * 60.0f;
		
		int seconds = (int) time;
		
		if (alwaysFull || hours > 0) 
		{
			return string.Format("{0}:{1}:{2}", hours.ToString("0"), minutes.ToString("00"), seconds.ToString("00"));
		}
		else 
		{
			if (alwaysMinutes || minutes > 0) 
			{
				return string.Format("{0}:{1}", minutes.ToString("0"), seconds.ToString("00"));
			}
			else 
			{
				return string.Format("{0}s", seconds.ToString("0"));
			}
		}
	}
	
	/// <summary>
	/// Stops any running fade, then moves past the current stage. Past the last stage it returns to
	/// the menu and marks the game finished unless SHOW_POPUP_FINAL_MSG is set. The final stage
	/// needs every other level at 3 stars; otherwise the menu opens with a popup flag. In all other
	/// cases CURR_LEVEL is stored, and either the menu opens (when ActivatePergamino holds) or the
	/// next stage's scene loads.
	/// </summary>
	public void ContinueNextLevel()
	{
        mMenu.HideImmediate();

		int iSelectedLevel										= PlayerPrefs.GetInt("CURR_LEVEL");
		iSelectedLevel											+= 1;
		
		// Stop all fades
		if (m_Fader.IsFading())
		{
			m_Fader.StopFade();
		}

		if(iSelectedLevel >= m_LevelManager.GetNumStages())
		{
			bool bPopupFinalMsg									= PlayerPrefs.GetInt("SHOW_POPUP_FINAL_MSG", 0) == 1;
			Debug.Log("=================> fsdmlñgfaskltgñklstgknadsnghadnshgnadnñhg");
			PlayerPrefs.SetInt("GAME_FINISHED", bPopupFinalMsg ? 0 : 1);
			PlayerPrefs.SetInt("LEVEL_MENU", 1);
			m_Fader.FadeIn(0.5f, OnFadeInGoToMenu);
			m_Fader.SetLoading(true);

			Debug.Log("===============> Game finished, going to main menu.");
		}
		else
		{
            if (iSelectedLevel == m_LevelManager.GetNumStages() - 1)
            {
                ConfigGame aConfig = FindObjectOfType(typeof(ConfigGame)) as ConfigGame;
                if (!aConfig.AreAllLevelsExceptFinalWith3Stars())
                {
                    PlayerPrefs.SetInt("LEVEL_MENU", 1);
                    PlayerPrefs.SetInt("SHOW_48LEVEL_POPUP", 1);
                    m_Fader.FadeIn(0.5f, OnFadeInGoToMenu);
                    m_Fader.SetLoading(true);
                    return;
                }
            }

			PlayerPrefs.SetInt("CURR_LEVEL", iSelectedLevel);
			bool aActivatePergamino									= ActivatePergamino(iSelectedLevel);

			if(aActivatePergamino == true)
			{
				PlayerPrefs.SetInt("LEVEL_MENU", 1);
				m_Fader.FadeIn(0.5f, OnFadeInGoToMenu);
			}
			else
			{
				m_Fader.FadeIn(0.5f, OnFadeInGoToNextLevel);
			}

			m_Fader.SetLoading(true);
			Debug.Log("===============> Going to the next level " + iSelectedLevel);
		}
	}

	/// <summary>
	/// True only when the level appears in Pergamino.m_iLevels and the profile's flag for that
	/// entry is still 0. Only the first match is checked.
	/// </summary>
	bool ActivatePergamino(int	iLevelSelected)
	{
        bool aActivate=false;

		for(int i = 0; i < Pergamino.m_iLevels.Length; i++)
		{	
			if(Pergamino.m_iLevels[i] == iLevelSelected)
			{
				aActivate								= PlayerPrefs.GetInt(m_iCurrProfile + "PERGAMINO_" + i, 0) == 0;
				break;
			}
		}
		
		return aActivate;
	}

	/// <summary>
	/// Sets the one-shot USE_OLD_SOLUTION flag, so the regeneration after the fade reuses the
	/// current scramble.
	/// </summary>
	private void RestartGame()
	{
        PlayerPrefs.SetInt("USE_OLD_SOLUTION", 1); 
        m_Fader.FadeIn(0.3f, OnFinishFadeGenerate);
        m_Fader.SetLoading(true);
        Debug.Log("===============> Restart button pressed.");
	}
	
	/// <summary>
	/// Draws nothing while a menu other than the results menu is open. The HUD is drawn with
	/// m_fAlpha and a matrix that scales the 1024x768 layout to the screen, so on 2048x1536
	/// everything doubles. It is hidden during generation and solving. GUI.color is restored before
	/// the fader and menu draw, but the scaling matrix stays set for them.
	/// </summary>
	void OnGUI()
	{
        if (mMenu.IsActive() && !mMenu.IsShowingResults())
            return;

		Color aColorSave										= GUI.color;
		
		Color aColor											= aColorSave;
		aColor.a												= m_fAlpha;
		GUI.color												= aColor;
		
		GUI.matrix												= Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(Screen.width / 1024f, Screen.height / 768f, 1));
		
		if(m_eGameState != eGameState.ESTATE_GENERATING_GAME && m_eGameState != eGameState.ESTATE_RESOLVING)
		{
			TextAnchor						alignSaver				= m_StyleTimes12.alignment;
			m_StyleTimes12.alignment								= TextAnchor.UpperLeft;
			GUI.DrawTexture(m_RectTopHUD[0], m_TextureScoreBack);
			GUI.Label(m_RectTopHUD[1], m_ScoreText.ToUpper(), m_StyleTimes12);
			GUI.Label(m_RectTopHUD[2], m_iPoints.ToString(), m_StyleTimesBold);
			GUI.DrawTexture(m_RectTopHUD[3], m_TextureScoreBack);
			GUI.Label(m_RectTopHUD[4], m_InGameMovesText.ToUpper(), m_StyleTimes12);
			// Moves show as done out of the scramble length, for example "3/5".
			GUI.Label(m_RectTopHUD[5], (m_SavedMovements != null ? GetNumMovementsDone().ToString() : "0") + "/" + m_SolutionMovements.Length, m_StyleTimesBold);
            if (!m_bIsRelaxMode && !m_bIsTutorial)
            {
                GUI.DrawTexture(m_RectTopHUD[6], m_TextureScoreBack);
                GUI.Label(m_RectTopHUD[7], m_LevelText.ToUpper(), m_StyleTimes12);
                GUI.Label(m_RectTopHUD[8], (m_iCurrLevel + 1).ToString(), m_StyleTimesBold);
            }
			m_StyleTimes12.alignment								= alignSaver;

            if (PlayerPrefs.GetInt(m_iCurrProfile + "SHOW_TIMER") == 1)
            {
                GUI.Label(new Rect(432, 136, 160, 48), m_TimeText, m_StyleTimes12);
            }

            // The tutorial uses the racing or relax buttons according to the mode and adds its
            // popup; other games use the racing buttons.
            if(m_bIsRelaxMode)
            {
                DrawRelaxModeButtons();
            }
            else if(m_bIsTutorial)
            {
                if(m_bIsRacingMode)
                {
                    DrawRacingModeButtons();
                }
                else
                {
                    DrawRelaxModeButtons();
                }

                if(m_bIsPopup)
                {
                    ShowPopup();
                }
            }
            else
            {
                DrawRacingModeButtons();
            }
		}
		
		GUI.color												= aColorSave;

		m_Fader.											OnGUIManual();
		
		GUI.color												= aColorSave;
        mMenu.OnGUILast();
    }

    /// <summary>
    /// Home returns to the menu, setting RELAX_MENU outside the tutorial; every other button is
    /// disabled in the tutorial. "NEW" scrambles again with the same counts, and "RESTART"
    /// regenerates with the current scramble.
    /// </summary>
    void DrawRelaxModeButtons()
    {
        if (GUI.Button(m_RectRelaxMode[0], "HOME", m_StyleRoundButton2))
        {
            if (!m_bIsTutorial)
            {
                PlayerPrefs.SetInt("RELAX_MENU", 1);
            }

            mMenu.HideImmediate();

            m_SoundManager.StopAll(1.0f);
            m_Fader.FadeIn(0.5f, OnFadeInGoToMenu);
            m_Fader.SetLoading(true);
            Debug.Log("===============> Main Menu button pressed.");
        }
        GUI.DrawTexture(m_RectRelaxMode[1], m_TextureHome);
        DrawButton(m_RectRelaxMode[2], m_RectRelaxMode[3], "SOLVE", m_TextureSolve, CanSolve() && !m_bIsTutorial, Resolve);
        DrawButton(m_RectRelaxMode[4], m_RectRelaxMode[5], "HELP", m_TextureQuestion, CanOpenHelp() && !m_bIsTutorial, ShowHelpMenu);
        DrawButton(m_RectRelaxMode[6], m_RectRelaxMode[7], "UNDO", m_TextureUndo, CanUndo() && !m_bIsTutorial, UndoLastMove);
        DrawButton(m_RectRelaxMode[8], m_RectRelaxMode[9], "NEW", m_TextureRestart, !m_bIsTutorial, GenerateGameWithSameRules);
        DrawButton(m_RectRelaxMode[10], m_RectRelaxMode[11], "RESTART", m_TextureReplay, !m_bIsTutorial, RestartGame);
    }

    void ShowHelpMenu()
    {
        mMenu.ShowHelpMenu();
    }

    /// <summary>
    /// Home sets LEVEL_MENU before the menu fade. RESTART reloads the current stage's scene through
    /// OnFadeInGoToNextLevel.
    /// </summary>
    void DrawRacingModeButtons()
    {
        if (GUI.Button(m_RectRacingMode[0], "HOME", m_StyleRoundButton2))
        {
            mMenu.HideImmediate();
            PlayerPrefs.SetInt("LEVEL_MENU", 1);
            m_SoundManager.StopAll(1.0f);
            m_Fader.FadeIn(0.5f, OnFadeInGoToMenu);
            m_Fader.SetLoading(true);
            Debug.Log("===============> Main Menu button pressed.");
        }
        GUI.DrawTexture(m_RectRacingMode[1], m_TextureHome);
        DrawButton(m_RectRacingMode[2], m_RectRacingMode[3], "HELP", m_TextureQuestion, CanOpenHelp(), ShowHelpMenu);
        DrawButton(m_RectRacingMode[4], m_RectRacingMode[5], "UNDO", m_TextureUndo, CanUndo(), UndoLastMove);

        if (GUI.Button(m_RectRacingMode[6], "RESTART", m_StyleRoundButton2))
        {
            if (mMenu.IsActive())
                mMenu.HideImmediate();

            m_Fader.FadeIn(0.3f, OnFadeInGoToNextLevel);
            m_Fader.SetLoading(true);
            Debug.Log("===============> Restart button pressed.");
        }
        GUI.DrawTexture(m_RectRacingMode[7], m_TextureReplay);
    }

    /// <summary>
    /// Disabled buttons are drawn with the OFF style and alpha 0.3 and ignore clicks; enabled ones
    /// use alpha 1. Either way this replaces the m_fAlpha set in OnGUI until GUI.color is restored
    /// at the end.
    /// </summary>
    void DrawButton(Rect rButton, Rect rIcon, string aIdName, Texture aTexture, bool aCanDraw, OnExecuteButtonAction ExecuteAction)
    {
        Color aColorSave = GUI.color;
        Color aColor = aColorSave;
        aColor.a = aCanDraw ? 1.0f : 0.3f;
        GUI.color = aColor;
        if (GUI.Button(rButton, aIdName, aCanDraw ? m_StyleRoundButton2 : m_StyleRoundButton2OFF))
        {
            if (aCanDraw)
            {
                ExecuteAction();
            }
        }

        GUI.DrawTexture(rIcon, aTexture);
        GUI.color = aColorSave;
    }

    /// <summary>
    /// Continue on the odd text indices 1, 3 and 5 closes the popup. Index 5 also ends the
    /// tutorial, with a win in racing mode or a fade to the menu otherwise. The index then
    /// advances, and reaching 1 or 3 places arrow layout 1 or 2. For example, the opening popup
    /// shows text 0; continue moves to 1 with arrows, and a second continue closes the popup at
    /// index 2.
    /// </summary>
    void ShowPopup()
    {
        // Draw Popup
		GUI.DrawTexture(m_RectTutorial[0], mMenu.m_TexturePopup);

        // Draw the texts
        GUI.Label(m_RectTutorial[1], mLoc.Localize("LTXT_TUTORIAL_" + m_iTutorialTextsIdx), m_GuiSkin.GetStyle("TIMES14 middle"));

        // Draw Button
        if(GUI.Button(m_RectTutorial[2], mLoc.Localize("LTXT_CONTINUE"), m_GuiSkin.button))
        {
            if(m_iTutorialTextsIdx == 1 || m_iTutorialTextsIdx == 3 || m_iTutorialTextsIdx == 5)
            {
                m_bIsPopup = false;
            }

            if(m_iTutorialTextsIdx == 5)
            {
				if(m_bIsRacingMode == true)
				{
					GoToYouWin();
				}
				else
				{
					m_Fader.FadeIn(0.5f, OnFadeInGoToMenu);
					m_Fader.SetLoading(true);
				}
            }

            m_iTutorialTextsIdx++;
            if(m_iTutorialTextsIdx == 1)
            {
                ShowArrows(1);
            }
            else if(m_iTutorialTextsIdx == 3)
            {
                ShowArrows(2);
            }
        }
    }
}
