/*
 * Turns touches, swipes, device tilt and keyboard keys into four direction flags that other code
 * reads through InputCheck and AnyKey, and drives the PlayerController on the same GameObject by
 * writing its TargetVelocity, Acceleration, Velocity and ForceFinishMove. Awake loads two texture
 * sets and lays out the on-screen pad, and each layout setter ends in UpdateIconPlacement, which
 * rebuilds the hit and icon rectangles. Update handles pad and tilt input each frame and then
 * merges keyboard keys, while OnGUI handles swipe events and draws the pad. The per-direction
 * switches set by EnableKey mask every one of these sources.
 */
using UnityEngine;



/// <summary>
/// Which side of the screen UpdateIconPlacement anchors the pad to; any value other than
/// DigipadRight puts it on the left.
/// </summary>
public enum InputLayout
{
    DigipadRight,
    DigipadLeft,
}

/// <summary>
/// Normal lays the four cells out as a plus around an empty centre, Tilt as a 2x2 block with one
/// direction per corner; it also picks which texture set is drawn.
/// </summary>
public enum DigipadLayout
{
    Normal,
    Tilt,
}

public class PlayerMotor : MonoBehaviour
{
    
    /// <summary>
    /// GamePad reads touches on the pad rectangles in Update, Gyro reads the accelerometer in
    /// Update, and Swipe reads GUI mouse events in OnGUI.
    /// </summary>
    public enum InputMode
    {
        GamePad,
        Gyro,
        Swipe
    }
    
    /// <summary>
    /// The pad is drawn only in GamePad mode, so with this starting value OnGUI draws nothing even
    /// when InputVisible is set.
    /// </summary>
    InputMode CurrentInputMode 	= InputMode.Swipe;

    /// <summary>
    /// Margin in pixels between the pad and the screen edges.
    /// </summary>
    const int screenBorderDist  = 32;

    DigipadLayout CurrentDigipadLayout = DigipadLayout.Tilt;
    InputLayout CurrentInputLayout;

    public KeyCode KeyUp 		= KeyCode.UpArrow;
    public KeyCode KeyDown 		= KeyCode.DownArrow;
    public KeyCode KeyLeft 		= KeyCode.LeftArrow;
    public KeyCode KeyRight 	= KeyCode.RightArrow;

    /// <summary>
    /// True while any direction flag is set, whichever source set it.
    /// </summary>
    public bool AnyKey
    {
        get { return InputUp || InputDown || InputLeft || InputRight; }
    }

    /// <summary>
    /// GamePad and Gyro modes clear these flags every frame; in Swipe mode they are cleared when a
    /// new direction is applied or on the frame after the mouse is released.
    /// </summary>
    bool InputUp 		= false;
    bool InputDown 		= false;
    bool InputLeft 		= false;
    bool InputRight 	= false;

    /// <summary>
    /// Acceleration of the PlayerController as read in Awake; every mode scales from this value
    /// rather than from the current one, so the factors never compound.
    /// </summary>
    float backupAcceleration;

    public bool InputCheck( InputKeys _Key )
    {
        switch (_Key)
        {
            case InputKeys.Up:
                return InputUp;
            case InputKeys.Down:
                return InputDown;
            case InputKeys.Left:
                return InputLeft;
            case InputKeys.Right:
                return InputRight;
            // Any key value not listed reads as not pressed.
            default:
                return false;
        }
    }

    /// <summary>
    /// Per-direction switch: a hidden direction is neither drawn nor set by touch, tilt, swipe or
    /// held key.
    /// </summary>
    bool InputVisibleUp = true;
    bool InputVisibleDown = true;
    bool InputVisibleLeft = true;
    bool InputVisibleRight = true;

    /// <summary>
    /// Only changes the switch; a flag that is already set stays set until its source next clears
    /// it.
    /// </summary>
    public void EnableKey( InputKeys _Key, bool _Visible )
    {
        switch (_Key)
        {
            case InputKeys.Up:
                InputVisibleUp = _Visible;
                break;
            case InputKeys.Down:
                InputVisibleDown = _Visible;
                break;
            case InputKeys.Left:
                InputVisibleLeft = _Visible;
                break;
            case InputKeys.Right:
                InputVisibleRight = _Visible;
                break;
        }
    }

    /// <summary>
    /// Master switch for drawing the pad and for accepting pad touches in CheckOnScreenInput.
    /// </summary>
    bool InputVisible 	= false;

