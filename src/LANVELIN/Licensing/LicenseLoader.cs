/*
 * Returns the first active license source: the file-based license, then the DLL-based one, or else
 * an always-inactive empty license.
 */
using System.IO.Compression;
using System.Security.Cryptography;

namespace LANVELIN.Licensing {
	public static class LicenseLoader {
    public static License Load() {
      License lic = new LicenseFile();
      if(!lic.IsActive) {
        lic = new LicenseDLL();
      }
      if(!lic.IsActive) {
        return new LicenseEmpty();
      }
      return lic;
    }
  }
}
