/*
 * Drives a five-column options screen laid out on a 1024x768 design canvas, where each column is a
 * vertical strip of option images that the user drags or steps with UP/DOWN buttons. OnEnter
 * rebuilds each column's selected index from per-profile PlayerPrefs and positions the strips.
 * Update handles dragging, eases released strips onto a slot and times the music preview.
 * OnGUIManual draws the strips and buttons. SaveCurrentRow writes a column's value back to
 * PlayerPrefs whenever it changes, and once more for all columns before the level loads.
 */
using UnityEngine;

public class MenuStateSelector : MenuState {
	/// <summary>
	/// Column indices: each value indexes m_iSelected, m_iCurrSelection and the rect arrays, and
	/// also sets the left-to-right column position, so rings is the leftmost column.
	/// </summary>
	static uint OPTION_NUM_RINGS = 0; 
	static uint OPTION_NUM_BALLS = 1; 
	static uint OPTION_NUM_MOVES = 2; 
	static uint OPTION_BALL_TEXTURE = 3; 
	static uint OPTION_MUSIC = 4; 
	
	/// <summary>
	/// Ball counts offered per ring count; the selected index is shared between both tables, so
	/// switching rings keeps the index but changes the count it means.
	/// </summary>
	static int[] m_NumBalls2Rings = { 10, 12, 16, 20 };
	static int[] m_NumBalls3Rings = { 14, 16, 18, 20 };
	static int[] m_NumMoves = { 2, 3, 4, 5, 6, 7, 8, 9, 10 };
	/// <summary>
	/// Maps the rings column's index to a ring count: indices 0-3 give 2 rings and 4-7 give 3.
	/// </summary>
	static int[] m_NumRings = { 2, 2, 2, 2, 3, 3, 3, 3 };
	static string[] MUSIC_SONGS = { "Na-04", "Ch-09", "Na-09", "Ch-05", "LF-26-IG", "Ch-39-IG" };
	
	private Vector2 m_LastScreenSize;
	private float m_fOptionH;
	
	/// <summary>
	/// Mouse y from the previous drag frame, in screen pixels, used to compute the per-frame drag
	/// delta.
	/// </summary>
	private float m_fOldPosY;
	
	/// <summary>
	/// Set while a preview song started by the music column is playing; Update stops it after 5
	/// seconds.
	/// </summary>
	private bool m_bIsPlayingMusic = false;
	private float mTimePlayingMusic;
	
	private AudioClip m_AudioMusicSelected = null;
	
