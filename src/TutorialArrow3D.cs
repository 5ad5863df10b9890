/*
 * Moves the child plane TutorialArrowPlane as a tutorial arrow, turned about z by an angle in
 * degrees. One Setup puts it where a ray from a screen point hits a collider; the other attaches
 * it to a target, which Update then follows with the given offset and half a unit lower in z.
 */
using UnityEngine;

public class TutorialArrow3D : MonoBehaviour
{
    Transform               m_Arrow;
    Transform               m_Target;
    Vector2                 m_TargetOffset;

    void Awake()
    {
        m_Arrow = transform.Find("TutorialArrowPlane");
    }

    public void Hide(bool bHide)
    {
        // Hide and both Setups look the child up again so they also work before Awake has run.
        if (m_Arrow == null)
        {
            m_Arrow = transform.Find("TutorialArrowPlane");
        }

        m_Arrow.renderer.enabled = !bHide;
    }

    public void Setup(Vector2 vPos, float fAngle)
    {
        if (m_Arrow == null)
        {
            m_Arrow = transform.Find("TutorialArrowPlane");
        }

        Camera aCam = Camera.main;
        Ray aRay = aCam.ScreenPointToRay(vPos);

        RaycastHit aRaycastHit = new RaycastHit();

        // If the ray hits nothing, the arrow keeps its old place and rotation.
        if (Physics.Raycast(aRay, out aRaycastHit))
        {
            Vector3 aHitPoint = aRaycastHit.point;
            m_Arrow.rotation = Quaternion.Euler(new Vector3(0, 0, fAngle));
            m_Arrow.position = aHitPoint;
        }
    }

    void Update()
    {
        if (m_Target != null)
        {
            m_Arrow.position = m_Target.position - new Vector3(0, 0, 0.5f) + new Vector3(m_TargetOffset.x, m_TargetOffset.y, 0);
        }
    }

    public void Setup(float fAngle, Transform trAttachTarget, Vector2 vTargetOffset)
    {
        if (m_Arrow == null)
        {
            m_Arrow = transform.Find("TutorialArrowPlane");
        }

        m_Target        = trAttachTarget;
        m_TargetOffset  = vTargetOffset;

        m_Arrow.rotation = Quaternion.Euler(new Vector3(0, 0, fAngle));
        m_Arrow.position = m_Target.position - new Vector3(0, 0, 0.5f) + new Vector3(m_TargetOffset.x, m_TargetOffset.y, 0);
    }
}
