namespace SolriDor.ProductPAN
{
    /// <summary>
    /// Implicit zero-based values with None first and Success last; order is the numeric code.
    /// </summary>
    public enum StmSensorError
    {
        None,
        ResetRequired,
        IncorrectImageLength,
        CloseRequired,
        RetransmitRequired,
        CalibrationRequired,
        ConsumerRequired,
        VoltageIncreaseRequired,
        VoltageDecreaseRequired,
        WrongXMLVersion,
        WrongXMLFile,
        Success
    }
}
