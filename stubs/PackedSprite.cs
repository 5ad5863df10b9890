// Stand-in for the sprite plugin class the level tiles use: it holds a colour and a hidden flag, and
// places its object at a screen pixel through its render camera.
using UnityEngine;

public class PackedSprite : MonoBehaviour
{
    public Camera renderCamera;
    public Color color = Color.white;
    bool m_bHidden;

    public void SetColor(Color c)
    {
        color = c;
    }

    public void Hide(bool hide)
    {
        m_bHidden = hide;
        if (renderer != null)
            renderer.enabled = !hide;
    }

    public bool IsHidden()
    {
        return m_bHidden;
    }

    public void Delete()
    {
        if (gameObject)
            Destroy(gameObject);
    }

    /// <summary>x and y are pixels from the top-left of the screen; distance is in front of the camera.</summary>
    public void PositionOnScreen(int x, int y, float distance)
    {
        transform.position = renderCamera.ScreenToWorldPoint(new Vector3(x, Screen.height - y, distance));
    }
}
