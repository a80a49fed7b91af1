/*
 * Keeps the pick-up and drop-off fields of crPickDrop in their own struct type. Defaults are
 * false, DateTime.MinValue and null.
 */
using System;

namespace ChannelManagerLib
{
    public struct crPickDropTC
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
