/*
 * Byte codes for server-to-client events, written right after the event marker by
 * Server.PrepareEvent. Values are explicit and skip 2, and testing sits at 200.
 */
namespace Sybelor
{
    public enum EventCode : byte
    {
        frogsUpdated = 1,
        fliesUpdated = 3,
        frogSpawned = 4,
        fliesSpawned = 5,
        frogKilled = 6,
        frogTimedOut = 7,
        flyKilled = 8,
        flyTimedOut = 9,
        pointsUpdated = 10,
        liveRankingUpdated = 11,
        revengeListUpdated = 12,
        endOfGamePhase = 13,
        revenge = 14,
        kill = 15,
        accessFromOtherDevice = 16,
        emoticon = 17,

        testing = 200
    }
}
