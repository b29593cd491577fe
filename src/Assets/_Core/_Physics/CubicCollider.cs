/*
 * Probes around a cube-shaped object with VoxelManager.CombinedRaycast and pushes the object out
 * of what it finds. UpdateCollisionInfo casts the probes chosen by a CollisionCheckOn bit mask,
 * relative to the front direction set by SetColliderDirection, and stores the result flags, hits
 * and rays in public members that CubicMovement reads when it starts a roll. UpdateCollision
 * pushes a position out along the six world axes, and UpdateMoveCollision corrects a roll in
 * progress by clamping Movement.Angle, ending the move, reparenting or pushing sideways. Either
 * may switch the controller to PlayerPhase.Death when the cube is squeezed. Start must run first,
 * because it fills the cached transform and the component references every probe relies on.
 */
using UnityEngine;
using System.Collections.Generic;

public partial class CubicCollider : MonoBehaviour {

    CubicMovement Movement;
    PlayerController Controller;

    /// <summary>
    /// Hides Component.transform with a cached copy; it stays null until Start assigns it.
    /// </summary>
    new Transform transform;
    /// <summary>
    /// Probe basis. RightVector is always Cross(up, FrontVector); for front (0,0,1) that gives
    /// (1,0,0).
    /// </summary>
    Vector3 FrontVector = Vector3.forward;
    Vector3 RightVector = Vector3.right;

    /// <summary>
    /// Last hit for each probe. Only probes whose bit was in the latest mask are refreshed, so the
    /// others keep older values.
    /// </summary>
    public CombinedRaycastHit FrontInfo;
    public CombinedRaycastHit FrontUpInfo;
    public CombinedRaycastHit FrontDownInfo;

    public CombinedRaycastHit BackInfo;
    public CombinedRaycastHit BackUpInfo;
    public CombinedRaycastHit BackDownInfo;

    public CombinedRaycastHit LeftInfo;
    public CombinedRaycastHit LeftUpInfo;
    public CombinedRaycastHit LeftDownInfo;

    public CombinedRaycastHit RightInfo;
    public CombinedRaycastHit RightUpInfo;
    public CombinedRaycastHit RightDownInfo;

    public CombinedRaycastHit UpInfo;
    public CombinedRaycastHit DownInfo;

    /// <summary>
    /// Rays last cast by each probe, kept so callers can turn a hit distance back into a point, as
    /// BeginMove does with FrontUpRay.
    /// </summary>
    public Ray    FrontRay, FrontUpRay, FrontDownRay;
    public Ray    BackRay,    BackUpRay,    BackDownRay;
    public Ray    LeftRay,    LeftUpRay,    LeftDownRay;
    public Ray    RightRay,    RightUpRay,    RightDownRay;
    public Ray    UpRay, DownRay;

    /// <summary>
    /// Half-extents shrunk or grown by 1% of the scale: 0.49 and 0.51 for a unit cube. The diagonal
    /// reach is half the scale's length plus 0.1, about 0.966 for a unit cube.
    /// </summary>
    public Vector3 CubeSizeMinusSigma { get { return transform.lossyScale * 0.49f; } }
    public Vector3 CubeSizePlusSigma  { get { return transform.lossyScale * 0.51f; } }
    public float   CubeDiagonalPlusSigma { get { return transform.lossyScale.magnitude / 2.0f + 0.1f; }}

    /// <summary>
    /// Result flags. Each one changes only when its bit is in the mask passed to
    /// UpdateCollisionInfo.
    /// </summary>
    public bool Front    { get; private set; }
    public bool FrontUp  { get; private set; }
    public bool FrontDown{ get; private set; }

    public bool Back     { get; private set; }
    public bool BackUp   { get; private set; }
    public bool BackDown { get; private set; }

    public bool Left     { get; private set; }
    public bool LeftUp   { get; private set; }
    public bool LeftDown { get; private set; }

    public bool Right    { get; private set; }
    public bool RightUp  { get; private set; }
    public bool RightDown { get; private set; }

    public bool Up       { get; private set; }
    public bool Down     { get; private set; }

	void Start () {
        transform  = base.transform;
        Movement   = GetComponent<CubicMovement>();
        Controller = GetComponent<PlayerController>();
        SetColliderDirection(Vector3.forward);
    }