    public void Visible( bool _Visible )
    {
        InputVisible = _Visible;
        // Reruns the layout chain so the rectangles match the current screen size before the pad
        // is shown.
        ChangeInputLayout( CurrentInputLayout );
    }

    public bool isVisible()
    {
        return InputVisible;
    }

    /// <summary>
    /// Unlike Visible, this does not recompute the placement.
    /// </summary>
    public void HideInput()
    {
        InputVisible = false;
    }

    public void ChangeLayout( InputLayout _InputLayout, DigipadLayout _DigipadLayout )
    {
        // Stored first because ChangeInputLayout passes CurrentDigipadLayout on down the chain.
        CurrentDigipadLayout = _DigipadLayout;
        ChangeInputLayout( _InputLayout );
    }

    public void ChangeInputLayout( InputLayout _InputLayout )
    {
        CurrentInputLayout = _InputLayout;
       
        ChangeDigipadLayout( CurrentDigipadLayout );
    }

    public void ChangeDigipadLayout( DigipadLayout _DigipadLayout )
    {
        CurrentDigipadLayout = _DigipadLayout;
        
        UpdateIconPlacement();
    }

    /// <summary>
    /// Cell side as a fraction of screen width; a 1280-pixel-wide screen gives 160-pixel cells.
    /// </summary>
    float iconRatio = 0.125f;

    /// <summary>
    /// Textures currently drawn, pointed at the normal or tilt set by UpdateIconPlacement.
    /// </summary>
    Texture2D upTex;
    Texture2D downTex;
    Texture2D leftTex;
    Texture2D rightTex;

    Texture2D normalUpTex;
    Texture2D normalDownTex;
    Texture2D normalLeftTex;
    Texture2D normalRightTex;

    Texture2D tiltDownTex;
    Texture2D tiltUpTex;
    Texture2D tiltLeftTex;
    Texture2D tiltRightTex;

    

    /// <summary>
    /// Hit rectangles in GUI coordinates (y grows downward), tested against touch positions; the
    /// TexRect fields are where the icons are drawn.
    /// </summary>
    Rect upRect;
    Rect downRect;
    Rect leftRect;
    Rect rightRect;

    Rect upTexRect;
    Rect downTexRect;
    Rect leftTexRect;
    Rect rightTexRect;

    int hitBoxSize;
    int iconSize;

    /// <summary>
    /// Assumes a PlayerController on the same GameObject, since its Acceleration is read straight
    /// away; it also keeps the screen from sleeping.
    /// </summary>
    void Awake()
    {
        normalUpTex			= Resources.Load("Textures/Interface/HUD/InputNormalUp") as Texture2D;
        normalDownTex		= Resources.Load("Textures/Interface/HUD/InputNormalDown") as Texture2D;
        normalLeftTex		= Resources.Load("Textures/Interface/HUD/InputNormalLeft") as Texture2D;
        normalRightTex		= Resources.Load("Textures/Interface/HUD/InputNormalRight") as Texture2D;

        tiltDownTex			= Resources.Load("Textures/Interface/HUD/InputTiltDown") as Texture2D;
        tiltUpTex			= Resources.Load("Textures/Interface/HUD/InputTiltUp") as Texture2D;
        tiltLeftTex			= Resources.Load("Textures/Interface/HUD/InputTiltLeft") as Texture2D;
        tiltRightTex		= Resources.Load("Textures/Interface/HUD/InputTiltRight") as Texture2D;

        Screen.sleepTimeout 	= SleepTimeout.NeverSleep;
        pcComponent = GetComponent<PlayerController>();

        backupAcceleration      = pcComponent.Acceleration;

        UpdateIconPlacement();
    }

