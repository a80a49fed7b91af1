/*
 * Translates a name into English in Latin script, but only when its detected language is in a list
 * the caller gives. fnLangTrans first asks langDetect for a language code. langDetect sends the
 * text and DetectLangKey to DetectLangUrl and reads the first detection from the JSON reply. On a
 * match, fnLangTrans calls the Rosette name-translation API with the caller's key. Each step
 * writes to one shared log file through LogFileErr, and any failure leaves the input text as the
 * result.
 */
using System;
using System.Linq;
using System.IO;
using rosette_api;
using System.Net.Http.Headers;
using Newtonsoft.Json.Linq;

namespace LangTransLib
{
    public class LangTrans
    {
        /// <summary>
        /// Static, so writes from every instance in the process share one lock and don't interleave
        /// in the shared file.
        /// </summary>
        private static readonly object logFileLock = new object();
        /// <summary>The language-detect address; appSettings "DetectLangUrl" or this field points it at another server.</summary>
        public static string DetectLangUrl = System.Configuration.ConfigurationManager.AppSettings["DetectLangUrl"] ?? "http://ws.detectlanguage.com/0.2/detect";

        private string DetectLangVal;
        /// <summary>
        /// Key sent with each detection request; set it before calling fnLangTrans, because a null
        /// key is sent as an empty value.
        /// </summary>
        public string DetectLangKey
        {
            get { return DetectLangVal; }
            set { DetectLangVal = value; }
        }

        /// <summary>
        /// Returns the English rendering of inTxt, or inTxt itself when it is empty, the list is
        /// empty, no language matches, or any step throws. LstConvLang is comma-separated, and each
        /// entry is trimmed and compared case-insensitively. With "ar, ru" and a detected "RU", the
        /// entry " ru" trims to "ru" and matches, so the name is translated. A detected "fr" leaves
        /// inTxt unchanged.
        /// </summary>
        public String fnLangTrans(String apikey, String inTxt,string LstConvLang)
        {

            string translationText = inTxt;
            // Stays empty here, so the key-only CAPI constructor is the one used.
            string translationUrl = string.Empty;
            string LangDetectChk = String.Empty;
            bool TransLog = false;
            string SingleConvLang = "";

            try
            {
                if(inTxt !="")
                {
                    string[] LstConLang = null;
                    if (!string.IsNullOrEmpty(LstConvLang))
                    {
                        LstConLang = LstConvLang.Split(',');
                        if(LstConLang != null)
                        {
                            // Detection runs once per call, before the loop, not once per list
                            // entry.
                            LangDetectChk = langDetect(inTxt);
                            if (LangDetectChk != "")
                            {
                                // Stops at the first match; break skips the reset to false, so
                                // TransLog stays true.
                                for (int i = 0; i < LstConLang.Length; i++)
                                {
                                    SingleConvLang = LstConLang[i].ToString().Trim();
                                    if (LangDetectChk.ToLower() == SingleConvLang.ToLower())
                                    {
                                        LogFileErr("Trans Name=" + inTxt + " ==> Detect Language=" + LangDetectChk);
                                        TransLog = true;
                                        break;
                                    }
                                    TransLog = false;
                                }
                            }
                        }
                    }
                    if (TransLog == true)
                    {
                        CAPI api = string.IsNullOrEmpty(translationUrl) ? new CAPI(apikey) : new CAPI(apikey, translationUrl);

                        var inputText = inTxt;
                        // Asks for an English, Latin-script rendering of a PERSON name; the other
                        // arguments are left null.
                        TranslateNamesResponse response = api.NameTranslation(inputText, null, null, "eng", "Latn", null, null, "PERSON", null);
                 
                        LogFileErr(System.Environment.NewLine + "Final JSON response=" + response);
                        if(response.ToString() !="")
                        {
                            JObject jRoot = new JObject();
                            jRoot = JObject.Parse(response.ToString());
                            // Only the "translation" property is read. If it is absent the cast
                            // gives null, the Contains call throws, and the catch returns inTxt.
                            translationText = (string)jRoot["translation"];

                            // Apostrophes are removed from the result, so O'Brien becomes OBrien.
                            if (translationText.Contains("'"))
                                translationText = translationText.Replace("'", "");
                           
                        }
                        TransLog = false;
                    }
                    else
                    {
                        translationText = inTxt;
                    }
                }

             
            }
            catch (Exception e)
            {
                translationText = inTxt;
                // Logging is wrapped so a failed log write can't escape; the input is still
                // returned.
                try
                {
                    LogFileErr("fnLangTrans Error:- "+e.ToString());
                }
                catch (Exception)
                {
                }
            }

            return translationText;
        }

