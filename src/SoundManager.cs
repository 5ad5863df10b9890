/*
 * Plays background music and short sound effects through a fixed set of Unity AudioSources that
 * survives scene loads. The first m_iMusicSources entries of m_AudioSources are music slots that
 * take turns, so one track can cross-fade into the next. The remaining entries are reused
 * round-robin for effects. m_AudioSourcesToEnd is a pool from which the first idle source is taken
 * for sounds that must not be cut off. Each source keeps its clamped base volume in maxDistance,
 * and its actual volume is that base times the music or sound level. Update drives the music
 * cross-fade and clears finished clips, while coroutines run the fade-outs.
 */
using UnityEngine;
using System.Collections;
 
public class SoundManager : MonoBehaviour 
{

	/// <summary>
	/// Count of leading m_AudioSources entries reserved for music; m_AudioSources needs more
	/// entries than this for effects to have a slot at all.
	/// </summary>
	private int m_iMusicSources = 2;
	
	/// <summary>
	/// Music slot holding the current or incoming track; each new track advances it modulo
	/// m_iMusicSources.
	/// </summary>
	private int m_iMusicIndex;
	/// <summary>
	/// Next effect slot to overwrite, cycling from m_iMusicSources up to the last entry and back.
	/// </summary>
	private int m_iSoundIndex;

	/// <summary>
	/// Caps on the volume passed to the play methods; changing them only affects later plays, since
	/// nothing reapplies them to sources already set.
	/// </summary>
	private float m_fMaxSoundVolume = 1.0f;
	private float m_fMaxMusicVolume = 1.0f;
	
	/// <summary>
	/// Player-set levels in 0..1 that multiply each source's stored base volume.
	/// </summary>
	private float m_fCurrSoundVolume = 1.0f;
	private float m_fCurrMusicVolume = 1.0f;

	/// <summary>
	/// Cross-fade state written by FadeMusic and advanced by UpdateMusicFade: target level of the
	/// incoming track, starting level of the outgoing one, fade length in seconds and time elapsed
	/// so far.
	/// </summary>
	private float m_fNewMusicVolume;
	private float m_fOldMusicVolume;
	private float m_fFadeTime;
	private float m_fCurrFadeTime;
	
	private bool m_bPaused;
	/// <summary>
	/// While false, play and fade requests are refused and Update does nothing.
	/// </summary>
	private bool m_bActive;
	/// <summary>
	/// While true, every play and fade request returns without touching any source; sounds already
	/// playing go on.
	/// </summary>
	private bool m_bLockPlay;
	/// <summary>
	/// True from FadeMusic until the cross-fade completes or SetMusicVolume, StopMusic or StopAll
	/// clears it.
	/// </summary>
	private bool m_bFading;
	
	/// <summary>
	/// Per-source record of which entries OnPauseGame paused, so OnResumeGame restarts only those.
	/// </summary>
	private bool[] m_AudioPaused;
	private bool[] m_AudioToEndPaused;
	
	public AudioSource[] m_AudioSources;
	public AudioSource[] m_AudioSourcesToEnd;
    /// <summary>
    /// Drops every clip and forgets all pause records, so a later OnResumeGame restarts nothing;
    /// m_bPaused keeps its value.
    /// </summary>
    public void Release()
    {
        for (int i = 0; i < m_AudioSources.Length; ++i)
        {
            m_AudioSources[i].clip = null;
        }

        for (int i = 0; i < m_AudioSourcesToEnd.Length; ++i)
        {
            m_AudioSourcesToEnd[i].clip = null;
        }
        System.Array.Clear(m_AudioPaused, 0, m_AudioPaused.Length);
        System.Array.Clear(m_AudioToEndPaused, 0, m_AudioToEndPaused.Length);
	}
	void Awake()
	{
		// Keeps the manager and its sources alive across scene loads.
		DontDestroyOnLoad(gameObject);

		// Effects start at the first slot after the music slots.
		m_iSoundIndex = m_iMusicSources;

		// Init arrays
		m_AudioPaused = new bool[m_AudioSources.Length];
		m_AudioToEndPaused = new bool[m_AudioSourcesToEnd.Length];

		for(int i=0; i < m_AudioSources.Length ; i++)
		{
			// Music slots get the music cap and level, the rest the sound cap and level; with all
			// four at their default of 1, every source starts at volume 1.
			float fMaxVolume = (i < m_iMusicSources) ? m_fMaxMusicVolume : m_fMaxSoundVolume;
			float fCurrVolume = (i < m_iMusicSources) ? m_fCurrMusicVolume : m_fCurrSoundVolume;

			// maxDistance doubles as the stored base volume that the volume setters read back
			// later.
			m_AudioSources[i].maxDistance = fMaxVolume;
			m_AudioSources[i].minDistance = 0.0f;
			m_AudioSources[i].volume = fMaxVolume*fCurrVolume;
			
			m_AudioPaused[i] = false;
		}

		for(int i=0; i < m_AudioSourcesToEnd.Length ; i++)
		{
			m_AudioSourcesToEnd[i].maxDistance = m_fMaxSoundVolume;
			m_AudioSourcesToEnd[i].minDistance = 0.0f;
			m_AudioSourcesToEnd[i].volume = m_fMaxSoundVolume * m_fCurrSoundVolume;
			
			m_AudioToEndPaused[i] = false;
		}
			
		// m_bActive starts false, so this first runs StopAll(), stopping every source and clearing
		// its clip before the manager turns active.
		Activate(true);
	}
	
