/*
 * Compile-time settings shared across the game: code and asset build numbers, the ad reward amount
 * and test-mode switch, per-platform ad game ids, per-platform asset bundle download folders,
 * thresholds named for serializing frog and fly position, rotation and other values, the portal's
 * secure and plain domains, and the sub-server's UDP and WebSocket client ports and peer limit.
 * Being constants, they are baked in at build time, so changing one needs a rebuild.
 */
using UnityEngine;
using FIO.Commons.Enums;

namespace FIO
{
    public static class GlobalSettings
    {
        //version
        public const int codeBuild = 31;
        public const int assetBuild = 7;

        //ADS
        public const int adRewardAmount = 75;
        public const bool adTestMode = false;

        public const string androidGameId = "YOUR_ANDROID_GAME_ID";
        public const string iosGameId = "YOUR_IOS_GAME_ID";

        public const string cdnWin64 = "http://cdn.example/AssetBundles/Win64/";
        public const string cdnMac64 = "http://cdn.example/AssetBundles/Mac64/";
        public const string cdnWebGL = "http://cdn.example/AssetBundles/WebGL/";
        public const string cdnAndroid = "http://cdn.example/AssetBundles/Android/";
        public const string cdnIos = "http://cdn.example/AssetBundles/Ios/";

        //frog,fly
        public const float serializablePositionalThreshold = 0.01f;
        public const float serializableRotationalThreshold = 0.02f;
        public const float serializableGeneralThreshold = 0.01f;

        //urls
        public const string sellerelSecureDomain = "https://portal.example";
        public const string sellerelUnsecureDomain = "http://portal.example";

        public const int subServerClientPort_Udp = 5055;
        public const int subServerClientPort_WebSocket = 9090;
        public const int subServerMaximumPeers = 300;
    }
}
