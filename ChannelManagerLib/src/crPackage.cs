namespace ChannelManagerLib
{
    /// <summary>
    /// Package records of a booking; the booking classes carry them as arrays and read no field.
    /// </summary>
    public struct crPackage { }
    public struct crPackageSTM { }
    public struct crPackageDEDGE { }
}
