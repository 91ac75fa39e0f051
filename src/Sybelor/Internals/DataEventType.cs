/*
 * Leading byte of each message: connect, request, response or event.
 */
namespace Sybelor.Internals
{
    public enum DataEventType : byte
    {
        connect,
        request,
        response,
        @event
    }
}
