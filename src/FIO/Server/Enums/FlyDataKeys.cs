/*
 * Byte keys for a fly's fields: target frog id and start X, Y.
 */
namespace FIO.Server.Enums
{
    public static class FlyDataKeys
    {
        public const byte targetFrogId = 0;
        public const byte startPosX = 1;
        public const byte startPosY = 2;
    }
}
