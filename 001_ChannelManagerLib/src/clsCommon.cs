namespace CommonFunction
{
    public class clsCommon
    {
        /// <summary>
        /// FO_CONTROL.CONNECT_IND values of the two connectivity modes in which the room
        /// positions of a registration block are written with the verify status ('V').
        /// </summary>
        public enum ConnectivityMode
        {
            SingleSite = 4,
            Online = 5
        }
    }
}
