/*
 * Drives a full-screen fade overlay whose drawing other components trigger by calling OnGUIManual
 * from their own OnGUI. FadeIn raises the alpha from 0 to 1 and FadeOut lowers it from 1 to 0.
 * Each runs as a coroutine that then reports the direction to an optional callback. A new fade is
 * ignored while one is running. While the loading flag is set, the overlay also shows a logo and a
 * slogan chosen by the localization manager's language index; the flag is cleared when a fade-out
 * finishes.
 */
using UnityEngine;
using System.Collections;

public class FadeManager : MonoBehaviour
{
    public delegate void OnFinishFade(bool bFadeIn);
    
    private bool m_bFadingOut   = false;
    private bool m_bFading      = false;
    private bool m_bLoading     = false;
    public  float m_fAlpha      = 0;
    public  Texture m_FadeTexture;
    public  GUISkin m_GuiSkin;

    private LocalizationManager         mLoc;
    public Texture      m_TextureLogo;
    public Texture[]    m_TextureSlogan;
    private Rect[]      m_TextureRects = new Rect[2];
    
    private bool mbVideoPlaying = false;
    
    
    // Awake is called when the script instance is being loaded.
    void Awake()
    {
        useGUILayout = false;
        DontDestroyOnLoad(gameObject);
    }

    void Start()
    {
        mLoc = (LocalizationManager) FindObjectOfType(typeof(LocalizationManager));
        
        // Positions are in the 1024-wide layout, centred on x 512. The logo is 372.8 wide, so x is
        // 512 - 186.4 = 325.6; the slogan is 202 wide, so x is 411.
        float x, y, width, height;
        width   = 335.52002f + 37.28f;
        height  = 134.8f;
        x = 512.0f - (width) * 0.5f;
        y = 608f;
        m_TextureRects[0] = new Rect(x, y, width, height);
        width   = 202f;
        height  = 16f;
        x = 512.0f - (width) * 0.5f;
        y = 696f;
        m_TextureRects[1] = new Rect(x, y, width, height);
    }

    public bool IsFading()      { return m_bFading; }
    public bool IsFadingOut()   { return m_bFading && m_bFadingOut; }
    public bool IsFadingIn()    { return m_bFading && !m_bFadingOut; }

    public void FadeIn(float duration, OnFinishFade callback)
    {
        if ( ! IsFading() )
        {
            StartCoroutine(StartFading(0.0f, 1.0f, duration, callback));
        }
    }

    public void FadeOut(float duration, OnFinishFade callback = null)
    {
        if ( ! IsFading() )
        {
            StartCoroutine(StartFading(1.0f, 0.0f, duration, callback));
        }
    }

    IEnumerator StartFading(float from, float to, float duration, OnFinishFade callback)
    {
        m_bFading = true;
        // A fade-out means the alpha goes down; the callback later receives true only for a rising
        // fade, that is a fade in.
        m_bFadingOut = from > to;
        yield return StartCoroutine(FadeAlpha(from, to, duration));
        m_bFading = false;        

        if (mbVideoPlaying)
        {
            yield return 0;
        }

        if (callback != null)
        {
            callback(from < to);
        }
        

        if (m_bFadingOut)            
            SetLoading(false);

        m_bFadingOut = false;
    }

    public void StopFade()
    {
        if ( IsFading() )
        {
            // Stops every coroutine this component started and leaves the alpha at the value it
            // had reached; no callback runs.
            StopAllCoroutines();
            m_bFading = false;
        }
    }

    IEnumerator FadeAlpha(float from, float to, float duration)
    {
        float startTime = Time.time;

        while (Time.time - startTime < duration)
        {
            // With a duration of 0.2, a 0-to-1 fade has alpha 0.5 after 0.1 s. A duration of 0 or
            // less skips the loop and sets the final value at once.
            m_fAlpha = Mathf.Lerp(from, to, (Time.time - startTime)/duration);
            yield return 0;
        }

        m_fAlpha = to;
    }   

	public void SetLoading(bool loading)
    {
        m_bLoading = loading;
    }

    public void OnGUIManual()
    {
	    // Nothing is drawn below 0.05. The 1032×776 rect covers the 1024×768 layout that GameMenu
	    // sets before calling this.
	    if ( m_fAlpha > 0.05 )
	    {
            Color OldColor = GUI.color;

            Color newColor  = GUI.color;
            newColor.a      = m_fAlpha;
            GUI.color       = newColor;

            GUI.DrawTexture(new Rect(0, 0, 1032, 776), m_FadeTexture);
            if (m_bLoading)
            {
                GUI.DrawTexture(m_TextureRects[0], m_TextureLogo);
                GUI.DrawTexture(m_TextureRects[1], m_TextureSlogan[mLoc.GetLanguageIndex()]);
            }

            GUI.color = OldColor;
            
        }
    }    
}
