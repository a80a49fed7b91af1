/*
 * Stores the pick-up and drop-off flags, times and strings laid out like crPickDrop. Unset fields
 * read false, DateTime.MinValue or null.
 */
using System;

namespace ChannelManagerLib
{
    public struct crPickDropRTR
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
