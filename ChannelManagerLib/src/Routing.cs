/*
 * Data classes with string properties only. Routing holds a list of Splits and a list of Route
 * entries, and no type carries logic or checks. Dates, amounts and percentages are all kept as
 * text, so any caller that needs numbers or dates parses them itself.
 */
using System.Collections.Generic;

namespace ChannelManagerLib
{
    /// <summary>
    /// The bill splits and routes the booking classes hand to clsCommonData.fnCreateRouting,
    /// which reads them back as JSON (so the member names are the JSON keys).
    /// </summary>
    public class Routing
    {
        /// <summary>
        /// Neither list is created by the class; on a new Routing both stay null until set.
        /// </summary>
        public List<Splits> Split { get; set; }
        public List<Route> Route { get; set; }
    }

    /// <summary>
    /// One bill split with its payer, address and guest details, every value a string.
    /// </summary>
    public class Splits
    {
        public string Split { get; set; }
        public string Type { get; set; }
        public string Bill_Name { get; set; }
        public string Settlement { get; set; }
        public string Extensions { get; set; }
        public string Add1 { get; set; }
        public string Add2 { get; set; }
        public string Add3 { get; set; }
        public string Add4 { get; set; }
        public string PostCd { get; set; }
        public string PartyId { get; set; }
        public string GID { get; set; }
        public string Guest_Sno { get; set; }
        public string Trv_Agent { get; set; }
        public string SrcId { get; set; }
        public string RoomNo { get; set; }
        public string UserId { get; set; }
        public string Title { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string ArrivalDt { get; set; }
        public string DepartureDt { get; set; }
    }

    /// <summary>
    /// One routing entry with its assignment, date range and revenue fields, every value a string.
    /// </summary>
    public class Route
    {
        public string Type { get; set; }
        public string Assign_To { get; set; }
        public string Entire_Stay { get; set; }
        public string Start_Dt { get; set; }
        public string End_Dt { get; set; }
        public string GroupId { get; set; }
        public string Revenue { get; set; }
        public string Percentage { get; set; }
        public string ixSplitToNo { get; set; }
        public string ixSplitTax { get; set; }
    }
}
