/*
 * Plays a random ball sound through the GameplayManager whenever a collider enters this trigger.
 */
using UnityEngine;

public class TriggerSound : MonoBehaviour
{

    private GameplayManager m_GameplayManager;

    public AudioClip[] mBallSound;

	// Use this for initialization
	void Start ()
    {
        m_GameplayManager = FindObjectOfType(typeof(GameplayManager)) as GameplayManager;

	}
	
    void OnTriggerEnter(Collider col)
    {
        // Integer Random.Range excludes 2, so only the first two clips are used.
        m_GameplayManager.PlaySound(mBallSound[Random.Range(0,2)], Random.Range(0.7f, 1.3f));
    }


}
