/*
 * Loads a PNG from a local file URL with Unity's WWW once and draws it over the whole screen.
 * Update starts the request on the first frame and polls it until done. It then copies the image
 * into a texture that OnGUI draws from then on.
 */
using UnityEngine;

public class TestGUITextArea : MonoBehaviour
{
    private bool m_bLoaded = false;
    /// <summary>
    /// Keeps Update from creating a new request each frame while one is in flight.
    /// </summary>
    private bool m_bLoading = false;
    private WWW m_WWWLoader;
    private Texture2D mTextureTest;

	// Update is called once per frame
	void Update ()
	{
        if (m_bLoaded == false)
        {
            if (m_bLoading == false)
            {
                string szURL =
                    "file://E:/Projects/ChallenBalls_v2/Game/Assets/Resources/Pergaminos/CT_C01_P02.png";
                m_WWWLoader = new WWW(szURL);
                m_bLoading = true;
            }

            if (m_WWWLoader.isDone)
            {
                m_bLoaded = true;
                m_bLoading = false;
                Debug.Log("Vamooooooooooooooooooooooooooos!!!");

                mTextureTest = new Texture2D(128, 128, TextureFormat.ARGB32, false);
                Debug.Log("Preparing to load PNG into Texture");
                m_WWWLoader.LoadImageIntoTexture(mTextureTest);
            }
        }
	}

    private string mName = "What the fuck";
    private string m_szPuta = "bgsjhdskl";
    
    void OnGUI()
    {
        if (m_bLoaded == true)
        {
            GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), mTextureTest);
        }
    }
}
