/*
 * Rolls a cube by a quarter turn about one of its edges. BeginMove asks CubicCollider to decide
 * whether the step is flat, climbs onto a block (VDirection Up) or tips down over an edge
 * (VDirection Down), or returns Fall, Block or NoEdge instead; it then stores the start pose and
 * the pivot edge. UpdateMovement advances Angle by Velocity and rebuilds the pose from the start
 * pose with SetRotationAngle, calling EndMove at 0° or 90°. EndMove commits or reverts the roll,
 * reparents onto the ground and raises OnFinishedMoveEvent. LateUpdate eases the cube onto the
 * grid, and ChangeParent keeps the start pose in the current parent's local space.
 */
using UnityEngine;

[RequireComponent(typeof(CubicCollider))]
public class CubicMovement : MonoBehaviour {

    /// <summary>
    /// Per-axis shift of the grid the cube snaps to, taken from its parent.
    /// </summary>
    public Vector3    GridOffset;
    /// <summary>
    /// Pivot edge endpoints relative to the cube centre, in unrotated scaled axes, set by SetEdge.
    /// The order from 1 to 2 fixes the axis and so the sense of a positive Angle.
    /// </summary>
    public Vector3 RotationPoint1 { get; private set; }
    public Vector3 RotationPoint2 { get; private set; }

    /// <summary>
    /// Pose when the roll began, in the parent's local space (world space without a parent);
    /// SetRotationAngle always starts from it.
    /// </summary>
    public Vector3 MoveBeginPosition { get; set; }
    public Quaternion MoveBeginRotation { get; private set; }

    public Direction LastDirection { get; private set; }
    public Direction HDirection    { get; set; }
    public Direction VDirection    { get; set; }
    /// <summary>
    /// 0 is the start pose and 90 the cube resting on its next face.
    /// </summary>
    public float    Angle     { get { return angle; }
                                  set { angle = value; }  }
    /// <summary>
    /// Quarter turns per second. UpdateMovement turns Velocity 2 into 180°/s, a roll of 0.5 s.
    /// </summary>
    public float Velocity { get; set; }

    public bool   CanClimb = true;
    public bool   Moving  { get; private set; }
    public bool   GridInterpolation { get; set; }

    CubicCollider Collider;
    PlayerController Controller;

    public delegate void VoidVoid();
    public event VoidVoid OnFinishedMoveEvent, OnMovedIntoGridEvent;

    /// <summary>
    /// Directions are cleared in Awake, so they are valid before any Start runs.
    /// </summary>
    void Awake() {
        HDirection = VDirection = LastDirection = Direction.None;
    }
    
    void Start() {
        Collider   = GetComponent<CubicCollider>();
        Controller = GetComponent<PlayerController>();

        if (transform.parent)
            GridOffset = GetGridOffset(transform.parent);
    }

    /// <summary>
    /// A chunk supplies its own raster offset. Otherwise each axis gets 0.5 when its rounded scale
    /// is even and 0 when odd: scale 2 gives round(3)%2=1, so 0.5; scale 3 gives round(4)%2=0, so
    /// 0.
    /// </summary>
    public Vector3 GetGridOffset(Transform obj) {
        VoxelChunk chunk = obj.GetComponent<VoxelChunk>();
        if (chunk != null)
            return chunk.GetRasterOffset();
        else
            return new Vector3(Mathf.RoundToInt(obj.localScale.x + 1) % 2, Mathf.RoundToInt(obj.localScale.y + 1) % 2, Mathf.RoundToInt(obj.localScale.z + 1) % 2) * 0.5f;
    }

    public void Reset() {
        Moving     = false;
        LastDirection   = HDirection = VDirection = Direction.None;
        Velocity = Angle = 0.0f;
        GridOffset = RotationPoint2 = RotationPoint1 = Vector3.zero;
    }
    