	// Use this for initialization
	public override void OnEnter (MainMenu menu) {
		
		base.OnEnter (menu);
		Debug.Log ("===============> Entering Relax Mode");
		// Seeded with the design size so UpdateRectFramesRelative rescales the hit-test rects only
		// when the real screen differs from 1024x768.
		m_LastScreenSize = new Vector2(1024, 768);
		
		float fRectCx = 190.4f;
		// Centres the five 190.4-wide columns: (1024 - 952) / 2 = 36, so column i starts at x = 36
		// + i * 190.4.
		float fBackX = (1024 - 5 * fRectCx) * 0.5f;
		float fBackY = 192;
		float fBackCy = 472;
		float fFrameX = 38.4f;
		
		float fFrameCx = 112.0f; 
		float fFrameCy = 182.4f; 
		for(int i=0; i < m_RectFrames.Length; i++)
		{
			m_RectBack[i] = new Rect(fBackX + i * fRectCx, fBackY - 24, fRectCx, fBackCy);

			m_RectFrames[i] = new Rect(fBackX + i * fRectCx + fFrameX, fBackY + 120, fFrameCx, fFrameCy);
			// Starts equal to the design rect; UpdateRectFramesRelative later converts it to
			// screen pixels for mouse hit-testing.
			m_RectFramesRelative[i] = new Rect(fBackX + i * fRectCx + fFrameX, fBackY + 120, fFrameCx, fFrameCy);
		}
		
		m_iCurrProfile = PlayerPrefs.GetInt("PROFILE", 0);
		
		// Load rings
		m_iSelected[OPTION_NUM_RINGS] = PlayerPrefs.GetInt(m_iCurrProfile + "NUM_RINGS_IDX", 0);
		// Balls and moves are stored as counts rather than indices, and the ring count decides
		// which ball table the stored count is searched in.
		int iSelRings = m_NumRings[m_iSelected[OPTION_NUM_RINGS]];
		Debug.Log ("Rings selected index is " + m_iSelected[OPTION_NUM_RINGS]);

		// Load balls
		if (iSelRings == 2)
		{
			// Get balls
			int iSelBalls2Rings = PlayerPrefs.GetInt(m_iCurrProfile + "NUM_BALLS", m_NumBalls2Rings[0]);
			// Reverse lookup from stored count to index; if the count is not in the table, the
			// index stays at its previous value.
			for (int i=0; i < m_NumBalls2Rings.Length; i++)
			{
				if (m_NumBalls2Rings[i] == iSelBalls2Rings)
				{
					m_iSelected[OPTION_NUM_BALLS] = i;
					break;
				}
			}
		}
		else
		{
			int iSelBalls3Rings = PlayerPrefs.GetInt(m_iCurrProfile + "NUM_BALLS", m_NumBalls3Rings[0]);
			for (int i=0; i < m_NumBalls3Rings.Length; i++)
			{
				if (m_NumBalls3Rings[i] == iSelBalls3Rings)
				{
					m_iSelected[OPTION_NUM_BALLS] = i;
					break;
				}
			}
		}
		
		// Load moves
		int iSelMoves = PlayerPrefs.GetInt(m_iCurrProfile + "NUM_MOVES", m_NumMoves[0]);
		for (int i=0; i < m_NumMoves.Length; i++)
		{
			if (m_NumMoves[i] == iSelMoves)
			{
				m_iSelected[OPTION_NUM_MOVES] = i;
				break;
			}
		}
		
		// Load music song
		m_iSelected[OPTION_MUSIC] = PlayerPrefs.GetInt(m_iCurrProfile + "MUSIC", 0);
		
		// Load ball texture
		m_iSelected[OPTION_BALL_TEXTURE] = PlayerPrefs.GetInt(m_iCurrProfile + "BALL_TYPE", 0);
		
		// Set intern frame
		int iNumTexturesInBalls = (iSelRings == 3) ? m_Menu.m_TextureBallTypes3Rings.Length : m_Menu.m_TextureBallTypes2Rings.Length;
		// Item count per column, in column order, used for strip heights; the balls column uses
		// the 2-ring table's length, and both ball tables have four entries.
		int[] piNumTextures = { m_NumRings.Length, m_NumBalls2Rings.Length, m_NumMoves.Length, iNumTexturesInBalls, m_Menu.m_TextureMusic.Length };
		
		// Each option is half a frame high (91.2), so a 182.4-high frame shows one whole option
		// with half an option of margin above and below.
		m_fOptionH = 182.4f / 2;
		for (int i=0; i < m_RectInternFrames.Length; i++)
		{
			// Strip y = -sel * 91.2 + 45.6 puts item sel at 45.6 inside the frame, which centres
			// it; e.g. sel 2 gives y = -136.8. Height is items * 91.2.
			m_RectInternFrames[i] = new Rect(0, -m_iSelected[i] * m_fOptionH + m_fOptionH * 0.5f, fRectCx, m_fOptionH * piNumTextures[i]);
		}
		
		
		// Copy current state
		for (int i=0; i < m_iSelected.Length; i++)
		{
			// Baseline for change detection, so a click sound plays only when dragging actually
			// moves the selection to another item.
			m_iCurrSelection[i] = m_iSelected[i];
		}
	}

	public override void OnExit ()
	{
		// Only a running preview is stopped; the reference is cleared before UnloadUnusedAssets so
		// the loaded clip can be released, then the menu music fades back in.
		if (m_bIsPlayingMusic)
		{
			m_Menu.m_Sound.StopMusic();
			m_AudioMusicSelected = null;
			Resources.UnloadUnusedAssets();
			
			m_Menu.m_Sound.FadeMusic(m_Menu.m_AudioMusic, 2, 0.5f);
		}
			
	}
	
