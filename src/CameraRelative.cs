/// <summary>
/// Makes one world unit span one screen pixel vertically.
/// </summary>
public class CameraRelative  :UnityEngine.MonoBehaviour 
{
	void Awake () 
	{
		float cameraHeight = UnityEngine.Screen.height * 0.5f;
		camera.orthographicSize = cameraHeight;
	}
}
