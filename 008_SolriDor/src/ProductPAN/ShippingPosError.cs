namespace SolriDor.ProductPAN
{
    /// <summary>
    /// Its only member is 0, so it is also default(ShippingPosError).
    /// </summary>
    public enum ShippingPosError
    {
        Device_ShippingPosition = 0,
    }
}
