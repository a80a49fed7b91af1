/*
 * Holds the crPickDrop fields in its own value type, so assignment copies them all. Defaults are
 * false, DateTime.MinValue and null.
 */
using System;

namespace ChannelManagerLib
{
    public struct crPickDropSNX
    {
        public Boolean crPickReq;
        public Boolean crPickChr;
        public DateTime crPickDtTm;
        public string crPickFl;
        public string crPickMode;
        public Boolean crDropReq;
        public Boolean crDropChr;
        public DateTime crDropDtTm;
        public string crDropFl;
        public string crDropMode;
    }
}
