/*
 * Checks that a licence file whose content after the SRPLICENSE prefix doesn't decrypt, whether
 * random text or readable JSON, makes LicenseLoader.Load return an inactive LicenseEmpty.
 */
using System;
using System.IO;
using System.Text;
using LANVELIN.Licensing;
using Xunit;

namespace ValviNo.Tests {
  public class LicenseTests {
    [Theory]
    [InlineData("not a licence at all")] // bytes that don't decrypt
    [InlineData("{\"serials\":[\"0001\"],\"licenses\":[{\"name\":\"LANVELIN Mail\",\"type\":\"Forever\"}]}")] // a forged plain licence
    public void LicenseFileThatDoesNotDecryptLeavesTheLicenceInactive(string content) {
      string path = Path.Combine(Environment.CurrentDirectory, "test.srplic");
      File.WriteAllBytes(path, Encoding.ASCII.GetBytes("SRPLICENSE" + content));
      try {
        using(License license = LicenseLoader.Load()) {
          Assert.False(license.IsActive);
          Assert.IsType<LicenseEmpty>(license);
        }
      } finally {
        // The file sits in the current directory, so it is deleted even when the test fails,
        // keeping it from reaching other tests.
        File.Delete(path);
      }
    }
  }
}
