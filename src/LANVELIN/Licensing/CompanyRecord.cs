/*
 * Holds a company's contact details and phones as immutable values and formats them as the text
 * block that ToString returns, with lines joined by CRLF.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LANVELIN.Licensing {
  public struct CompanyRecord {
    public string Name { get; private set; }
    public string[] Address { get; private set; }
    public string City { get; private set; }
    public string State { get; private set; }
    public string Zip { get; private set; }
    public PhoneRecord[] Phones { get; private set; }

    public CompanyRecord(string name, IEnumerable<string> address, string city, string state, string zip, IEnumerable<PhoneRecord> phones) {
      Name = name;
      // The sequences are copied into arrays here, so a null address or phones sequence throws
      // instead of being stored.
      Address = address.ToArray();
      City = city;
      State = state;
      Zip = zip;
      Phones = phones.ToArray();
    }

    // The company block: name, address lines, "city, state zip", then a line a phone
    public override string ToString() {
      if(Address == null) // a default record holds no company
        return String.Empty;
      List<string> lines = new List<string> { Name };
      // Blank address lines are dropped: an address of "1 Road" and "" gives one line.
      lines.AddRange(Address.Where(line => !String.IsNullOrEmpty(line)));
      lines.Add($"{City}, {State} {Zip}");
      lines.AddRange(Phones.Select(phone => $"{phone.Type}: {phone.Number}"));
      return String.Join("\r\n", lines);
    }
  }

  public struct PhoneRecord {
    public string Type { get; private set; }
    public string Number { get; private set; }

    public PhoneRecord(string type, string number) {
      Type = type;
      Number = number;
    }
  }
}