    /// <summary>
    /// Sizes the cells from the current screen width, so it must run again after a resolution
    /// change.
    /// </summary>
    void UpdateIconPlacement()
    {
        iconSize 	= (int)(Screen.width * iconRatio);
        hitBoxSize      = iconSize;

        // Corner anchor: on a 1280x720 screen with 160-pixel cells, DigipadRight gives
        // (1280-32-160, 720-32-160) = (1088, 528), and DigipadLeft gives x = 32+160 = 192.
        Vector2 layoutPosition;
        if (CurrentInputLayout == InputLayout.DigipadRight)
        {
            layoutPosition = new Vector2(Screen.width - screenBorderDist - hitBoxSize, Screen.height - screenBorderDist - hitBoxSize);
        }
        else
        {
            layoutPosition = new Vector2(screenBorderDist + hitBoxSize, Screen.height - screenBorderDist - hitBoxSize);
        }

        // With anchor (1088, 528) the tilt block spans x 928 to 1248 and y 368 to 688: left
        // top-left, up top-right, down bottom-left, right bottom-right, ending 32 pixels from the
        // right and bottom edges.
        if (CurrentDigipadLayout == DigipadLayout.Tilt)
        {
            upRect 		= new Rect(layoutPosition.x, layoutPosition.y - hitBoxSize, hitBoxSize, hitBoxSize);
            downRect 	= new Rect(layoutPosition.x - hitBoxSize, layoutPosition.y, hitBoxSize, hitBoxSize);
            leftRect 	= new Rect(layoutPosition.x - hitBoxSize, layoutPosition.y - hitBoxSize, hitBoxSize, hitBoxSize);
            rightRect 	= new Rect(layoutPosition.x, layoutPosition.y, hitBoxSize, hitBoxSize);
        }
        else
        {
            // Each cell is centred one cell away from the anchor in its own direction, leaving the
            // anchor cell empty; hitBoxSize / 2 is integer division.
            upRect 		= new Rect(layoutPosition.x - hitBoxSize / 2, layoutPosition.y - hitBoxSize - hitBoxSize / 2, hitBoxSize, hitBoxSize);
            downRect 	= new Rect(layoutPosition.x - hitBoxSize / 2, layoutPosition.y + hitBoxSize / 2, hitBoxSize, hitBoxSize);
            leftRect 	= new Rect(layoutPosition.x - hitBoxSize - hitBoxSize / 2, layoutPosition.y - hitBoxSize / 2, hitBoxSize, hitBoxSize);
            rightRect 	= new Rect(layoutPosition.x + hitBoxSize / 2, layoutPosition.y - hitBoxSize / 2, hitBoxSize, hitBoxSize);
        }

        if (CurrentDigipadLayout == DigipadLayout.Tilt)
        {
            upTex 		= tiltUpTex;
            downTex 	= tiltDownTex;
            leftTex 		= tiltLeftTex;
            rightTex 	= tiltRightTex;

            // Each icon is pinned to its cell's outer corner; since iconSize equals hitBoxSize it
            // fills the cell, and a smaller icon would sit toward the outside of the block.
            upTexRect 		= new Rect(upRect.xMax - iconSize, upRect.yMin, iconSize, iconSize);
            downTexRect 	= new Rect(downRect.xMin, downRect.yMax - iconSize, iconSize, iconSize);
            leftTexRect 		= new Rect(leftRect.xMin, leftRect.yMin, iconSize, iconSize);
            rightTexRect 	= new Rect(rightRect.xMax - iconSize, rightRect.yMax - iconSize, iconSize, iconSize);
        }
        else
        {
            upTex 		= normalUpTex;
            downTex 	= normalDownTex;
            leftTex 		= normalLeftTex;
            rightTex 	= normalRightTex;

            // Normal icons are centred in their cells.
            upTexRect 		= new Rect(upRect.xMin + hitBoxSize / 2 - iconSize / 2, upRect.yMin + hitBoxSize / 2 - iconSize / 2, iconSize, iconSize);
            downTexRect 	= new Rect(downRect.xMin + hitBoxSize / 2 - iconSize / 2, downRect.yMin + hitBoxSize / 2 - iconSize / 2, iconSize, iconSize);
            leftTexRect 		= new Rect(leftRect.xMin + hitBoxSize / 2 - iconSize / 2, leftRect.yMin + hitBoxSize / 2 - iconSize / 2, iconSize, iconSize);
            rightTexRect 	= new Rect(rightRect.xMin + hitBoxSize / 2 - iconSize / 2, rightRect.yMin + hitBoxSize / 2 - iconSize / 2, iconSize, iconSize);
        }
    }

