/*
 * Plain data holders: one record with a date range, hotel id, type text and a list of room
 * entries, each pairing a room id with an available count.
 */
using System.Collections.Generic;

namespace ChannelManagerLib
{
    public class clsInv
    {
        /// <summary>
        /// Dates are kept as raw strings, with no parsing or format check.
        /// </summary>
        private string _startDate;
        private string _endDate;
        private string _hotelId;
        /// <summary>
        /// Not initialized here, so rooms stays null until a caller assigns a list.
        /// </summary>
        private List<clsInvRooms> _rooms;
        private string _type;

        public string startDate { get => _startDate; set => _startDate = value; }
        public string endDate { get => _endDate; set => _endDate = value; }
        public string hotelId { get => _hotelId; set => _hotelId = value; }
        public List<clsInvRooms> rooms { get => _rooms; set => _rooms = value; }
        public string type { get => _type; set => _type = value; }

    }

    public class clsInvRooms
    {
        private int _available;
        private string _roomId;

        public int available { get => _available; set => _available = value; }
        public string roomId { get => _roomId; set => _roomId = value; }
    }
}
