/*
 * Tracks the zones one object is inside and applies the highest-priority one to that object. Enter
 * and leave events keep the list current, and SetActive runs only when the event changes which
 * zone is active.
 */
using System;
using UnityEngine;

using System.Collections.Generic;

public class ZoneManager
{
    private List<Zone> Zones;
    private object Sender;

    public ZoneManager( object sender ) 
    {
        Sender = sender;
        Zones = new List<Zone>();
    }

    public Zone GetActiveZone() 
    {
        if (Zones.Count > 0)
        {
            Zone activeZone = null;
            foreach (Zone zone in Zones)
            {
                // Strict greater-than keeps the earliest-entered zone on a tie; with two zones of
                // Priority 2, the one added first stays active.
                if (activeZone == null || zone.Priority > activeZone.Priority)
                    activeZone = zone;
            }
            return activeZone;
        }
        return null;
    }

    public bool EnteredZone( Zone _Zone ) 
    {

        // A zone already in the list is not added twice, and false is returned.
        if (Zones.Contains(_Zone))
            return false;

        Zones.Add(_Zone);
        if (_Zone == GetActiveZone())
        {
            _Zone.SetActive(Sender);
            return true;
        }
        return false;
    }

    public bool LeftZone( Zone _Zone ) 
    {
        Zone prevActive = GetActiveZone();
        Zones.Remove(_Zone);
        // Leaving a zone that was not active, or leaving the last zone, applies nothing, so the
        // sender keeps the settings it last received.
        if (_Zone == prevActive && Zones.Count > 0)
        {
            GetActiveZone().SetActive(Sender);
            return true;
        }
        return false;
    }
}