	public override MenuType GetMenuType ()
	{
		return MenuType.MENU_SELECTOR;
	}
	
	/// <summary>
	/// All four rect arrays are in 1024x768 design space except m_RectFramesRelative, which holds
	/// screen pixels.
	/// </summary>
	private Rect[] m_RectBack = new Rect[5];
	private Rect[] m_RectFrames = new Rect[5];
	private Rect[] m_RectFramesRelative = new Rect[5];
	private Rect[] m_RectInternFrames = new Rect[5];
	
	private int[] m_iSelected = new int[5]; 
	private int[] m_iCurrSelection = new int[5]; 
	private int m_iCurrProfile;
	
	/// <summary>
	/// Column currently being dragged, or -1 when no drag is active.
	/// </summary>
	private int m_iCurrentRow = -1;
	
	/// <summary>
	/// Per-column flag for a strip still easing toward its snapped position after release.
	/// </summary>
	private bool[] m_bReallocating = new bool[6];
	
	void UpdateRectFramesRelative ()
	{
		// Rescales only when the screen size changes, not every frame; e.g. at 2048x1536 every
		// frame rect is doubled.
		if (m_LastScreenSize.x != Screen.width || m_LastScreenSize.y != Screen.height)
		{
			m_LastScreenSize.x = Screen.width;
			m_LastScreenSize.y = Screen.height;
			
			for (int i=0; i < m_RectFramesRelative.Length; i++)
			{
				m_RectFramesRelative[i].x 		= m_RectFrames[i].x * (Screen.width * 1.0f / 1024.0f);
				m_RectFramesRelative[i].y 		= m_RectFrames[i].y * (Screen.height * 1.0f / 768.0f);
				m_RectFramesRelative[i].width 	= m_RectFrames[i].width * (Screen.width * 1.0f / 1024.0f);
				m_RectFramesRelative[i].height 	= m_RectFrames[i].height * (Screen.height * 1.0f / 768.0f);
			}
		}
	}

