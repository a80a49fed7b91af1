/*
 * Holds a connection string in crConString and creates a clsGDSInter instance in objGdsInter. That
 * instance keeps its own crConString, which this class never sets.
 */
using CommonFunction;
using System.Data.SqlClient;
using Newtonsoft.Json;
using System.Net.Http;
using System.IO.Compression;

namespace ChannelManagerLib
{
    public class clsADOConnect
    {
        string crSql = string.Empty;


        public clsGDSInter objGdsInter = new clsGDSInter();

        string mConnectionString;

        public string crConString
        {
            get
            {
                return mConnectionString;
            }
            set
            {
                mConnectionString = value;
            }
        }

    }

}
