/*
 * Delivery channel choices; Server casts each value to an int and passes it as the
 * NetworkTransport channel id.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Sybelor.Internals
{
    public enum Channel
    {
        reliable,
        reliableFragmented,
        reliableSequenced,
        unreliable,
        unreliableFragmented,
        unreliableSequenced
    }
}