	void Start () {}
	
	/// <summary>
	/// Only sources playing at this moment are recorded and paused, so idle ones stay silent on
	/// resume; a second call while paused is ignored.
	/// </summary>
	public void OnPauseGame()
	{
		if(IsPaused() == false)
		{
			m_bPaused = true;
			
			for (int i = 0; i < m_AudioSources.Length; ++i) 
			{
				if (m_AudioSources[i].isPlaying)
				{
					m_AudioPaused[i] = true;
					m_AudioSources[i].Pause();
				}
			}

			for (int i = 0; i < m_AudioSourcesToEnd.Length; ++i)
			{
				if(m_AudioSourcesToEnd[i].isPlaying)
				{
					m_AudioToEndPaused[i] = true;
					m_AudioSourcesToEnd[i].Pause();
				}
			}
		}
	}
	
	/// <summary>
	/// Restarts only the sources recorded by OnPauseGame and clears each record as it goes; does
	/// nothing when not paused.
	/// </summary>
	public void OnResumeGame()
	{
		if(IsPaused() == true)
		{
			m_bPaused = false;
			
			for (int i = 0; i < m_AudioPaused.Length; ++i) 
			{
				if (m_AudioPaused[i])
				{
					m_AudioPaused[i] = false;
					m_AudioSources[i].Play();
				}
			}

			for (int i = 0; i < m_AudioSourcesToEnd.Length; ++i)
			{
				if(m_AudioToEndPaused[i])
				{
					m_AudioToEndPaused[i] = false;
					m_AudioSourcesToEnd[i].Play();
				}
			}
		}
	}
	
	public bool IsPaused()
	{
		return m_bPaused;
	}
	
	/// <summary>
	/// Deactivating starts a one-second fade of every source, after which play requests are refused
	/// until reactivation.
	/// </summary>
	public void Activate(bool _bActivate)
	{
		// Reactivating stops at once what a deactivation is still fading, so that fade cannot
		// stop what plays next.
		if(_bActivate && !m_bActive)
			StopAll();

		m_bActive = _bActivate;
		
		if(_bActivate == false)
		{
			StopAll(1.0f);
		}
	}
	
	public void LockPlay(bool _bLock)
	{
		m_bLockPlay = _bLock;
	}

	public float GetSoundVolume()
	{
		return m_fCurrSoundVolume;
	}
	
	public float GetMusicVolume()
	{
		return m_fCurrMusicVolume;
	}

	public void SetMaxMusicVolume(float volume)
	{
		m_fMaxMusicVolume = volume;
	}
	
	public void SetMaxSoundsVolume(float volume)
	{
		m_fMaxSoundVolume = volume;
	}

	public float GetMaxSoundVolume()
	{
		return m_fMaxSoundVolume;
	}
	
	public float GetMaxMusicVolume()
	{
		return m_fMaxMusicVolume;
	}
	
