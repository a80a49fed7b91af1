// Stand-in for the Rosette API C# client (namespace rosette_api), which no registry serves. It keeps only what
// LangTrans calls: CAPI.NameTranslation, here computed on this machine by transliterating the name into the
// target script (Latin) with ICU's transliterator, and TranslateNamesResponse, whose ToString() is the JSON reply.
using System.Collections.Generic;
using ICU4N.Text;
using Newtonsoft.Json.Linq;

namespace rosette_api
{
    public class CAPI
    {
        public CAPI(string user_key) : this(user_key, "https://api.rosette.com/rest/v1/") { }

        public CAPI(string user_key, string uristring)
        {
            UserKey = user_key;
            URIstring = uristring;
        }

        public string UserKey { get; private set; }
        public string URIstring { get; private set; }

        public TranslateNamesResponse NameTranslation(string name, string sourceLanguageOfUse = null, string sourceScript = null, string targetLanguage = null, string targetScript = null, string targetScheme = null, string sourceLanguageOfOrigin = null, string entityType = null, Dictionary<object, object> dictionary = null)
        {
            string target = string.IsNullOrEmpty(targetScript) ? "Latn" : targetScript;
            Transliterator t = Transliterator.GetInstance(target == "Latn" ? "Any-Latin; Latin-ASCII" : "Any-" + target);
            return new TranslateNamesResponse(t.Transliterate(name), targetLanguage ?? "eng", target, entityType);
        }
    }

    public class TranslateNamesResponse
    {
        public TranslateNamesResponse(string translation, string targetLanguage, string targetScript, string entityType)
        {
            Translation = translation;
            TargetLanguage = targetLanguage;
            TargetScript = targetScript;
            EntityType = entityType;
        }

        public string Translation { get; private set; }
        public string TargetLanguage { get; private set; }
        public string TargetScript { get; private set; }
        public string EntityType { get; private set; }

        public override string ToString()
        {
            return new JObject { ["translation"] = Translation, ["targetLanguage"] = TargetLanguage, ["targetScript"] = TargetScript, ["entityType"] = EntityType }.ToString(Newtonsoft.Json.Formatting.None);
        }
    }
}
