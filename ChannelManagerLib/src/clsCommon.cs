namespace CommonFunction
{
    public class clsCommon
    {
        /// <summary>
        /// FO_CONTROL.CONNECT_IND values of the two connectivity modes in which the room
        /// positions of a registration block are written with the verify status ('V'); the other
        /// channels' amend paths remove those rows for the same two values, 1 and 4.
        /// </summary>
        public enum ConnectivityMode
        {
            SingleSite = 1,
            Online = 4
        }
    }
}