    /// <summary>
    /// (m_iMusicIndex + m_iMusicSources - 1) % m_iMusicSources is the slot before the current one;
    /// with two slots and index 0 it gives 1.
    /// </summary>
    public void SetMusicVolume(float volume)
	{
		// Stop fading; the outgoing track stops with it.
		if (m_bFading)
			m_AudioSources[(m_iMusicIndex + m_iMusicSources - 1) % m_iMusicSources].Stop();
        m_bFading = false;

        volume = Mathf.Clamp01(volume);
		m_fCurrMusicVolume = volume;
		
		// Both music slots take the new level at once, so an interrupted incoming track jumps
		// straight to its full level.
		for (int i = 0; i < m_iMusicSources; ++i)
		{
			m_AudioSources[i].volume = m_AudioSources[i].maxDistance * m_fCurrMusicVolume;
		}
	}
	
	/// <summary>
	/// Only round-robin effect slots are rescaled; sources in m_AudioSourcesToEnd keep their level
	/// until PlaySoundToEnd reuses them. A level equal within float tolerance skips the work.
	/// </summary>
	public void SetSoundsVolume(float volume)
	{
		volume = Mathf.Clamp01(volume);
		
		if(Mathf.Approximately(volume, m_fCurrSoundVolume) == false)
		{
			m_fCurrSoundVolume = volume;
		
			for (int i = m_iMusicSources; i < m_AudioSources.Length; ++i) 
			{
				m_AudioSources[i].volume = m_AudioSources[i].maxDistance * m_fCurrSoundVolume;
			}
        }
	}
	
	/// <summary>
	/// Stops the music slots at once and drops their clips and pause records.
	/// </summary>
	public void StopMusic()
	{
		m_bFading = false;

        for (int i = 0; i < m_iMusicSources; ++i) 
		{
			m_AudioPaused[i] = false;
			m_AudioSources[i].Stop();
			m_AudioSources[i].clip = null;
		}
	}
	
	/// <summary>
	/// Clearing the flag halts the cross-fade in Update before FadeOutMusic takes over the music
	/// slots.
	/// </summary>
	public void StopMusic(float fFadeOutTime)
	{
		m_bFading = false;
		
		StartCoroutine(FadeOutMusic(fFadeOutTime));
	}
	
	/// <summary>
	/// Stops every effect source in both groups immediately; music slots are left alone.
	/// </summary>
	public void StopSounds()
    {
		for (int i = m_iMusicSources; i < m_AudioSources.Length; ++i)
		{
			m_AudioPaused[i] = false;
			m_AudioSources[i].Stop();
			m_AudioSources[i].clip = null;
		}
		
		for (int i = 0; i < m_AudioSourcesToEnd.Length; ++i)
		{
			m_AudioSourcesToEnd[i].Stop();
			m_AudioSourcesToEnd[i].clip = null;
		}
	}

	/// <summary>
	/// Pause records are cleared so a resume during or after the fade does not restart the fading
	/// sources.
	/// </summary>
	public void StopAll(float _fFadeOut)
	{
		m_bFading = false;
		
		StartCoroutine(FadeAllSounds(_fFadeOut));
		
		for (int i = 0; i < m_AudioPaused.Length; ++i) 
			m_AudioPaused[i] = false;
		
		for (int i = 0; i < m_AudioToEndPaused.Length; ++i) 
			m_AudioToEndPaused[i] = false;
		
	}

	/// <summary>
	/// StopAllCoroutines also cancels running fade-outs, which would otherwise keep scaling and
	/// stopping sources after this.
	/// </summary>
	public void StopAll()
	{
		m_bFading = false;

        StopAllCoroutines();
        
        for (int i = 0; i < m_AudioSources.Length; ++i)
        {
            m_AudioPaused[i] = false;
            m_AudioSources[i].Stop();
            m_AudioSources[i].clip = null;
        }

        for (int i = 0; i < m_AudioSourcesToEnd.Length; ++i)
        {
            m_AudioToEndPaused[i] = false;
            m_AudioSourcesToEnd[i].Stop();
            m_AudioSourcesToEnd[i].clip = null;
        }
	}