	// Update is called once per frame
	public override void Update () 
	{	
		
		if (m_bIsPlayingMusic)
		{
			mTimePlayingMusic += Time.deltaTime;
			// Preview lasts just over 5 seconds of accumulated frame time, then the same stop,
			// unload and fade-back sequence as OnExit runs.
			if (mTimePlayingMusic > 5)
			{
				m_bIsPlayingMusic = false;
				m_Menu.m_Sound.StopMusic();
				m_AudioMusicSelected = null;
				Resources.UnloadUnusedAssets();
				
				m_Menu.m_Sound.FadeMusic(m_Menu.m_AudioMusic, 2, 0.5f);
			}
		}
		
		UpdateRectFramesRelative();

		for (int i =0; i < m_bReallocating.Length; i++)
		{
			if (m_bReallocating[i])
			{
				float fPos = m_RectInternFrames[i].y;
				float fDist = -m_iSelected[i] * m_fOptionH + m_fOptionH * 0.5f;
				
				// Exponential ease: each frame covers 10 * deltaTime of the remaining distance,
				// e.g. about 16% at 60 fps, so the strip slows as it nears the slot.
				float fSpeed = ((fDist - fPos) * Time.deltaTime) * 10;
				m_RectInternFrames[i].y += fSpeed;
				
				// Snaps exactly onto the target once close enough, otherwise the ease would keep
				// making ever smaller moves and the flag would not clear.
				if (Mathf.Approximately(m_RectInternFrames[i].y, fDist))
				{
					m_RectInternFrames[i].y = fDist;
					m_bReallocating[i] = false;
				}
			}
		}
		
		if(m_iCurrentRow < 0)
		{
			if(Input.GetMouseButtonDown(0))
			{
				// Input.mousePosition has its origin at the bottom left while GUI rects start at
				// the top left, so y is flipped before hit-testing.
				Vector3 p = new Vector3(Input.mousePosition.x, Screen.height - Input.mousePosition.y, 0);
				
				if(m_iCurrentRow < 0)
				{
					for(int i = 0; i < m_RectFrames.Length; i++)
					{
						if(m_RectFramesRelative[i].Contains(p))
						{
							// Grabbing a column cancels any ease still running on it, so the drag
							// and the ease do not both move the strip.
							m_bReallocating[i] = false;
							m_iCurrentRow = i;
							m_fOldPosY = Input.mousePosition.y;
						}
					}
				}
			}
		}
		else // m_iCurrentRow >= 0
		{
			// Dragging up lowers mouse y, so dif is positive and the strip moves down by the same
			// distance, scaled from screen pixels to the 768-high canvas.
			float dif = (m_fOldPosY - Input.mousePosition.y) * 768.0f / Screen.height;
			m_fOldPosY = Input.mousePosition.y;
			
			Rect r = m_RectInternFrames[m_iCurrentRow];
			r.y = r.y + dif;
			
			// Clamps the strip between y = 136.8, where the first item sits against the frame
			// bottom, and -height + 45.6, where the last item sits against the top.
			if(r.y > m_RectFrames[m_iCurrentRow].height - m_fOptionH * 0.5f) 
			{
				r.y = m_RectFrames[m_iCurrentRow].height - m_fOptionH * 0.5f;
			}
			else if(r.y < -m_RectInternFrames[m_iCurrentRow].height + m_fOptionH * 0.5f)
			{ 
				r.y = -m_RectInternFrames[m_iCurrentRow].height + m_fOptionH * 0.5f;
			}
			
			// Calculate max items
			int iMaxItems = Mathf.RoundToInt (m_RectInternFrames[m_iCurrentRow].height / m_fOptionH) - 1;
			
			// Rounds the strip offset to the nearest slot: y 45.6 gives 0, -45.6 gives |0-1| = 1,
			// -136.8 gives |-1-1| = 2.
			m_iSelected[m_iCurrentRow] = Mathf.Abs(Mathf.RoundToInt((r.y + m_fOptionH * 0.5f) / m_fOptionH) - 1);
			m_iSelected[m_iCurrentRow] = Mathf.Min(m_iSelected[m_iCurrentRow], iMaxItems);
			// Pulling the strip down past the first item makes the rounding step above turn
			// positive and Abs yield 1 or more; e.g. y 100 rounds to 1, so anything with y above
			// 91.2 is forced back to item 0.
			if (r.y + m_fOptionH * 0.5f > m_RectFrames[m_iCurrentRow].height - m_fOptionH * 0.5f)
			{
				m_iSelected[m_iCurrentRow] = 0;
			}
			
			if (m_iCurrSelection[m_iCurrentRow] != m_iSelected[m_iCurrentRow])
			{
				m_Menu.m_Sound.PlaySound(m_Menu.m_AudioClick, 0.3f, false);	
				m_iCurrSelection[m_iCurrentRow] = m_iSelected[m_iCurrentRow];
			}
			
			m_RectInternFrames[m_iCurrentRow] = r;
			
			if(Input.GetMouseButtonUp(0))
			{
				// On release the strip eases to the centred slot of the final index and that
				// column alone is saved.
				m_bReallocating[m_iCurrentRow] = true;
				SaveCurrentRow (m_iCurrentRow, false);
				m_iCurrentRow = -1;
			}		
		}
	}
	
	
	
