/*
 * Moves a ball into the shared location named by m_eLocation for every circle the GameplayManager
 * returns. Start caches those circles, so ProcessSharedBall needs Start to have run.
 */
using UnityEngine;

public class TriggerShared : MonoBehaviour {

    public Ball.ESharedLocation m_eLocation;
    private Circle[] m_Circles;

	// Use this for initialization
	void Start () {

        GameplayManager oGameplay = FindObjectOfType(typeof(GameplayManager)) as GameplayManager;

        m_Circles = oGameplay.GetCircles();

	}

    public void ProcessSharedBall(Ball ball)
    {
        for (int i = 0; i < m_Circles.Length; ++i)
        {
            m_Circles[i].RemoveSharedBall(m_eLocation);
        }


        // The ball's own circle is the Circle on its parent; only the other circles drop the ball.
        Circle oCircle = (ball.transform.parent).GetComponent<Circle>();

        for (int cIter = 0; cIter < m_Circles.Length; ++cIter)
            if (oCircle != m_Circles[cIter])
            {
                m_Circles[cIter].RemoveBall(ball);
            }
            

        ball.SetShared(m_eLocation);

        for (int i = 0; i < m_Circles.Length; ++i)
        {
            m_Circles[i].AddSharedBall(ball);
        }
       
    }
}
