/*
 * A trigger zone that retunes a SnakeBoss's damage, speeds, timings and AI switch while the boss
 * is inside it. The boss's own zone manager picks the highest-priority zone and calls SetActive,
 * which copies only the values whose matching Change flag is set.
 */
using UnityEngine;

public class SnakeBossZone : Zone
{

    public int Damage = 1;
    public float Speed = 2.0f;
    public float RunSpeed = 8.0f;
    public float FallSpeed = 10.0f;
    public float RunDuration = 2.0f;
    public float KODuration = 2.0f;
    public float WaitDuration = 2.0f;
    public float SurprisedDuration = 0.5f;
    public float HideTailDuration = 2.0f;
    public bool EnableAI = true;

    /// <summary>
    /// Each flag selects whether its matching value above is written to the boss; a value whose
    /// flag is unset keeps whatever the boss already had, possibly from an earlier zone.
    /// </summary>
    public bool ChangeDamage;
    public bool ChangeSpeed;
    public bool ChangeRunSpeed;
    public bool ChangeFallSpeed;
    public bool ChangeRunDuration;
    public bool ChangeKODuration;
    public bool ChangeWaitDuration;
    public bool ChangeSurprisedDuration;
    public bool ChangeHideTailDuration;
    public bool ChangeEnableAI;

    // Use this for initialization
    protected override void Start()
    {
        base.Start();
    }

    // Update is called once per frame
    protected override void Update()
    {
        
    }

    public override void SetActive(object sender)
    {
        // Only a SnakeBoss sender is changed; any other sender leaves the boss values untouched.
        if (!(sender is SnakeBoss))
            return;

        SnakeBoss boss = sender as SnakeBoss;
        if (ChangeDamage)
            boss.Damage = Damage;
        if( ChangeSpeed )
            boss.Speed = Speed;
        if( ChangeRunSpeed )
            boss.RunSpeed = RunSpeed; 
        if( ChangeFallSpeed )
            boss.FallSpeed = FallSpeed;
        if( ChangeRunDuration )
            boss.RunDuration = RunDuration; 
        if( ChangeKODuration )
            boss.KODuration = KODuration; 
        if( ChangeSurprisedDuration )
            boss.SurprisedDuration = SurprisedDuration; 
        if( ChangeWaitDuration ) 
            boss.WaitDuration = WaitDuration; 
        if( ChangeHideTailDuration )
            boss.HideTailDuration = HideTailDuration; 
        if( ChangeEnableAI )
            boss.EnableAI = EnableAI;
    }

    /// <summary>
    /// Enter and exit go to the boss's zone manager, so a player passing through this trigger has
    /// no effect.
    /// </summary>
    public override void onTriggerEnter(object sender)
    {
        if (!(sender is SnakeBoss))
            return;
        SnakeBoss boss = sender as SnakeBoss;
        boss.SnakeBossZoneManager.EnteredZone(this);
    }

    public override void onTriggerExit(object sender)
    {
        if (!(sender is SnakeBoss))
            return;
        SnakeBoss boss = sender as SnakeBoss;
        boss.SnakeBossZoneManager.LeftZone(this);
    }
}