	/// <summary>
	/// Each frame multiplies the current volume by 1 - t/T, so the decay compounds. With T = 1 s
	/// and 0.1 s frames, the factors are 0.9 then 0.8, leaving 0.72 of the start after two frames.
	/// Once t reaches T the factor is zero or below, so every source is stopped, loses its clip,
	/// and the loop ends. A fade time of zero or less never enters the loop, leaving all sources
	/// untouched.
	/// </summary>
	IEnumerator FadeAllSounds(float _fFadeOutTime)
	{
		float fTime = 0.0f;

		while(_fFadeOutTime - fTime > 0.0f)
		{
			fTime += Time.deltaTime;
            
			float factor = 1.0f - (fTime / _fFadeOutTime);

			for (int i = 0; i < m_AudioSources.Length ; i++)
			{
                m_AudioSources[i].volume *= factor;
                // On the last frame the factor can be negative; this keeps the volume at zero or
                // above.
                m_AudioSources[i].volume = Mathf.Max(m_AudioSources[i].volume, 0.0f);

                if (factor <= 0.0f)
                {
                    m_AudioSources[i].Stop();
                    m_AudioSources[i].clip = null;
                }
			}
			
			for (int i = 0; i < m_AudioSourcesToEnd.Length ; i++)
			{
                m_AudioSourcesToEnd[i].volume *= factor;
                m_AudioSourcesToEnd[i].volume = Mathf.Max(m_AudioSourcesToEnd[i].volume, 0.0f);

                if (factor <= 0.0f)
                {
                    m_AudioSourcesToEnd[i].Stop();
                    m_AudioSourcesToEnd[i].clip = null;
                }
			}			

			yield return 0;
		}
	}

	/// <summary>
	/// Same compounding fade as FadeAllSounds, limited to the music slots.
	/// </summary>
	IEnumerator FadeOutMusic(float _fFadeOutTime)
	{
		float fTime = 0.0f;
		
		while(_fFadeOutTime - fTime > 0.0f)
		{
			fTime += Time.deltaTime;
			
			float factor = 1.0f - (fTime / _fFadeOutTime);

			for (int i = 0; i < m_iMusicSources ; i++)
			{
                m_AudioSources[i].volume *= factor;
                m_AudioSources[i].volume = Mathf.Max(m_AudioSources[i].volume, 0.0f);
                if (factor <= 0.0f)
                {
                    m_AudioSources[i].Stop();
                    m_AudioSources[i].clip = null;
                }
			}		

			yield return 0;
		}
	}

	/// <summary>
	/// True if any music slot is playing; a paused source counts as not playing.
	/// </summary>
	public bool IsPlayingMusic()
	{
        for (int i = 0; i < m_iMusicSources; ++i)
        {
            if (m_AudioSources[i].isPlaying)
                return true;
        }

        return false;
	}
	

    /// <summary>
    /// Returns false as soon as a music slot holding a clip is playing, and true otherwise,
    /// including when no music slot has a clip.
    /// </summary>
    public bool IsMusicFinished()
    {
        bool bReturn = false;
        for (int i = 0; i < m_iMusicSources && !bReturn; ++i)
        {
            if(m_AudioSources[i].clip != null)
                bReturn = m_AudioSources[i].isPlaying;
        }

        return !bReturn;
    }
	
	public AudioSource PlayMusic(AudioClip clip, bool _bLoop)
	{
		return PlayMusic(clip, 1.0f , _bLoop);
	}
	
	/// <summary>
	/// clip must not be null, since its name is read before any other check. Returns null while
	/// inactive or locked, otherwise the source now playing.
	/// </summary>
	public AudioSource PlayMusic(AudioClip clip, float _fVolume, bool _bLoop)
    {
        Debug.Log("====> Playing music " + clip.name);
        if (!m_bActive || m_bLockPlay)
			return null;

		// A fade-out still running would scale down and stop the new track.
		StopAllCoroutines();
		
		// With two slots the index alternates 0, 1, 0; the other slot is not stopped here.
		m_iMusicIndex = (m_iMusicIndex + 1) % m_iMusicSources;
		
		m_AudioSources[m_iMusicIndex].clip = clip;
		m_AudioSources[m_iMusicIndex].loop = _bLoop;

        // For example, _fVolume 1.2 with a cap of 1 and music level 0.5 stores 1 as the base and
        // plays at 0.5.
        float fFinalVolume = Mathf.Clamp(_fVolume, 0.0f, m_fMaxMusicVolume);

        m_AudioSources[m_iMusicIndex].maxDistance = fFinalVolume;
        m_AudioSources[m_iMusicIndex].volume = fFinalVolume * m_fCurrMusicVolume;

        m_AudioSources[m_iMusicIndex].Play();

        Debug.Log("4. ===================> Trying to play music!!");

        return m_AudioSources[m_iMusicIndex];
	}
	
