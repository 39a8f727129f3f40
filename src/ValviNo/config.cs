/*
 * Builds an SmtpClient from a newline-delimited settings string. Line index 2 is the port, 3 the
 * host, 5 and 6 the user name and password, and 7 the secure-connection switch. Missing lines are
 * padded as empty.
 */
using System;
using System.Runtime.Serialization;
using System.Net.Mail;
using System.Net;

namespace ValviNo {
	[DataContract]
  public class Config {
    // Attributes
    public SmtpClient Client;

    // Constructors
    public Config(string config) {
      string[] p = config.Replace("\r\n", "\n").Split('\n');
      if(p.Length < 8) {
        int len = p.Length;
        Array.Resize<string>(ref p, 8);
        for(int i = len; i < p.Length; i++) {
          p[i] = "";
        }
      }
      // authentication	0=no auth; 1=plain; 2=login; 3=md5 challenge/response;
      // server requires secure connection (SSL)	0=False; 1=Negotiate; 2=True
      Client = new SmtpClient();
      int port = 0;
      // A blank or non-numeric port falls back to 25.
      Client.Port = (Int32.TryParse(p[2], out port) ? port : 25);
      Client.Host = p[3];
      Client.Credentials = new NetworkCredential(p[5], p[6]);
      int ssl = 0;
      // SSL or TLS in any casing, or any nonzero integer, enables SSL: "1" and "2" both do, while
      // "0" or an empty line does not.
      Client.EnableSsl = 
        (String.Compare(p[7], "SSL", true) ==0 )
        || (String.Compare(p[7], "TLS", true) == 0)
        || (Int32.TryParse(p[7], out ssl) && ssl != 0);
    }
  }
}
