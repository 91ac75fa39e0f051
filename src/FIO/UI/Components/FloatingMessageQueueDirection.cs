/*
 * Which way a floating message queue stacks: up or down.
 */
namespace FIO.UI.Components
{
    public enum FloatingMessageQueueDirection : int
    {
        up,
        down
    }
}
