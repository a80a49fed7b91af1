/*
 * Pairs pick-up and drop-off settings. Each side has two Boolean flags, a DateTime and two
 * strings, so a default instance reads false, DateTime.MinValue and null.
 */
using System;

namespace ChannelManagerLib
{
    public struct crPickDrop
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
