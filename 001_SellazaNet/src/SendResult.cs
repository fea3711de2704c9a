/*
 * Outcome of a send; each value except Ok names a reason it failed.
 */
namespace Sellaza.Net;

public enum SendResult
{
    Ok,
    MissingTarget,
    InvalidTarget,
    MissingData,
    NotConnected,
    SocketException
}