    /// <summary>
    /// Does nothing if NewParent is already the parent or a MenuManager instance exists. Only a
    /// Platform whose isParenting() is true becomes the parent; anything else, null included,
    /// detaches the cube to the world. The start pose is converted to world space and then into the
    /// new parent's space, so a running roll continues from the same place.
    /// </summary>
    public void ChangeParent(GameObject NewParent) {
        if ((NewParent && NewParent.transform == transform.parent) || MenuManager.Instance != null)
            return;

        if (NewParent != null) {
            Platform platform = NewParent.GetComponent<Platform>();
            if (platform != null && platform.isParenting()) {
                GridOffset = GetGridOffset(NewParent.transform);
                if (transform.parent != null) {
                    MoveBeginPosition = transform.parent.TransformPoint(MoveBeginPosition);
                    MoveBeginRotation = transform.parent.rotation * MoveBeginRotation;
                }
                MoveBeginPosition   = NewParent.transform.InverseTransformPoint(MoveBeginPosition);
                MoveBeginRotation   = Quaternion.Inverse(NewParent.transform.rotation) * MoveBeginRotation;
                transform.parent    = NewParent.transform;
                return;
            }
        }

        if (transform.parent != null) {
            GridOffset          = Vector3.zero;
            MoveBeginPosition   = transform.parent.TransformPoint(MoveBeginPosition);
            MoveBeginRotation   = transform.parent.rotation * MoveBeginRotation;
            transform.parent    = null;
        }
    }

    /// <summary>
    /// Picks the pivot edge on the side facing Horizontal. Forward with None on a unit cube gives
    /// (-0.5,-0.5,0.5) to (0.5,-0.5,0.5), the bottom front edge. Up lifts it to the top edge for
    /// climbing. Down mirrors it to the opposite side at the bottom. Values not listed leave the
    /// caller's components unchanged, which SetEdge starts at zero.
    /// </summary>
    public void EdgePoints(Direction Horizontal, Direction Vertical, ref Vector3 P1, ref Vector3 P2) {
        Vector3 CubeSize = transform.lossyScale * 0.5f;
        switch(Horizontal) {
            case Direction.Forward: { P1.x = -CubeSize.x; P2.x =  CubeSize.x; P1.z = CubeSize.z; P2.z = CubeSize.z; } break;
            case Direction.Backward:   { P1.x = CubeSize.x; P2.x = -CubeSize.x; P1.z = -CubeSize.z; P2.z = -CubeSize.z; } break;
            case Direction.Left: { P1.x = -CubeSize.x; P2.x = -CubeSize.x; P1.z = -CubeSize.z; P2.z = CubeSize.z; } break;
            case Direction.Right:{ P1.x =  CubeSize.x; P2.x =  CubeSize.x; P1.z =  CubeSize.z; P2.z = -CubeSize.z; } break;
        }
        switch(Vertical) {
            case Direction.Up:    { P1.y =  CubeSize.y; P2.y =  CubeSize.y; } break;
            case Direction.None:  { P1.y = -CubeSize.y; P2.y = -CubeSize.y; } break;
            case Direction.Down:  {
                if (Horizontal == Direction.Forward || Horizontal == Direction.Backward) {
                    P1.z = -P1.z;
                    P2.z = -P2.z;
                } else {
                    P1.x = -P1.x;
                    P2.x = -P2.x;
                }
                P1.y = -CubeSize.y;
                P2.y = -CubeSize.y;
            } break;
        }
    }

    private void SetEdge(Direction Horizontal, Direction Vertical) {
        Vector3 P1 = Vector3.zero;
        Vector3 P2 = Vector3.zero;
        EdgePoints(Horizontal, Vertical, ref P1, ref P2);

        RotationPoint1 = P1;
        RotationPoint2 = P2;
    }

    public void UpdateRotationAngle() {
        SetRotationAngle(Angle);
    }

    /// <summary>
    /// Absolute, not incremental: the pose is reset to the start pose before rotating, so repeated
    /// calls do not add up. Edge points are taken from the reset position, turned by the parent
    /// rotation.
    /// </summary>
    public void SetRotationAngle(float _Angle) {
        Angle = _Angle;
        transform.localPosition = MoveBeginPosition;
        transform.localRotation = MoveBeginRotation;

        Quaternion ParentRotation     = transform.parent ? transform.parent.rotation : Quaternion.identity;
        Vector3    RotationWorldPoint1 = transform.position + ParentRotation * RotationPoint1;
        Vector3    RotationWorldPoint2 = transform.position + ParentRotation * RotationPoint2;
        transform.RotateAround(RotationWorldPoint1, RotationWorldPoint2 - RotationWorldPoint1, Angle);
    }