    void CheckGyroInput()
    {
        // Flags are rebuilt from scratch on every call.
        InputUp = InputDown = InputLeft = InputRight = false;

        float xThres = 0.1f;
        float yThres = 0.1f;

        // The 0.3 offset shifts the neutral point of the forward tilt, and both axes must pass
        // 0.1, so only diagonal tilts give a direction.
        float yAccel = Input.acceleration.y + 0.3f;
        float absXAccel = Mathf.Abs(Input.acceleration.x);
        float absYAccel = Mathf.Abs(yAccel);

        // Full target speed is requested even when no tilt passes the thresholds.
        pcComponent.TargetVelocity = pcComponent.MaxVelocity;

        // The quadrant picks the direction: x>0,y>0 up; x>0,y<0 right; x<0,y>0 left; x<0,y<0 down.
        // With x = 0.4 and raw y = -0.5, yAccel is -0.2, acceleration becomes 0.6 times the base,
        // and right is set.
        if (absXAccel > xThres && absYAccel > yThres)
        {
            pcComponent.Acceleration = backupAcceleration * (absXAccel + absYAccel);

            if (InputVisibleUp && Input.acceleration.x > 0 && yAccel > 0)
            {
                InputUp = true;
            }
            else if (InputVisibleRight && Input.acceleration.x > 0 && yAccel < 0)
            {
                InputRight = true;
            }
            else if (InputVisibleLeft && Input.acceleration.x < 0 && yAccel > 0)
            {
                InputLeft = true;
            }
            else if (InputVisibleDown && Input.acceleration.x < 0 && yAccel < 0)
            {
                InputDown = true;
            }
        }

        if (Input.touchCount != 0)
        {
            foreach (Touch t in Input.touches)
            {
                Vector2 localPos = t.position;
                localPos.y = Camera.main.pixelHeight - localPos.y;
            }
        }
    }

    /// <summary>
    /// Degrees the swipe vector is rotated about Z before GetDirectionFromDelta tests its quadrant.
    /// </summary>
    float rotationAngle = -20;

    /// <summary>
    /// Swipe length in cm, and drag speed in cm/s, that each on their own reach full velocity.
    /// </summary>
    float maxVelocityDistance = 5f;
    float maxVelocitySwipeSpeed = 20f;
    /// <summary>
    /// Average release speed in cm/s that counts as a flick.
    /// </summary>
    float thresholdVelocity = 20f;

    /// <summary>
    /// Distance in cm a drag must cover before a change of direction is accepted.
    /// </summary>
    float swipeThreshold = 0.6f;

    /// <summary>
    /// Range of the acceleration multiplier, chosen by drag speed.
    /// </summary>
    float minAccelerationFactor = 1f;

    float maxAccelerationFactor = 10;

    /// <summary>
    /// Start point and time of the current swipe leg, used to measure a flick on release.
    /// </summary>
    Vector2 swipeStartPos;
    float swipeStartTime;
    /// <summary>
    /// Last point reached while dragging in the current direction; distance from here decides
    /// whether a turn is accepted.
    /// </summary>
    Vector2 lastSwipeEndPos;

    Direction lastSwipeDirection;

    /// <summary>
    /// Frame of the last release; on the next frame the flags are cleared, so a flick direction
    /// lasts about one frame.
    /// </summary>
    int lastInputFrame = -1;

