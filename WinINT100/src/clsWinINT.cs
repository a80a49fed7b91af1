/*
 * Turns room and guest events into fixed-width EPABX command strings queued as rows in
 * TL_TEMP_DATA, and mirrors room occupancy and guest details into the AAFC0M0041 table. Settings
 * is the entry point. A non-empty oth1 stores the status arguments in static fields and runs
 * prcCreate41; otherwise it calls fnUpdateEPABXGuestInfo. That method reads the exchange model and
 * dial settings through fnGetModelId, builds a model-specific string or hands BPLSIGMA work to
 * prcSendMultipleCmd, and writes each string through fnCreateRecord. Most working state sits in
 * static fields shared by every instance, so the order of calls decides which values each method
 * sees.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using wsInit;
using System.Collections;

namespace WinINT100
{
    /// <summary>
    /// Callers must set the connection string and company before any other call, either through the
    /// properties or through Settings. Every query method builds its own DBCon or DBConTrn from
    /// constr and filters on Company_Id.Trim(), so a null Company_Id makes those methods throw
    /// NullReferenceException before any SQL runs.
    /// </summary>
    public class clsWinINT
    {
        /// <summary>
        /// Connection string passed to every DBCon and DBConTrn that the methods below create.
        /// Nothing here opens a long-lived connection: each method, and each helper it calls,
        /// constructs a fresh connection object from this value.
        /// </summary>
        string constr;
        string userid;
        /// <summary>
        /// Company key placed, trimmed and quote-escaped, in every WHERE clause and written as
        /// COMPANY_ID in inserted and updated rows. Some queries upper-case it first and others do
        /// not, so its stored case matters to which rows match.
        /// </summary>
        string Company_Id;
        string Db_Type;
        /// <summary>
        /// Apart from the ERRMSG setter, this is written only when fnUpdateEPABXGuestInfo finds no
        /// EPABX model. Callers can read it through ERRMSG after a 0 return to tell that case apart
        /// from the skipped-room case, which also returns 0 but leaves this value unchanged.
        /// </summary>
        string ErrMsg;

        public string CONSTR
        {
            get { return constr; }
            set { constr = value; }
        }

        public string USERID
        {
            get { return userid; }
            set { userid = value; }
        }

        public string COMPANY_ID
        {
            get { return Company_Id; }
            set { Company_Id = value; }
        }

        public string DB_TYPE
        {
            get { return Db_Type; }
            set { Db_Type = value; }
        }

        public string ERRMSG
        {
            get { return ErrMsg; }
            set { ErrMsg = value; }
        }

        /// <summary>
        /// Settings fills these status fields from oth1 to Oth5 and prcCreate41 reads them;
        /// fnGetGuestName also writes the name fields. Being static, they are shared by all
        /// instances and keep their previous values whenever a later Settings call passes an empty
        /// string for the matching argument, so a call that omits Oth3 reuses the last lRegNo.
        /// </summary>
        static string sStatus;
        static string sRoomNo;
        static long lRegNo;
        static string sToRoomNo;
        static string sDepDt;
        static string sUserId;
        static string sFirstNm;
        static string sLastNm;
        static string pGstNm;
        static string GstTitle;
        /// <summary>
        /// fnUpdateEPABXGuestInfo resets these three at its start. ReturnValue mirrors the value
        /// that method returns, and ExitFlagSet is set to true after each record is written through
        /// fnCreateRecord, both in that method and in prcSendMultipleCmd.
        /// </summary>
        static int MsgSentCount;
        static int ReturnValue;
        static bool ExitFlagSet;

        /// <summary>
        /// fnGetModelId fills DEF_DIAL_SETGS, C_IND and C_ID from TL_CONTROL. CC_Reg_No is copied
        /// from the registration argument before any command is built, C_String holds the most
        /// recently built command, and IP_Address and Socket_No receive the TL_CONTROL address
        /// values whenever a send path loads them.
        /// </summary>
        static string DEF_DIAL_SETGS;
        static int C_IND;
        static string C_ID;
        static long CC_Reg_No;
        static string C_String;
        static string IP_Address;
        static string Socket_No;

        /// <summary>
        /// Doubles each single quote so a value can sit inside a quoted SQL literal built by
        /// concatenation; for example O'NEIL becomes O''NEIL. A null input returns null, and C#
        /// string concatenation turns that null into an empty string inside the finished query
        /// text.
        /// </summary>
        private static string fnSqlStr(string value)
        {
            if (value == null) return null;
            return value.Replace("'", "''");
        }

        /// <summary>
        /// Two modes chosen by oth1. With a non-empty oth1 the status arguments go into static
        /// fields and prcCreate41 updates AAFC0M0041; with an empty oth1 the guest arguments go to
        /// fnUpdateEPABXGuestInfo to queue EPABX commands. DbType is kept only as text. The
        /// connection and company fields are assigned first because both paths depend on them.
        /// </summary>
        public void Settings(string Comp_Id, string Connect, int DbType, string UserId, long C_REG_NO,
            string C_Room_No, string C_Guest_Nm, string C_Type, string C_Outward_Dial, string C_Wake_Tm,
            string oth1, string oth2, string Oth3, string Oth4, string Oth5)
        {
            Company_Id = Comp_Id;
            constr = Connect;
            Db_Type = DbType.ToString();
            userid = UserId;

            // A null oth1 also passes this test, since null differs from the empty string; sStatus
            // then becomes null, and prcCreate41 matches none of its status values and closes its
            // connection with false after running its two indicator queries.
            if (oth1 != "")
            {
                sStatus = oth1;
                if (oth2 != "") sRoomNo = oth2;
                // Convert.ToInt64 needs numeric text here. A non-numeric Oth3 throws
                // FormatException from this method, before prcCreate41 runs, because nothing in
                // Settings catches it. An empty Oth3 skips the parse and leaves the previous
                // static lRegNo in place.
                if (Oth3 != "") lRegNo = Convert.ToInt64(Oth3);
                if (Oth4 != "") sToRoomNo = Oth4;
                if (Oth5 != "") sDepDt = Oth5;
                // For status 2 and 5, Oth4 carries the user id instead of a target room. sToRoomNo
                // is cleared so no target room from an earlier call remains in the shared static
                // field while these statuses run.
                if (sStatus == "2" || sStatus == "5")
                {
                    sUserId = Oth4;
                    sToRoomNo = "";
                }
                // prcCreate41 takes no arguments and reads only the static status fields plus
                // constr and Company_Id, so every assignment above has to happen before this call.
                prcCreate41();
            }
            else
            {
                // oth2 is handed on in the oth1 position, so fnUpdateEPABXGuestInfo receives the
                // second extra argument; the reassignment only changes this local copy of oth1.
                oth1 = oth2;
                // The int result is discarded here. Callers of Settings can only tell what
                // happened through ERRMSG or through the rows written to TL_TEMP_DATA.
                int retun = fnUpdateEPABXGuestInfo(C_REG_NO, C_Room_No, C_Guest_Nm, C_Type, C_Outward_Dial, C_Wake_Tm, oth1);
            }
        }

        /// <summary>
        /// Returns 0 when a C or O request names a room whose category is not R, or when no EPABX
        /// model is configured; 1 after handing BPLSIGMA requests to prcSendMultipleCmd; otherwise
        /// 9 after queuing the built string. ALCATELOHLV and FCS strings are assembled from
        /// space-padded fixed-width fields chosen by C_Type, and for ALCATELOHLV type C two more
        /// strings follow the main one.
        /// </summary>
        public int fnUpdateEPABXGuestInfo(long C_REG_NO, string C_Room_No, string C_Guest_Nm, string C_Type,
            string C_Outward_Dial, string C_Wake_Tm, string oth1)
        {
            string str;
            string Nw_Room_No = "";
            string Nw_Guest_Nm;
            string Epbx_Model;
            string MakeRoom = "";
            string MakeName = "";
            string MakeDial = "";
            // One DBCon serves this method's own queries; fnGetModelId, fnGetExtensionId and
            // fnCreateRecord each build their own connection object from the same constr.
            DBCon objCon = new DBCon(constr);
            

            // The shared counters are cleared on every call so a value left over from an earlier
            // call, possibly on another instance, is not returned by mistake.
            MsgSentCount = 0;
            ReturnValue = 0;
            ExitFlagSet = false;

            // For C and O, a room found in FO_ROOM with Room_Cat_Id other than R ends the call
            // with 0 and queues nothing. A room that is absent from FO_ROOM, or whose category is
            // R, carries on to the model lookup.
            if (C_Type == "C" || C_Type == "O")
            {
                str = "Select Room_no from FO_ROOM Where Company_Id ='" + fnSqlStr(Company_Id.Trim()) +
                        "' and Room_Cat_Id <> 'R' and Room_No ='" + fnSqlStr(C_Room_No) + "'";

                DataTable ds = objCon.GetDatatable(str);
                if (ds != null && ds.Rows.Count > 0)
                {
                    int intReturn = 0;
                    ReturnValue = intReturn;
                    return intReturn;
                }
            }
            // fnGetModelId has to run before the switch: besides returning the model it fills
            // DEF_DIAL_SETGS, read by the ALCATELOHLV type C string, and C_IND, read by
            // fnGetGuestName in the BPLSIGMA path. With no TL_CONTROL row the model is empty and
            // the method returns 0 here.
            Epbx_Model = fnGetModelId();
            if (Epbx_Model == "")
            {
                ErrMsg = "EPABX Model Is Not Defined in Telephone Module";
                int intReturn = 0;
                ReturnValue = intReturn;
                return intReturn;
            }


            // The registration number is copied into the static CC_Reg_No before the switch
            // because prcSendMultipleCmd, the FCS strings and fnCreateRecord's callers read the
            // static field rather than this parameter.
            CC_Reg_No = C_REG_NO;
            switch (Epbx_Model)
            {
                // BPLSIGMA returns 1 straight after the delegate call, so the TL_CONTROL read and
                // record writes further down in this method do not run for it; prcSendMultipleCmd
                // loads those values and writes its own records, one per matching extension.
                case "BPLSIGMA":
                    prcSendMultipleCmd(C_Type, C_Room_No, C_Guest_Nm, C_Wake_Tm,
                        C_Outward_Dial, Epbx_Model, C_REG_NO, "", "");
                    ReturnValue = 1;
                    return ReturnValue;
                case "ALCATELOHLV":
                    // For C and O the room number is swapped for its TL_EXTN extension id; when no
                    // rate type R extension matches, fnGetExtensionId returns the room number
                    // unchanged, so the command still carries a usable identifier.
                    if (C_Type == "C" || C_Type == "O")
                    {
                        C_Room_No = fnGetExtensionId(C_Room_No);
                    }

                    Nw_Room_No = C_Room_No;
                    // Names of 20 characters or more are cut to their first 20, and the result is
                    // upper-cased, so a 25-letter name keeps letters 1 to 20 only.
                    if (C_Guest_Nm.Length < 20) Nw_Guest_Nm = C_Guest_Nm;
                    else Nw_Guest_Nm = C_Guest_Nm.Substring(0, 20);
                    Nw_Guest_Nm = Nw_Guest_Nm.ToUpper();


                    switch (C_Type)
                    {
                        case "C":
                            MakeRoom = "";
                            MakeName = "";
                            MakeDial = "";
                            string Room = Nw_Room_No.Trim();

                            // The room is right-aligned in five columns by prefixing spaces: 101
                            // has length 3, padlen is 2, and MakeRoom becomes two spaces followed
                            // by 101. A room of five characters or more is kept whole, which
                            // lengthens the command instead of cutting it.
                            if (Room.Length < 5)
                            {
                                int blanklen = Room.Trim().Length;
                                int padlen = 5 - blanklen;
                                string blnk = "";
                                blnk = blnk.PadLeft(padlen);
                                MakeRoom = blnk + Room.Trim();
                            }
                            else
                            {
                                MakeRoom = Room.Trim();
                            }
                            
                            // making chr(20) ie 20 spaces
                            if (Nw_Guest_Nm.Length < 20)
                            {
                                // The length test uses the untrimmed name while the padding uses
                                // the trimmed one, so the field ends exactly 20 wide. For example
                                // ANN followed by a space has length 4; trimmed it is 3, padlen is
                                // 17, and MakeName is ANN plus 17 spaces.
                                int blanklen = Nw_Guest_Nm.Trim().Length;
                                int padlen = 20 - blanklen;
                                string blnk = "";
                                blnk = blnk.PadRight(padlen);
                                MakeName = Nw_Guest_Nm.Trim() + blnk;
                            }
                            else
                            {
                                MakeName = Nw_Guest_Nm.Trim();
                            }

                            // making chr(56) + prm_def_dial_sett
                            if (DEF_DIAL_SETGS.Trim().Length < 2)
                            {
                                // blnk holds only spaces, so PadLeft still puts them after the
                                // dial value: 3 becomes 3 followed by one space, and an empty
                                // setting becomes two spaces. A setting of two or more characters
                                // is used as read, which fnGetModelId has already trimmed.
                                int blanklen = DEF_DIAL_SETGS.Trim().Length;
                                int padlen = 2 - blanklen;
                                string blnk = "";
                                blnk = blnk.PadLeft(padlen);
                                MakeDial = DEF_DIAL_SETGS.Trim() + blnk;
                            }
                            else
                            {
                                MakeDial = DEF_DIAL_SETGS;
                            }

                            // The A command is the 5-wide room, a space, the 20-wide name, a 1
                            // followed by spaces, the 2-wide dial setting, and a run of spaces
                            // ending in 0. Because the field widths are fixed, a room or name
                            // longer than its width shifts every later field to the right.
                            C_String = "A" + MakeRoom + " " + MakeName + "1        " +
                            MakeDial + "               0";
                            break;
                        case "W":
                            // Same five-column right alignment as in type C: a room of 12 has
                            // length 2, padlen 3, and becomes three spaces followed by 12.
                            if (Nw_Room_No.Trim().Length < 5)
                            {
                                int blanklen = Nw_Room_No.Trim().Length;
                                int padlen = 5 - blanklen;
                                string blnk = "";
                                blnk = blnk.PadLeft(padlen);
                               MakeRoom = blnk + Nw_Room_No.Trim();
                            }
                            else
                            {
                                MakeRoom = Nw_Room_No.Trim();
                            }

                            if (C_Wake_Tm.Length == 0)
                            {
                                // The P command is the 5-wide room followed by a fixed run of
                                // spaces, so its length depends only on the room width.
                                C_String = "P" + MakeRoom + "                         ";
                            }
                            else
                            {
                                C_String = "P" + MakeRoom + "                         ";
                            }
                             break;
                        case "D":
                            if (Nw_Room_No.Trim().Length < 5)
                            {
                                int blanklen = Nw_Room_No.Trim().Length;
                                int padlen = 5 - blanklen;
                                string blnk = "";
                                blnk = blnk.PadLeft(padlen);
                                MakeRoom = blnk + Nw_Room_No.Trim();
                            }
                            else
                            {
                                MakeRoom = Nw_Room_No.Trim();
                            }

                            // making chr(20) ie 20 spaces
                            if (Nw_Guest_Nm.Length < 20)
                            {
                                int blanklen = Nw_Guest_Nm.Trim().Length;
                                int padlen = 20 - blanklen;
                                string blnk = "";
                                blnk = blnk.PadRight(padlen);
                                MakeName = Nw_Guest_Nm.Trim() + blnk;
                            }
                            else
                            {
                                MakeName = Nw_Guest_Nm.Trim();
                            }

                            // Unlike the type C dial, this test uses the untrimmed outward dial
                            // length; a one-character dial such as 5 becomes 5 followed by one
                            // space, and two or more characters are used unpadded and untrimmed.
                            if (C_Outward_Dial.Length < 2)
                            {
                                int blanklen = C_Outward_Dial.Trim().Length;
                                int padlen = 2 - blanklen;
                                string blnk = "";
                                blnk = blnk.PadLeft(padlen);
                                MakeDial = C_Outward_Dial.Trim() + blnk;
                            }
                            else
                            {
                                MakeDial = C_Outward_Dial;
                            }

                            // The M command shares the room and name layout of the A command, but
                            // takes its dial field from C_Outward_Dial instead of DEF_DIAL_SETGS
                            // and ends with spaces rather than a 0.
                            C_String = "M" + MakeRoom + " " + MakeName + "1        " +
                            MakeDial + "                ";
                            break;
                        case "O":
                            if (Nw_Room_No.Trim().Length < 5)
                            {
                                int blanklen = Nw_Room_No.Trim().Length;
                                int padlen = 5 - blanklen;
                                string blnk = "";
                                blnk = blnk.PadLeft(padlen);
                                MakeRoom = blnk + Nw_Room_No.Trim();
                            }
                            else
                            {
                                MakeRoom = Nw_Room_No.Trim();
                            }

                            // The O command is only the letter D and the padded room, so for
                            // extension 101 it reads D, two spaces, then 101.
                            C_String = "D" + MakeRoom;
                            break;
                    }
                    break;
                case "FCS":
                    if (C_Type == "C" || C_Type == "O")
                    {
                        C_Room_No = fnGetExtensionId(C_Room_No);
                    }

                    Nw_Room_No = C_Room_No;
                    // FCS allows 30 name characters instead of 20; longer names are cut to 30 and
                    // upper-cased before padding.
                    if (C_Guest_Nm.Length < 30) Nw_Guest_Nm = C_Guest_Nm;
                    else Nw_Guest_Nm = C_Guest_Nm.Substring(0, 30);
                    Nw_Guest_Nm = Nw_Guest_Nm.ToUpper();

                    MakeRoom = "";
                    // FCS left-aligns the room in six columns with trailing spaces, so 101 becomes
                    // 101 followed by three spaces. The length test uses the untrimmed value while
                    // the padding uses the trimmed one, as with the names.
                    if (Nw_Room_No.Length < 6)
                    {
                        int blanklen = Nw_Room_No.Trim().Length;
                        int padlen = 6 - blanklen;
                        string blnk = "";
                        blnk = blnk.PadRight(padlen);
                        MakeRoom = Nw_Room_No.Trim() + blnk;
                    }
                    else
                    {
                        MakeRoom = Nw_Room_No.Trim();
                    }

                    switch (C_Type)
                    {
                        case "C":
                            MakeName = "";
                            string MakeRegno = "";

                            // making Guest Name ie 30 spaces
                            if (Nw_Guest_Nm.Length < 30)
                            {
                                // Same padding rule as the 20-wide fields, widened to 30: a
                                // 12-letter trimmed name gains 18 trailing spaces.
                                int blanklen = Nw_Guest_Nm.Trim().Length;
                                int padlen = 30 - blanklen;
                                string blnk = "";
                                blnk = blnk.PadRight(padlen);
                                MakeName = Nw_Guest_Nm.Trim() + blnk;
                            }
                            else
                            {
                                MakeName = Nw_Guest_Nm.Trim();
                            }

                            // The FCS code 37 command carries the six-wide room, the flags 1 0,
                            // the 30-wide name and the fixed E 00 00 group; the registration field
                            // and trailing spaces are appended below.
                            C_String = "37 " + MakeRoom + " 1 0 " + MakeName + " E 00 00 ";

                            // The registration number is left-aligned in eight columns: 12345 has
                            // five digits, padlen is 3, giving 12345 followed by three spaces.
                            // Numbers of eight or more digits are used whole.
                            if (CC_Reg_No.ToString().Trim().Length < 8)
                            {
                                int blanklen = CC_Reg_No.ToString().Trim().Length;
                                int padlen = 8 - blanklen;
                                string blnk = "";
                                blnk = blnk.PadRight(padlen);
                                MakeRegno = CC_Reg_No.ToString() + blnk;
                            }
                            else
                            {
                                MakeRegno = CC_Reg_No.ToString().Trim();
                            }

                            // Trailing spaces close the record. With a six-wide room and
                            // eight-wide registration field the command keeps one fixed length
                            // whatever the name, because the name is always padded or cut to 30.
                            C_String = C_String + MakeRegno + "                              ";
                            break;
                        case "W":
                            // An empty wake time or the text 0 produces the 43 command with a
                            // blank time area ending in 0; any other value is inserted as given,
                            // unpadded, between single spaces and followed by 0.
                            if(C_Wake_Tm == "" || C_Wake_Tm=="0")
                            {
                               C_String = "43 " + MakeRoom + "      0";
                            }
                            else
                            {
                                C_String = "43 " + MakeRoom + " " + C_Wake_Tm + " 0";
                            }

                            break;
                        case "D":
                            // The 46 and 42 commands differ only in their code; both append
                            // C_Outward_Dial exactly as passed, with no padding or trimming.
                            C_String = "46 " + MakeRoom + " " + C_Outward_Dial;
                            break;
                        case "N":
                            C_String = "42 " + MakeRoom + " " + C_Outward_Dial;
                            break;
                        case "O":
                            MakeName = "";
                            MakeRegno = "";

                            //making Guest Name ie 30 spaces
                            if (Nw_Guest_Nm.Length < 30)
                            {
                                int blanklen = Nw_Guest_Nm.Trim().Length;
                                int padlen = 30 - blanklen;
                                string blnk = "";
                                blnk = blnk.PadRight(padlen);
                                MakeName = Nw_Guest_Nm.Trim() + blnk;
                            }
                            else
                            {
                                MakeName = Nw_Guest_Nm.Trim();
                            }

                            // The O command repeats the type C layout, but its flag pair is 0 0
                            // instead of 1 0.
                            C_String = "37 " + MakeRoom + " 0 0 " + MakeName + " E 00 00 ";

                            if (CC_Reg_No.ToString().Trim().Length < 8)
                            {
                                int blanklen = CC_Reg_No.ToString().Trim().Length;
                                int padlen = 8 - blanklen;
                                string blnk = "";
                                blnk = blnk.PadRight(padlen);
                                MakeRegno = CC_Reg_No.ToString() + blnk;
                            }
                            else
                            {
                                MakeRegno = CC_Reg_No.ToString().Trim();
                            }

                            C_String = C_String + MakeRegno + "                              ";
                            break;
                    }
                    break;
            }

            // Only the first TL_CONTROL row for the company is read; with no row, IP_Address and
            // Socket_No keep whatever values an earlier call stored in these static fields.
            str = "Select Ip_Address,Socket_No from Tl_Control Where Company_Id = '" + fnSqlStr(Company_Id.Trim()) + "'";
            DataTable dsDet = objCon.GetDatatable(str);
            if (dsDet != null && dsDet.Rows.Count > 0)
            {
                IP_Address = dsDet.Rows[0]["Ip_Address"].ToString().Trim();
                Socket_No = dsDet.Rows[0]["Socket_No"].ToString().Trim();
            }

            // ReturnValue becomes 9 whatever bool fnCreateRecord returns, so a 9 tells the caller
            // the string was built, not that the insert succeeded.
            fnCreateRecord(C_String, CC_Reg_No, C_Type);
            ReturnValue = 9;
            ExitFlagSet = true;

            // An ALCATELOHLV type C request queues two more commands after the main one, both
            // using the extension number right-aligned in five columns.
            if (Epbx_Model == "ALCATELOHLV")
            {
                if (C_Type == "C")
                {
                    Nw_Room_No = "";
                    string Nw_Ext_No1 = C_Room_No.Trim();
                    if (Nw_Ext_No1.Length < 5)
                    {
                        int blanklen = Nw_Ext_No1.Trim().Length;
                        int padlen = 5 - blanklen;
                        string blnk = "";
                        blnk = blnk.PadLeft(padlen);
                        Nw_Room_No = blnk + Nw_Ext_No1.Trim();
                    }
                    else
                    {
                        Nw_Room_No = Nw_Ext_No1.Trim();
                    }

                    // The H command repeats the padded extension twice: extension 101 gives H, two
                    // spaces, 101, two spaces, 101.
                    C_String = "H" + Nw_Room_No + Nw_Room_No + "";
                    fnCreateRecord(C_String, CC_Reg_No, C_Type);


                    // The F command follows the H command in the queue; for extension 101 it reads
                    // F, two spaces, 101, then P1 and trailing spaces. fnCreateRecord numbers the
                    // rows in call order, so the three commands keep this sequence.
                    C_String = "F" + Nw_Room_No + "P1     ";
                    fnCreateRecord(C_String, CC_Reg_No, C_Type);
                    ReturnValue = 9;
                    ExitFlagSet = true;
                }
            }
            return ReturnValue;
        }

        /// <summary>
        /// Returns the trimmed EPABX_MODEL of the first TL_CONTROL row for the company, or an empty
        /// string when there is none. As a side effect it refreshes the static DEF_DIAL_SETGS,
        /// C_IND and C_ID that later string building and name lookup depend on; with no row those
        /// statics keep older values.
        /// </summary>
        private string fnGetModelId()
        {
            string modelId = "";
            var dbCon = new DBCon(constr);

            // ISNULL turns a missing C_IND into 0 so the Convert.ToInt32 below always receives
            // digits. The row is read back as C_Ind, which still finds the C_IND column because
            // DataTable column lookup by name ignores case when the name is unambiguous.
            var sql = "SELECT EPABX_MODEL, DEF_DIAL_SETGS, ISNULL(C_IND,0) AS C_IND, C_ID FROM TL_CONTROL WHERE COMPANY_ID = '" +
                      fnSqlStr(Company_Id.Trim()) + "'";
            var ds = dbCon.GetDatatable(sql);
            if (ds != null && ds.Rows.Count > 0)
            {
                modelId = ds.Rows[0]["EPABX_MODEL"].ToString().Trim();
                DEF_DIAL_SETGS = ds.Rows[0]["DEF_DIAL_SETGS"].ToString().Trim();
                C_IND = Convert.ToInt32(ds.Rows[0]["C_Ind"].ToString().Trim());
                C_ID = ds.Rows[0]["C_ID"].ToString().Trim();
            }

            return modelId;
        }

        /// <summary>
        /// Maps an extension number to its extension id through TL_EXTN rows with rate type R. A
        /// missing row or a blank EXTN_ID returns the input unchanged, so callers always get a
        /// non-empty value when they pass one.
        /// </summary>
        private string fnGetExtensionId(string R_No)
        {
            
            var extnid = "";
            var dbCon = new DBCon(constr);

            // Rm_No is passed.
            var sql = "SELECT EXTN_ID FROM TL_EXTN WHERE COMPANY_ID = '" + fnSqlStr(Company_Id.Trim()) +
                      "' AND RATE_TY_ID = 'R' AND EXTN_NO = '" + fnSqlStr(R_No) + "'";
            var ds = dbCon.GetDatatable(sql);
            if (ds != null && ds.Rows.Count > 0)
            {
                extnid = ds.Rows[0]["EXTN_ID"].ToString().Trim();
            }

            // The fallback means an unmapped room number flows on as if it were an extension id;
            // for example room 305 with no TL_EXTN entry is returned as 305.
            if (extnid == "") extnid = R_No;
            return extnid;
        }

        /// <summary>
        /// Builds and queues BPLSIGMA commands, one for each TL_EXTN row that matches the room. It
        /// first resolves the room to extension ids, then for each non-blank id pads the room and
        /// the guest name into the A, P, M or D command for C_Type and writes it through
        /// fnCreateRecord. The shown caller passes empty oth1 and oth2.
        /// </summary>
        private void prcSendMultipleCmd(string C_Type, string C_Room_No, string C_Guest_Nm, string C_Wake_Tm,
            string C_Outward_Dial, string C_EPABX_MODEL, long C_REG_NO, string oth1, string oth2)
        {

            string nw_Room_No;
            string nw_Guest_Nm;

            DBCon objCon = new DBCon(constr);

            bool tempvar = false;
            bool Cont_Guest_Inform = false;
            string str = "";
            string MakeName;
            string MakeRoom;
            string Room;


            // The TL_CONTROL address values are loaded into the static fields before any command
            // is built, matching what fnUpdateEPABXGuestInfo does for the other models.
            str = "Select Ip_Address,Socket_No from Tl_Control Where Company_Id = '" + fnSqlStr(Company_Id.Trim()) + "'";
            DataTable dsDet = objCon.GetDatatable(str);
            if (dsDet != null && dsDet.Rows.Count > 0)
            {
                IP_Address = dsDet.Rows[0]["Ip_Address"].ToString().Trim();
                Socket_No = dsDet.Rows[0]["Socket_No"].ToString().Trim();
            }

            

            // For type D the incoming value is treated as an extension id and turned into its
            // Extn_No. tempvar marks that a rate type R row exists even when its Extn_No is blank,
            // in which case C_Room_No stays as passed.
            if (C_Type == "D")
            {
                str = "Select Extn_No From TL_EXTN Where Company_Id = '" +
                      fnSqlStr(Company_Id.Trim()) + "' And Rate_Ty_Id = 'R' And Extn_Id = '" + fnSqlStr(C_Room_No) + "'";

                DataTable dsGet = objCon.GetDatatable(str);

                if (dsGet != null && dsGet.Rows.Count > 0)
                {
                    if (dsGet.Rows[0]["Extn_No"].ToString().Trim() != "")
                        C_Room_No = dsGet.Rows[0]["Extn_No"].ToString().Trim();
                    tempvar = true;
                }
            }
            // The first query form matches by Extn_No with rate type R and serves C, O, and D when
            // the lookup above found a row. Otherwise, for example type W or a D whose id was not
            // in TL_EXTN, the value is matched directly as an Extn_Id of any rate type.
            if ((C_Type == "C" || C_Type == "O" || (C_Type == "D" && tempvar != false)) && oth1 == "")
            {
                str = "Select Extn_Id From TL_EXTN Where Company_Id = '" +
                                  fnSqlStr(Company_Id.Trim()) + "' And Rate_Ty_Id = 'R' And Extn_No = '" + fnSqlStr(C_Room_No) + "'";
            }
            else
            {
                str = "Select Extn_Id From TL_EXTN Where Company_Id = '" +
                                  fnSqlStr(Company_Id.Trim()) + "' And Extn_Id = '" + fnSqlStr(C_Room_No) + "'";
            }


            DataTable dsGetnr = objCon.GetDatatable(str);
            if (dsGetnr != null && dsGetnr.Rows.Count > 0)
            {
                // Each returned row with a non-blank Extn_Id produces its own command, so several
                // extensions sharing one number each get a record. C_Room_No is overwritten with
                // the current row's id on every pass.
                for (int iter = 0; iter < dsGetnr.Rows.Count; iter++)
                {
                    if (dsGetnr.Rows[iter]["Extn_Id"].ToString().Trim() != "")
                    {
                        C_Room_No = dsGetnr.Rows[iter]["Extn_Id"].ToString().Trim();
                        nw_Room_No = C_Room_No;

                        if (C_Guest_Nm.Length < 20) nw_Guest_Nm = C_Guest_Nm;
                        else nw_Guest_Nm = C_Guest_Nm.Substring(0, 20);

                        // The room-prefixed name only survives for models other than BPLSIGMA; the
                        // BPLSIGMA case below replaces nw_Guest_Nm before using it.
                        nw_Guest_Nm = nw_Room_No + "-" + nw_Guest_Nm;
                        nw_Guest_Nm = nw_Guest_Nm.ToUpper();

                        // Nothing in the loop sets this flag to true, so every extension that
                        // reaches the check below gets a record written.
                        Cont_Guest_Inform = false;


                        switch (C_EPABX_MODEL)
                        {
                            case "BPLSIGMA":
                                if (C_Type == "C" || C_Type == "O")
                                {
                                    C_Room_No = fnGetExtensionId(C_Room_No);
                                }

                                nw_Room_No = C_Room_No;

                                // With no registration number the name argument is used, cut to 20
                                // and upper-cased. Otherwise the name comes from FO_CHECKIN
                                // through fnGetGuestName and takes precedence over C_Guest_Nm,
                                // with the same 20-character cut.
                                if (CC_Reg_No == 0)
                                {
                                    if (C_Guest_Nm.Length < 20) nw_Guest_Nm = C_Guest_Nm;
                                    else nw_Guest_Nm = C_Guest_Nm.Substring(0, 20);
                                    nw_Guest_Nm = nw_Guest_Nm.ToUpper();
                                }
                                else
                                {
                                    string C_Title = "";
                                    // pTitle is 0 here, so fnGetGuestName keeps the title prefix;
                                    // its format also depends on the static C_IND that
                                    // fnGetModelId set earlier in the same request.
                                    string P_guest_name = fnGetGuestName(CC_Reg_No, 0, ref C_Title);
                                    if (P_guest_name.Length < 20) nw_Guest_Nm = P_guest_name;
                                    else nw_Guest_Nm = P_guest_name.Substring(0, 20);
                                    nw_Guest_Nm = nw_Guest_Nm.ToUpper();
                                }

                                switch (C_Type)
                                {
                                    case "C":
                                        MakeRoom="";
                                        MakeName = "";
                                        Room = nw_Room_No.Trim();
                                        if (Room.Length < 5)
                                        {
                                            int blanklen = Room.Trim().Length;
                                            int padlen = 5 - blanklen;
                                            string blnk = "";
                                            blnk = blnk.PadLeft(padlen);
                                            MakeRoom = blnk + Room.Trim();
                                        }
                                        else
                                        {
                                            MakeRoom = Room.Trim();
                                        }

                                        if (nw_Guest_Nm.Length < 20)
                                        {
                                            int blanklen = nw_Guest_Nm.Trim().Length;
                                            int padlen = 20 - blanklen;
                                            string blnk = "";
                                            blnk = blnk.PadRight(padlen);
                                            MakeName = nw_Guest_Nm.Trim() + blnk;
                                        }
                                        else
                                        {
                                            MakeName = nw_Guest_Nm.Trim();
                                        }
                                        // The A command here places a fixed group containing 03
                                        // after the 20-wide name, where the ALCATELOHLV A command
                                        // carries a 1 and the dial setting instead.
                                        C_String = "A" + MakeRoom + " " + MakeName + "         03                ";
                                        break;
                                    case "W":
                                         // fnDateTime returns the server clock as MM/dd/yyyy
                                         // HH:mm:ss, built from SQL Server CONVERT styles 101 and
                                         // 108. Splitting on the space and then on slashes gives
                                         // month, day and four-digit year. If fnDateTime returns
                                         // an empty string the split yields one element and
                                         // indexing the time part throws.
                                         string NewCdt = fnDateTime("N",null);
                                         string[] split2 = NewCdt.Split(' ');
                                         string[] split3 = split2[0].Split('/'); // date
                                         string[] split4 = split2[1].Split(':'); //time

                                        // Cur is day, month, two-digit year, month, day; for day
                                        // DD, month MM and a year ending YY it reads DDMMYYMMDD,
                                        // ten digits. Substring(2,2) takes the last two digits of
                                        // the four-digit year.
                                        string Cur = split3[1].Trim() + split3[0].Trim()  + split3[2].Trim().Substring(2,2) + 
                                            split3[0].Trim()  + split3[1].Trim() ;

                                        MakeRoom = "";
                                        Room = nw_Room_No.Trim();
                                        // Here blnk starts as the digit 0, so PadLeft yields
                                        // spaces then one 0 before the room: 101 gives padlen 2
                                        // and MakeRoom space, 0, 101; 1234 gives 01234; a
                                        // single-digit room 1 gives three spaces, 0, 1.
                                        if (Room.Length < 5)
                                        {
                                            int blanklen = Room.Trim().Length;
                                            int padlen = 5 - blanklen;
                                            string blnk = "0";
                                            blnk = blnk.PadLeft(padlen);
                                            MakeRoom = blnk + Room.Trim();
                                        }
                                        else
                                        {
                                            MakeRoom = Room.Trim();
                                        }

                                        if (C_Wake_Tm != null && C_Wake_Tm != "")
                                        {
                                            if (Convert.ToDouble(C_Wake_Tm) == 0)
                                            {
                                                C_String = "P" + MakeRoom + "   CW" + Cur + " O00000";
                                            }
                                            else
                                            {
                                                string MakeWaketm = "";
                                                string Wakecall = C_Wake_Tm.Trim();
                                                // The wake time is right-aligned in five columns:
                                                // 630 gives padlen 2 and two spaces before 630,
                                                // while 0630 gives one space before it.
                                                if (Wakecall.Length < 5)
                                                {
                                                    int blanklen = Wakecall.Trim().Length;
                                                    int padlen = 5 - blanklen;
                                                    string blnk = "";
                                                    blnk = blnk.PadLeft(padlen);
                                                    MakeWaketm = blnk + Wakecall.Trim();
                                                }
                                                else
                                                {
                                                    MakeWaketm = Wakecall.Trim();
                                                }
                                                C_String = "P" + MakeRoom + "   MW" + Cur + " O" + MakeWaketm;
                                            }
                                        }
                                        else
                                        {
                                            // An empty wake time reaches this branch and produces
                                            // the MW form with a five-space time field, since the
                                            // trimmed value has length 0 and padlen is 5.
                                            string MakeWaketm = "";
                                            string Wakecall = C_Wake_Tm.Trim();
                                            if (Wakecall.Length < 5)
                                            {
                                                int blanklen = Wakecall.Trim().Length;
                                                int padlen = 5 - blanklen;
                                                string blnk = "";
                                                blnk = blnk.PadLeft(padlen);
                                                MakeWaketm = blnk + Wakecall.Trim();
                                            }
                                            else
                                            {
                                                MakeWaketm = Wakecall.Trim();
                                            }

                                            C_String = "P" + MakeRoom + "   MW" + Cur + " O" + MakeWaketm;
                                        }
                                        break;
                                    case "D":
                                        MakeRoom = "";
                                        MakeName = "";
                                        Room = nw_Room_No.Trim();
                                        if (Room.Length < 5)
                                        {
                                            int blanklen = Room.Trim().Length;
                                            int padlen = 5 - blanklen;
                                            string blnk = "";
                                            blnk = blnk.PadLeft(padlen);
                                            MakeRoom = blnk + Room.Trim();
                                        }
                                        else
                                        {
                                            MakeRoom = Room.Trim();
                                        }

                                        if (nw_Guest_Nm.Length < 20)
                                        {
                                            int blanklen = nw_Guest_Nm.Trim().Length;
                                            int padlen = 20 - blanklen;
                                            string blnk = "";
                                            blnk = blnk.PadRight(padlen);
                                            MakeName = nw_Guest_Nm.Trim() + blnk;
                                        }
                                        else
                                        {
                                            MakeName = nw_Guest_Nm.Trim();
                                        }
                                        // Unlike the ALCATELOHLV M command, the outward dial is
                                        // inserted as passed, with no padding to two columns, so a
                                        // longer dial shifts the trailing spaces.
                                        C_String = "M" + MakeRoom + " " + MakeName + "         " +
                                            C_Outward_Dial + "                ";
                                        break;
                                    case "O":
                                        MakeRoom = "";
                                        Room = nw_Room_No.Trim();
                                        if (Room.Length < 5)
                                        {
                                            int blanklen = Room.Trim().Length;
                                            int padlen = 5 - blanklen;
                                            string blnk = "";
                                            blnk = blnk.PadLeft(padlen);
                                            MakeRoom = blnk + Room.Trim();
                                        }
                                        else
                                        {
                                            MakeRoom = Room.Trim();
                                        }
                                        // The D command is only the letter D followed by the
                                        // five-wide room, as in the ALCATELOHLV O case.
                                        C_String = "D" + MakeRoom;
                                        break;
                                }
                                break;
                        }

                        // ExitFlagSet is false only while fnCreateRecord runs and true again
                        // afterwards; ReturnValue is set to 9 per record, but this void method's
                        // caller returns 1 for BPLSIGMA regardless.
                        if (!Cont_Guest_Inform)
                        {
                            ExitFlagSet = false;
                            fnCreateRecord(C_String, CC_Reg_No, C_Type);
                            ReturnValue = 9;
                            ExitFlagSet = true;
                        }
                    }
                }
            }
        }



        /// <summary>
        /// Returns the guest's display name for a registration number from FO_CHECKIN, with the
        /// title text from FO_GUEST_INFORM type T joined in; it returns an empty string for
        /// registration 0 or when no check-in row exists. It also stores the parts in the static
        /// pGstNm, GstTitle, sFirstNm and sLastNm.
        /// </summary>
        private string fnGetGuestName(long pRegNo, int pTitle, ref string f_nm)
        {
            string pretn = "";
            DBCon objCon = new DBCon(constr);
            string str = "";
            if (pRegNo != 0)
            {
                str = "SELECT A.GUEST1_TITLE_ID,B.GUEST_INFORM_NM AS TIT, A.GUEST1_NM, A.C2_N2, A.C2_N1 " +
                    "FROM FO_CHECKIN A LEFT OUTER JOIN FO_GUEST_INFORM B " +
                    "ON A.COMPANY_ID = B.COMPANY_ID AND B.GUEST_INFORM_TY_ID = 'T' " +
                    "AND A.GUEST1_TITLE_ID = B.GUEST_INFORM_ID " +
                    "WHERE A.COMPANY_ID = '" + fnSqlStr(Company_Id.Trim()) + "' AND A.REG_NO = '" + pRegNo + "'";

                DataTable dsGetnr = objCon.GetDatatable(str);
                if (dsGetnr != null && dsGetnr.Rows.Count > 0)
                {
                    pGstNm = dsGetnr.Rows[0]["guest1_nm"].ToString().Trim();
                    GstTitle = dsGetnr.Rows[0]["TIT"].ToString().Trim();
                    // Passing 2 as pTitle drops the title from both the returned name and the
                    // static GstTitle; the shown caller passes 0, keeping it.
                    if (pTitle == 2) GstTitle = "";
                    // C_IND, loaded by fnGetModelId, chooses the format. With 1 the result is
                    // title, C2_N2, a comma, then C2_N1, with no spaces added: title MR, C2_N2 ROY
                    // and C2_N1 ANN give MRROY,ANN. When both name parts are blank it falls back
                    // to title plus Guest1_Nm.
                    if (C_IND == 1)
                    {
                        pretn = GstTitle + dsGetnr.Rows[0]["c2_n2"].ToString().Trim() +
                            "," + dsGetnr.Rows[0]["c2_n1"].ToString().Trim();
                        sFirstNm = dsGetnr.Rows[0]["c2_n1"].ToString().Trim();
                        sLastNm = dsGetnr.Rows[0]["c2_n2"].ToString().Trim();

                        if (sFirstNm == "" && sLastNm == "")
                            pretn = GstTitle + dsGetnr.Rows[0]["Guest1_nm"].ToString().Trim();
                    }
                    else
                    {
                        // Any other C_IND joins title and Guest1_Nm directly, so MR and ROY give
                        // MRROY. In this format sFirstNm receives the title and sLastNm the full
                        // name.
                        pretn = GstTitle + pGstNm;
                        sFirstNm = GstTitle;
                        sLastNm = pGstNm;
                    }
                }
            }
            return pretn;
        }

        /// <summary>
        /// Inserts one queued command into Tl_Temp_Data with the next serial number, the
        /// registration number, the command text and the server time. It returns true when
        /// InsertValue gives back a non-empty string. An empty command inserts nothing and returns
        /// false, and any exception is logged and also returns false.
        /// </summary>
        private bool fnCreateRecord(string C_String, long C_REG_NO, string C_Type)
        {
            string sql = "";
            long nextno = 0;
            DBCon objCon = new DBCon(constr);
            string Status = "";
            bool retval = false;
            try
            {
                if (C_String != "")
                {
                    // The serial comes from the largest absolute C_SNO for the company, so
                    // negative serials count too: with rows 7 and -9 the maximum is 9 and the next
                    // serial is 10. An empty table gives a NULL maximum, read as an empty string,
                    // and the serial starts at 1.
                    sql = "SELECT MAX(ABS(C_SNO)) AS MAXSNO FROM TL_TEMP_DATA WHERE COMPANY_ID = '" + fnSqlStr(Company_Id.Trim()) + "'";

                    DataTable dsGetnr = objCon.GetDatatable(sql);
                    if (dsGetnr != null && dsGetnr.Rows.Count > 0)
                    {
                        if (dsGetnr.Rows[0]["MAXSNO"].ToString().Trim() != "")
                            nextno = Convert.ToInt64(dsGetnr.Rows[0]["MAXSNO"].ToString().Trim()) + 1;
                        else
                            nextno = 1;
                    }
                    else
                    {
                        // When no DataTable comes back at all the serial is 0, which differs from
                        // the empty-table case that starts at 1.
                        nextno = 0;
                    }

                    Hashtable htRsBean = new Hashtable();
                    htRsBean.Add("COMPANY_ID", Company_Id.Trim());
                    // W commands store the serial negated, so a W command with next number 10 is
                    // written as -10; the ABS above keeps such rows in the running maximum.
                    if (C_Type != "W")
                        htRsBean.Add("C_SNo", nextno);
                    else
                        htRsBean.Add("C_SNo", (nextno * (-1)));

                    htRsBean.Add("Reg_No", C_REG_NO);
                    htRsBean.Add("EPABX_DATA", C_String);
                    // The timestamp is read from the database server through fnDateTime with a
                    // separate DBCon, not from the local clock.
                    htRsBean.Add("Update_Dt", fnDateTime("N",null));

                    sql = cDbUntility.wInsertQry("Tl_Temp_Data", htRsBean);
                    Status = objCon.InsertValue(sql);
                    htRsBean.Clear();

                    // The insert result string is the only success signal; whatever InsertValue
                    // returns, an empty string counts as failure and anything else as success.
                    if (Status != "")
                    {
                        retval = true;
                    }
                    else
                    {
                        retval = false;
                    }

                }
            }
            catch (Exception exc)
            {
                // LogFileErr rethrows its own I/O failures, so if logging fails the exception
                // leaves this method instead of the false return.
                LogFileErr(exc.Message.ToString());
                retval = false;
            }
            return retval;
        }



        /// <summary>
        /// Brings AAFC0M0041, a per-room row of guest details and status indicators, in line with
        /// the front-office tables for the status in sStatus. Statuses 1 and 6 refresh one room, 2
        /// clears one, 3 moves a guest from sRoomNo to sToRoomNo, 4 refreshes both rooms, 5 records
        /// a departure, and 9 rebuilds every row. All writes go through one DBConTrn, whose
        /// CloseConnection receives true only when the tracked result string is non-empty.
        /// </summary>
        public void prcCreate41()
        {
            string str = "";
            long nw_regno = 0;
            int chk_ty = 0;
            int nw_dind = 0;
            string nw_guest_name;
            string Msg = "";
            string MsgIns = "";

            DBCon objCon = new DBCon(constr);
            DBConTrn objConTrn = new DBConTrn(constr);
            DataTable dtGuestInform = new DataTable();
            DataTable dtGuestInformComp = new DataTable();
            Hashtable htRsBean = new Hashtable();
            
            try
            {
                // chk_ty is FO_CONT's B14_IND, defaulting to 0 when NULL or when no row exists; it
                // decides when statuses 5 and 6 write J_D.
                str = "SELECT ISNULL(B14_IND,0) AS B14_IND FROM FO_CONT WHERE COMPANY_ID = '" + fnSqlStr(Company_Id.Trim().ToUpper()) + "'";
                DataTable dsCount = objCon.GetDatatable(str);
                if (dsCount != null && dsCount.Rows.Count > 0)
                {
                    chk_ty = Convert.ToInt32(dsCount.Rows[0]["B14_IND"].ToString().Trim());
                }

                // nw_dind is MST_COMPANY's D_IND, defaulting to 0; when it is 0 the G_2 name
                // field, and for statuses 1 and 6 also G_1, are rebuilt from Guest1_Nm.
                str = "SELECT ISNULL(D_IND,0) AS D_IND FROM MST_COMPANY WHERE COMPANY_ID = '" + fnSqlStr(Company_Id.Trim().ToUpper()) + "'";
                DataTable dsdind = objCon.GetDatatable(str);
                if (dsdind != null && dsdind.Rows.Count > 0)
                {
                    nw_dind = Convert.ToInt32(dsdind.Rows[0]["D_IND"].ToString().Trim());
                }

                // The transactional connection is opened before any objConTrn query; every branch
                // below, including the unmatched-status and exception paths, ends with a
                // CloseConnection call.
                objConTrn.OpenConnection();

                // Moving From Occ with rate or Res to vacant dirty or Res
                if (sStatus == "1" || sStatus == "3" || sStatus == "4" || sStatus == "9" || sStatus == "6")
                {
                    // To Get the Guest Title in the Databere Comparison
                    str = "Select Guest_Inform_Id, Guest_Inform_Nm from FO_GUEST_INFORM Where Company_Id ='" + 
                        fnSqlStr(Company_Id.Trim()) + "' and Guest_Inform_Ty_Id ='T'";
                    // The title table is loaded once and searched with DataTable.Select for each
                    // guest; statuses 2 and 5 skip this load and never read it.
                    dtGuestInform = objConTrn.GetDataTable(str);

                    str = "Select guest_inform_id from fo_guest_inform where Company_Id ='" +
                        fnSqlStr(Company_Id.Trim().ToUpper()) + "' and Guest_inform_ty_id = 'G' " + 
                        "and Tariff_appl_ind = 1 and Tax_appl_ind is null";
                                    
                    // These are guest type ids with Tariff_appl_ind 1 and no Tax_appl_ind; a
                    // check-in whose Guest_Ty_Id appears here gets N_I set to COMPLI.
                    dtGuestInformComp = objConTrn.GetDataTable(str);
                }

                // Moving From Occ with or without rate to vacant dirty 
                // and ready to Occ with or without rate
                if (sStatus == "1" || sStatus == "6")
                {
                    // The room's existing AAFC0M0041 row is required: this branch only updates, so
                    // a room without a row is left as is and Msg stays empty.
                    str = "Select * from AAFC0M0041 Where Company_Id ='" + fnSqlStr(Company_Id.Trim().ToUpper()) + "' and R_N ='"
                        + fnSqlStr(sRoomNo) + "'";
                    DataTable dSet = objConTrn.GetDataTable(str);

                    str = "Select Reg_No, C2_N1, C2_N2, Guest1_Title_Id, Guest1_Nm, Pax, Plan_id, " +
                        "convert(varchar, Arrival_Dt,101) AS Arrdt, CONVERT(varchar, Departure_Dt,101) AS DepDt, " +
                        "Arrival_Tm, Departure_Tm, Guest_Id, Guest_Status_Id, Party_Nm, Country_Id, mobile, email, L_IND, " +
                        "Lang_Id, Guest_Ty_Id, Update_By, C3_ID  From FO_CHECKIN " +
                        "Where Company_Id ='" + fnSqlStr(Company_Id.Trim().ToUpper()) + "' and Reg_No=" +
                        lRegNo + "";

                    // lRegNo came from Oth3 through Settings and is placed into the SQL as a
                    // number, without quotes.
                    DataTable dsChkIn = objConTrn.GetDataTable(str);

                    
                    if (dsChkIn != null && dsChkIn.Rows.Count > 0)
                    {
                        if (dSet != null && dSet.Rows.Count > 0)
                        {
                            htRsBean.Add("COMPANY_ID", Company_Id.Trim());
                            htRsBean.Add("R_N", sRoomNo.Trim());
                            htRsBean.Add("R_1", lRegNo);

                            // Status 6 is turned into 1 when the row holds a different
                            // registration in R_1, or when its u_d column is blank for any status.
                            // The change is made to the static sStatus, so A_IND, M_I and J_D
                            // below, and later readers of sStatus, see 1.
                            if ((dSet.Rows[0]["R_1"].ToString().Trim() != lRegNo.ToString() && sStatus == "6")
                                || dSet.Rows[0]["u_d"].ToString().Trim() == "")
                            {
                                sStatus = "1";
                            }

                            htRsBean.Add("G_1", dsChkIn.Rows[0]["C2_N1"].ToString().Trim());
                            htRsBean.Add("G_2", dsChkIn.Rows[0]["C2_N2"].ToString().Trim());
                            htRsBean.Add("G_N", dsChkIn.Rows[0]["Guest1_Nm"].ToString().Trim());

                            nw_guest_name = dsChkIn.Rows[0]["Guest1_Nm"].ToString().Trim();
                            // If the Company level is Last Name, First Name. It has to be split and updated
                            if (nw_dind == 0)
                            {
                                // With nw_dind 0 the name is split on single spaces: ROY, ANN
                                // gives G_1 ROY with the trailing comma removed, and G_2 ANN.
                                // Tokens are capped at 30 and 25 characters. A one-word name puts
                                // a single space in G_1 and the whole name, capped at 25, in G_2.
                                string[] nwstr1 = nw_guest_name.Split(' ');
                                if (nwstr1.Length > 1)
                                {
                                    if (nwstr1[0].Trim().Length >= 30)
                                        htRsBean["G_1"] = nwstr1[0].Trim().TrimEnd(',').Substring(0, 30);
                                    else
                                        htRsBean["G_1"] = nwstr1[0].Trim().TrimEnd(',');

                                    if (nwstr1[1].Trim().Length >= 25)
                                        htRsBean["G_2"] = nwstr1[1].Trim().Substring(0, 25);
                                    else
                                        htRsBean["G_2"] = nwstr1[1].Trim();
                                }
                                else
                                {
                                    htRsBean["G_1"] = " ";
                                    if (nw_guest_name.Length >= 25)
                                        htRsBean["G_2"] = nw_guest_name.Substring(0, 25);
                                    else
                                        htRsBean["G_2"] = nw_guest_name;
                                }
                            }
                            // G_T is added only when the check-in's title id matches a loaded
                            // title; otherwise the key is absent from this update.
                            DataRow[] dRow = dtGuestInform.Select("Guest_Inform_Id='" +
                                dsChkIn.Rows[0]["Guest1_Title_Id"].ToString().Trim() + "'");
                            if (dRow.Length > 0)
                            {
                                htRsBean.Add("G_T", dRow[0]["Guest_Inform_Nm"].ToString().Trim());
                            }

                            htRsBean.Add("S_T", 1);
                            htRsBean.Add("A_IND", sStatus);
                            htRsBean.Add("P_X", dsChkIn.Rows[0]["pax"].ToString().Trim());
                            htRsBean.Add("A_D", dsChkIn.Rows[0]["Arrdt"].ToString().Trim());
                            htRsBean.Add("A_T", dsChkIn.Rows[0]["Arrival_Tm"].ToString().Trim());
                            htRsBean.Add("D_D", dsChkIn.Rows[0]["DepDt"].ToString().Trim());
                            htRsBean.Add("D_T", dsChkIn.Rows[0]["Departure_Tm"].ToString().Trim());
                            htRsBean.Add("Q_I", dsChkIn.Rows[0]["guest_id"].ToString().Trim());
                            htRsBean.Add("K_I", dsChkIn.Rows[0]["Guest_Status_Id"].ToString().Trim());
                            htRsBean.Add("T_I", dsChkIn.Rows[0]["Party_Nm"].ToString().Trim());
                            htRsBean.Add("U_I", dsChkIn.Rows[0]["Country_Id"].ToString().Trim());


                            // M_I is set to null only when the status is 1, including a 6 that was
                            // turned into 1 above.
                            if (sStatus == "1")
                            {
                                htRsBean.Add("M_I", null);
                            }

                            // Mobile is cut to 30 characters, Lang_Id to 2 and PLAN_ID to 3 before
                            // they go into E_I, L_I and AA_ID; shorter values are stored trimmed.
                            if (dsChkIn.Rows[0]["Mobile"].ToString().Trim().Length >= 30)
                                htRsBean.Add("E_I", dsChkIn.Rows[0]["Mobile"].ToString().Trim().Substring(0, 30));
                            else
                                htRsBean.Add("E_I", dsChkIn.Rows[0]["Mobile"].ToString().Trim()); 

                            htRsBean.Add("F_I", dsChkIn.Rows[0]["Email"].ToString().Trim());

                            // If Language id is more than 2 letter it is trunctated
                            if (dsChkIn.Rows[0]["Lang_Id"].ToString().Trim().Length >= 2)
                                htRsBean.Add("L_I", dsChkIn.Rows[0]["Lang_Id"].ToString().Trim().Substring(0, 2));
                            else
                                htRsBean.Add("L_I", dsChkIn.Rows[0]["Lang_Id"].ToString().Trim());

                            DataRow[] dRow1 = dtGuestInformComp.Select("Guest_Inform_Id='" +
                                dsChkIn.Rows[0]["Guest_Ty_Id"].ToString().Trim() + "'");
                            if (dRow1.Length > 0)
                            {
                                htRsBean.Add("N_I", "COMPLI");
                            }


                            // With chk_ty 1 and status 6, J_D is written only when the row's B_Ind
                            // differs from the check-in's L_IND; in every other case J_D gets the
                            // current server time read through the transaction connection.
                            if (chk_ty == 1 && sStatus == "6")
                            {
                                if (dSet.Rows[0]["B_Ind"].ToString().Trim() != dsChkIn.Rows[0]["L_IND"].ToString().Trim())
                                    htRsBean.Add("J_D", fnDateTime("Y", objConTrn));
                            }
                            else
                            {
                                htRsBean.Add("J_D", fnDateTime("Y", objConTrn));
                            }


                            // B_Ind is added only when L_IND is not blank, so a blank L_IND does
                            // not appear among the updated values.
                            if (dsChkIn.Rows[0]["L_IND"].ToString().Trim() != "")
                                htRsBean.Add("B_Ind", dsChkIn.Rows[0]["L_IND"].ToString().Trim());

                            if (dsChkIn.Rows[0]["PLAN_ID"].ToString().Trim().Length >= 3)
                                htRsBean.Add("AA_ID", dsChkIn.Rows[0]["PLAN_ID"].ToString().Trim().Substring(0, 3));
                            else
                                htRsBean.Add("AA_ID", dsChkIn.Rows[0]["PLAN_ID"].ToString().Trim());


                            // To updated the Guest DOB

                            str = "SELECT CONVERT(VARCHAR, DOB,101) AS DOB FROM FO_GUEST " + 
                                "WHERE COMPANY_ID='" +
                                fnSqlStr(Company_Id.Trim().ToUpper()) + "' AND GUEST_ID = " + 
                                dsChkIn.Rows[0]["guest_id"].ToString().Trim() + " AND DOB IS NOT NULL";

                            // guest_id is placed in the SQL without quotes, so it has to be
                            // numeric text; DOB is added as V_I in the 101 style only when the
                            // guest has one.
                            DataTable Dts = objConTrn.GetDataTable(str);
                            if (Dts != null && Dts.Rows.Count > 0)
                            {
                                htRsBean.Add("V_I", Dts.Rows[0]["DOB"].ToString().Trim());
                            }

                            if (dsChkIn.Rows[0]["Update_By"].ToString().Trim() != "")
                                htRsBean.Add("G_I", dsChkIn.Rows[0]["Update_By"].ToString().Trim());

                            if (dsChkIn.Rows[0]["C3_ID"].ToString().Trim() != "")
                                htRsBean.Add("R_I", dsChkIn.Rows[0]["C3_ID"].ToString().Trim());

                            // The update targets the row by company and room; both the R_N key
                            // value and the WHERE clause use sRoomNo trimmed.
                            string StrWhere = "Company_Id = '" + fnSqlStr(Company_Id.Trim()) + "' and R_N='"
                                          + fnSqlStr(sRoomNo.Trim()) + "'";

                            str = cDbUntility.wUpdateQry("AAFC0M0041", htRsBean, StrWhere);
                            // Msg keeps the text ExecuteQry returns; an empty string here leads to
                            // CloseConnection(false) below.
                            Msg = objConTrn.ExecuteQry(str);
                            htRsBean.Clear();

                        }
                    }

                    // Rollback or Commit
                    if (Msg != "") objConTrn.CloseConnection(true); else objConTrn.CloseConnection(false);
                }

                // Moving From out of order to Vacant 
                else if (sStatus == "2")
                {
                    // Status 2 keeps the room's row but empties its guest fields, with S_T 2 and
                    // B_Ind 0; a room with no row is left alone.
                    str = "Select * from AAFC0M0041 Where Company_Id ='" + fnSqlStr(Company_Id.Trim().ToUpper()) + "' and R_N ='"
                        + fnSqlStr(sRoomNo) + "'";
                    DataTable dSet = objConTrn.GetDataTable(str);

                    // Only Update the Records (Can't Delete records ful Not present)
                    if (dSet != null && dSet.Rows.Count > 0)
                    {
                        htRsBean.Add("COMPANY_ID", Company_Id.Trim());
                        htRsBean.Add("R_N", sRoomNo.Trim());
                        htRsBean.Add("R_1", null);
                        htRsBean.Add("G_1", null);
                        htRsBean.Add("G_2", null);
                        htRsBean.Add("G_N", null);
                        htRsBean.Add("G_T", null);
                        htRsBean.Add("S_T", 2);
                        htRsBean.Add("A_IND", sStatus);
                        htRsBean.Add("P_X", null);
                        htRsBean.Add("A_D", null);
                        htRsBean.Add("A_T", null);
                        htRsBean.Add("D_D", null);
                        htRsBean.Add("D_T", null);
                        htRsBean.Add("J_D", fnDateTime("Y", objConTrn));
                        htRsBean.Add("Q_I", null);
                        htRsBean.Add("K_I", null);
                        htRsBean.Add("T_I", null);
                        htRsBean.Add("U_I", null);
                        htRsBean.Add("E_I", null);
                        htRsBean.Add("F_I", null);
                        htRsBean.Add("L_I", null);
                        htRsBean.Add("M_I", null);
                        htRsBean.Add("C_IND", null);
                        htRsBean.Add("D_IND", null);
                        htRsBean.Add("N_I", null);
                        htRsBean.Add("B_Ind", 0);

                        // Mark the Guest Update By as null, so that it won't go as an updation in QI Send manager WhichIntf
                        htRsBean.Add("AA_ID", null);
                        // sUserId holds Oth4 for status 2, as set in Settings; an empty value
                        // writes null to G_I.
                        if (sUserId != "")
                            htRsBean.Add("G_I", sUserId);
                        else
                            htRsBean.Add("G_I", null);
                        htRsBean.Add("U_D", null);
                        htRsBean.Add("R_I", null);

                        string StrWhere = "Company_Id = '" + fnSqlStr(Company_Id.Trim().ToUpper()) + "' and R_N='"
                                          + fnSqlStr(sRoomNo.Trim()) + "'";

                        str = cDbUntility.wUpdateQry("AAFC0M0041", htRsBean, StrWhere);
                        Msg = objConTrn.ExecuteQry(str);
                        htRsBean.Clear();
                    }

                    // Rollback or Commit
                    if (Msg != "") objConTrn.CloseConnection(true); else objConTrn.CloseConnection(false);
                }

                else if (sStatus == "4")
                {
                    // Status 4 updates two rows in one transaction: the source room with the
                    // registration FO_ROOM now shows for it, then the target room with lRegNo. Msg
                    // holds the result of whichever update ran last.
                    str = "Select * from AAFC0M0041 Where Company_Id ='" + fnSqlStr(Company_Id.Trim().ToUpper()) + "' and R_N ='"
                        + fnSqlStr(sRoomNo) + "'";
                    DataTable dSet = objConTrn.GetDataTable(str);

                    str = "Select reg_no from FO_ROOM Where Company_Id ='" + fnSqlStr(Company_Id.Trim().ToUpper()) +
                        "' and Room_No = '" + fnSqlStr(sRoomNo) + "'";
                    DataTable dtRoom = objConTrn.GetDataTable(str);
                    // A blank or missing FO_ROOM Reg_No leaves nw_regno at 0, and the check-in
                    // query below then looks up registration 0.
                    if (dtRoom != null && dtRoom.Rows.Count > 0)
                    {
                        if (dtRoom.Rows[0]["Reg_No"].ToString().Trim() != "")
                            nw_regno = Convert.ToInt64(dtRoom.Rows[0]["Reg_No"].ToString().Trim());
                    }

                    str = "Select Reg_No, C2_N1, C2_N2, Guest1_Title_Id, Guest1_Nm, Pax, Plan_id, " +
                        "convert(varchar, Arrival_Dt,101) AS Arrdt, CONVERT(varchar, Departure_Dt,101) AS DepDt, " +
                        "Arrival_Tm, Departure_Tm, Guest_Id, Guest_Status_Id, Party_Nm, Country_Id, mobile, email, L_IND, " +
                        "Lang_Id, Guest_Ty_Id, Update_By, C3_ID  From FO_CHECKIN " +
                        "Where Company_Id ='" + fnSqlStr(Company_Id.Trim().ToUpper()) + "' and Reg_No=" +
                        nw_regno + "";
                    DataTable dsChkIn = objConTrn.GetDataTable(str);

                    if (dsChkIn != null && dsChkIn.Rows.Count > 0)
                    {
                        if (dSet != null && dSet.Rows.Count > 0)
                        {
                            htRsBean.Add("COMPANY_ID", Company_Id.Trim());
                            htRsBean.Add("R_N", sRoomNo.Trim());
                            htRsBean.Add("R_1", nw_regno);
                            htRsBean.Add("G_1", dsChkIn.Rows[0]["C2_N1"].ToString().Trim());
                            htRsBean.Add("G_2", dsChkIn.Rows[0]["C2_N2"].ToString().Trim());
                            htRsBean.Add("G_N", dsChkIn.Rows[0]["Guest1_Nm"].ToString().Trim());

                            nw_guest_name = dsChkIn.Rows[0]["Guest1_Nm"].ToString().Trim();
                            // Only the first space-separated word is kept: Guest1_Nm ROY ANN gives
                            // ROY. When nw_dind is 0 that word, capped at 25, replaces G_2, while
                            // G_1 keeps C2_N1 unchanged.
                            string[] nwstr = nw_guest_name.Split(' ');
                            if (nwstr.Length > 1)
                            {
                                nw_guest_name = nwstr[0].Trim();
                            }

                            if (nw_dind == 0)
                            {
                                if (nw_guest_name.Length >= 25)
                                    htRsBean["G_2"] = nw_guest_name.Substring(0, 25);
                                else
                                    htRsBean["G_2"] = nw_guest_name;
                            }
                            DataRow[] dRow = dtGuestInform.Select("Guest_Inform_Id='" +
                                dsChkIn.Rows[0]["Guest1_Title_Id"].ToString().Trim() + "'");
                            if (dRow.Length > 0)
                            {
                                htRsBean.Add("G_T", dRow[0]["Guest_Inform_Nm"].ToString().Trim());
                            }

                            htRsBean.Add("S_T", 1);
                            htRsBean.Add("A_IND", sStatus);
                            htRsBean.Add("P_X", dsChkIn.Rows[0]["pax"].ToString().Trim());
                            htRsBean.Add("A_D", dsChkIn.Rows[0]["Arrdt"].ToString().Trim());
                            htRsBean.Add("A_T", dsChkIn.Rows[0]["Arrival_Tm"].ToString().Trim());
                            htRsBean.Add("D_D", dsChkIn.Rows[0]["DepDt"].ToString().Trim());
                            htRsBean.Add("D_T", dsChkIn.Rows[0]["Departure_Tm"].ToString().Trim());
                            htRsBean.Add("J_D", fnDateTime("Y", objConTrn));
                            htRsBean.Add("Q_I", dsChkIn.Rows[0]["guest_id"].ToString().Trim());
                            htRsBean.Add("K_I", dsChkIn.Rows[0]["Guest_Status_Id"].ToString().Trim());
                            htRsBean.Add("T_I", dsChkIn.Rows[0]["Party_Nm"].ToString().Trim());
                            htRsBean.Add("U_I", dsChkIn.Rows[0]["Country_Id"].ToString().Trim());

                            if (dsChkIn.Rows[0]["Mobile"].ToString().Trim().Length >= 30)
                                htRsBean.Add("E_I", dsChkIn.Rows[0]["Mobile"].ToString().Trim().Substring(0, 30));
                            else
                                htRsBean.Add("E_I", dsChkIn.Rows[0]["Mobile"].ToString().Trim());

                            htRsBean.Add("F_I", dsChkIn.Rows[0]["Email"].ToString().Trim());

                            if (dsChkIn.Rows[0]["Lang_Id"].ToString().Trim().Length >= 2)
                                htRsBean.Add("L_I", dsChkIn.Rows[0]["Lang_Id"].ToString().Trim().Substring(0, 2));
                            else
                                htRsBean.Add("L_I", dsChkIn.Rows[0]["Lang_Id"].ToString().Trim());

                            DataRow[] dRow1 = dtGuestInformComp.Select("Guest_Inform_Id='" +
                                dsChkIn.Rows[0]["Guest_Ty_Id"].ToString().Trim() + "'");
                            if (dRow1.Length > 0)
                            {
                                htRsBean.Add("N_I", "COMPLI");
                            }

                            if (dsChkIn.Rows[0]["L_IND"].ToString().Trim() != "")
                                htRsBean.Add("B_Ind", dsChkIn.Rows[0]["L_IND"].ToString().Trim());

                            if (dsChkIn.Rows[0]["PLAN_ID"].ToString().Trim().Length >= 3)
                                htRsBean.Add("AA_ID", dsChkIn.Rows[0]["PLAN_ID"].ToString().Trim().Substring(0, 3));
                            else
                                htRsBean.Add("AA_ID", dsChkIn.Rows[0]["PLAN_ID"].ToString().Trim());

                            str = "SELECT CONVERT(VARCHAR, DOB,101) AS DOB FROM FO_GUEST " +
                                "WHERE COMPANY_ID='" +
                                fnSqlStr(Company_Id.Trim().ToUpper()) + "' AND GUEST_ID = " +
                                dsChkIn.Rows[0]["guest_id"].ToString().Trim() + " AND DOB IS NOT NULL";

                            DataTable Dts = objConTrn.GetDataTable(str);
                            if (Dts != null && Dts.Rows.Count > 0)
                            {
                                htRsBean.Add("V_I", Dts.Rows[0]["DOB"].ToString().Trim());
                            }

                            if (dsChkIn.Rows[0]["Update_By"].ToString().Trim() != "")
                                htRsBean.Add("G_I", dsChkIn.Rows[0]["Update_By"].ToString().Trim());

                            if (dsChkIn.Rows[0]["C3_ID"].ToString().Trim() != "")
                                htRsBean.Add("R_I", dsChkIn.Rows[0]["C3_ID"].ToString().Trim());

                            string StrWhere = "Company_Id = '" + fnSqlStr(Company_Id.Trim()) + "' and R_N='"
                                          + fnSqlStr(sRoomNo.Trim()) + "'";

                            str = cDbUntility.wUpdateQry("AAFC0M0041", htRsBean, StrWhere);
                            Msg = objConTrn.ExecuteQry(str);
                            htRsBean.Clear();

                        }
                    }

                    // The target room row is re-read into the same dSet variable; its update uses
                    // lRegNo from Settings rather than the FO_ROOM registration used for the
                    // source room.
                    str = " Select * from AAFC0M0041 Where Company_Id ='" + fnSqlStr(Company_Id.Trim().ToUpper()) + "' and R_N ='"
                        + fnSqlStr(sToRoomNo) + "'";
                    dSet = objConTrn.GetDataTable(str);

                    str = "Select Reg_No, C2_N1, C2_N2, Guest1_Title_Id, Guest1_Nm, Pax, Plan_id, " +
                        "convert(varchar, Arrival_Dt,101) AS Arrdt, CONVERT(varchar, Departure_Dt,101) AS DepDt, " +
                        "Arrival_Tm, Departure_Tm, Guest_Id, Guest_Status_Id, Party_Nm, Country_Id, mobile, email, L_IND, " +
                        "Lang_Id, Guest_Ty_Id, Update_By, C3_ID  From FO_CHECKIN " +
                        "Where Company_Id ='" + fnSqlStr(Company_Id.Trim().ToUpper()) + "' and Reg_No=" +
                        lRegNo + "";
                    dsChkIn = objConTrn.GetDataTable(str);

                    if (dsChkIn != null && dsChkIn.Rows.Count > 0)
                    {
                        if (dSet != null && dSet.Rows.Count > 0)
                        {
                            htRsBean.Add("COMPANY_ID", Company_Id.Trim());
                            htRsBean.Add("R_N", sToRoomNo.Trim());
                            htRsBean.Add("R_1", lRegNo);
                            htRsBean.Add("G_1", dsChkIn.Rows[0]["C2_N1"].ToString().Trim());
                            htRsBean.Add("G_2", dsChkIn.Rows[0]["C2_N2"].ToString().Trim());
                            htRsBean.Add("G_N", dsChkIn.Rows[0]["Guest1_Nm"].ToString().Trim());

                            nw_guest_name = dsChkIn.Rows[0]["Guest1_Nm"].ToString().Trim();
                            string[] nwstr = nw_guest_name.Split(' ');
                            if (nwstr.Length > 1)
                            {
                                nw_guest_name = nwstr[0].Trim();
                            }

                            if (nw_dind == 0)
                            {
                                if (nw_guest_name.Length >= 25)
                                    htRsBean["G_2"] = nw_guest_name.Substring(0, 25);
                                else
                                    htRsBean["G_2"] = nw_guest_name;
                            }
                            DataRow[] dRow = dtGuestInform.Select("Guest_Inform_Id='" +
                                dsChkIn.Rows[0]["Guest1_Title_Id"].ToString().Trim() + "'");
                            if (dRow.Length > 0)
                            {
                                htRsBean.Add("G_T", dRow[0]["Guest_Inform_Nm"].ToString().Trim());
                            }

                            htRsBean.Add("S_T", 1);
                            htRsBean.Add("A_IND", sStatus);
                            htRsBean.Add("P_X", dsChkIn.Rows[0]["pax"].ToString().Trim());
                            htRsBean.Add("A_D", dsChkIn.Rows[0]["Arrdt"].ToString().Trim());
                            htRsBean.Add("A_T", dsChkIn.Rows[0]["Arrival_Tm"].ToString().Trim());
                            htRsBean.Add("D_D", dsChkIn.Rows[0]["DepDt"].ToString().Trim());
                            htRsBean.Add("D_T", dsChkIn.Rows[0]["Departure_Tm"].ToString().Trim());
                            htRsBean.Add("J_D", fnDateTime("Y", objConTrn));
                            htRsBean.Add("Q_I", dsChkIn.Rows[0]["guest_id"].ToString().Trim());
                            htRsBean.Add("K_I", dsChkIn.Rows[0]["Guest_Status_Id"].ToString().Trim());
                            htRsBean.Add("T_I", dsChkIn.Rows[0]["Party_Nm"].ToString().Trim());
                            htRsBean.Add("U_I", dsChkIn.Rows[0]["Country_Id"].ToString().Trim());

                            if (dsChkIn.Rows[0]["Mobile"].ToString().Trim().Length >= 30)
                                htRsBean.Add("E_I", dsChkIn.Rows[0]["Mobile"].ToString().Trim().Substring(0, 30));
                            else
                                htRsBean.Add("E_I", dsChkIn.Rows[0]["Mobile"].ToString().Trim());

                            htRsBean.Add("F_I", dsChkIn.Rows[0]["Email"].ToString().Trim());

                            if (dsChkIn.Rows[0]["Lang_Id"].ToString().Trim().Length >= 2)
                                htRsBean.Add("L_I", dsChkIn.Rows[0]["Lang_Id"].ToString().Trim().Substring(0, 2));
                            else
                                htRsBean.Add("L_I", dsChkIn.Rows[0]["Lang_Id"].ToString().Trim());

                            DataRow[] dRow1 = dtGuestInformComp.Select("Guest_Inform_Id='" +
                                dsChkIn.Rows[0]["Guest_Ty_Id"].ToString().Trim() + "'");
                            if (dRow1.Length > 0)
                            {
                                htRsBean.Add("N_I", "COMPLI");
                            }

                            if (dsChkIn.Rows[0]["L_IND"].ToString().Trim() != "")
                                htRsBean.Add("B_Ind", dsChkIn.Rows[0]["L_IND"].ToString().Trim());

                            if (dsChkIn.Rows[0]["PLAN_ID"].ToString().Trim().Length >= 3)
                                htRsBean.Add("AA_ID", dsChkIn.Rows[0]["PLAN_ID"].ToString().Trim().Substring(0, 3));
                            else
                                htRsBean.Add("AA_ID", dsChkIn.Rows[0]["PLAN_ID"].ToString().Trim());

                            str = "SELECT CONVERT(VARCHAR, DOB,101) AS DOB FROM FO_GUEST " +
                                "WHERE COMPANY_ID='" +
                                fnSqlStr(Company_Id.Trim().ToUpper()) + "' AND GUEST_ID = " +
                                dsChkIn.Rows[0]["guest_id"].ToString().Trim() + " AND DOB IS NOT NULL";

                            DataTable Dts = objConTrn.GetDataTable(str);
                            if (Dts != null && Dts.Rows.Count > 0)
                            {
                                htRsBean.Add("V_I", Dts.Rows[0]["DOB"].ToString().Trim());
                            }

                            if (dsChkIn.Rows[0]["Update_By"].ToString().Trim() != "")
                                htRsBean.Add("G_I", dsChkIn.Rows[0]["Update_By"].ToString().Trim());

                            if (dsChkIn.Rows[0]["C3_ID"].ToString().Trim() != "")
                                htRsBean.Add("R_I", dsChkIn.Rows[0]["C3_ID"].ToString().Trim());

                            string StrWhere = "Company_Id = '" + fnSqlStr(Company_Id.Trim()) + "' and R_N='"
                                          + fnSqlStr(sToRoomNo.Trim()) + "'";

                            str = cDbUntility.wUpdateQry("AAFC0M0041", htRsBean, StrWhere);
                            Msg = objConTrn.ExecuteQry(str);
                            htRsBean.Clear();

                        }
                    }

                    // Rollback or Commit
                    if (Msg != "") objConTrn.CloseConnection(true); else objConTrn.CloseConnection(false);
                }

                // In Case of Room Chage, Move the chkin details First from (RoomNo, then ToRO			
                else if (sStatus == "3")
                {
                    // Status 3 first reads the target room's current L_I, M_I, C_IND and D_IND so
                    // they can be written back after the guest details are copied in; ISNULL makes
                    // the two integer conversions receive 0 instead of NULL.
                    string L_IND="";
                    string M_IND="";
                    int CIND = 0;
                    int DIND = 0;

                    str = "Select L_I, M_I, ISNULL(C_IND,0) AS C_IND, ISNULL(D_IND,0) AS D_IND from AAFC0M0041 Where Company_Id ='" + 
                        fnSqlStr(Company_Id.Trim().ToUpper()) + "' and R_N = '" + fnSqlStr(sToRoomNo.Trim()) + "'";
                    DataTable DTIND = objConTrn.GetDataTable(str);
                    if (DTIND != null && DTIND.Rows.Count > 0)
                    {
                        L_IND = DTIND.Rows[0]["L_I"].ToString().Trim();
                        M_IND = DTIND.Rows[0]["M_I"].ToString().Trim();
                        CIND = Convert.ToInt32(DTIND.Rows[0]["C_IND"].ToString().Trim());
                        DIND =Convert.ToInt32(DTIND.Rows[0]["D_IND"].ToString().Trim());
                    }
                    
                    DataRow[] dsget1;
                    
                    // UpdBy starts empty and this branch never changes it, so the cleared source
                    // room gets null in G_I.
                    string UpdBy = "";

                    // To moved the to Room Info

                    str = "Select * from AAFC0M0041 Where Company_Id ='" + fnSqlStr(Company_Id.Trim().ToUpper()) + "' and R_N ='"
                        + fnSqlStr(sToRoomNo) + "'";
                    // The target room row must already exist; the guest details are copied into it
                    // only when both the target row and the check-in row are found.
                    DataTable dSet = objConTrn.GetDataTable(str);

                    str = "Select Reg_No, C2_N1, C2_N2, Guest1_Title_Id, Guest1_Nm, Pax, Plan_id, " +
                        "convert(varchar, Arrival_Dt,101) AS Arrdt, CONVERT(varchar, Departure_Dt,101) AS DepDt, " +
                        "Arrival_Tm, Departure_Tm, Guest_Id, Guest_Status_Id, Party_Nm, Country_Id, mobile, email, L_IND, " +
                        "Lang_Id, Guest_Ty_Id, Update_By, C3_ID  From FO_CHECKIN " +
                        "Where Company_Id ='" + fnSqlStr(Company_Id.Trim().ToUpper()) + "' " +
                        "and Reg_No=" + lRegNo + "";


                    DataTable dsChkIn = objConTrn.GetDataTable(str);
                    if (dsChkIn != null && dsChkIn.Rows.Count > 0)
                    {
                        if (dSet != null && dSet.Rows.Count > 0)
                        {
                            htRsBean.Add("COMPANY_ID", Company_Id.Trim());
                            htRsBean.Add("R_N", sToRoomNo.Trim());
                            htRsBean.Add("R_1", lRegNo);
                            htRsBean.Add("G_1", dsChkIn.Rows[0]["C2_N1"].ToString().Trim());
                            htRsBean.Add("G_2", dsChkIn.Rows[0]["C2_N2"].ToString().Trim());
                            htRsBean.Add("G_N", dsChkIn.Rows[0]["Guest1_Nm"].ToString().Trim());

                            // If the Company level is Last Name, First Name. It has to be split and updated
                            nw_guest_name = dsChkIn.Rows[0]["Guest1_Nm"].ToString().Trim();
                            string[] nwstr = nw_guest_name.Split(' ');
                            if (nwstr.Length > 1)
                            {
                                nw_guest_name = nwstr[0].Trim();
                            }


                            if (nw_dind == 0)
                            {
                                if (nw_guest_name.Length >= 25)
                                    htRsBean["G_2"] = nw_guest_name.Substring(0, 25);
                                else
                                    htRsBean["G_2"] = nw_guest_name;
                            }
                            dsget1 = dtGuestInform.Select("Guest_Inform_Id='" +
                                dsChkIn.Rows[0]["Guest1_Title_Id"].ToString().Trim() + "'");
                            if (dsget1.Length > 0)
                            {
                                htRsBean.Add("G_T", dsget1[0]["Guest_Inform_Nm"].ToString().Trim());
                            }

                            htRsBean.Add("S_T", 1);
                            htRsBean.Add("A_IND", sStatus);
                            htRsBean.Add("P_X", dsChkIn.Rows[0]["pax"].ToString().Trim());
                            htRsBean.Add("A_D", dsChkIn.Rows[0]["Arrdt"].ToString().Trim());
                            htRsBean.Add("A_T", dsChkIn.Rows[0]["Arrival_Tm"].ToString().Trim());
                            htRsBean.Add("D_D", dsChkIn.Rows[0]["DepDt"].ToString().Trim());
                            htRsBean.Add("D_T", dsChkIn.Rows[0]["Departure_Tm"].ToString().Trim());
                            htRsBean.Add("J_D", fnDateTime("Y", objConTrn));
                            htRsBean.Add("Q_I", dsChkIn.Rows[0]["guest_id"].ToString().Trim());
                            htRsBean.Add("K_I", dsChkIn.Rows[0]["Guest_Status_Id"].ToString().Trim());
                            htRsBean.Add("T_I", dsChkIn.Rows[0]["Party_Nm"].ToString().Trim());
                            htRsBean.Add("U_I", dsChkIn.Rows[0]["Country_Id"].ToString().Trim());

                            if (dsChkIn.Rows[0]["Mobile"].ToString().Trim().Length >= 30)
                                htRsBean.Add("E_I", dsChkIn.Rows[0]["Mobile"].ToString().Trim().Substring(0, 30));
                            else
                                htRsBean.Add("E_I", dsChkIn.Rows[0]["Mobile"].ToString().Trim());

                            htRsBean.Add("F_I", dsChkIn.Rows[0]["Email"].ToString().Trim());

                            if (dsChkIn.Rows[0]["Lang_Id"].ToString().Trim().Length >= 2)
                                htRsBean.Add("L_I", dsChkIn.Rows[0]["Lang_Id"].ToString().Trim().Substring(0, 2));
                            else
                                htRsBean.Add("L_I", dsChkIn.Rows[0]["Lang_Id"].ToString().Trim());

                            DataRow[] dRow1 = dtGuestInformComp.Select("Guest_Inform_Id='" +
                                dsChkIn.Rows[0]["Guest_Ty_Id"].ToString().Trim() + "'");
                            if (dRow1.Length > 0)
                            {
                                htRsBean.Add("N_I", "COMPLI");
                            }

                            if (dsChkIn.Rows[0]["L_IND"].ToString().Trim() != "")
                                htRsBean.Add("B_Ind", dsChkIn.Rows[0]["L_IND"].ToString().Trim());


                            if (dsChkIn.Rows[0]["PLAN_ID"].ToString().Trim().Length >= 3)
                                htRsBean.Add("AA_ID", dsChkIn.Rows[0]["PLAN_ID"].ToString().Trim().Substring(0, 3));
                            else
                                htRsBean.Add("AA_ID", dsChkIn.Rows[0]["PLAN_ID"].ToString().Trim());


                            str = "SELECT CONVERT(VARCHAR, DOB,101) AS DOB FROM FO_GUEST " + 
                                "WHERE COMPANY_ID='" +
                                fnSqlStr(Company_Id.Trim().ToUpper()) + "' AND GUEST_ID = " + 
                                dsChkIn.Rows[0]["guest_id"].ToString().Trim() + " AND DOB IS NOT NULL";

                            DataTable Dts = objConTrn.GetDataTable(str);
                            if (Dts != null && Dts.Rows.Count > 0)
                            {
                                htRsBean.Add("V_I", Dts.Rows[0]["DOB"].ToString().Trim());
                            }

                            if (dsChkIn.Rows[0]["Update_By"].ToString().Trim() != "")
                                htRsBean.Add("G_I", dsChkIn.Rows[0]["Update_By"].ToString().Trim());

                            // The message indicators of the target room are kept
                            if (htRsBean.Contains("L_I"))
                                htRsBean.Remove("L_I");
                            // L_I was added earlier from Lang_Id, and Hashtable.Add throws
                            // ArgumentException for a key already present, so the old entry is
                            // removed before the target room's saved L_I value is added.
                            htRsBean.Add("L_I", L_IND);

                            htRsBean.Add("M_I", M_IND);
                            htRsBean.Add("C_Ind", CIND);
                            htRsBean.Add("D_Ind", DIND);

                            if (dsChkIn.Rows[0]["C3_ID"].ToString().Trim() != "")
                                htRsBean.Add("R_I", dsChkIn.Rows[0]["C3_ID"].ToString().Trim());


                            string StrWhere = "Company_Id = '" + fnSqlStr(Company_Id.Trim().ToUpper()) + "' and R_N='"
                                          + fnSqlStr(sToRoomNo.Trim()) + "'";

                            str = cDbUntility.wUpdateQry("AAFC0M0041", htRsBean, StrWhere);
                            Msg = objConTrn.ExecuteQry(str);
                            htRsBean.Clear();
                        }
                    }

                    // Clear the from Room

                    str = "Select * from AAFC0M0041 Where Company_Id ='" + fnSqlStr(Company_Id.Trim().ToUpper()) + "' and R_N ='"
                        + fnSqlStr(sRoomNo) + "'";
                    // The source room is cleared after the target is filled, inside the same
                    // transaction; its row keeps existing with null guest fields, S_T 2 and B_Ind
                    // 0.
                    dSet = objConTrn.GetDataTable(str);
                    if (dSet != null && dSet.Rows.Count > 0)
                    {
                        htRsBean.Add("COMPANY_ID", Company_Id.Trim());
                        htRsBean.Add("R_N", sRoomNo.Trim());
                        htRsBean.Add("R_1", null);
                        htRsBean.Add("G_1", null);
                        htRsBean.Add("G_2", null);
                        htRsBean.Add("G_N", null);
                        htRsBean.Add("G_T", null);
                        htRsBean.Add("S_T", 2);

                        // When the target room is in FO_ROOM with category R, the source row's
                        // A_IND becomes -3; otherwise it takes the status 3.
                        if (Isitroom(sToRoomNo, objConTrn))
                            htRsBean.Add("A_IND", -3);
                        else
                            htRsBean.Add("A_IND", sStatus);

                        htRsBean.Add("P_X", null);
                        htRsBean.Add("A_D", null);
                        htRsBean.Add("A_T", null);
                        htRsBean.Add("D_D", null);
                        htRsBean.Add("D_T", null);
                        htRsBean.Add("J_D", fnDateTime("Y", objConTrn));
                        htRsBean.Add("Q_I", null);
                        htRsBean.Add("K_I", null);
                        htRsBean.Add("T_I", null);
                        htRsBean.Add("U_I", null);
                        htRsBean.Add("E_I", null);
                        htRsBean.Add("F_I", null);
                        htRsBean.Add("L_I", null);
                        htRsBean.Add("M_I", null);
                        htRsBean.Add("C_IND", null);
                        htRsBean.Add("D_IND", null);
                        htRsBean.Add("V_I", null);
                        htRsBean.Add("N_I", null);
                        htRsBean.Add("B_Ind", 0);

                        // Mark the Guest Update By as null, so that it won't go as an updation in QI Send manager WhichIntf
                        htRsBean.Add("AA_ID", null);
                        if (UpdBy != "")
                            htRsBean.Add("G_I", UpdBy);
                        else
                            htRsBean.Add("G_I", null);
                        htRsBean.Add("U_D", null);
                        htRsBean.Add("R_I", null);

                        string StrWhere = "Company_Id = '" + fnSqlStr(Company_Id.Trim().ToUpper()) + "' and R_N='"
                                          + fnSqlStr(sRoomNo.Trim()) + "'";

                        str = cDbUntility.wUpdateQry("AAFC0M0041", htRsBean, StrWhere);
                        Msg = objConTrn.ExecuteQry(str);
                        htRsBean.Clear();

                    }

                    // Rollback or Commit
                    if (Msg != "") objConTrn.CloseConnection(true); else objConTrn.CloseConnection(false);
                }
                else if (sStatus == "5")
                {
                    // Status 5 changes only the departure fields, A_IND, G_T and possibly J_D of
                    // an existing row; other columns are not touched.
                    str = "Select * from AAFC0M0041 Where Company_Id ='" + fnSqlStr(Company_Id.Trim().ToUpper()) + "' and R_N ='"
                        + fnSqlStr(sRoomNo) + "'";
                    DataTable dSet = objConTrn.GetDataTable(str);

                    // Only Update the Records (Can't Delete records if Not present)
                    if (dSet != null && dSet.Rows.Count > 0)
                    {
                        // Split the departure date and time to for insert into AA table
                        string[] nwstr2 = sDepDt.Split(' ');
                        // Split always returns at least one element, so this test always passes;
                        // sDepDt needs a space between date and time, because without one
                        // nwstr2[1] throws and the catch below closes the connection with false.
                        if (nwstr2.Length > 0)
                        {
                            htRsBean.Add("D_D", nwstr2[0].Trim());
                            htRsBean.Add("D_T", nwstr2[1].Trim());
                        }

                        htRsBean.Add("A_IND", sStatus);
                        // J_D is written unless chk_ty is 1, so with B14_IND set a departure
                        // leaves J_D as it was.
                        if(!(chk_ty==1))
                            htRsBean.Add("J_D", fnDateTime("Y", objConTrn));

                        // In this branch the user id from Oth4 goes into G_T, with null when it is
                        // empty.
                        if (sUserId != "")
                            htRsBean.Add("G_T", sUserId);
                        else
                            htRsBean.Add("G_T", null);

                        string StrWhere = "Company_Id = '" + fnSqlStr(Company_Id.Trim().ToUpper()) + "' and R_N='"
                                          + fnSqlStr(sRoomNo.Trim()) + "'";

                        str = cDbUntility.wUpdateQry("AAFC0M0041", htRsBean, StrWhere);
                        Msg = objConTrn.ExecuteQry(str);
                        htRsBean.Clear();

                    }

                    // Rollback or Commit
                    if (Msg != "") objConTrn.CloseConnection(true); else objConTrn.CloseConnection(false);
                }
                else if (sStatus == "9")
                {
                    // Status 9 loads every check-in with Status_Ind 1 at once and matches rooms
                    // against it in memory instead of querying per room.
                    str = "Select Reg_No, C2_N1, C2_N2, Guest1_Title_Id, Guest1_Nm, Pax, Plan_id, " +
                       "convert(varchar, Arrival_Dt,101) AS Arrdt, CONVERT(varchar, Departure_Dt,101) AS DepDt, " +
                       "Arrival_Tm, Departure_Tm, Guest_Id, Guest_Status_Id, Party_Nm, Country_Id, mobile, email, L_IND, " +
                       "Lang_Id, Guest_Ty_Id, Update_By, C3_ID  From FO_CHECKIN " +
                       "Where Company_Id ='" + fnSqlStr(Company_Id.Trim().ToUpper()) + "' and Status_Ind =1";

                    DataTable dsChkIn = objConTrn.GetDataTable(str);

                    // Moving Data for Room Status = 9

                    // To be cleared Before Update
                    str = "Delete from AAFC0M0041 Where Company_Id ='" + fnSqlStr(Company_Id.Trim().ToUpper()) + "'";
                    // All of the company's AAFC0M0041 rows are deleted inside the transaction,
                    // then rebuilt by inserts; the delete's result is not used for the commit
                    // decision.
                    Msg = objConTrn.ExecuteQry(str);

                    str = "Select Room_No, Reg_No, Room_Status_Ind from FO_ROOM Where Company_Id ='" +
                        fnSqlStr(Company_Id.Trim()) + "'";
                    DataTable dtBindCombo = objConTrn.GetDataTable(str);
                    if (dtBindCombo != null && dtBindCombo.Rows.Count > 0)
                    {
                        for (int n = 0; n <= dtBindCombo.Rows.Count - 1; n++)
                        {
                            // Only rooms with Room_Status_Ind O and a non-blank Reg_No get a new
                            // row, so every other room stays absent from AAFC0M0041 after the
                            // delete.
                            if (dtBindCombo.Rows[n]["Room_Status_Ind"].ToString().Trim() == "O" &&
                                dtBindCombo.Rows[n]["Reg_No"].ToString().Trim() != "")
                            {
                                // When no active check-ins load, nothing is inserted, MsgIns stays
                                // empty and CloseConnection receives false.
                                if (dsChkIn != null && dsChkIn.Rows.Count > 0)
                                {

                                    DataRow[] dsGet = dsChkIn.Select("Reg_No='" + 
                                        dtBindCombo.Rows[n]["Reg_No"].ToString().Trim() + "'");
                                    // A new Hashtable is created for each room so no key from the
                                    // previous room's row can be left in this room's values.
                                    htRsBean = new Hashtable();
                                    // A room whose registration matches an active check-in gets a
                                    // full guest row; one that does not match gets a blank row
                                    // with S_T 2 and B_Ind 0.
                                    if (dsGet.Length > 0)
                                    {
                                        htRsBean.Add("COMPANY_ID", Company_Id.Trim());
                                        htRsBean.Add("R_N", dtBindCombo.Rows[n]["Room_No"].ToString().Trim());
                                        htRsBean.Add("R_1", dtBindCombo.Rows[n]["Reg_No"].ToString().Trim());
                                        htRsBean.Add("G_1", dsGet[0]["C2_N1"].ToString().Trim());
                                        htRsBean.Add("G_2", dsGet[0]["C2_N2"].ToString().Trim());
                                        htRsBean.Add("G_N", dsGet[0]["Guest1_Nm"].ToString().Trim());
                                        nw_guest_name = dsGet[0]["Guest1_Nm"].ToString().Trim();

                                        string[] nwstr1 = nw_guest_name.Split(' ');
                                        if (nwstr1.Length > 1)
                                        {
                                            nw_guest_name = nwstr1[0].Trim();
                                        }

                                        if (nw_dind == 0)
                                        {
                                            if (nw_guest_name.Length >= 25)
                                                htRsBean["G_2"] = nw_guest_name.Substring(0, 25);
                                            else
                                                htRsBean["G_2"] = nw_guest_name;
                                        }
                                        DataRow[] dRow = dtGuestInform.Select("Guest_Inform_Id='" +
                                            dsGet[0]["Guest1_Title_Id"].ToString().Trim() + "'");
                                        if (dRow.Length > 0)
                                        {
                                            htRsBean.Add("G_T", dRow[0]["Guest_Inform_Nm"].ToString().Trim());
                                        }

                                        htRsBean.Add("S_T", 1);
                                        htRsBean.Add("A_IND", sStatus);
                                        htRsBean.Add("P_X", dsGet[0]["pax"].ToString().Trim());
                                        htRsBean.Add("A_D", dsGet[0]["Arrdt"].ToString().Trim());
                                        htRsBean.Add("A_T", dsGet[0]["Arrival_Tm"].ToString().Trim());
                                        htRsBean.Add("D_D", dsGet[0]["DepDt"].ToString().Trim());
                                        htRsBean.Add("D_T", dsGet[0]["Departure_Tm"].ToString().Trim());
                                        htRsBean.Add("J_D", fnDateTime("Y", objConTrn));
                                        htRsBean.Add("Q_I", dsGet[0]["guest_id"].ToString().Trim());
                                        htRsBean.Add("K_I", dsGet[0]["Guest_Status_Id"].ToString().Trim());
                                        htRsBean.Add("T_I", dsGet[0]["Party_Nm"].ToString().Trim());
                                        htRsBean.Add("U_I", dsGet[0]["Country_Id"].ToString().Trim());

                                        if (dsGet[0]["Mobile"].ToString().Trim().Length >= 30)
                                            htRsBean.Add("E_I", dsGet[0]["Mobile"].ToString().Trim().Substring(0, 30));
                                        else
                                            htRsBean.Add("E_I", dsGet[0]["Mobile"].ToString().Trim());

                                        htRsBean.Add("F_I", dsGet[0]["Email"].ToString().Trim());

                                        if (dsGet[0]["Lang_Id"].ToString().Trim().Length >= 2)
                                            htRsBean.Add("L_I", dsGet[0]["Lang_Id"].ToString().Trim().Substring(0, 2));
                                        else
                                            htRsBean.Add("L_I", dsGet[0]["Lang_Id"].ToString().Trim());

                                        DataRow[] dRow1 = dtGuestInformComp.Select("Guest_Inform_Id='" +
                                            dsGet[0]["Guest_Ty_Id"].ToString().Trim() + "'");
                                        if (dRow1.Length > 0)
                                        {
                                            htRsBean.Add("N_I", "COMPLI");
                                        }

                                        if (dsGet[0]["L_IND"].ToString().Trim() != "")
                                            htRsBean.Add("B_Ind", dsGet[0]["L_IND"].ToString().Trim());


                                        if (dsGet[0]["PLAN_ID"].ToString().Trim().Length >= 3)
                                            htRsBean.Add("AA_ID", dsGet[0]["PLAN_ID"].ToString().Trim().Substring(0, 3));
                                        else
                                            htRsBean.Add("AA_ID", dsGet[0]["PLAN_ID"].ToString().Trim());


                                        str = "SELECT CONVERT(VARCHAR, DOB,101) AS DOB FROM FO_GUEST " + 
                                            "WHERE COMPANY_ID='" +
                                            fnSqlStr(Company_Id.Trim().ToUpper()) + "' AND GUEST_ID = " + 
                                            dsGet[0]["guest_id"].ToString().Trim() + " AND DOB IS NOT NULL";

                                        DataTable Dts = objConTrn.GetDataTable(str);
                                        if (Dts != null && Dts.Rows.Count > 0)
                                        {
                                            htRsBean.Add("V_I", Dts.Rows[0]["DOB"].ToString().Trim());
                                        }

                                        if (dsGet[0]["Update_By"].ToString().Trim() != "")
                                            htRsBean.Add("G_I", dsGet[0]["Update_By"].ToString().Trim());

                                       
                                        if (dsGet[0]["C3_ID"].ToString().Trim() != "")
                                            htRsBean.Add("R_I", dsGet[0]["C3_ID"].ToString().Trim());



                                        str = cDbUntility.wInsertQry("AAFC0M0041", htRsBean);
                                        // MsgIns is overwritten by each insert, so the final
                                        // CloseConnection argument depends only on the last room
                                        // inserted.
                                        MsgIns = objConTrn.ExecuteQry(str);
                                        htRsBean.Clear();
                                    }
                                    else
                                    {
                                        htRsBean.Add("COMPANY_ID", Company_Id.Trim());
                                        htRsBean.Add("R_N", dtBindCombo.Rows[n]["Room_No"].ToString().Trim());
                                        htRsBean.Add("R_1", null);
                                        htRsBean.Add("G_1", null);
                                        htRsBean.Add("G_2", null);
                                        htRsBean.Add("G_N", null);
                                        htRsBean.Add("G_T", null);
                                        htRsBean.Add("S_T", 2);
                                        htRsBean.Add("A_IND", sStatus);
                                        htRsBean.Add("P_X", null);
                                        htRsBean.Add("A_D", null);
                                        htRsBean.Add("A_T", null);
                                        htRsBean.Add("D_D", null);
                                        htRsBean.Add("D_T", null);
                                        htRsBean.Add("J_D", fnDateTime("Y", objConTrn));
                                        htRsBean.Add("Q_I", null);
                                        htRsBean.Add("K_I", null);
                                        htRsBean.Add("T_I", null);
                                        htRsBean.Add("U_I", null);
                                        htRsBean.Add("E_I", null);
                                        htRsBean.Add("F_I", null);
                                        htRsBean.Add("L_I", null);
                                        htRsBean.Add("M_I", null);
                                        htRsBean.Add("N_I", null);
                                        htRsBean.Add("B_Ind", 0);

                                        // Mark the Guest Update By as null, so that it won't go as an updation in 
                                        // QI Send manager WhichIntf
                                        htRsBean.Add("AA_ID", null);
                                        htRsBean.Add("G_I", null);
                                        htRsBean.Add("U_D", null);
                                        htRsBean.Add("R_I", null);

                                        str = cDbUntility.wInsertQry("AAFC0M0041", htRsBean);
                                        MsgIns = objConTrn.ExecuteQry(str);
                                        htRsBean.Clear();

                                    }
                                }
                            }

                        }
                    }

                    // Rollback or Commit
                    if (MsgIns != "") objConTrn.CloseConnection(true); else objConTrn.CloseConnection(false);

                }
                else
                {
                    // A status outside 1 to 6 and 9, including an empty or null one, changes
                    // nothing and closes with false.
                    objConTrn.CloseConnection(false);
                }

            }
            catch (Exception)
            {
                // Any exception, such as a failed conversion or the sDepDt split, closes with
                // false and is not rethrown, so callers get no signal that the sync failed.
                objConTrn.CloseConnection(false);
            }
        }

        

        /// <summary>
        /// Returns true when pRoomNo exists in fo_room with room_cat_id R for the company. It
        /// queries through the caller's DBConTrn rather than a new DBCon, so it runs on the same
        /// connection as the surrounding updates.
        /// </summary>
        private bool Isitroom(string pRoomNo, DBConTrn objConTrn)
        {
            bool retval = false;
            string str;
            str = "select room_no from fo_room where room_cat_id ='R' and company_id = '" + 
                fnSqlStr(Company_Id.Trim()) + "' and room_no= '" + fnSqlStr(pRoomNo) + "'";
            DataTable dsCount = objConTrn.GetDataTable(str);
            if (dsCount != null && dsCount.Rows.Count > 0)
            {
                retval = true;
            }
            return retval;
        }

        /// <summary>
        /// Returns the database server's current date and time as MM/dd/yyyy HH:mm:ss, using
        /// CONVERT styles 101 and 108, or an empty string when no row comes back. Only the text Y
        /// routes the query through objConTrn, which must then be non-null; any other value uses a
        /// new DBCon, even when a transaction object is passed.
        /// </summary>
        public string fnDateTime(string IsTrans, DBConTrn objConTrn)
        {
            
            DBCon objCon = new DBCon(constr);
            DataTable dtDts = new DataTable();
            string str = "SELECT CONVERT(VARCHAR,Getdate(),101) + ' ' + CONVERT(VARCHAR,Getdate(),108) AS CURDTTM";

            string DtTm = "";
            if (IsTrans == "Y")
                dtDts = objConTrn.GetDataTable(str);
            else
                dtDts = objCon.GetDatatable(str);
            if (dtDts != null && dtDts.Rows.Count > 0)
            {
                DtTm = dtDts.Rows[0]["CURDTTM"].ToString().Trim();
            }
            return DtTm;
        }

        /// <summary>
        /// Appends a message to Log\IntLog.txt under the application folder, creating the folder
        /// and file when needed. Each appended entry is stamped with the current time. Any I/O
        /// failure is rethrown as a new Exception carrying the message and stack trace.
        /// </summary>
        public void LogFileErr(string Logerrors)
        {
            // The log folder and file are placed under the application's base directory, so their
            // location follows the folder the host process runs from.
            string File_Path = AppDomain.CurrentDomain.BaseDirectory + "Log\\";
            string NwFile = AppDomain.CurrentDomain.BaseDirectory + "Log\\IntLog.txt";
            try
            {

                if (!System.IO.Directory.Exists(File_Path))
                    System.IO.Directory.CreateDirectory(File_Path);

                if (!System.IO.File.Exists(NwFile))
                {
                    using (System.IO.StreamWriter sw = System.IO.File.CreateText(NwFile))
                    {
                        // The first entry of a new file is stamped with the file's last write time
                        // just after creation and also records the full file path; later entries
                        // start with Date : and the local time instead.
                        sw.WriteLine(System.IO.File.GetLastWriteTime(NwFile) +
                            System.Environment.NewLine + NwFile + System.Environment.NewLine + Logerrors +
                            System.Environment.NewLine);
                    }
                }
                else
                {
                    System.IO.File.AppendAllText(NwFile, "Date :" + DateTime.Now +
                        System.Environment.NewLine + Logerrors + System.Environment.NewLine);
                }
            }
            catch (Exception err)
            {
                // The rethrown exception holds the original message and stack trace as text only;
                // the inner exception is not attached, and fnCreateRecord's catch lets it escape.
                throw new Exception(err.Message + err.StackTrace);
            }
        }
    }
}
