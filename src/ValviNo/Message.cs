/*
 * Turns a newline-delimited description into a MailMessage. Fixed line positions give the subject,
 * sender, recipient lists, body format, priority and receipt flag, and each line from the eleventh
 * on names an attachment file. Recipient lists are comma-separated, and each address may carry a
 * display name in parentheses.
 */
using System;
using System.Net.Mail;

namespace ValviNo {
	public class Message {
    // Attributes
    public MailMessage MailMessage;

    // Constructors
    public Message(string message, string body, string licenseText, string licenseHtml) {
      string[] p = message.Replace("\r\n", "\n").Split('\n');
      // Short input is padded with empty lines to ten, so indexes up to 9 always exist and missing
      // fields read as empty.
      if(p.Length < 10) {
        int len = p.Length;
        Array.Resize<string>(ref p, 10);
        for(int i = len; i < p.Length; i++) {
          p[i] = "";
        }
      }
      MailMessage = new MailMessage();
      MailMessage.Subject = p[0];
      MailMessage.From = StringToAddress(p[1]);
      StringToAddresses(MailMessage.To, p[2].Split(','));
      StringToAddresses(MailMessage.CC, p[3].Split(','));
      StringToAddresses(MailMessage.Bcc, p[4].Split(','));
      StringToAddresses(MailMessage.ReplyToList, p[5].Split(','));
      // Only the word HTML, in any casing, selects an HTML body, and then the HTML variant of the
      // license notice is appended.
      MailMessage.IsBodyHtml = ( String.Compare("HTML", p[6], true) == 0 );
      if(!MailMessage.IsBodyHtml && !String.IsNullOrEmpty(licenseText)) {
        MailMessage.Body = body + licenseText;
      } else if(MailMessage.IsBodyHtml && !String.IsNullOrEmpty(licenseHtml)) {
        MailMessage.Body = body + licenseHtml;
      } else {
        MailMessage.Body = body;
      }
      // Non-numeric text parses as 0 and so gives Low priority; any number other than 0 or 2 gives
      // Normal.
      switch(StringToInt(p[7])) { // 0=low; 1=normal; 2=high
        case 0:
          MailMessage.Priority = MailPriority.Low;
          break;
        case 2:
          MailMessage.Priority = MailPriority.High;
          break;
        default:
          MailMessage.Priority = MailPriority.Normal;
          break;
      }
      // Any nonzero integer, such as "1", requests a notification on successful delivery; text
      // such as "yes" does not.
      if(StringToBool(p[9]))
        MailMessage.DeliveryNotificationOptions = DeliveryNotificationOptions.OnSuccess;
      for(int i = 10; i < p.Length; i++)
        MailMessage.Attachments.Add(new Attachment(p[i]));
    }
    // Functions
    private void StringToAddresses(MailAddressCollection addresses, string[] s) {
      if(s != null) {
        foreach(string i in s) {
          MailAddress address = StringToAddress(i);
          if(address != null)
            addresses.Add(address);
        }
      }
    }
    private MailAddress StringToAddress(string s) {
      string[] p = s.Trim().Split(
        new char[] { '(', ')' },
        StringSplitOptions.RemoveEmptyEntries);
      p = Array.ConvertAll(p, t => t.Trim());
      if(p.Length > 1) {
        try {
          return new MailAddress(p[0], p[1]);
        } catch { }
        return new MailAddress(p[1], p[0]);
      }
      if(p.Length > 0)
        return new MailAddress(p[0]);
      return null;
    }
    private int StringToInt(string s) {
      int r;
      if(!Int32.TryParse(s, out r))
        return 0;
      return r;
    }
    private bool StringToBool(string s) {
      int n;
      return Int32.TryParse(s, out n) && n != 0;
    }
  }
}
