namespace SolriDor.ProductPAN
{
    /// <summary>
    /// Sensor kind; Pan is 0 and thus the default, Ceph 1.
    /// </summary>
    public enum StmSensorType
    {
        Pan,
        Ceph,
    }
}
