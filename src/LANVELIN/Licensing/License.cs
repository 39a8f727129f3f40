using System;
using System.Linq;

namespace LANVELIN.Licensing {
  // Controls a License object, meaning anything that reads from a .license file
  public abstract class License : IDisposable {
    public abstract bool IsActive { get; }

    public abstract ProductRecord this[string productId] { get; }
    /// <summary>
    /// Indexes by CurrentProductId, which stays null until a subclass sets it.
    /// </summary>
    public ProductRecord CurrentProduct => this[CurrentProductId];

    public abstract string CompanyInformationDisplay { get; }

    public abstract string FilePath { get; }

    public bool HasFilePath { get { return !String.IsNullOrEmpty(FilePath); } }

    public abstract string[] Serials { get; }

    public string CurrentSerial { get; protected set; }
    public string CurrentProductId { get; protected set; }

    /// <summary>
    /// An empty serial list accepts any serial. Otherwise CurrentSerial must be non-empty and
    /// either match an entry, or some entry must be "0001" or blank, which matches any non-empty
    /// serial.
    /// </summary>
    public bool IsSerialValid() {
      if( Serials.Length > 0 ) {
        // Check a given serial against a list, one way or another.
        foreach(string serial in Serials) {
          if(!String.IsNullOrEmpty(CurrentSerial) && (CurrentSerial == serial || serial == "0001" || String.IsNullOrWhiteSpace(serial)))
            return true;
        }
        return false;
      }
      return true;
    }

    #region IDisposable Members
    public virtual void Dispose() { }
    #endregion
  }

  // Implements the License object and provides the base behavior for creating new items
  public class LicenseEmpty : License {
    /// <summary>
    /// Never active, and every product comes back unlicensed.
    /// </summary>
    public override bool IsActive {
      get { return false; }
    }
    public override ProductRecord this[string productId] {
      get { return new ProductRecord(productId, false); }
    }
    public override string CompanyInformationDisplay {
      get { return String.Empty; }
    }
    /// <summary>
    /// The single "0001" entry makes IsSerialValid accept any non-empty CurrentSerial.
    /// </summary>
    public override string[] Serials {
      get { return new string[] { "0001" }; }
    }
    public override string FilePath {
      get { return ""; }
    }
    public override void Dispose() { }
  }

  public enum LicenseType {
    Subscription,
    Trial,
    Forever,
    Version
  }
}
