/*
 * States of a network connection, starting from never connected.
 */
namespace Belvatix.Network
{
    enum ConnectionState
    {
        WasNeverConnected = 0,
        Connecting,
        Connected,
        Disconnected,
        Failed
    }
}
