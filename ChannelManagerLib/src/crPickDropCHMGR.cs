/*
 * Repeats crPickDrop's pick-up and drop-off fields as a distinct struct. Converting means copying
 * each field, and unset values read false, DateTime.MinValue or null.
 */
using System;

namespace ChannelManagerLib
{
    public struct crPickDropCHMGR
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
