using Tests.Support;
using WinMail;
using Xunit;

namespace Tests
{
    /// <summary>ClsMail.wMail (System.Web.Mail) and wMailVB (CDO) against an SMTP server on this machine (WinMail).</summary>
    public class WinMailTests
    {
        [Fact]
        public void WebMailArrivesWithItsSubjectAndRecipients()
        {
            using (var smtp = new SmtpServer())
            {
                var m = new ClsMail();
                Assert.Equal("", m.wMail("127.0.0.1", smtp.Port, "desk@hotel.test", "guest@mail.test", "acct@hotel.test", "audit@hotel.test", " Booking 42 ", "Your room is ready."));
                string got = smtp.WaitFor("Your room is ready.");
                Assert.Contains("Subject: Booking 42", got);
                Assert.Contains("To: <guest@mail.test>", got);
                Assert.Contains("Cc: <acct@hotel.test>", got);
                // A second mail on the same instance is sent too.
                Assert.Equal("", m.wMail("127.0.0.1", smtp.Port, "desk@hotel.test", "guest@mail.test", "Booking 44", "Your bill is ready."));
                Assert.Contains("Subject: Booking 44", smtp.WaitFor("Your bill is ready."));
            }
        }

        [Fact]
        public void CdoMailArrivesAsHtmlWithItsSubjectAndRecipients()
        {
            using (var smtp = new SmtpServer())
            {
                Assert.Equal("", new ClsMail().wMailVB("127.0.0.1", smtp.Port, false, "", "", "desk@hotel.test", "guest@mail.test", "acct@hotel.test", "", "Booking 43", "<p>Confirmed</p>", 0));
                string got = smtp.WaitFor("<p>Confirmed</p>");
                Assert.Contains("Subject: Booking 43", got);
                Assert.Contains("To: guest@mail.test", got);
                Assert.Contains("Cc: acct@hotel.test", got);
                Assert.Contains("Content-Type: text/html", got);
            }
        }

        [Fact]
        public void CredentialsAreReadOnlyWhenAuthIsOn()
        {
            using (var smtp = new SmtpServer())
            {
                Assert.Equal("", new ClsMail().wMail("127.0.0.1", smtp.Port, false, null, null, "desk@hotel.test", "guest@mail.test", "No login", "sent"));
                Assert.NotEqual("", new ClsMail().wMail("127.0.0.1", smtp.Port, true, null, null, "desk@hotel.test", "guest@mail.test", "With login", "not sent"));
                Assert.Equal("", new ClsMail().wMailVB("127.0.0.1", smtp.Port, true, "ignored", "pw", "desk@hotel.test", "guest@mail.test", "", "", "CDO login", "sent", 0));
                string got = smtp.WaitFor("Subject: CDO login");
                Assert.Contains("Subject: No login", got);
                Assert.DoesNotContain("With login", got);
            }
        }

        [Fact]
        public void FailuresComeBackAsTheErrorText()
        {
            using (var smtp = new SmtpServer())
            {
                // smtpSSL 1 asks for TLS, which this server does not offer.
                Assert.Equal("Server does not support secure connections.", new ClsMail().wMailVB("127.0.0.1", smtp.Port, false, "", "", "desk@hotel.test", "guest@mail.test", "", "", "TLS", "x", 1));
                Assert.NotEqual("", new ClsMail().wMailVB("nohost.invalid", smtp.Port, "desk@hotel.test", "guest@mail.test", "", "", "Bad host", "x"));
                Assert.NotEqual("", new ClsMail().wMail("nohost.invalid", smtp.Port, "desk@hotel.test", "guest@mail.test", "Bad host", "x"));
                Assert.DoesNotContain("MESSAGE FOLLOWS", smtp.Output);
            }
            Assert.Contains("refused", new ClsMail().wMail("127.0.0.1", 1, "desk@hotel.test", "guest@mail.test", "Closed", "x"));
        }
    }
}