    /// <summary>
    /// Positions and delta are flipped to a y-up frame, and lengths are turned into centimetres
    /// using the screen dpi, with 240 assumed when it is unknown.
    /// </summary>
    void GUISwipeInput()
    {
        var dpi = Screen.dpi == 0 ? 240.0f : Screen.dpi;
        var pixelsPerCm = dpi / 2.54f;
        var delta = Event.current.delta;
        delta.y *= -1;
        var mousePosition = Event.current.mousePosition;
        mousePosition.y = Screen.height - mousePosition.y;
        var swipeMove 	= mousePosition - swipeStartPos;
        var swipeLengthCm	= swipeMove.magnitude / pixelsPerCm;

        if (Event.current.type == EventType.MouseDown)
        {
            swipeStartPos 		= mousePosition;
            swipeStartTime 	= Time.time;
            lastSwipeEndPos 	= mousePosition;
            lastSwipeDirection 	= Direction.None;
            // A press resets the swipe state and asks the player to stop.
            pcComponent.TargetVelocity = 0;
        }
        else if (Event.current.type == EventType.MouseDrag)
        {
            // At 240 dpi (about 94.5 px/cm), a 19-pixel move in a 1/60 s frame is about 12 cm/s, a
            // factor of 0.6; a 2 cm swipe gives 0.4, so 0.6 wins, and acceleration becomes 1 + 9 x
            // 0.6 = 6.4 times the base.
            var deltaLengthCm = delta.magnitude / pixelsPerCm;
            var deltaVelocityCm = deltaLengthCm / Time.deltaTime;

            var lastSwipeEndMove = mousePosition - lastSwipeEndPos;
            var lastSwipeEndLengthCm = lastSwipeEndMove.magnitude / pixelsPerCm;

            var deltaVelocityFactor = deltaVelocityCm / maxVelocitySwipeSpeed;
            var swipeDistanceFacor = swipeLengthCm / maxVelocityDistance;
            var velocityFactor = deltaVelocityFactor > swipeDistanceFacor ? deltaVelocityFactor : swipeDistanceFacor;

            var targetVelocity = Mathf.Lerp(0.1f, pcComponent.MaxVelocity, velocityFactor);
            // During a drag the target speed is only ever raised, never lowered, except on a turn.
            if (targetVelocity > (pcComponent.TargetVelocity))
            {
                pcComponent.TargetVelocity = targetVelocity;
            }

            pcComponent.Acceleration = backupAcceleration * Mathf.Lerp(minAccelerationFactor, maxAccelerationFactor, deltaVelocityFactor);

            var swipeDirection = GetDirectionFromDelta(delta);

            if (swipeDirection != Direction.None)
            {
                // Moving on in the same direction keeps advancing the end point, so only motion
                // after a turn counts toward the threshold.
                if (swipeDirection == lastSwipeDirection)
                {
                    lastSwipeEndPos = mousePosition;
                }

                // A new direction, including the first one, is taken only after 0.6 cm from that
                // end point; until then the old direction is kept, which is None before the first
                // one and clears all flags.
                if (swipeDirection != lastSwipeDirection && lastSwipeEndLengthCm >= swipeThreshold)
                {
                    // After a turn the flick measurement restarts from here and the player slows
                    // to 0.1.
                    if (lastSwipeDirection != Direction.None)
                    {
                        swipeStartPos 	= mousePosition;
                        swipeStartTime 	= Time.time;
                    }

                    lastSwipeDirection = swipeDirection;

                    pcComponent.TargetVelocity = 0.1f;
                }
                else
                {
                    swipeDirection = lastSwipeDirection;
                }

                UpdateInputFromDirection(swipeDirection);
            }
        }
        else if (Event.current.type == EventType.MouseUp)
        {
            lastInputFrame = Time.frameCount;

            // Flick speed is averaged over the last leg: 3 cm in 0.1 s is 30 cm/s, which reaches
            // the threshold, so the move is pushed to full speed and the direction comes from the
            // whole leg.
            var swipeTime 	= Time.time - swipeStartTime;
            var velocityCm 	= swipeLengthCm / swipeTime;

            if (velocityCm >= thresholdVelocity)
            {
                pcComponent.TargetVelocity  	= pcComponent.MaxVelocity;
                pcComponent.Velocity            = pcComponent.MaxVelocity;
                pcComponent.ForceFinishMove 	= true;
                var direction 		  	= GetDirectionFromDelta(swipeMove);
                UpdateInputFromDirection(direction);
            }
        }

        if ((Time.frameCount - lastInputFrame) == 1)
        {
            InputUp = InputDown = InputLeft = InputRight = false;
        }
    }

    /// <summary>
    /// Swipe handling runs for every GUI event, but drawing happens only on Android or iOS, in
    /// GamePad mode, and with InputVisible set.
    /// </summary>
    void OnGUI()
    {
        if (CurrentInputMode == InputMode.Swipe)
        {
            GUISwipeInput();
        }

        GUI.depth = 1;

        if (InputVisible)
        {
            if (Application.platform == RuntimePlatform.Android ||
                Application.platform == RuntimePlatform.IPhonePlayer)
            {
                if (InputVisible && CurrentInputMode == InputMode.GamePad)
                {
                    if (InputVisibleUp)
                    {
                        GUI.DrawTexture(upTexRect, upTex);
                    }

                    if (InputVisibleDown)
                    {
                        GUI.DrawTexture(downTexRect, downTex);
                    }

                    if (InputVisibleLeft)
                    {
                        GUI.DrawTexture(leftTexRect, leftTex);
                    }

                    if (InputVisibleRight)
                    {
                        GUI.DrawTexture(rightTexRect, rightTex);
                    }
                }
            }
        }
    }