	/// <summary>
	/// The shorter overloads default to volume 1 and looping.
	/// </summary>
	public void FadeMusic(AudioClip clip, float fade)
	{
		FadeMusic(clip, fade, 1.0f);
	}
	
	public void FadeMusic(AudioClip clip, float fade, float _fVolume)
	{
		FadeMusic(clip, fade, _fVolume, true);
	}
	
	/// <summary>
	/// Cross-fades from the current music slot to the next over at least 0.1 s. A request made
	/// during a running cross-fade, while inactive or while locked is dropped. The new track starts
	/// silent and UpdateMusicFade raises it.
	/// </summary>
	public void FadeMusic(AudioClip clip, float fade, float _fVolume, bool loop)
    {
        if (!m_bActive || m_bFading || m_bLockPlay)
        {
			return;
        }

		// A fade-out still running would scale down and stop the new track.
		StopAllCoroutines();

		// The outgoing level is read before the index moves, because UpdateMusicFade later fades
		// the old slot down from this value.
		m_fOldMusicVolume = m_AudioSources[m_iMusicIndex].volume;

        m_iMusicIndex = (m_iMusicIndex + 1) % m_iMusicSources;
		
		m_bFading = true;
		// The 0.1 s floor keeps the elapsed/length ratio in UpdateMusicFade from dividing by zero.
		m_fFadeTime = Mathf.Max(fade, 0.1f);
		m_fCurrFadeTime = 0.0f;

        Debug.Log("12312 =====================> Playing music " + clip.name);

        m_AudioSources[m_iMusicIndex].clip = clip;
        // The clamped base is stored on the new slot and its product with the music level becomes
        // the fade target.
        m_AudioSources[m_iMusicIndex].maxDistance = Mathf.Clamp(_fVolume, 0.0f, m_fMaxMusicVolume);
        m_fNewMusicVolume = m_AudioSources[m_iMusicIndex].maxDistance * m_fCurrMusicVolume;
		m_AudioSources[m_iMusicIndex].volume = 0.0f;
        m_AudioSources[m_iMusicIndex].loop = loop;

        m_AudioSources[m_iMusicIndex].Play();
	}

	public void PlaySoundToEnd(AudioClip clip)
    {
		PlaySoundToEnd(clip, 1.0f, false);
	}
	
	/// <summary>
	/// Uses the first idle source in m_AudioSourcesToEnd, so these sounds are never cut off by
	/// later ones; with every source busy it logs an error and returns null.
	/// </summary>
	public AudioSource PlaySoundToEnd(AudioClip clip, float _fVolume, bool _bLoop)
    {
        if (!m_bActive || m_bLockPlay)
			return null;

		bool bThereWasSpace = false;

		for (int i = 0; i < m_AudioSourcesToEnd.Length ; ++i)
		{

			if(!m_AudioSourcesToEnd[i].isPlaying)
            {
				m_AudioSourcesToEnd[i].clip = clip;
				m_AudioSourcesToEnd[i].loop = _bLoop;

                float fFinalVolume = Mathf.Clamp(_fVolume, 0.0f, m_fMaxSoundVolume);

                m_AudioSourcesToEnd[i].maxDistance = fFinalVolume;
                m_AudioSourcesToEnd[i].volume = fFinalVolume * m_fCurrSoundVolume;
                
				m_AudioSourcesToEnd[i].Play();
				bThereWasSpace = true;

				return m_AudioSourcesToEnd[i];
			}
		}

		if(bThereWasSpace == false)
        {
            Debug.LogError("[SoundManager:PlaySoundToEnd] ERROR: Could not play a sound because the tracks are full!");
        }

        return null;
	}