    float angle;
    /// <summary>
    /// Refuses while a roll is running. The first branch climbs when nothing is above, something is
    /// front-up, and the cube is grounded or CanClimb is set. The second tips down over an edge
    /// when there is no ground but there is a back-down hit. Otherwise it tries a flat roll.
    /// </summary>
    public BeginMoveInfo BeginMove(Direction MoveDirection) {
        if (Moving)
            return BeginMoveInfo.Moving;

        bool WallFalling = false;

        Collider.SetColliderDirection(Utilities.DirectionToVector3(MoveDirection));

        Collider.UpdateCollisionInfo(CollisionCheckOn.FrontUp | CollisionCheckOn.Up | CollisionCheckOn.Down);
        if (!Collider.Up && Collider.FrontUp && (Collider.Down || CanClimb)) {
            // Bump: Prevents climbing blocks when hitting twice a block via its corner,
            // while blocks are touching each other vertically.
            Collider.UpdateCollisionInfo(CollisionCheckOn.Back | CollisionCheckOn.BackUp);
            // Something behind or back-up, or an "Unclimbable" tag, blocks the climb.
            // LastDirection is set only when the cube is grounded.
            if (Collider.Back || Collider.BackUp || Collider.FrontUpInfo.gameObject.tag == "Unclimbable") {
                if (!Collider.Down)
                    return BeginMoveInfo.Fall;
                LastDirection = MoveDirection;
                return BeginMoveInfo.Block;
            }

            // No climbing while in air
            if (!CanClimb && !Collider.Down)
                return BeginMoveInfo.Fall;
            
            GameObject Object = Collider.FrontUpInfo.gameObject;
            VoxelChunk chunk = Object.GetComponent<VoxelChunk>();
            Vector3 WorldPosition = Collider.FrontUpRay.GetPoint(Collider.FrontUpInfo.distance);
            Vector3 ObstacleWorldPosition = chunk ? chunk.GetWorldPosition(Collider.FrontUpInfo.voxel) : Object.transform.position;
            // A climb needs the hit point to lie more than 0.4 above or below the hit voxel's
            // centre (or the object's position); otherwise NoEdge is returned.
            if (Mathf.Abs(WorldPosition.y - ObstacleWorldPosition.y) > 0.4f ) {
                ChangeParent(Collider.FrontUpInfo.gameObject);
                VDirection = Direction.Up;
            }
            else { return BeginMoveInfo.NoEdge; }
        }
        else {
            // Tipping down needs a clear front and front-down; otherwise the cube falls.
            // WallFalling is reported for a cube that cannot climb and has nothing within 2 below.
            Collider.UpdateCollisionInfo(CollisionCheckOn.BackDown);
            if (!Collider.Down && Collider.BackDown) {
                Collider.UpdateCollisionInfo(CollisionCheckOn.Front | CollisionCheckOn.FrontDown);
                if (Collider.Front || Collider.FrontDown)
                    return BeginMoveInfo.Fall;
                VDirection = Direction.Down;
                ChangeParent(Collider.BackDownInfo.gameObject);

                // Vertically falling over edges downwards at end of moving
                if (!CanClimb && !Collider.Collides(Vector3.down, 2f)) {
                    WallFalling = true;
                }
            }
            else {
                Collider.UpdateCollisionInfo(CollisionCheckOn.Front | CollisionCheckOn.FrontDown);
                
                // FrontUp still holds the value from the first probe of this call.
                if (Collider.Front || Collider.FrontUp)
                    return (!Collider.Down) ? BeginMoveInfo.Fall : BeginMoveInfo.Block;

                // A flat roll needs ground, or a front-down hit while the last roll was not
                // downward. Something above also blocks it.
                if (Collider.Down || (Collider.FrontDown && VDirection != Direction.Down)) {
                    if (Collider.Up)
                        return (!Collider.Down) ? BeginMoveInfo.Fall : BeginMoveInfo.Block;
                    if (Collider.Down) {
                        ChangeParent(Collider.DownInfo.gameObject);
                    }
                    VDirection = Direction.None;
                }
                else {
                    return (!Collider.Down) ? BeginMoveInfo.Fall : BeginMoveInfo.Block;
                }
            }
        }
        
        // The pose is recorded after any reparenting above, so it is in the new parent's space.
        // LastDirection takes the previous HDirection, and a change of direction resets Velocity
        // unless ForceFinishMove is set.
        MoveBeginPosition = transform.localPosition;
        MoveBeginRotation = transform.localRotation.Round();
        LastDirection = HDirection;
        HDirection = MoveDirection;
        
        SetEdge(HDirection, VDirection);
        
        if (LastDirection != HDirection)
            if (!Controller || !Controller.ForceFinishMove)
                Velocity = 0;

        Moving = true;

        if (WallFalling)
            return BeginMoveInfo.WallFalling;
        return BeginMoveInfo.Ok;
    }

