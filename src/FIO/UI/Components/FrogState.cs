/*
 * Frog availability for a player: playable, buyable or limited.
 */
namespace FIO.UI.Components
{
    public enum FrogState : int
    {
        playable,
        buyable,
        limited
    }
}