	/// <summary>
	/// Like PlaySound but also sets pitch, which stays on that slot until PlaySound resets it.
	/// </summary>
	public void PlaySoundWithPitch(AudioClip clip, float _fVolume, bool _bLoop, float _fPitch)
    {
        if (!m_bActive || m_bLockPlay)
			return;

		m_AudioSources[m_iSoundIndex].clip = clip;
		m_AudioSources[m_iSoundIndex].pitch = _fPitch;
		m_AudioSources[m_iSoundIndex].loop = _bLoop;

        float fFinalVolume = Mathf.Clamp(_fVolume, 0.0f, m_fMaxSoundVolume);

        m_AudioSources[m_iSoundIndex].maxDistance = fFinalVolume;
        m_AudioSources[m_iSoundIndex].volume = fFinalVolume * m_fCurrSoundVolume;
        m_AudioSources[m_iSoundIndex].Play();
		
		m_iSoundIndex++;
		if(m_iSoundIndex >= m_AudioSources.Length)
			m_iSoundIndex = m_iMusicSources;
	}
	
	public void PlaySound(AudioClip clip)
    {
		PlaySound(clip, 1.0f, false);
	}
	
	/// <summary>
	/// Overwrites the next effect slot even if it is still playing. With five sources and two music
	/// slots the index cycles 2, 3, 4, 2.
	/// </summary>
	public void PlaySound(AudioClip clip, float _fVolume, bool _bLoop = false)
    {
        if (!m_bActive || m_bLockPlay)
			return;

		
		m_AudioSources[m_iSoundIndex].clip = clip;
		m_AudioSources[m_iSoundIndex].loop = _bLoop;
		// Resets any pitch left on this slot by PlaySoundWithPitch.
		m_AudioSources[m_iSoundIndex].pitch = 1.0f;

        float fFinalVolume = Mathf.Clamp(_fVolume, 0.0f, m_fMaxSoundVolume);

        m_AudioSources[m_iSoundIndex].maxDistance = fFinalVolume;
        m_AudioSources[m_iSoundIndex].volume = fFinalVolume * m_fCurrSoundVolume; 

		m_AudioSources[m_iSoundIndex].Play();
		m_iSoundIndex++;
		if(m_iSoundIndex >= m_AudioSources.Length)
			m_iSoundIndex = m_iMusicSources;
	}
	
	void Update ()
	{
        // While paused, paused sources report not playing, so the clip clearing below would drop
        // the clips that OnResumeGame needs. The cross-fade also freezes while paused or inactive.
        if (!m_bActive || m_bPaused)
			return;

		float dt = Time.deltaTime;
		
		UpdateMusicFade(dt);

		// Idle sources lose their clip each frame, so a clip stays assigned only while its sound
		// plays.
		for(int i=0 ; i < m_AudioSources.Length ; ++ i)
        {

			if(m_AudioSources[i].isPlaying == false)
            {
				m_AudioSources[i].clip = null;
            }
        }
		
		for(int i=0 ; i < m_AudioSourcesToEnd.Length ; ++ i)
		{
			if(m_AudioSourcesToEnd[i].isPlaying == false)
			{
				m_AudioSourcesToEnd[i].Stop();
				m_AudioSourcesToEnd[i].clip = null;
            }
		}
	}
	
	
	/// <summary>
	/// For example, with a 2 s fade, outgoing level 0.8 and target 0.6, the ratio after 0.5 s is
	/// 0.25, giving 0.6 for the old track and 0.15 for the new. At ratio 1 the old slot is stopped
	/// and the fade ends.
	/// </summary>
	void UpdateMusicFade(float dt)
	{
		if (m_bFading)
		{
            m_fCurrFadeTime += dt;
            float fFadeScale = m_fCurrFadeTime / m_fFadeTime;
            float fNewVolumeScale = m_fCurrFadeTime / m_fFadeTime;


            // Slot before the current one, wrapping from 0 to the last music slot.
            int pos = (m_iMusicIndex - 1 < 0) ? m_iMusicSources - 1 : m_iMusicIndex - 1;
            if (m_AudioSources[pos].isPlaying)
            {
                m_AudioSources[pos].volume = m_fOldMusicVolume * (1.0f - fFadeScale);
            }

            if (fFadeScale >= 1.0f && fNewVolumeScale >= 1.0f)
            {

                m_bFading = false;
                m_AudioSources[pos].Stop();
                m_AudioSources[pos].clip = null;

            }


            if (m_AudioSources[m_iMusicIndex].isPlaying)
            {
                // Min holds the new track at its target when the last frame overshoots the fade
                // length.
                m_AudioSources[m_iMusicIndex].volume = Mathf.Min(m_fNewMusicVolume * fNewVolumeScale, m_fNewMusicVolume);
            }
		}
	}
}
