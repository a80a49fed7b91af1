/*
 * Internal contract whose one member, crProcessBooking, takes booking data as a single string and
 * returns a bool.
 */
namespace ChannelManagerLib
{
    interface ICRSBooking
    {
        bool crProcessBooking(string cData);
    }
}
