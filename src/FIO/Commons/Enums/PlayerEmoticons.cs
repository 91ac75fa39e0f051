/*
 * String constants naming the three player emoticon settings: all, friends only, or disabled.
 */
using UnityEngine;

namespace FIO.Commons.Enums
{
    public static class PlayerEmoticons
    {
        public const string all = "all";
        public const string friends_only = "friends_only";
        public const string disabled = "disabled";
    }
}