    /// <summary>
    /// Draws the ray every frame for as long as the coroutine runs.
    /// </summary>
    System.Collections.IEnumerator DrawRay(Ray r, float distance) {
        while(true) {
            Debug.DrawLine(r.origin, r.GetPoint(distance));
            yield return null;
        }
    }

    /// <summary>
    /// A zero FrontDirection makes RightVector zero too, which leaves the side probes with no
    /// direction.
    /// </summary>
    public void SetColliderDirection(Vector3 FrontDirection) {
        FrontVector = FrontDirection;
        RightVector = Vector3.Cross(Vector3.up, FrontVector);
    }

    /// <summary>
    /// CheckDirections is a bit mask of CollisionCheckOn flags, and only the probes whose bits are
    /// set are cast. For example, FrontUp|Up|Down refreshes just those three flags.
    /// </summary>
    public void UpdateCollisionInfo(int CheckDirections) {
        // EdgeOffset tilts the edge probes. A unit front plus (0,0.9,0) points about 42° above
        // horizontal once normalized, aiming at the cube's upper edge region.
        Vector3 EdgeOffset     = new Vector3(0, 0.9f, 0);
        Vector3 CubeSizeFactor = CubeSizePlusSigma;
        // Tilted probes use the longer diagonal reach; straight probes use the 0.51 half-extent
        // along their axis.
        float   CubeDiagonal   = CubeDiagonalPlusSigma;

        if ((CheckDirections & CollisionCheckOn.Front) != 0)
            Front = Collides(FrontVector, out FrontInfo, out FrontRay, CubeSizeFactor.z);

        if ((CheckDirections & CollisionCheckOn.FrontUp) != 0)
            FrontUp = Collides(FrontVector + EdgeOffset, out FrontUpInfo, out FrontUpRay, CubeDiagonal);

        if ((CheckDirections & CollisionCheckOn.FrontDown) != 0)
            FrontDown = Collides(FrontVector - EdgeOffset, out FrontDownInfo, out FrontDownRay, CubeDiagonal);

        if ((CheckDirections & CollisionCheckOn.Back) != 0)
            Back = Collides(-FrontVector, out BackInfo, out BackRay, CubeSizeFactor.z);

        if ((CheckDirections & CollisionCheckOn.BackUp) != 0)
            BackUp = Collides(-FrontVector + EdgeOffset, out BackUpInfo, out BackUpRay, CubeDiagonal);

        if ((CheckDirections & CollisionCheckOn.BackDown) != 0)
            BackDown = Collides(-FrontVector - EdgeOffset, out BackDownInfo, out BackDownRay, CubeDiagonal);

        if ((CheckDirections & CollisionCheckOn.Right) != 0)
            Right = Collides(RightVector, out RightInfo, out RightRay, CubeSizeFactor.x);

        if ((CheckDirections & CollisionCheckOn.RightUp) != 0)
            RightUp = Collides(RightVector + EdgeOffset, out RightUpInfo, out RightUpRay, CubeDiagonal);

        if ((CheckDirections & CollisionCheckOn.RightDown) != 0)
            RightDown = Collides(RightVector - EdgeOffset, out RightDownInfo, out RightDownRay, CubeDiagonal);

        if ((CheckDirections & CollisionCheckOn.Left) != 0)
            Left = Collides(-RightVector, out LeftInfo, out LeftRay, CubeSizeFactor.x);

        if ((CheckDirections & CollisionCheckOn.LeftUp) != 0)
            LeftUp = Collides(-RightVector + EdgeOffset, out LeftUpInfo, out LeftUpRay, CubeDiagonal);

        if ((CheckDirections & CollisionCheckOn.LeftDown) != 0)
            LeftDown = Collides(-RightVector - EdgeOffset, out LeftDownInfo, out LeftDownRay, CubeDiagonal);

        if ((CheckDirections & CollisionCheckOn.Up) != 0)
            Up = Collides(Vector3.up, out UpInfo, out UpRay, CubeSizeFactor.y);

        // The down probe reaches twice the half-extent (1.02 for a unit cube), so ground counts as
        // present a little further below than other contacts do.
        if ((CheckDirections & CollisionCheckOn.Down) != 0)
            Down = Collides(Vector3.down, out DownInfo, out DownRay,  CubeSizeFactor.y  *2);
    }

