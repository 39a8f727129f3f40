/*
 * Sends mail over SMTP from two newline-delimited strings and appends a license notice to the body
 * when the license check calls for one. SendMail runs CheckLicense, builds the message with
 * Message and the client with Config, then sends. It returns "1" on success and the exception text
 * on any failure. CheckLicense loads a license, compares it with the build date and version, and
 * stores a plain-text and an HTML notice in static fields that later messages reuse.
 */
using System;
using System.Net.Mail;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.ComponentModel;
using System.Globalization;

namespace ValviNo {
	// This is the OIPI toolkit API. It serves no other purpose other than tying the methods together.
  public class API {
    public string Version { get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); } }

    #region Methods
    // Sends a message using an old SMTP connector
    public string SendMail(string message, string config, string body) {
      // Every exception, including one raised by the license check, becomes a returned message
      // string instead of propagating.
      try {
				CheckLicense();
        Message msg = new Message(message, body, _licenseText, _licenseHtml);
        // Disposing the MailMessage also disposes the attachments that Message opened.
        using(msg.MailMessage) {
          Config conf = new Config(config);
          using(conf.Client) {
            conf.Client.Send(msg.MailMessage);
          }
        }
        return "1";
      } catch(Exception ex) {
        return ex.Message;
      }
    }
    #endregion
    #region Private Methods
    /// <summary>
    /// The flag is set only after all checks finish, so an exception before that point, for example
    /// from parsing the build date, lets the next call run the check again.
    /// </summary>
    public static void CheckLicense() {
			if(_licenseChecked)
				return;
			using(LANVELIN.Licensing.License license = LANVELIN.Licensing.LicenseLoader.Load()) {
					DateTime buildDate = DateTime.Parse(ValviNo.Properties.Resources.BuildDate, CultureInfo.InvariantCulture);
					Version buildVersion = Assembly.GetExecutingAssembly().GetName().Version;
					if(buildVersion.Revision == 0)
					buildVersion = buildVersion.Build == 0 ? new Version(buildVersion.Major, buildVersion.Minor) : new Version(buildVersion.Major, buildVersion.Minor, buildVersion.Build);

					// Each failing branch only sets the notice text and none of them stops the
					// send; a passing check leaves the notice empty.
					if(license.IsActive) {
						if(license.IsSerialValid()) {
							// Only this product's entry counts; an entry absent from the license
							// yields IsLicensed false and the evaluation notice.
							LANVELIN.Licensing.ProductRecord product = license["LANVELIN Mail"];
							if(product.IsLicensed) {
								// Forever records match no case here and so pass unconditionally.
								switch(product.Type) {
									case LANVELIN.Licensing.LicenseType.Subscription:
									// The build date, not today, is compared with the expiry, so
									// builds dated on or before the expiry keep working.
									if(product.IsExpired(buildDate))
										SetupExpired(buildDate, product.Expiry, license.CompanyInformationDisplay);
									break;
									case LANVELIN.Licensing.LicenseType.Trial:
									if(product.IsTrialExpired(buildDate))
										SetupExpired(buildDate, product.Expiry, license.CompanyInformationDisplay);
									break;
									case LANVELIN.Licensing.LicenseType.Version:
									// Only the build's major version is compared. For example,
									// build 3.2 is checked as 3.0 and passes a license for 3.0,
									// while build 4.0 does not.
									if(!product.IsWithinVersion(new Version(buildVersion.Major, 0)))
										SetupUnlicensedVersion(buildVersion, product.Version, license.CompanyInformationDisplay);
									break;
								}
							} else
								SetupEvaluation();
						} else {
							SetupUnlicensedSerial(license.CurrentSerial, license.CompanyInformationDisplay);
						}
					} else {
						SetupEvaluation();
					}

				_licenseChecked = true;
			}
		}

    private static void SetupEvaluation() {
      SetupLicenseMessage(new string[] {
        "This email was sent using the LANVELIN Mail Utility. To order a non-evaluation version of our software, contact us at:"
      });
    }

    private static void SetupExpired(DateTime buildDate, DateTime licDate, string companyInfo) {
      SetupLicenseMessage(new string[] {
        "LANVELIN Mail's build date of " + buildDate.ToShortDateString() + " exceeds the maximum licensed build date of " + licDate.ToShortDateString() + ".",
        "",
        "This product is registered To:",
        "",
        companyInfo,
        "",
        "Contact Example Software Ltd. to request an updated license or revert the product to one with a build date that fits within your current license. Renewal fees may apply."
      });
    }

    private static void SetupUnlicensedVersion(Version buildVersion, Version licVersion, string companyInfo) {
      SetupLicenseMessage(new string[] {
        String.Format("LANVELIN Mail {0} exceeds the version allowed by this product's current license, which only permits use of version {1:2} or less.", buildVersion, licVersion),
        "",
        "This product is registered To:",
        "",
        companyInfo,
        "",
        "Contact Example Software Ltd. to request an updated license or revert the product to one with a version that fits within your current license. Renewal fees may apply."
      });
    }

    private static void SetupUnlicensedSerial(string serial, string companyInfo) {
      SetupLicenseMessage(new string[] {
        "LANVELIN Unicode OIPI is not licensed for use with OpenInsight serial number " + serial + ". This can occur when using a new version of OpenInsight or swapping OpenInsight engines.",
        "",
        "This product is registered To:",
        "",
        companyInfo,
        "",
        "Contact Example Software Ltd. to add this serial number to your license. Administration fees may apply."
      });
    }
    /// <summary>
    /// Both forms are kept so that Message can pick the one matching the body format.
    /// </summary>
    private static void SetupLicenseMessage(string[] lines) {
      _licenseText = CreateMessage(lines, "\r\n");
      _licenseHtml = CreateMessage(lines, "<br>");
    }

    private static string CreateMessage(string[] lines, string linebreak) {
      // The notice starts with blank lines and a rule to set it off from the user's body.
      string message = linebreak + linebreak + "-------------------------------" + linebreak + linebreak;
      foreach(string item in lines) {
        // Embedded CRLFs, as in the company information block, are converted to the chosen break
        // so multi-line entries also render in HTML.
        message += item.Replace("\r\n", linebreak) + linebreak;
      }
      message += linebreak + "Example Software Ltd." +
        linebreak + "100 Main Street, Suite 1" +
        linebreak + "Springfield, ST 00000" +
        linebreak + "(555) 555-0100 (Voice)" +
        linebreak + "(555) 555-0101 (Fax)" +
        linebreak + "info@vendor.example" +
        linebreak + "www.vendor.example";
      return message;
    }
    #endregion
    #region Private Variables
    /// <summary>
    /// Stays empty until a check finds a problem; Message treats empty as no notice to append.
    /// </summary>
    static string _licenseText = "";
    static string _licenseHtml = "";
    static bool _licenseChecked = false;
		#endregion
	}
}
