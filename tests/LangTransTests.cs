using System;
using LangTransLib;
using Xunit;

namespace Tests
{
    /// <summary>LangTrans.fnLangTrans detects the language at the detect address (the stubs/ChannelManager
    /// stand-in) and translates names in a listed language through rosette_api (LangTransLib).</summary>
    public class LangTransTests : IClassFixture<ChannelManagerStandIn>
    {
        public LangTransTests(ChannelManagerStandIn server) { LangTrans.DetectLangUrl = server.Url + "0.2/detect"; }

        static string Translate(string name, string languages) =>
            new LangTrans { DetectLangKey = "test-key" }.fnLangTrans("api-key", name, languages);

        [Fact]
        public void DetectedNameIsTranslatedAndUndetectedOneReturnedAsGiven()
        {
            Assert.Equal("Dmitrij Ivanov", Translate("Дмитрий Иванов", "ru,ja"));
            Assert.Equal("Γιώργος", Translate("Γιώργος", "ru,ja"));      // Greek is detected but not listed
            Assert.Equal("12345", Translate("12345", "ru,ja"));          // no language detected
            Assert.Equal("Dmitrij Ivanov", Translate("Дмитрий Иванов", "ru"));  // a list of one language
        }
    }
}
