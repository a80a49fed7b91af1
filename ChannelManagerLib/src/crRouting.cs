namespace ChannelManagerLib
{
    /// <summary>
    /// Arrival (1) and departure (2) routing records of a booking; the booking classes carry them as arrays and read no field.
    /// </summary>
    public struct crRouting1 { }
    public struct crRouting2 { }
    public struct crRouting1STM { }
    public struct crRouting2STM { }
    public struct crRouting1DEDGE { }
    public struct crRouting2DEDGE { }
}
