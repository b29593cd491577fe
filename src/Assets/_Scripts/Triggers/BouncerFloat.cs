/*
 * Animates the pad's Plate sibling with one value, Position. At 0 the plate sits at its ground
 * position with the previous facing. Otherwise it is blended toward the float height and the
 * current facing. Update raises Position while the player is inside and lowers it otherwise,
 * unless a coroutine controls it. The launch coroutine plays FlickCurve over 0.1 s. The standby
 * coroutine pulls Position to 0 at 5 per second and leaves isAnimating set until stopped. The
 * facing turns toward the player, and with no player the grounded plate spins slowly.
 */
using UnityEngine;
using System.Collections;

public class BouncerFloat : MonoBehaviour
{
    public float FloatHeight = 0.3f;
    public float FloatSpeed = 2;
    public float FloatAngle = 30;
    public AnimationCurve FlickCurve;

    private Vector3 groundPos, floatPos;
    Quaternion floatRot, floatRotCurrent, floatRotLast;
    private float changedRotTime;
    private float Position;
    private bool isFloating, isAnimating, isLaunching;
    private Transform player, plate;

    /// <summary>
    /// Points away from the player, flattened to the horizontal plane and turned -90 degrees about
    /// up. It needs player to be non-null.
    /// </summary>
    private Quaternion floatRotTarget
    {
        get
        {
            var direction = base.transform.position - player.position;
            direction.y = 0;
            return Quaternion.AngleAxis(-90, Vector3.up) *
                   Quaternion.LookRotation(Vector3Extension.NormalizedAxis(direction));
        }
    }

    private void Start()
    {
        // Start needs an object tagged Player, so floatRotTarget can be read at once.
        player = GameObject.FindWithTag("Player").transform;
        plate = transform.parent.FindChild("Plate");

        groundPos = plate.localPosition;
        floatPos = groundPos + new Vector3(0, FloatHeight, 0);
        floatRot = floatRotCurrent = floatRotTarget;
    }

    public void StartLaunchAnimation()
    {
        // Stopping all coroutines first keeps only one coroutine writing Position.
        StopAllCoroutines();
        StartCoroutine(PlayLaunchAnimation());
    }

    public void StartStandbyAnimation()
    {
        StopAllCoroutines();
        // Clearing isLaunching lets a later exit stop this standby even if a launch was cut short.
        isLaunching = false;
        StartCoroutine(PlayStandbyAnimation());
    }

    public void StopStandbyAnimation()
    {
        // An exit during a launch leaves the launch running to its end.
        if (isLaunching == false)
        {
            isAnimating = false;
            StopAllCoroutines();
        }
    }

    private IEnumerator PlayStandbyAnimation()
    {
        isAnimating = true;

        // When the loop ends, isAnimating stays true, so Update does not raise Position until the
        // standby is stopped or replaced.
        while (Position > 0)
        {
            Position -= Time.deltaTime * 5;
            yield return 0;
        }
    }

    private IEnumerator PlayLaunchAnimation()
    {
        isAnimating = true;
        isLaunching = true;
        var Duration = 0.1f;
        var Counter = 0.0f;

        while (true)
        {
            // Example: with a deltaTime of 0.03 the counter goes 0.03, 0.06, 0.09, then clamps to
            // exactly 0.1, so the loop ends on the fourth frame.
            Counter = Mathf.Clamp(Counter + Time.deltaTime, 0, Duration);
            var time = Counter / Duration;

            Position = FlickCurve.Evaluate(time);

            if (Counter == Duration)
            {
                break;
            }
            yield return 0;
        }
        isAnimating = false;
        isLaunching = false;
    }

    private void Update()
    {
        if (isAnimating == false)
        {
            if (isFloating)
                Position = Mathf.Clamp01(Position + Time.deltaTime * FloatSpeed);
            else
                Position = Mathf.Clamp01(Position - Time.deltaTime * FloatSpeed);
        }

        var parentRot = transform.parent != null ? transform.parent.rotation : Quaternion.identity;

        if (player != null)
        {
            // When the target changes, a new blend starts from the last settled rotation at the
            // current time.
            if (floatRotCurrent != floatRotTarget)
            {
                floatRotLast = floatRot;
                floatRotCurrent = floatRotTarget;
                changedRotTime = Time.time;
            }

            // The blend takes 0.5 s; 0.25 s after a change, timeVal is 0.5.
            var timeVal = Mathf.Clamp01((Time.time - changedRotTime) * 2.0f);
            if (timeVal == 1.0f)
            {
                floatRotLast = floatRotTarget;
                floatRot = floatRotCurrent;
            }
            else
            {
                floatRot = Quaternion.Slerp(floatRotLast, floatRotTarget, timeVal);
            }
        }
        else if (isAnimating == false && Position == 0)
        {
            // With no player and the plate grounded and idle, the facing spins at 90 degrees per
            // second.
            floatRotLast = floatRot = floatRot * Quaternion.AngleAxis(Time.deltaTime * 90, Vector3.up);
        }

        plate.localPosition = MathEx.LerpUnclamped(groundPos, floatPos, Position);
        // The same Position drives height and rotation, so at 0 the rotation is floatRotLast
        // regardless of floatRot.
        plate.rotation = Quaternion.Slerp(parentRot * floatRotLast, parentRot * floatRot, Position);
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.GetComponent<PlayerController>() == null) return;
        // Following the player that entered resets the blend start, so the plate turns toward them
        // over the next 0.5 s.
        player = other.transform;
        changedRotTime = Time.time;
        floatRotCurrent = floatRotTarget;
        isFloating = true;
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.GetComponent<PlayerController>() == null) return;
        player = null;
        isFloating = false;
    }
}
