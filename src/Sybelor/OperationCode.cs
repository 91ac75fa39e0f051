/*
 * Byte codes for client requests, read by Server.OnOperationRequest and passed to the peer
 * handler.
 */
namespace Sybelor
{
    public enum OperationCode : byte
    {
        getRoomData = 3,
        setFrogHeading = 4,
        jumpFrog = 5,
        playerFrogSpawn = 6,
        emoticon = 7,
        playerFrogSpawn_NEW = 8,
        setGameToken = 9,

        testing = 200
    }
}
