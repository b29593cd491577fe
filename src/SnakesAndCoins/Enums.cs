public enum DamageReaction 
    {
        Ignore, // no movement or count reduction
        Move, // actually move player away
        Return, // return player position to last known safe position
        Jump, // make the player jump back (on top of standard reaction)
    }

    public enum BeginMoveInfo
    {
        /// <summary>
        /// All fine.
        /// </summary>
        Ok,
        /// <summary>
        /// Blocked, player potentially ran into a wall.
        /// </summary>
        Block,
        /// <summary>
        /// Fall, player fell into a hole.
        /// </summary>
        Fall,
        /// <summary>
        /// NoEdge, player ran against a wall that does not stick out at the inside corner,
        /// the player should be placed above the wall if this doesn't happen.
        /// </summary>
        NoEdge,
        /// <summary>
        /// Stuck, player ran into a wall at an inside corner
        /// </summary>
        Stuck,
        /// <summary>
        /// WallFalling, player would fall into blocks, but wall falling prevented to fall into blocks.
        /// has to equal Inside in combination with PhysicsMovement.OverrideGround
        /// </summary>
        WallFalling,
        /// <summary>
        /// Moving, move has already been issued, 'overriding' move by not doing something, new issued
        /// by isMoving function implementation because of gravity.
        /// </summary>
        Moving,
    }

    public enum DamageType
    {
        Spike,
        Shot,
        Lazer,
        MovingLazer,
        Heat,
        Snake,
        Bullet,
        ForceStop

    }

    /// <summary>
    /// Opposite directions are negatives of each other and the magnitude names the axis (1 x, 2 y,
    /// 3 z), so negating a value reverses it.
    /// </summary>
    public enum Direction
    {
        Backward = -3,
        Down = -2,
        Left = -1,
        /// <summary>
        /// Being 0, None is also what an unassigned Direction field holds.
        /// </summary>
        None = 0, // this one should be never chosen actively.
        Right = 1,
        Up = 2,
        Forward = 3
    }

    /// <summary>
    /// Left and Right match Direction, but Up and Down use ±3 like Forward and Backward, so a cast
    /// to Direction turns Up into Forward and Down into Backward.
    /// </summary>
    public enum InputKeys
    {
        Down = -3,
        Left = -1,
        None = 0, // this one should be never chosen actively.
        Right = 1,
        Up = 3
    }

    public enum PlayerState 
    {
        LevelBegin, Play, Dead, LevelEnd
    }
