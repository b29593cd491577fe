/*
 * Declares a save-and-restore contract for resettable objects, plus the player's phase values.
 */
using UnityEngine;

public interface IResetable
{
    bool NeedReset { get; }
    void SaveState();
    void Reset();
}

public enum PlayerPhase
{
    Begin,
    Play,
    Death,
    End,
}
