/*
 * Moves a child around a circle. Each frame the object rotates about its local forward axis at
 * circleSpeed, taken as radians per second and converted to degrees. The child is held at
 * (circleRadius,0,0) and tumbles about an axis that drifts randomly. The damage field is read by
 * the child's trigger script.
 */
using UnityEngine;

public class Orbital : MonoBehaviour
{
    public int damage = 1;

    public float rotationSpeed = 10.0f;
    public float circleRadius;
    public float circleSpeed;

    private Transform child;
    private Vector3 circleAxis = Vector3.forward;
    private Vector3 rotationAxis = Vector3.forward;
    /// <summary>
    /// Each Euler component of the per-frame axis nudge is drawn from -12 to 12 degrees.
    /// </summary>
    private static float randomRange = 12.0f;

    private void Start()
    {
        child = transform.GetChild(0);
    }
    
    /// <summary>
    /// Draws the orbit circle in the local XY plane as 40 line segments, then closes it back to the
    /// start point.
    /// </summary>
    private void OnDrawGizmos()
    {
        Vector3 start = new Vector3(circleRadius, 0, 0);
        Gizmos.matrix = transform.localToWorldMatrix;
        Gizmos.color = Color.red;

        Vector3 end;
        float p;
        for(p=0; p<Mathf.PI*2; p+=Mathf.PI/20.0f)
        {
            float cosp = Mathf.Cos(p);
            float sinp = Mathf.Sin(p);
            end = new Vector3(circleRadius * cosp, circleRadius * sinp, 0);
            
            Gizmos.DrawLine(start, end);
            start = end;
        }
        Gizmos.DrawLine(start, new Vector3(circleRadius,0,0));
    }
    
    private void Update()
    {
        Quaternion randomRotation =
            Quaternion.Euler(Random.Range(-randomRange, randomRange),
                             Random.Range(-randomRange, randomRange),
                             Random.Range(-randomRange, randomRange));
        // The nudges build on each other, so the spin axis wanders in a random walk.
        rotationAxis = randomRotation * rotationAxis;
        child.Rotate(rotationAxis, Time.deltaTime*rotationSpeed*Mathf.Rad2Deg);
        // Resetting the position every frame keeps the child on the circle whatever happened to
        // it.
        child.localPosition = new Vector3(circleRadius, 0, 0);
        transform.Rotate(circleAxis, Time.deltaTime*circleSpeed*Mathf.Rad2Deg);
    }
}
