/*
 * Holds one log record as settable properties, with both dates stored as plain strings rather than
 * parsed date values.
 */
namespace ChannelManagerLib
{
    public class clsInvDetailsLog
    {
        /// <summary>
        /// Starts at zero, while every string property below stays null until assigned.
        /// </summary>
        public int SNo  { get; set; } = 0 ;
        public string CompanyId { get; set; }
        public string HotelCode { get; set; }
        public string ChmgrId { get; set; }
        public string RoomTyId { get; set; }
        public string TrnDate { get; set; }
        public string LogDate { get; set; }
    }
}
