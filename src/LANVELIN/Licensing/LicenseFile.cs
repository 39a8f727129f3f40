/*
 * Finds, decrypts and parses a license file from a fixed sequence of folders and exposes the
 * result as a License. The constructor tries the folders in order and stops at the first one where
 * LoadFrom succeeds. LoadFrom checks each *.srplic file for a ten-byte ASCII header, decrypts the
 * rest with AES and passes the text to Parse. Parse builds the LicenseRecord from the JSON through
 * ParseCompanyInfo and ParseProducts. Record and _path are set only when a file parses, and the
 * indexer, serials and company display all read from Record.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace LANVELIN.Licensing {
  public class LicenseFile : License {
    private bool _active;
    public override bool IsActive {
      get { return _active; }
    }

    public LicenseRecord Record { get; private set; }

    public override ProductRecord this[string productId] {
      get {
        // Only the five aliases below are matched without regard to case, and they all resolve to
        // one shared core record; any other id is looked up in Record with its original casing.
        string id = productId.ToLower();
        if(id == "lanvelin ole button" ||
          id == "lanvelin ole hyperlink" ||
          id == "lanvelin ole picture" ||
          id == "lanvelin ole statusbar" ||
          id == "lanvelin ole tab")
          return Record["LANVELIN Core"];
        return Record[productId];
      }
    }
    public override string CompanyInformationDisplay {
      get { return Record.Company.ToString(); }
    }
    public override string[] Serials {
      get { return Record.Serials; }
    }

    private string _path = "";
    public override string FilePath {
      get { return _path; }
    }

    public LicenseFile() {
      // First check the base dir. If a license doesn't exist there, the current dir,
      // then the system dir, then the windows dir, then all PATH folders.

      _active = LoadFrom(AppDomain.CurrentDomain.BaseDirectory);
      if(!_active)
        _active = LoadFrom(Environment.CurrentDirectory);
      if(!_active)
        _active = LoadFrom(Environment.SystemDirectory);
      if(!_active)
        _active = LoadFrom(Environment.GetFolderPath(Environment.SpecialFolder.Windows));
      if(!_active) {
        // PATH entries are split on ';' and tried in order; an empty entry reaches LoadFrom, where
        // the exception from Directory.GetFiles is swallowed and false is returned.
        foreach(string path in Environment.GetEnvironmentVariable("PATH").Split(';')) {
          _active = LoadFrom(path);
          if(_active)
            break;
        }
      }
    }

    private bool LoadFrom(string dir) {
      try {
        // Files are tried in the order the directory returns them; a file whose header does not
        // match is skipped and the next one is tried.
        foreach(string f in Directory.GetFiles(dir, "*.srplic")) {
          using(Stream stream = File.OpenRead(f)) {
            using(BinaryReader reader = new BinaryReader(stream)) {
              // The first ten bytes are a plain ASCII marker, and only the bytes after it are
              // treated as ciphertext, because CopyTo continues from the position the reader left.
              byte[] check = reader.ReadBytes(10);
              if(Encoding.ASCII.GetString(check) == "SRPLICENSE") {
                using(MemoryStream mem = new MemoryStream()) {
                  stream.CopyTo(mem);
                  string json = DecryptStringAES(mem.ToArray());
                  if(Parse(json)) {
                    _path = f;
                    return true;
                  }
                }
              }
            }
          }
        }
      } catch { }
      // The catch surrounds the whole loop, so any exception, from an unreadable folder to a
      // decryption failure in one file, ends the search of this folder and reports false.
      return false;
    }

    /// <summary>
    /// Returns false instead of throwing when parsing or record construction throws, so LoadFrom
    /// can move on to the next file.
    /// </summary>
    private bool Parse(string json) {
      try {
        Json.Node root = Json.Parser.Parse(json);
        if(root != null) {
          Record = new LicenseRecord(
            ParseCompanyInfo(root["company-info"]),
            root["serials"].TranslateArray<string>(n => n.StringValue).ToArray(),
            ParseProducts(root["licenses"]));
          return true;
        }
      } catch { }
      return false;
    }

    /// <summary>
    /// A missing company-info node yields an empty CompanyRecord rather than failing the whole
    /// parse.
    /// </summary>
    private CompanyRecord ParseCompanyInfo(Json.Node info) {
      if(info != null) {
        return new CompanyRecord(
          (string)info["name"],
          info["address"].TranslateArray<string>(n => n.StringValue),
          (string)info["city"],
          (string)info["state"],
          (string)info["zip"],
          info["phones"].TranslateArray<PhoneRecord>(n => {
            return new PhoneRecord((string)n["type"], (string)n["number"]);
          }));
      } else
        return new CompanyRecord();
    }

    /// <summary>
    /// Collects each child's string value in order; a null node makes the foreach throw.
    /// </summary>
    private string[] ParseSerials(Json.Node node) {
      List<string> serials = new List<string>();
      foreach(Json.Node n in node)
        serials.Add(n.StringValue);
      return serials.ToArray();
    }

    /// <summary>
    /// Builds the product table keyed by the exact name string; a repeated name makes
    /// Dictionary.Add throw, and Parse turns that into a failed load.
    /// </summary>
    private Dictionary<string, ProductRecord> ParseProducts(Json.Node node) {
      Dictionary<string, ProductRecord> products = new Dictionary<string, ProductRecord>();
      foreach(Json.Node n in node) {
        if(n != null) {
          string name = (string)n["name"];
          string type = (string)n["type"];
          string expStr = (string)n["expiry"];
          string verStr = (string)n["version"];
          DateTime expiry;
          // An absent or unreadable expiry leaves DateTime.MinValue, so such a subscription or
          // trial counts as expired for any later date.
          DateTime.TryParse(expStr, out expiry);
          Version version = null;
          if(!String.IsNullOrEmpty(verStr)) {
            // A malformed version string leaves version null instead of failing the product.
            try { version = new Version(verStr); } catch { }
          }

          LicenseType lt = LicenseType.Subscription;
          // On failure TryParse resets lt to its default, Subscription. For example, "forever" in
          // lowercase does not match and becomes a subscription, while a numeric string such as
          // "7" parses to an undefined value that no case below handles, so no product is added.
          Enum.TryParse<LicenseType>(type, out lt);

          switch(lt) {
            case LicenseType.Forever:
              products.Add(name, new ProductRecord(name, true));
              break;
            case LicenseType.Subscription:
              products.Add(name, new ProductRecord(name, expiry));
              break;
            case LicenseType.Trial:
              products.Add(name, new ProductRecord(name, expiry, true));
              break;
            case LicenseType.Version:
              // Version may be null here when the string was missing or malformed.
              products.Add(name, new ProductRecord(name, version));
              break;
          }
        }
      }
      return products;
    }

    // Decrypt a byte array into a string using a key and an IV
    private static string DecryptStringAES(byte[] cipherText) {
      // Check arguments. 
      if(cipherText == null)
        throw new ArgumentNullException("cipherText");

      // Declare the RijndaelManaged object 
      // used to decrypt the data.
      RijndaelManaged aesAlg = null;

      // Declare the string used to hold 
      // the decrypted text. 
      string plaintext = null;

      // Clear runs in finally so the algorithm object is released even when decryption throws, for
      // example on bad padding.
      try {
        using(MemoryStream msDecrypt = new MemoryStream(cipherText)) {
          // Create a RijndaelManaged object 
          // with the specified key and IV. 
          aesAlg = new RijndaelManaged();
          aesAlg.Key = new byte[32]; // placeholder for the license decryption key
          aesAlg.IV = new byte[16]; // placeholder for the license decryption IV

          // Create a decrytor to perform the stream transform.
          ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

          // Create the streams used for decryption. 
          using(CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read)) {
            // StreamReader detects the encoding from a byte order mark and otherwise reads UTF-8.
            using(StreamReader srDecrypt = new StreamReader(csDecrypt)) {

              // Read the decrypted bytes from the decrypting stream
              // and place them in a string.
              plaintext = srDecrypt.ReadToEnd();
            }
          }
        }
      } finally {
        // Clear the RijndaelManaged object.
        if(aesAlg != null)
          aesAlg.Clear();
      }

      return plaintext;
    }
  }
}
