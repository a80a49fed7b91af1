/*
 * Plain data holders describe a booking. clsRes carries booking-level identifiers and status plus
 * a list of clsRoomStay entries. Each room stay holds its own room and rate codes, dates, a
 * clsOccupancy head count, a clsPrimaryGuest and a list of clsPrices. Every property passes
 * straight through to a private field with no validation or conversion, so whatever a caller
 * assigns is read back unchanged. The classes have no access modifier, so they are internal and
 * only this assembly can create them.
 */
using System.Collections.Generic;
using System.Data.OleDb;
using ADODB;
using EncryptDecypt;
using System.Net.NetworkInformation;
using System.Net.Mail;
using System.Net.Mime;
using WinMail;
using LangTransLib;
using CommonFunction;
using wsInit;
using System.Data.SqlClient;
using Newtonsoft.Json;
using System.Net.Http;
using ChannelManagerLib;
namespace ChannelManagerLib.Ixtenix
{
    class clsMaster
    {

    }
    class clsRes
    {

        string pbooking_status;
        string photel_id;
        string pbooking_id;
        string pbooked_on;
        string pchannel_code;
        string pbooking_ref_id;
        string pbooking_comment;
        List<clsRoomStay> protstay;
        public string booking_status { get => pbooking_status; set => pbooking_status = value; }
        public string hotel_id { get => photel_id; set => photel_id = value; }
        public string booking_id { get => pbooking_id; set => pbooking_id = value; }
        /// <summary>
        /// booked_on is held as a string, so no date parsing or format check happens here and the
        /// text stays exactly as assigned.
        /// </summary>
        public string booked_on { get => pbooked_on; set => pbooked_on = value; }
        public string channel_code { get => pchannel_code; set => pchannel_code = value; }
        public string booking_ref_id { get => pbooking_ref_id; set => pbooking_ref_id = value; }
        public string booking_comment { get => pbooking_comment; set => pbooking_comment = value; }

        /// <summary>
        /// protstay starts as null because nothing here creates the list, so a caller must assign a
        /// List before adding room stays, or rooms_stay.Add throws a NullReferenceException.
        /// </summary>
        public List<clsRoomStay> rooms_stay { get => protstay; set => protstay = value; }
    }

    class clsRoomStay
    {
        string pinternal_id;
        string psegment;
        string prsource;
        string proom_code;
        string prate_code;
        string pno_of_rooms;
        string proom_no;
        string parrival;
        string pdeparture;
        string pguest_comment;
        clsOccupancy poccupancy ;
        clsPrimaryGuest pprimary_guest;
        List<clsPrices> pprices;

        public string internal_id { get => pinternal_id; set => pinternal_id = value; }
        public string segment { get => psegment; set => psegment = value; }
        public string source { get => prsource; set => prsource = value; }
        public string room_code { get => proom_code; set => proom_code = value; }
        public string rate_code { get => prate_code; set => prate_code = value; }
        /// <summary>
        /// no_of_rooms, arrival and departure are strings, unlike the int head counts in
        /// clsOccupancy, so any arithmetic or date comparison on them needs an explicit parse by
        /// the caller.
        /// </summary>
        public string no_of_rooms { get => pno_of_rooms; set => pno_of_rooms = value; }
        public string room_no { get => proom_no; set => proom_no = value; }
        public string arrival { get => parrival; set => parrival = value; }
        public string departure { get => pdeparture; set => pdeparture = value; }
        public string guest_comment { get => pguest_comment; set => pguest_comment = value; }
        /// <summary>
        /// occupancy, primary_guest and prices are null until assigned, so reading occupancy.adults
        /// on a freshly created clsRoomStay throws.
        /// </summary>
        public clsOccupancy occupancy { get => poccupancy; set => poccupancy = value; }
        public clsPrimaryGuest primary_guest { get => pprimary_guest; set => pprimary_guest = value; }
        public List<clsPrices> prices { get => pprices; set => pprices = value; }
    }
    class clsOccupancy
    {
        /// <summary>
        /// Unset counts default to 0, so an occupancy with nothing assigned reads as zero adults
        /// and zero children.
        /// </summary>
        int padults;
        int pchildrens;
        public int adults { get => padults; set => padults = value; }
        public int childrens { get => pchildrens; set => pchildrens = value; }
    }
    class clsPrimaryGuest
    {
        string ptitle;
        string pgender;
        string pfirst_name;
        string plast_name;
        string pemail;
        string pphone;
        clsAddress paddress;
        public string title { get => ptitle; set => ptitle = value; }
        public string gender { get => pgender; set => pgender = value; }
        public string first_name { get => pfirst_name; set => pfirst_name = value; }
        public string last_name { get => plast_name; set => plast_name = value; }
        public string email { get => pemail; set => pemail = value; }
        public string phone { get => pphone; set => pphone = value; }
        /// <summary>
        /// address is null until a clsAddress is assigned, so reading its members without that
        /// check throws.
        /// </summary>
        public clsAddress address { get => paddress; set => paddress = value; }
    }
}