    /// <summary>
    /// Adds Callback to the event's invocation list; both branches end with Callback subscribed.
    /// </summary>
    public void SubscribeFinishedMove(VoidVoid Callback) {
        if (OnFinishedMoveEvent != null)
            OnFinishedMoveEvent += Callback;
        else
            OnFinishedMoveEvent = Callback;
    }

    public void SubscribeMovedIntoGrid(VoidVoid Callback) {
        if (OnMovedIntoGridEvent != null)
            OnMovedIntoGridEvent += Callback;
        else
            OnMovedIntoGridEvent = Callback;
    }

    /// <summary>
    /// Angle 60 rounds 60/90 to 1, so the roll is committed and Angle keeps only its remainder from
    /// 90. Angle 40 rounds to 0, so the cube returns to the start pose and every direction is
    /// flipped, making a follow-up roll read as the reverse move. Afterwards the new pose becomes
    /// the start pose, the probe basis faces forward again, the cube reparents onto any ground, and
    /// the finish event fires.
    /// </summary>
    public void EndMove() {
        if (Mathf.RoundToInt(Angle/90.0f) == 1) {
            SetRotationAngle(90.0f);
            Angle -= 90;
        }
        else {
            SetRotationAngle(0.0f);
            HDirection     = Utilities.GetOppositeDirection(HDirection);
            VDirection     = Utilities.GetOppositeDirection(VDirection);
            LastDirection  = Utilities.GetOppositeDirection(LastDirection);
            Angle          = Mathf.Abs(Angle);
            Velocity       = Mathf.Abs(Velocity);
        }

        MoveBeginPosition = transform.localPosition;
        MoveBeginRotation = transform.localRotation;
        Moving = false;

        Collider.SetColliderDirection(Vector3.forward);

        Collider.UpdateCollisionInfo(CollisionCheckOn.Down);
        if (Collider.Down)
            ChangeParent(Collider.DownInfo.gameObject);

        if (OnFinishedMoveEvent != null)
            OnFinishedMoveEvent();
    }

    /// <summary>
    /// Eases the position toward the grid at 1 unit per second, unless a ray along the offset hits
    /// something. Example: offset 0.3 with deltaTime 0.02 gives t = 1-(0.28/0.3) ≈ 0.067, a step of
    /// 0.02. Once the remaining distance is at most deltaTime, t clamps to 1 and the position lands
    /// exactly. During a roll, MoveBeginPosition is eased instead of the transform.
    /// </summary>
    void LateUpdate() {
        if (GridInterpolation) {
            Vector3 CurrentPosition = Moving ? MoveBeginPosition : transform.localPosition;
            Vector3 GridPosition = CurrentPosition.Round(GridOffset);
            Vector3 GridOffsetVector = GridPosition - CurrentPosition;
            float GridOffsetDistance = GridOffsetVector.magnitude;

            CombinedRaycastHit RaycastInfo = new CombinedRaycastHit();
            if (GridOffsetDistance > 0.0f && !Collider.Collides(CurrentPosition, GridOffsetVector, out RaycastInfo, GridOffsetDistance)) {
                CurrentPosition = Vector3.Lerp(CurrentPosition, GridPosition, 1.0f - Mathf.Clamp((GridOffsetDistance - (1.0f*Time.deltaTime)) / GridOffsetDistance, 0.0f, 1.0f));

                if (Moving)
                    MoveBeginPosition = CurrentPosition;
                else
                    transform.localPosition = CurrentPosition;
            }

            // Fires only on the frame the position lands exactly on the grid after having been off
            // it, and never while moving.
            if (!Moving && (GridPosition - CurrentPosition).sqrMagnitude == 0.0f && GridOffsetDistance != 0.0f) {
                // On moved in grid event
                if (OnMovedIntoGridEvent != null) {
                    OnMovedIntoGridEvent();
                }
            }
        }
    }

    /// <summary>
    /// Example: Velocity 1 with deltaTime 0.02 adds 1.8°. The angle is clamped to 0..90, and
    /// reaching either end ends the move, so a negative velocity rolls back to 0, which EndMove
    /// treats as undone.
    /// </summary>
    public void UpdateMovement() {
        float NewAngle = Mathf.Clamp(Angle + (Velocity * 90.0f * Time.deltaTime), 0.0f, 90.0f);
        SetRotationAngle(NewAngle);

        if (NewAngle == 90.0f || NewAngle == 0.0f)
            EndMove();
        else
            Angle = NewAngle;
    }
}
