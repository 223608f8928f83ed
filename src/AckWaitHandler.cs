/*
 * Tracks acknowledgement of a set of message GUIDs, with one flag per GUID, and every flag starts
 * unacknowledged.
 */
using UnityEngine;
using System.Collections.Generic;

public class AckWaitHandler
{
    public List<System.Guid> waitingGuids;
    public bool[] acknowledged;
        
    public AckWaitHandler(List<System.Guid> messageGuids)
    {
        this.waitingGuids = new List<System.Guid>(messageGuids);
        // Flag i belongs to waitingGuids[i]; copying the list keeps later changes to the caller's
        // list from breaking that pairing.
        this.acknowledged = new bool[this.waitingGuids.Count];
        for (int i = 0; i < acknowledged.Length; i++)
            acknowledged[i] = false;
    }

    public AckWaitHandler(System.Guid messageGuid) : this(new List<System.Guid> { messageGuid })
    {
    }
}