    Direction GetDirectionFromDelta (Vector2 delta)
    {
        // With the -20 degree turn, up covers swipe angles just over 20 up to 110 degrees
        // counterclockwise from the right; (1,0) becomes (0.94,-0.34) and reads as right, while
        // (1,1) reads as up.
        delta = Quaternion.Euler(0, 0, rotationAngle) * delta;

        Direction newDirection = Direction.None;
        if (delta.x >= 0 && delta.y > 0 && InputVisibleUp)
        {
            newDirection = Direction.Up;
        }
        else if (delta.x > 0 && delta.y <= 0 && InputVisibleRight)
        {
            newDirection = Direction.Right;
        }
        else if (delta.x < 0 && delta.y >= 0 && InputVisibleLeft)
        {
            newDirection = Direction.Left;
        }
        else if (delta.x <= 0 && delta.y < 0 && InputVisibleDown)
        {
            newDirection = Direction.Down;
        }
        // None for a zero vector, or when the quadrant's direction is hidden, since the later
        // branches cannot match that quadrant.
        return newDirection;
    }

    void UpdateInputFromDirection(Direction newDirection)
    {
        // Clearing first leaves every flag off for None.
        InputUp = InputDown = InputLeft = InputRight = false;
        switch (newDirection)
        {
            case Direction.Down:
                InputDown = true;
                break;
            case Direction.Left:
                InputLeft = true;
                break;
            case Direction.Right:
                InputRight = true;
                break;
            case Direction.Up:
                InputUp = true;
                break;
        }
    }

    /// <summary>
    /// Flags only accumulate here; Update clears them before looping over touches, so several
    /// touches can set several directions.
    /// </summary>
    void CheckOnScreenInput(Vector2 touchPos)
    {
        // Full target speed is requested for any touch, even one outside the pad.
        pcComponent.TargetVelocity = pcComponent.MaxVelocity;

        if (InputVisible)
        {
            if (InputVisibleUp && upRect.Contains(touchPos))
            {
                InputUp = true;
            }

            if (InputVisibleDown && downRect.Contains(touchPos))
            {
                InputDown = true;
            }

            if (InputVisibleLeft && leftRect.Contains(touchPos))
            {
                InputLeft = true;
            }

            if (InputVisibleRight && rightRect.Contains(touchPos))
            {
                InputRight = true;
            }
        }
    }

    void Update()
    {
        // Swipe mode has no case here because it is driven from OnGUI.
        if (Application.platform == RuntimePlatform.Android
            || Application.platform == RuntimePlatform.IPhonePlayer
            || Application.isEditor)
        {
            switch (CurrentInputMode)
            {
                case InputMode.GamePad:
                    InputUp = InputDown = InputLeft = InputRight = false;
                    for (int i = 0; i < Input.touchCount; i++)
                    {
                        Vector2 localPos = Input.touches[i].position;
                        // Touch y is flipped to top-down to match the GUI-space rectangles.
                        localPos.y = Camera.main.pixelHeight - localPos.y;

                        CheckOnScreenInput(localPos);
                    }
                    break;
                case InputMode.Gyro:
                    CheckGyroInput();
                    break;
            }
        }

        // A held key overrides whatever speed and acceleration the current mode set, on any
        // platform.
        if (Input.GetKey(KeyUp) ||
            Input.GetKey(KeyDown) ||
            Input.GetKey(KeyLeft) ||
            Input.GetKey(KeyRight))
        {
            pcComponent.TargetVelocity 	= pcComponent.MaxVelocity;
            pcComponent.Acceleration	= backupAcceleration;
        }

            // Releasing a key clears its flag whichever source set it.
            if (Input.GetKeyUp(KeyUp))
            {
                InputUp = false;
            }
            if (Input.GetKeyUp(KeyDown))
            {
                InputDown = false;
            }
            if (Input.GetKeyUp(KeyLeft))
            {
                InputLeft = false;
            }
            if (Input.GetKeyUp(KeyRight))
            {
                InputRight = false;
            }


            if (Input.GetKey(KeyUp) && InputVisibleUp)
            {
                InputUp = true;
            }
            if (Input.GetKey(KeyDown) && InputVisibleDown)
            {
                InputDown = true;
            }
            if (Input.GetKey(KeyLeft) && InputVisibleLeft)
            {
                InputLeft = true;
            }
            if (Input.GetKey(KeyRight) && InputVisibleRight)
            {
                InputRight = true;
            }
    }

    /// <summary>
    /// Set in Awake.
    /// </summary>
    PlayerController pcComponent;
}