	/// <summary>
	/// Writes one column's value to the current profile's PlayerPrefs keys. bIsLoadLevel is true
	/// only during the GO save, which skips starting a music preview.
	/// </summary>
	private void SaveCurrentRow (int iCurrentRow, bool bIsLoadLevel)
	{
		
		if (iCurrentRow == OPTION_NUM_BALLS)
		{
			int iSelRings = m_NumRings[m_iSelected[OPTION_NUM_RINGS]];
			int iSelBalls = m_iSelected[OPTION_NUM_BALLS];
			// Stores the actual ball count for the ring count currently selected, e.g. ring index
			// 5 (3 rings) and ball index 1 give 16.
			int iNumBalls = (iSelRings == 2) ? m_NumBalls2Rings[iSelBalls] : m_NumBalls3Rings[iSelBalls];
			
			PlayerPrefs.SetInt(m_iCurrProfile + "NUM_BALLS", iNumBalls);
		}
		else if (iCurrentRow == OPTION_BALL_TEXTURE)
		{
			int iBallTexture = m_iSelected[OPTION_BALL_TEXTURE];
			PlayerPrefs.SetInt(m_iCurrProfile + "BALL_TYPE", iBallTexture);
		}
		else if (iCurrentRow == OPTION_NUM_MOVES)
		{
			int iSelMoves = m_iSelected[OPTION_NUM_MOVES];
			int iMoves = m_NumMoves[iSelMoves];
			
			PlayerPrefs.SetInt(m_iCurrProfile + "NUM_MOVES", iMoves);
		}
		else if (iCurrentRow == OPTION_MUSIC)
		{
			int iSelMusic = m_iSelected[OPTION_MUSIC];
			PlayerPrefs.SetInt(m_iCurrProfile + "MUSIC", iSelMusic);
			Debug.Log ("===================> Saving music value " + iSelMusic);
			
			
			// Only interactive changes start a preview; any running preview is released first so
			// previews never stack.
			if (!bIsLoadLevel)
			{
				// Stop sound is currently playing
				if (m_bIsPlayingMusic)
				{
					m_Menu.m_Sound.StopMusic();
					m_AudioMusicSelected = null;
					Resources.UnloadUnusedAssets();
				}
				
				// Music indices at or past the song list length are saved but play no preview.
				if (iSelMusic < MUSIC_SONGS.Length)
				{
					m_Menu.m_Sound.StopMusic();
					Debug.Log ("==============> Playing music! Ostras algo pas nen!!");
					
					// Loads the clip from Resources by name each time; Update or OnExit clear it
					// and unload it again.
					m_AudioMusicSelected = Resources.Load("Music/New/" + MUSIC_SONGS[iSelMusic]) as AudioClip;
					m_Menu.m_Sound.PlayMusic(m_AudioMusicSelected, 0.5f, false);
					m_bIsPlayingMusic = true;
					mTimePlayingMusic = 0;
				}
			}
		}
		else if (iCurrentRow == OPTION_NUM_RINGS)
		{
			int iSelRings = m_iSelected[OPTION_NUM_RINGS];
			int iRings = m_NumRings[iSelRings];
			
			int iSelBalls = m_iSelected[OPTION_NUM_BALLS];
			// Changing rings reinterprets the current ball index under the new ring table, so
			// NUM_BALLS is rewritten with the count it now stands for.
			int iNumBalls = (iRings == 2) ? m_NumBalls2Rings[iSelBalls] : m_NumBalls3Rings[iSelBalls];
			PlayerPrefs.SetInt(m_iCurrProfile + "NUM_BALLS", iNumBalls);
			PlayerPrefs.SetInt(m_iCurrProfile + "NUM_RINGS", iRings);
			PlayerPrefs.SetInt(m_iCurrProfile + "NUM_RINGS_IDX", iSelRings);
			// The background colour key is given the ring index itself, the same value as
			// NUM_RINGS_IDX.
			PlayerPrefs.SetInt(m_iCurrProfile + "BACKGROUND_COLOR", iSelRings);
		}
		
		// Reads every key back after the write, so the log shows all stored values for the
		// profile, not just the column that changed.
		Debug.Log ("===============> Selecting balls " + PlayerPrefs.GetInt(m_iCurrProfile + "NUM_BALLS") + 
		                  ", rings " + PlayerPrefs.GetInt(m_iCurrProfile + "NUM_RINGS") + 
		                  ", moves " + PlayerPrefs.GetInt(m_iCurrProfile + "NUM_MOVES") +
		                  ", ball type " + PlayerPrefs.GetInt(m_iCurrProfile + "BALL_TYPE") +
		                  ", music " + PlayerPrefs.GetInt(m_iCurrProfile + "MUSIC") +
		                  ", back " + PlayerPrefs.GetInt(m_iCurrProfile + "BACKGROUND_COLOR"));

	}
	
	
	/// <summary>
	/// Steps a column by one item without easing and saves it at once.
	/// </summary>
	private void MoveOption (uint iOptionIdx, int dir)
	{
		// Negated because UP passes 1 but must move to the previous item; UP gives dir -1, so the
		// index drops by one and the strip moves down by 91.2.
		dir *= -1;
		// Calculate max items
		int iMaxItems = Mathf.RoundToInt (m_RectInternFrames[iOptionIdx].height / m_fOptionH) - 1;
		
		m_iSelected[iOptionIdx] += dir;
		// The strip moves only when the new index is valid; at either end it stays still and the
		// clamp below undoes the step.
		if (m_iSelected[iOptionIdx] <= iMaxItems && m_iSelected[iOptionIdx] >= 0)
		{				
			Rect r = m_RectInternFrames[iOptionIdx];
			r.y -= dir * m_fOptionH;
			
			m_RectInternFrames[iOptionIdx] = r;	
		}
		
		m_iSelected[iOptionIdx] = Mathf.Clamp(m_iSelected[iOptionIdx], 0, iMaxItems);
		SaveCurrentRow((int)iOptionIdx, false);
	}
	
	
	
