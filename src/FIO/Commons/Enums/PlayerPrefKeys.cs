/*
 * Key strings for storing the user session and nickname in player preferences.
 */
using UnityEngine;

namespace FIO.Commons.Enums
{
    public static class PlayerPrefKeys
    {
        public const string user_session = "user_session";
        public const string user_nickname = "user_nickname";
    }
}
