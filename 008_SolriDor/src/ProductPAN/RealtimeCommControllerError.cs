namespace SolriDor.ProductPAN
{
    /// <summary>
    /// Controller link states from 0; each sits one below the matching ControllerCommunication_
    /// member of RealTimeError.
    /// </summary>
    public enum RealtimeCommControllerError
    {
        SocketUnrecoverable = 0,
        NoAdapter,
        NoEcho,
        SocketNotConnected,
        SocketNotSending,
        SocketNotReceiving,
        BadResponse,
        BadProtocolVersion,
        BadFirmwareVersion,
        Connected,
    }
}
