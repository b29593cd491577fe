/*
 * When triggered, queues a path of unit moves on the boss: each waypoint adds its direction to the
 * boss queue Length times, in array order. In the editor, the same path is drawn as joined line
 * segments that start at this trigger.
 */
using UnityEngine;
using System;

[Serializable]
public class SnakeBossWayPoint
{
    public int Length;
    public Direction MoveDirection;
    
}

public class SnakeBossMoveDirectionTrigger : SnakeBossTrigger 
{
	public SnakeBossWayPoint[] Directions;
	
    public override void OnDrawGizmos()
    {
        if (Directions == null) {
            return;
        }
        Vector3 StartPosition = transform.position;
        foreach (SnakeBossWayPoint Point in Directions) {
            Vector3 EndPosition = StartPosition + Utilities.DirectionToVector3(Point.MoveDirection) * Point.Length;
            Vector3 LineColor = EndPosition - StartPosition;
            // The segment vector itself is used as the colour, so segments in different directions
            // draw in different colours.
            Gizmos.color = new Color(LineColor.x, LineColor.y, LineColor.z);
            Gizmos.DrawLine(StartPosition, EndPosition);
            // Each segment starts where the previous one ended, matching the order in which
            // Activate queues the moves.
            StartPosition = EndPosition;
        }
    }
	
	protected override void Activate (SnakeBoss BossComponent)
	{
        if (Directions == null) {
            return;
        }
	    foreach (SnakeBossWayPoint Point in Directions) {
            for (int l = 0; l < Point.Length; l++) {
                BossComponent.AddToQueue(Point.MoveDirection);
            }
        }
	}
}
