/*
 * Byte keys identifying each frog field in network data. The numbering has gaps, with 7 and 13
 * unused, so the keys are not contiguous.
 */
namespace FIO.Server.Enums
{
    public static class FrogDataKeys
    {
        public const byte networkId = 0;
        public const byte name = 1;
        public const byte assetName = 2;
        public const byte collectionState = 3;
        public const byte collectionPosX = 4;
        public const byte collectionPosY = 5;
        public const byte flies = 6;
        public const byte jumpPosX = 8;
        public const byte jumpPosY = 9;
        public const byte rotY = 10;
        public const byte playerId = 11;
        public const byte autoRotate = 12;
        public const byte currentPosX = 14;
        public const byte currentPosY = 15;
    }
}
