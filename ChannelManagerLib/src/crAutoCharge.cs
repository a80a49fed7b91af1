namespace ChannelManagerLib
{
    /// <summary>
    /// Auto-charge records of a booking; the booking classes carry them as arrays and read no field.
    /// </summary>
    public struct crAutoCharge { }
    public struct crAutoChargeSTM { }
    public struct crAutoChargeDEDGE { }
}
