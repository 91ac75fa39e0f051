/*
 * Eight leaderboard kinds, from world, continent, country and friends scopes to record categories.
 */
using FIO.UI.Enums;

namespace FIO.UI.Components.Players
{
    public enum LeaderboardType : int
    {
        world,
        continent,
        country,
        friends,
        bestScore,
        bestMultiplier,
        mostFlies,
        mostFrogs
    }
}