	// Displays current GUI
	public override void OnGUIManual ()
	{
		// Display banner
		GUI.DrawTexture(new Rect(1024 * 0.5f - 745.6f * 0.5f, 0, 745.6f, 221.6f), m_Menu.m_TextureRelaxMode);
		
		// Display logo and slogan
		float ftmp_Cx = 134.4f * 0.5f * 4;
		float ftmp_Cy = 48.48f * 0.5f * 4;
		GUI.DrawTexture(new Rect(1024 * 1 - ftmp_Cx + 24, 0, ftmp_Cx, ftmp_Cy), m_Menu.m_TextureLogoSmall);
		
		ftmp_Cx = 80.96f * 0.5f * 4;
		ftmp_Cy = 6.4f  * 0.5f * 4;
		GUI.DrawTexture(new Rect(1024 - ftmp_Cx - 32, 64, ftmp_Cx, ftmp_Cy), m_Menu.m_TextureSloganSmall[m_Menu.mLoc.GetLanguageIndex()]);
		
		
		int iSelRings = m_iSelected[OPTION_NUM_RINGS];
		int iRings = m_NumRings[iSelRings];

		// Num balls
		Rect r = m_RectFrames[OPTION_NUM_BALLS];
		GUI.BeginGroup(r);
		// The outer group clips drawing to the frame; the inner group offsets it by the strip
		// rect, so only the part of the strip inside the frame shows.
		GUI.BeginGroup(m_RectInternFrames[OPTION_NUM_BALLS]);
		
		int iIdx = 0;
		for (int i=0; i < m_Menu.m_TextureNumBalls.Length; i++)
		{
			// Skip ball counts not available for the current number of rings
			if ((iRings == 2 && (i == 2 || i == 4)) || (iRings == 3 && (i == 0 || i == 1)))
				continue;
								
			GUI.DrawTexture(new Rect(0, r.height * 0.5f * iIdx, r.width, r.height * 0.5f), m_Menu.m_TextureNumBalls[i]);
			iIdx++;
		}
		
		GUI.EndGroup();
		GUI.EndGroup();
		
		// Drawn after the strip so the column background lies over it.
		GUI.DrawTexture(m_RectBack[OPTION_NUM_BALLS], m_Menu.m_TextureRelaxBack);
		GUI.Label(new Rect(r.x, r.y - 160, r.width, 96), m_Menu.mLoc.Localize("LTXT_NUM_BALLS"), m_Menu.m_GuiSkin.label);
		
		if(GUI.Button(new Rect(r.x + 24, r.y - 91.2f, 64, 64), "UP", m_Menu.m_GuiSkin.GetStyle("UpButton")))
		{
			MoveOption(OPTION_NUM_BALLS, 1);
		}
		if(GUI.Button(new Rect(r.x + 22.4f, r.y + 211.2f, 64, 64), "DOWN", m_Menu.m_GuiSkin.GetStyle("DownButton")))
		{
			MoveOption(OPTION_NUM_BALLS, -1);
		}
		
		// Ball texture
		r = m_RectFrames[OPTION_BALL_TEXTURE];
		GUI.BeginGroup(r);
		GUI.BeginGroup(m_RectInternFrames[OPTION_BALL_TEXTURE]);
		
		// Ball images depend on the ring count, but the strip height was fixed in OnEnter from the
		// ring count selected then.
		int iNumTextures = (iRings == 3) ? m_Menu.m_TextureBallTypes3Rings.Length : m_Menu.m_TextureBallTypes2Rings.Length;
		for (int i=0; i < iNumTextures; i++)
		{
			Texture texToDisplay = (iRings == 3) ? m_Menu.m_TextureBallTypes3Rings[i] : m_Menu.m_TextureBallTypes2Rings[i];
			GUI.DrawTexture(new Rect(0, r.height * 0.5f * i, r.width, r.height * 0.5f), texToDisplay);
		}
		
		GUI.EndGroup();
		GUI.EndGroup();
		
		GUI.DrawTexture(m_RectBack[OPTION_BALL_TEXTURE], m_Menu.m_TextureRelaxBack);
		GUI.Label(new Rect(r.x, r.y - 160, r.width, 96), m_Menu.mLoc.Localize("LTXT_BALL_TYPE"), m_Menu.m_GuiSkin.label);
		
		if(GUI.Button(new Rect(r.x + 24, r.y - 91.2f, 64, 64), "UP", m_Menu.m_GuiSkin.GetStyle("UpButton")))
		{
			MoveOption(OPTION_BALL_TEXTURE, 1);
		}
		if(GUI.Button(new Rect(r.x + 22.4f, r.y + 211.2f, 64, 64), "DOWN", m_Menu.m_GuiSkin.GetStyle("DownButton")))
		{
			MoveOption(OPTION_BALL_TEXTURE, -1);
		}
		
		// Move 
		r = m_RectFrames[OPTION_NUM_MOVES];
		GUI.BeginGroup(r);
		GUI.BeginGroup(m_RectInternFrames[OPTION_NUM_MOVES]);
		
		for (int i=0; i < m_Menu.m_TextureNumMoves.Length; i++)
		{
			GUI.DrawTexture(new Rect(0, r.height * 0.5f * i, r.width, r.height * 0.5f), m_Menu.m_TextureNumMoves[i]);
		}
		
		GUI.EndGroup();
		GUI.EndGroup();
		
		GUI.DrawTexture(m_RectBack[OPTION_NUM_MOVES], m_Menu.m_TextureRelaxBack);
		GUI.Label(new Rect(r.x, r.y - 160, r.width, 96), m_Menu.mLoc.Localize("LTXT_NUM_MOVES"), m_Menu.m_GuiSkin.label);
		
		if(GUI.Button(new Rect(r.x + 24, r.y - 91.2f, 64, 64), "UP", m_Menu.m_GuiSkin.GetStyle("UpButton")))
		{
			MoveOption(OPTION_NUM_MOVES, 1);
		}
		if(GUI.Button(new Rect(r.x + 22.4f, r.y + 211.2f, 64, 64), "DOWN", m_Menu.m_GuiSkin.GetStyle("DownButton")))
		{
			MoveOption(OPTION_NUM_MOVES, -1);
		}
		
		
		// Music
		r = m_RectFrames[OPTION_MUSIC];
		GUI.BeginGroup(r);
		GUI.BeginGroup(m_RectInternFrames[OPTION_MUSIC]);
		
		for (int i=0; i < m_Menu.m_TextureMusic.Length; i++)
		{
			GUI.DrawTexture(new Rect(0, r.height * 0.5f * i, r.width, r.height * 0.5f), m_Menu.m_TextureMusic[i]);
		}
		
		GUI.EndGroup();
		GUI.EndGroup();
		
		GUI.DrawTexture(m_RectBack[OPTION_MUSIC], m_Menu.m_TextureRelaxBack);
		GUI.Label(new Rect(r.x, r.y - 160, r.width, 96), m_Menu.mLoc.Localize("LTXT_MUSIC_TYPE"), m_Menu.m_GuiSkin.label);
		
		if(GUI.Button(new Rect(r.x + 24, r.y - 91.2f, 64, 64), "UP", m_Menu.m_GuiSkin.GetStyle("UpButton")))
		{
			MoveOption(OPTION_MUSIC, 1);
		}
		if(GUI.Button(new Rect(r.x + 22.4f, r.y + 211.2f, 64, 64), "DOWN", m_Menu.m_GuiSkin.GetStyle("DownButton")))
		{
			MoveOption(OPTION_MUSIC, -1);
		}
		
		
		// Rings
		r = m_RectFrames[OPTION_NUM_RINGS];
		GUI.BeginGroup(r);
		GUI.BeginGroup(m_RectInternFrames[OPTION_NUM_RINGS]);
		
		for (int i=0; i < m_Menu.m_TextureRings.Length; i++)
		{
			GUI.DrawTexture(new Rect(0, r.height * 0.5f * i, r.width, r.height * 0.5f), m_Menu.m_TextureRings[i]);
		}
		
		GUI.EndGroup();
		GUI.EndGroup();
		
		GUI.DrawTexture(m_RectBack[OPTION_NUM_RINGS], m_Menu.m_TextureRelaxBack);
		GUI.Label(new Rect(r.x, r.y - 160, r.width, 96), m_Menu.mLoc.Localize("LTXT_NUM_RINGS"), m_Menu.m_GuiSkin.label);
		
		if(GUI.Button(new Rect(r.x + 24, r.y - 91.2f, 64, 64), "UP", m_Menu.m_GuiSkin.GetStyle("UpButton")))
		{
			MoveOption(OPTION_NUM_RINGS, 1);
		}
		if(GUI.Button(new Rect(r.x + 22.4f, r.y + 211.2f, 64, 64), "DOWN", m_Menu.m_GuiSkin.GetStyle("DownButton")))
		{
			MoveOption(OPTION_NUM_RINGS, -1);
		}
		
		if(GUI.Button(new Rect(879.2f, 640, 119.2f, 119.2f), "GO!", m_Menu.m_GuiSkin.GetStyle("RoundButton")))
		{
			m_Menu.m_Sound.PlaySound(m_Menu.m_AudioClick, 0.3f, false);	
		
			// Store key values
			PlayerPrefs.SetInt("RELAX_MODE", 1);
			PlayerPrefs.SetInt("RACING_MODE", 0);
			
			int iSelBalls = m_iSelected[OPTION_NUM_BALLS];
			// The level name uses the ball count for the current ring count, e.g. 2 rings with
			// ball index 2 loads "Level_16_2".
			int iNumBalls = (iRings == 2) ? m_NumBalls2Rings[iSelBalls] : m_NumBalls3Rings[iSelBalls];
			
			// Store all values
			for (int i=0; i < 5; i++)
			{
				SaveCurrentRow (i, true);
			}
			
			Debug.Log ("===============> Loading Level_" + iNumBalls + "_" + iRings);
			m_Menu.LoadLevel("Level_" + iNumBalls + "_" + iRings);
		}
		// Icon drawn over the GO button after the button itself.
		GUI.DrawTexture(new Rect(912, 640 + 34.4f, 50.4f, 50.4f),m_Menu.m_TextureGo);
		
		if(GUI.Button(new Rect(1024 * 0.5f - 119.2f * 0.5f, 640, 119.2f, 119.2f), "RIGHT", m_Menu.m_GuiSkin.GetStyle("RoundButton")))
		{
			m_Menu.m_Sound.PlaySound(m_Menu.m_AudioClick, 0.3f, false);	
				
			// Switches to the help state; the strips' current positions are not saved here beyond
			// what earlier changes already wrote.
			m_Menu.ChangeState(new MenuStateHelpRelax());
		}	
		GUI.DrawTexture(new Rect(484, 640 + 34.4f, 50.4f, 50.4f),m_Menu.m_TextureQuestion);
		
		if(GUI.Button(new Rect(28, 640, 119.2f, 119.2f), "BACK", m_Menu.m_GuiSkin.GetStyle("RoundButton")))
		{
			m_Menu.m_Sound.PlaySound(m_Menu.m_AudioClick, 0.3f, false);	
				
			m_Menu.ChangeState(new MenuStateMain());
		}
		GUI.DrawTexture(new Rect(28 + 32, 640 + 34.4f, 50.4f, 50.4f),m_Menu.m_TextureBack);
	}
}