    /// <summary>
    /// Unlike the Collides overloads, this one treats Direction as being in the parent's space and
    /// rotates it by the parent rotation before casting.
    /// </summary>
    public bool CollidesAt(Vector3 Origin, Vector3 Direction, float Distance = 1) {
        CombinedRaycastHit Info;
        return CollidesAt(Origin, Direction, out Info, Distance);
    }

    public bool CollidesAt(Vector3 Origin, Vector3 Direction, out CombinedRaycastHit Info, float Distance = 1) {
        Quaternion ParentRotation = (transform.parent != null) ? transform.parent.rotation : Quaternion.identity;
        Vector3 world_direction = ParentRotation * Direction;
        Ray ray = new Ray(Origin, world_direction.normalized);

        bool collides = VoxelManager.CombinedRaycast(ray, out Info, Distance, 0);
        // A hit on this object's own GameObject counts as no collision; nothing is searched for
        // past it.
        return collides && Info.gameObject != gameObject;
    }

    public bool Collides(Vector3 Direction, float Distance = 1) {
        CombinedRaycastHit Info;
        return Collides(Direction, out Info, Distance);
    }

    public bool Collides(Vector3 Direction, out CombinedRaycastHit Info, float Distance = 1) {
        Ray ray;
        return Collides(Direction, out Info, out ray, Distance);
    }

    public bool Collides(Vector3 Origin, Vector3 Direction, float Distance = 1) {
        CombinedRaycastHit Info;
        return Collides(Origin, Direction, out Info, Distance);
    }

    /// <summary>
    /// The direction is used in world space as given; only its length is dropped by normalizing.
    /// </summary>
    public bool Collides(Vector3 Origin, Vector3 Direction, out CombinedRaycastHit Info, float Distance = 1) {
        Ray ray = new Ray(Origin, Direction.normalized);

        bool collides = VoxelManager.CombinedRaycast(ray, out Info, Distance, 0);
        return collides && Info.gameObject != gameObject;
    }

    /// <summary>
    /// Pushes Position out of contacts along the world axes, using the 0.49 half-extent as reach.
    /// Example: a forward hit at 0.3 gives an offset of 0.49-0.3=0.19, so Position moves 0.19 back.
    /// Then a probe of a quarter half-extent (0.1225) is cast the other way from the shifted
    /// transform.position; a hit there means the cube is squeezed from both sides, and a player
    /// dies.
    /// </summary>
    public void UpdateCollision(ref Vector3 Position) {
        Vector3 CubeSizeFactor = CubeSizeMinusSigma;
        Vector3 CubeSizeMargin = CubeSizeFactor / 4.0f;

        // Grid snapping runs only for a player that is grounded, not pushed and in the Play phase;
        // objects without a controller always snap. Any push-out below switches it off.
        if (Controller)
            Movement.GridInterpolation = !Controller.Pushed && Controller.Phase == PlayerPhase.Play && Controller.Grounded;
        else
            Movement.GridInterpolation = true;

        CombinedRaycastHit	Info;
        Vector3 Offset;
        if (Collides(Vector3.forward, out Info, CubeSizeFactor.z)) {
            Movement.GridInterpolation = false;
            Offset = new Vector3(0, 0, CubeSizeFactor.z - Info.distance);
            Position -= Offset;
            if (Controller && CollidesAt(transform.position-Offset, Vector3.back, CubeSizeMargin.z))
                Controller.Phase = PlayerPhase.Death;
        }
        if (Collides(Vector3.right, out Info , CubeSizeFactor.x)) {
            Movement.GridInterpolation = false;
            Offset = new Vector3(CubeSizeFactor.x - Info.distance, 0, 0);
            Position -= Offset;
            if (Controller && CollidesAt(transform.position-Offset, Vector3.left, CubeSizeMargin.x))
                Controller.Phase = PlayerPhase.Death;
        }
        if (Collides(Vector3.up, out Info, CubeSizeFactor.y)) {
            Movement.GridInterpolation = false;
            Offset = new Vector3(0, CubeSizeFactor.y - Info.distance, 0);
            Position -= Offset;
            if (Controller && Collides(transform.position-Offset, Vector3.down, CubeSizeMargin.y))
                Controller.Phase = PlayerPhase.Death;
        }
        if (Collides(Vector3.back, out Info, CubeSizeFactor.z)) {
            Movement.GridInterpolation = false;
            Offset = new Vector3(0, 0, CubeSizeFactor.z - Info.distance);
            Position += Offset;
            if (Controller && Collides(transform.position+Offset, Vector3.forward, CubeSizeMargin.z))
                Controller.Phase = PlayerPhase.Death;
        }
        if (Collides(Vector3.left, out Info, CubeSizeFactor.x)) {
            Movement.GridInterpolation = false;
            Offset = new Vector3(CubeSizeFactor.x - Info.distance, 0, 0);
            Position += Offset;
            if (Controller && Collides(transform.position+Offset, Vector3.right, CubeSizeMargin.x))
                Controller.Phase = PlayerPhase.Death;
        }
        if (Collides(Vector3.down, out Info, CubeSizeFactor.y)) {
            Movement.GridInterpolation = false;
            Offset = new Vector3(0, CubeSizeFactor.y - Info.distance, 0);
            Position += Offset;
            if (Controller && Collides(transform.position+Offset, Vector3.up, CubeSizeMargin.y))
                Controller.Phase = PlayerPhase.Death;
        }
    }

