/*
 * Holds plain string records with no logic of their own. clsFoMain carries three values through
 * FoRno, FoReserveNo and FoSts, and clsResStatus carries one value through STATUS.
 */
namespace ChannelManagerLib.RoomPriceGenie
{
    public class clsFoMain
    {
        private string _foRno;
        private string _foReserveNo;
        private string _foSts;

        public string FoRno
        {
            get { return _foRno; }
            set { _foRno = value; }
        }

        public string FoReserveNo
        {
            get { return _foReserveNo; }
            set { _foReserveNo = value; }
        }

        public string FoSts
        {
            get { return _foSts; }
            set { _foSts = value; }
        }
    }



    /// <summary>
    /// STATUS only stores and returns _Status, so it reads null until set and never trims or checks
    /// the value.
    /// </summary>
    public class clsResStatus
    {
        private string _Status;
        public string STATUS
        {
            get
            {
                return this._Status;
            }
            set
            {
                this._Status = value;
            }
        }
    }
}
