/*
 * Each test gets its own class instance, and so a fresh netDumbster server on a random loopback
 * port and a fresh API; Dispose stops the server after the test. Tests build the newline-joined
 * message and config strings that the host passes, call SendMail, and then check for the result
 * "1" and what the server received, or, on failure, that nothing arrived.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Mail;
using netDumbster.smtp;
using Xunit;

namespace ValviNo.Tests {
  // Calls API as the host does; SendMail sends to netDumbster on a loopback port
  public class ApiTests : IDisposable {
    private const string Notice = "\r\n\r\n-------------------------------\r\n\r\nThis email was sent using the LANVELIN Mail Utility. To order a non-evaluation version of our software, contact us at:\r\n";
    private readonly SimpleSmtpServer _server = Configuration.Configure().WithAddress(IPAddress.Loopback).WithRandomPort().Build();
    private readonly API _api = new API();

    private string Config(string host = "127.0.0.1", string ssl = "0") {
      // Config lines by position: the third is the port (the server's random one), the fourth the
      // host, and the eighth the SSL setting; the rest stay blank.
      return String.Join("\n", "", "", _server.Configuration.Port.ToString(), host, "", "", "", ssl);
    }

    [Fact]
    public void VersionIsTheAssemblyVersion() {
      Assert.Equal(typeof(API).Assembly.GetName().Version.ToString(), _api.Version);
    }

    [Fact]
    public void SendsTextMailWithAttachmentAndEvaluationNotice() {
      string attachment = Path.GetTempFileName();
      File.WriteAllText(attachment, "attached data");
      // Message lines by position: subject, From, To, Cc, Bcc, Reply-To, a line that is "HTML" in
      // other tests, priority "2" (expected as urgent), two further lines, then the attachment
      // path. A display name in parentheses after an address comes out quoted before it in the
      // header.
      string message = String.Join("\n", "Monthly report", "Report Desk (desk@example.com)", "ann@example.com, bob@example.com",
        "carol@example.com (Carol)", "dan@example.com", "reply@example.com", "", "2", "", "0", attachment);

      Assert.Equal("1", _api.SendMail(message, Config(), "Figures attached."));

      SmtpMessage received = Assert.Single(_server.ReceivedEmail);
      Assert.Equal("Monthly report", received.Subject);
      Assert.Equal("\"Report Desk\" <desk@example.com>", received.Headers["From"]);
      Assert.Equal("ann@example.com, bob@example.com", received.Headers["To"]);
      Assert.Equal("\"Carol\" <carol@example.com>", received.Headers["Cc"]);
      Assert.Equal("dan@example.com", Assert.Single(received.BccAddresses).Address);
      Assert.Equal("reply@example.com", received.Headers["Reply-To"]);
      Assert.Equal("urgent", received.Priority);
      MailMessage mail = MailMessageMimeParser.ParseMessage(received.Data);
      Assert.StartsWith("Figures attached." + Notice.Replace("\r\n", "\n"), mail.Body); // the parser turns \r\n into \n
      Assert.EndsWith("\nwww.vendor.example", mail.Body);
      Assert.Single(mail.Attachments);
      // Opening with FileShare.None fails if SendMail still holds the attachment open.
      File.Open(attachment, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose(); // the file is released
    }

    [Fact]
    public void ReadsMessageWithWindowsLineEndings() {
      string message = String.Join("\r\n", "Notice", "desk@example.com", "ann@example.com", "", "", "", "HTML");

      Assert.Equal("1", _api.SendMail(message, Config(), "<p>Hello</p>"));

      SmtpMessage received = Assert.Single(_server.ReceivedEmail);
      Assert.Equal("Notice", received.Subject);
      Assert.True(MailMessageMimeParser.ParseMessage(received.Data).IsBodyHtml);
    }

    [Fact]
    public void ConfigTakesWindowsLineEndingsAndTheSmtpPortByDefault() {
      // Lines six and seven are user and password; with no port line, the second config is
      // expected to use 25.
      Config config = new Config("\r\n\r\n587\r\nmail.example.com\r\n\r\nuser\r\nsecret");
      Assert.Equal("mail.example.com", config.Client.Host);
      Assert.Equal("user", ((NetworkCredential)config.Client.Credentials).UserName);
      Assert.Equal("secret", ((NetworkCredential)config.Client.Credentials).Password);
      Assert.Equal(25, new Config("\n\n\nmail.example.com").Client.Port);
    }

    [Fact]
    public void HtmlMailCarriesTheHtmlNotice() {
      string message = String.Join("\n", "Notice", "desk@example.com", "ann@example.com", "", "", "", "HTML");

      Assert.Equal("1", _api.SendMail(message, Config(), "<p>Hello</p>"));

      MailMessage mail = MailMessageMimeParser.ParseMessage(Assert.Single(_server.ReceivedEmail).Data);
      Assert.True(mail.IsBodyHtml);
      // In an HTML body the notice's line breaks become <br> tags.
      Assert.StartsWith("<p>Hello</p>" + Notice.Replace("\r\n", "<br>"), mail.Body);
    }

    [Theory]
    [InlineData("", "desk@example.com", "0")] // no host
    [InlineData("127.0.0.1", "", "0")] // no From
    [InlineData("127.0.0.1", "desk@example.com", "SSL")] // the server offers no secure connection
    public void ReturnsTheErrorInsteadOfSending(string host, string from, string ssl) {
      string message = String.Join("\n", "Subject", from, "ann@example.com");

      // SendMail returns an error text rather than throwing, and the count check shows that no
      // partial send reached the server.
      Assert.NotEqual("1", _api.SendMail(message, Config(host, ssl), "Body"));
      Assert.Equal(0, _server.ReceivedEmailCount);
    }

    public void Dispose() {
      _server.Stop();
    }
  }
}