    /// <summary>
    /// Corrects a roll in progress. CurrentDirection is the roll direction, UpVector is the
    /// parent's up, and RightVector, their cross product, is the roll axis. The pivot edge is
    /// probed first and the cube is reparented onto what it stands on. Then obstacles in front of
    /// and behind the rolling faces limit Movement.Angle or end the move, and last the cube is
    /// pushed out sideways.
    /// </summary>
    public void UpdateMoveCollision() {
        bool Parented = transform.parent != null;
        Quaternion ParentRotation = Parented ? transform.parent.rotation : Quaternion.identity;

        Vector3 CurrentDirection = Utilities.DirectionToVector3(Movement.HDirection);
        Vector3 UpVector         = ParentRotation * Vector3.up;
        Vector3 RightVector      = Vector3.Cross(UpVector, CurrentDirection);
        Vector3 LeftVector       = -RightVector;

        // While climbing or descending, the frame is tilted 90° about the roll axis. The sign
        // comes from the integer value of VDirection.
        if (Movement.VDirection != Direction.None) {
            Quaternion Rotation = Quaternion.AngleAxis(-90 * Mathf.Sign((int)Movement.VDirection), RightVector);
            CurrentDirection    = Rotation * CurrentDirection;
            UpVector            = Rotation * UpVector;
        }

        // MoveRotation is the current roll; every probe below is turned by it so the rays follow
        // the cube's present pose.
        Quaternion MoveRotation = Quaternion.AngleAxis(Movement.Angle, RightVector);

        Vector3 AngleDirection = MoveRotation * CurrentDirection;
        Vector3 AngleUpVector  = MoveRotation * UpVector;

        // Ray reach is 1.8 times the 0.49 half-extent, about 0.88 for a unit cube. CubeMargin, a
        // quarter of the half-extent, is the squeeze distance.
        Vector3 CubeSizeFactor = CubeSizeMinusSigma;
        Vector3 CubeMargin     = CubeSizeFactor / 4.0f;
        Vector3 CubeRayFactor  = CubeSizeFactor * 1.8f;

        Vector3 CubeScale  = transform.lossyScale;

        // The two-argument Vector3 sets only x and y. For a unit cube the length is
        // sqrt(0.49²+0.49²) ≈ 0.693.
        float CubeDiag  = new Vector3(CubeSizeFactor.y, CubeSizeFactor.z).magnitude;
        // Minimum clearance kept between the cube centre and the surface under the pivot edge.
        float FrontDiag = 0.7f;

        // Midpoint of the pivot edge, relative to the centre and turned by the current roll.
        // AngleOffset is 95% of it, so probes start just inside the edge.
        Vector3 EdgePoint = MoveRotation * (Movement.RotationPoint1 + 0.5f * (Movement.RotationPoint2 - Movement.RotationPoint1));
        Vector3 LocalOffset = EdgePoint;
        EdgePoint = ParentRotation * EdgePoint;
        Vector3 WorldOffset = ParentRotation * LocalOffset;
        Vector3 AngleOffset = WorldOffset * 0.95f;

        List<CubicCollision> Collisions = new List<CubicCollision>();
        CubicCollision FinalCollision = null;

        // The pivot edge is probed three times: straight at it and turned ±1° about the roll axis,
        // the turned probes reaching 0.1 further. The three are reduced to one result by
        // GetShortestCollision.
        float AngleThreshold = 1.0f;
        Vector3 LeftEdgeVector  = ParentRotation * Quaternion.AngleAxis(-AngleThreshold, RightVector) * LocalOffset;
        Vector3 RightEdgeVector = ParentRotation * Quaternion.AngleAxis( AngleThreshold, RightVector) * LocalOffset;
        Collisions.Clear();
        Collisions.Add(new CubicCollision(this.gameObject, transform.position, WorldOffset,  CubeDiag));
        Collisions.Add(new CubicCollision(this.gameObject, transform.position, LeftEdgeVector, CubeDiag + 0.1f));
        Collisions.Add(new CubicCollision(this.gameObject, transform.position, RightEdgeVector, CubeDiag + 0.1f));
        FinalCollision = CubicCollision.GetShortestCollision(Collisions);

        // With support under the pivot, a hit closer than 0.7 pushes the cube away from the hit
        // voxel's centre (or the object's position). Example: a hit at 0.6 pushes it 0.1.
        // MoveBeginPosition is shifted as well, because SetRotationAngle rebuilds the pose from
        // it.
        if (FinalCollision != null && FinalCollision.Hit) {
            if (FinalCollision.HitInfo.distance < FrontDiag) {
                VoxelChunk chunk = FinalCollision.HitInfo.gameObject.GetComponent<VoxelChunk>();
                Vector3 voxel_pos = chunk ? chunk.GetWorldPosition(FinalCollision.HitInfo.voxel) : FinalCollision.HitInfo.gameObject.transform.position;
                Vector3 final_offset = (transform.position - voxel_pos).normalized * (FrontDiag - FinalCollision.HitInfo.distance);
                Movement.MoveBeginPosition += final_offset;
                transform.position += final_offset;
            }
            Movement.ChangeParent(FinalCollision.HitInfo.gameObject);
        }
        else if (Controller) {
            Controller.ForceFinishMove = true;
            Movement.Velocity = Mathf.Sign(Movement.Angle - 45) * Controller.MaxVelocity;
        }

        // Obstacle ahead: one probe goes from behind the edge along the rolled direction, and one
        // from the edge along the rolled up vector.
        Collisions.Clear();
        Collisions.Add(new CubicCollision(this.gameObject, transform.position - AngleOffset, AngleDirection,  CubeRayFactor.z));
        Collisions.Add(new CubicCollision(this.gameObject, transform.position + AngleOffset, AngleUpVector,  CubeRayFactor.z));
        FinalCollision = CubicCollision.GetShortestCollision(Collisions);
        if (FinalCollision != null && FinalCollision.Hit) {
            Vector3 DistantOrientationVector = CurrentDirection;

            Vector3 collision_point            = FinalCollision.HitRay.GetPoint(FinalCollision.HitInfo.distance);
            Vector3 collision_to_intersection  = collision_point - transform.position;

            Vector3 rotation_plane_normal      = RightVector;
            float   rotation_plane_offset      = Vector3.Dot(collision_to_intersection, rotation_plane_normal);
            Vector3 rotation_plane_point       = transform.position + rotation_plane_normal * rotation_plane_offset + EdgePoint;

            // How far the hit lies beyond the pivot plane along the roll direction, clamped to
            // 0..1.
            float   normal_offset              = Vector3.Dot(DistantOrientationVector, collision_point) - Vector3.Dot(DistantOrientationVector, rotation_plane_point);
            float   normal_offset_to_peak      = Mathf.Clamp(normal_offset, 0, 1);

            // Highest angle the roll can reach before touching the obstacle. With scale 1: d=0
            // gives 0°, d=0.5 gives 90-60=30°, and d=1 gives 90°.
            float   angle_high_at_intersection = 90.0f - Mathf.Acos(normal_offset_to_peak / CubeScale.y) * Mathf.Rad2Deg;

            // Forward rolling stops at the obstacle; a backward velocity is kept.
            if (Movement.Velocity > 0)
                Movement.Velocity = 0;

            // If the obstacle leaves at most 1°, the roll snaps back to 0 and ends; EndMove at 0
            // treats it as undone.
            if (angle_high_at_intersection <= 1.0f) {
                Movement.Angle = 0.0f;
                Movement.UpdateRotationAngle();
                Movement.EndMove();

            }
            else {
                if (Movement.Angle > angle_high_at_intersection) {
                    Movement.Angle = angle_high_at_intersection;
                    Movement.UpdateRotationAngle();
                }

                CombinedRaycastHit FrontHit;
                // A face-on obstacle closer than 0.45 also aborts the roll back to 0.
                if (Collides(FrontVector, out FrontHit, CubeSizeFactor.z) && FrontHit.distance < 0.45f) {
                    Movement.Angle = 0.0f;
                    Movement.UpdateRotationAngle();
                    Movement.EndMove();
                }
            }
        }

        // Mirror of the front case for obstacles behind the rolling cube. Here the angle is the
        // lowest the roll may go back to, and 89° or more completes the roll at 90.
        Collisions.Clear();
        Collisions.Add(new CubicCollision(this.gameObject, transform.position - AngleOffset, -AngleUpVector, CubeRayFactor.z));
        Collisions.Add(new CubicCollision(this.gameObject, transform.position + AngleOffset, -AngleDirection, CubeRayFactor.z));
        FinalCollision = CubicCollision.GetShortestCollision(Collisions);
        if (FinalCollision != null && FinalCollision.Hit) {
            Vector3 DistantOrientationVector = -CurrentDirection;

            Vector3 collision_point            = FinalCollision.HitRay.GetPoint(FinalCollision.HitInfo.distance);
            Vector3 collision_to_intersection  = collision_point - transform.position;

            Vector3 rotation_plane_normal      = RightVector;
            float   rotation_plane_offset      = Vector3.Dot(collision_to_intersection, rotation_plane_normal);
            Vector3 rotation_plane_point       = transform.position + rotation_plane_normal * rotation_plane_offset + EdgePoint;

            float   normal_offset              = Vector3.Dot(DistantOrientationVector, collision_point) - Vector3.Dot(DistantOrientationVector, rotation_plane_point);
            float   normal_offset_to_peak      = Mathf.Clamp(normal_offset, 0, 1);

            // With scale 1: d=0 gives 90°, which completes the roll, and d=0.5 gives 60°, the
            // lowest angle allowed.
            float   angle_high_at_intersection = Mathf.Acos(normal_offset_to_peak / CubeScale.y) * Mathf.Rad2Deg;

            if (Movement.Velocity < 0)
                Movement.Velocity = 0;

            if (angle_high_at_intersection >= 89.0f) {
                Movement.Angle = 90.0f;
                Movement.UpdateRotationAngle();
                Movement.EndMove();
            }
            else {
                if (Movement.Angle < angle_high_at_intersection) {
                    Movement.Angle = angle_high_at_intersection;
                    Movement.UpdateRotationAngle();
                }
                CombinedRaycastHit BackHit;
                if (Collides(-FrontVector, out BackHit, CubeSizeFactor.z) && BackHit.distance < 0.45f) {
                    Movement.Angle = 90.0f;
                    Movement.UpdateRotationAngle();
                    Movement.EndMove();
                }
            }
        }

        // A hit on the left at distance h pushes the cube right by 0.49-h. Something within
        // CubeMargin on the right as well means it is squeezed. The method then returns, skipping
        // the right-side check, even without a controller.
        Collisions.Clear();
        Collisions.Add(new CubicCollision(this.gameObject, transform.position, LeftVector,   CubeSizeFactor.x));
        FinalCollision = CubicCollision.GetShortestCollision(Collisions);
        if (FinalCollision != null && FinalCollision.Hit) {
            Vector3 FinalOffset = (CubeSizeFactor.x - FinalCollision.HitInfo.distance) * RightVector;
            Movement.MoveBeginPosition += FinalOffset;
            transform.position += FinalOffset;

            if (Collides(RightVector, CubeMargin.x)) {
                if (Controller)
                    Controller.Phase = PlayerPhase.Death;
                return;
            }
        }

        // Same as the left case, with the sides swapped.
        Collisions.Clear();
        Collisions.Add(new CubicCollision(this.gameObject, transform.position, RightVector,  CubeSizeFactor.x));
        FinalCollision = CubicCollision.GetShortestCollision(Collisions);
        if (FinalCollision != null && FinalCollision.Hit) {
            Vector3 FinalOffset = (CubeSizeFactor.x - FinalCollision.HitInfo.distance) * RightVector;
            Movement.MoveBeginPosition -= FinalOffset;
            transform.position -= FinalOffset;

            if (Collides(LeftVector, CubeMargin.x)) {
                if (Controller)
                    Controller.Phase = PlayerPhase.Death;
                return;
            }
        }
    }
}
