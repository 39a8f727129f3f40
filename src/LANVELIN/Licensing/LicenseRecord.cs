/*
 * Holds parsed license data. A LicenseRecord maps product ids to ProductRecord values, and each
 * ProductRecord answers whether a given date or version falls within its license type. Looking up
 * an unknown id returns an unlicensed record instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace LANVELIN.Licensing {
  public struct LicenseRecord {
    public CompanyRecord Company { get; private set; }
    public string[] Serials { get; private set; }
    /// <summary>
    /// Set only by the constructor; a default LicenseRecord leaves it null, and then the indexer
    /// throws.
    /// </summary>
    Dictionary<string, ProductRecord> products;

    public LicenseRecord(CompanyRecord company, string[] serials, Dictionary<string, ProductRecord> products) {
      Company = company;
      Serials = serials;
      this.products = products;
    }
    
    /// <summary>
    /// Lookup uses the dictionary's default case-sensitive comparer, so a differently cased name
    /// yields an unlicensed Subscription record.
    /// </summary>
    public ProductRecord this[string productId] {
      get {
        if(products.ContainsKey(productId)) {
          return products[productId];
        }
        return new ProductRecord(productId, false);
      }
    }
  }

  public struct ProductRecord {
    public bool IsLicensed { get; private set; }
    public string Id { get; private set; }
    public DateTime Expiry { get; private set; }
    public Version Version { get; private set; }
    public LicenseType Type { get; private set; }

    /// <summary>
    /// Passing true gives a Forever record with no expiry or version limit; passing false gives an
    /// unlicensed Subscription record.
    /// </summary>
    public ProductRecord(string id, bool licensed = false) {
      IsLicensed = licensed;
      Id = id;
      Expiry = new DateTime();
      Version = new Version(0, 0);
      Type = licensed ? LicenseType.Forever : LicenseType.Subscription;
    }
    public ProductRecord(string id, DateTime expiry, bool trial = false) {
      IsLicensed = true;
      Id = id;
      Expiry = expiry;
      Version = new Version(0, 0);
      Type = trial ? LicenseType.Trial : LicenseType.Subscription;
    }
    public ProductRecord(string id, Version version) {
      IsLicensed = true;
      Id = id;
      Expiry = new DateTime();
      Version = version;
      Type = LicenseType.Version;
    }

    public bool UsesExpiry {
      get { return Type == LicenseType.Subscription || Type == LicenseType.Trial; }
    }
    public bool UsesVersion {
      get { return Type == LicenseType.Version; }
    }

    public bool IsWithinSubscription(DateTime date) { return Type == LicenseType.Forever || (Type == LicenseType.Subscription && date <= Expiry); }
    /// <summary>
    /// A trial must cover both the given date and today, so a build dated before the expiry still
    /// fails once the current day is past it.
    /// </summary>
    public bool IsWithinTrial(DateTime date) { return Type == LicenseType.Forever || (Type == LicenseType.Trial && date <= Expiry && DateTime.Today <= Expiry); }

    public bool IsExpired(DateTime date) { return !IsWithinSubscription(date); }
    public bool IsTrialExpired(DateTime date) { return !IsWithinTrial(date); }

    /// <summary>
    /// Forever passes any version; otherwise only Version-type records can pass. A null Version
    /// makes the comparison false, because null sorts below any Version. For example, a license for
    /// 3.0 passes 3.0 but not 4.0.
    /// </summary>
    public bool IsWithinVersion(Version version) { return Type == LicenseType.Forever || (UsesVersion && version <= Version); }
  }
}