        /// <summary>
        /// Returns the detected language code. If the service replies with nothing, it returns an
        /// empty string. If the reply lacks "language" or anything throws, it returns the input
        /// text itself.
        /// </summary>
        private string langDetect(string lngTxt)
        {
            String finalLang = "";
            try
            {
                // Text and key are escaped so spaces or an ampersand in a name don't break the
                // query string.
                string encodedTxt = Uri.EscapeDataString(lngTxt ?? string.Empty);
                string encodedKey = Uri.EscapeDataString(DetectLangKey ?? string.Empty);
                string detectLanguageUrl = DetectLangUrl + "?q=" + encodedTxt + "&key=" + encodedKey;
                // The logged copy of the address hides the key.
                string loggedDetectUrl = DetectLangUrl + "?q=" + encodedTxt + "&key=***";
                LogFileErr("langDetect 1. Before Detect post Url=" + loggedDetectUrl);

                string postResponse = wsInit.cHttpPost.wHttpPost(detectLanguageUrl, "");

                LogFileErr(System.Environment.NewLine + "langDetect 2. After Detect post Resp Val=" + postResponse);

                if (postResponse != "")
                {
                    if (postResponse.Contains("language"))
                    {
                        JObject jsonResponse = new JObject();
                        jsonResponse = JObject.Parse(postResponse.ToString());
                        // Takes the first entry of data.detections; an empty array throws and
                        // falls to the catch.
                        finalLang = jsonResponse["data"]["detections"][0]["language"].ToString();
                        LogFileErr(System.Environment.NewLine + "Language from JSON Text =" + finalLang);

                    }
                    else
                    {
                        finalLang = lngTxt;
                    }
               
                }


            }
            catch (Exception e)
            {
                LogFileErr("LanguageDetect Error:-"+e.ToString());
                finalLang = lngTxt;
            }
            return finalLang;
        }
        /// <summary>
        /// Appends a message to LogFile/clsInterLogFile.txt under the application base directory,
        /// creating the folder and file on first use. The first write records the file's time and
        /// path as a header. Later writes prefix "Date :" and the current time but add no trailing
        /// newline. Failures are rethrown as a new Exception carrying the original message and
        /// stack trace.
        /// </summary>
        public void LogFileErr(String Logerrors)
        {

            String directoryPath = AppDomain.CurrentDomain.BaseDirectory.ToString() + "/LogFile";
            String ErrorlogPath = AppDomain.CurrentDomain.BaseDirectory.ToString() + "/LogFile" + "/clsInterLogFile.txt";

            StreamWriter sw;
            object fileLock = null;
            try
            {
                lock (fileLock = logFileLock)
                {
                    if (!Directory.Exists(directoryPath))
                        Directory.CreateDirectory(directoryPath);

                    if (!File.Exists(ErrorlogPath))
                    {

                        using (sw = File.CreateText(ErrorlogPath))
                        {

                            sw.WriteLine(System.IO.File.GetLastWriteTime(ErrorlogPath) + System.Environment.NewLine + ErrorlogPath + System.Environment.NewLine + Logerrors);

                        }
                    }
                    else
                    {
                        String path = ErrorlogPath;
                        File.AppendAllText(path, "Date :" + DateTime.Now + System.Environment.NewLine + Logerrors);

                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception(e.Message + e.StackTrace);
            }

        }
    }
}
