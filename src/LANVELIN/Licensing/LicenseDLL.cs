using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

namespace LANVELIN.Licensing {
  /// <summary>
  /// Reads licensing through the native ZLIcel library; IsActive is true only when ZLMS_Open
  /// returned non-zero.
  /// </summary>
  public class LicenseDLL : License, IDisposable {
    #region DLL Structures
    // Used with ZLS_SysInfo
    // Depreciated. Use of this is frowned upon.
    struct SysInfoStruct {
      public uint days;        // License expiration days component
      public uint months;      // License expiration months component
      public uint years;       // License expiration years component
      public int jobtype;      // License job type ( 1==terminal, 2==server, 3==remote)
      /// <summary>
      /// ByValTStr fields are fixed-width inline buffers, so SizeConst values and field order set
      /// the layout the native side fills; changing one shifts every later field.
      /// </summary>
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 50)]
      public string custname;  // Company name being licensed
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 60)]
      public string address1;	// Company address ( 60 chars )
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 60)]
      public string address2;	// Company address ( 60 chars )
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 30)]
      public string city;      // City ( 30 chars )
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
      public string state;     // State ( 20 chars )
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 10)]
      public string zip;       // Zip code (10 chars )
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 15)]
      public string phone;     // Phone Number ( 15 chars )
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 15)]
      public string fax;       // FAX number ( 15 chars ) 
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 50)]
      public string buffer;	// Reserved ( 50 chars )
      /// <summary>
      /// BStr fields are string pointers rather than inline buffers, unlike the fields around them.
      /// </summary>
      [MarshalAs(UnmanagedType.BStr)]
      public string c_serials;  // BSTR to cserials
      [MarshalAs(UnmanagedType.BStr)]
      public string c_products; // BSTR to all licensed products
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 100)]
      public string reserved;  // Reserved ( 100 chars )
    }
    #endregion
    #region DLL Functions
    // Reads and loads the license. Returns the product ID if not licensed.
    [DllImport("ZLIcel", SetLastError = true, CharSet = CharSet.Unicode)]
    static extern int ZLS_Open(string provider, StringBuilder key, out ushort max);

    // Reads and loads the license. Ignores non-matches.
    [DllImport("ZLIcel", SetLastError = true, CharSet = CharSet.Unicode)]
    static extern int ZLMS_Open(string id);

    // Returns a pointer to serial numbers.
    [DllImport("ZLIcel", SetLastError = true, CharSet = CharSet.Unicode)]
    static extern int ZLS_Serials(out string f, out int n, int max);
    [DllImport("ZLIcel", SetLastError = true, CharSet = CharSet.Unicode)]
    private static extern int ZLS_SerialsEx(out string f, int maxlen);

    // Populates a struct (NOT pointer!) with license and company info. Use CANNOT happen without ZLS_Expiry.
    // Depreciated. Use of this is frowned upon. Use ZLMC_OPENID instead.
    [DllImport("ZLIcel", SetLastError = true, CharSet = CharSet.Unicode)]
    static extern int ZLS_SysInfo(string bstr, ref SysInfoStruct sys);
    [DllImport("ZLIcel", SetLastError = true, CharSet = CharSet.Unicode)]
    static extern int ZLMG_COMPANYEX_EXPIRY(string id, string eid, string item, out string ret);

    // Returns a pointer to a license expiry struct.
    [DllImport("ZLIcel", SetLastError = true, CharSet = CharSet.Unicode)]
    static extern int ZLS_Expiry(out DateTime date);
    [DllImport("ZLIcel", SetLastError = true, CharSet = CharSet.Unicode)]
    static extern int ZLMG_COMPANYEX_EXPIRY_DATE(string id, string eid, string tag, string item, out DateTime dt);

    // Checks if the license is trial, returning true if a trial license.
    [DllImport("zlicel", SetLastError = true, CharSet = CharSet.Unicode)]
    static extern int ZLS_IsTrial();
    [DllImport("ZLIcel", SetLastError = true, CharSet = CharSet.Unicode)]
    static extern int ZLMG_COMPANYEX_TRIAL(string id, string eid, string tag);

    // Closes the license. This is dealt with in the class.
    [DllImport("ZLIcel", SetLastError = true, CharSet = CharSet.Unicode)]
    static extern int ZLS_Close();
    [DllImport("ZLIcel", SetLastError = true, CharSet = CharSet.Unicode)]
    static extern int ZLMS_Close();
    #endregion

    public override bool IsActive {
      get { return _active; }
    }

    public override string CompanyInformationDisplay {
      // Omits the second address line when it is empty, so no blank line appears. Before a
      // successful open _info is default, every field is null, and only the separators remain.
      get { return $"{_info.custname}\r\n{_info.address1}\r\n{( !String.IsNullOrEmpty(_info.address2) ? _info.address2 + "\r\n" : "" )}{_info.city}, {_info.state} {_info.zip}\r\nPhone: {_info.phone}\r\nFax: {_info.fax}"; }
    }
    public override ProductRecord this[string productId] {
      get { return _GetProduct(productId); }
    }

    public override string[] Serials {
      get {
        string filter;
        int ret;

        string str;
        // A zero return means no serials; the out string is then ignored and the result is an
        // empty array.
        ret = ZLS_SerialsEx(out str, 0xFF);

        if(ret == 0) {
          filter = "";
        } else {
          filter = str;
        }
        // Separators and parentheses all split, and empty pieces are dropped, e.g. "A1,(B2);C3"
        // yields A1, B2, C3.
        return filter.Split(new char[] { ',', ';', '\t', '\n', '(', ')' }, StringSplitOptions.RemoveEmptyEntries);
      }
    }
    private bool _active = false;

    // Uses System.Reflection to show us where we're really pulling from.
    public override string FilePath {
      get {
        // Returns the assembly CodeBase, a file URI rather than a plain path, or empty when
        // nothing was loaded.
        if(_lhandle != null) {
          string asmPath = _lhandle.GetName(true).CodeBase;
          return asmPath;
        }
        return "";
      }
    }

    // Accepts the serial number, or "0001".
    public LicenseDLL(string id = "") {
      // Check the dir of this executable first
      AssemblyName asmName = new AssemblyName("ZLIcel");
      // Missing-file and missing-directory errors end the constructor here; the other caught
      // errors fall through to the second attempt.
      try {
        _lhandle = Assembly.Load(asmName);
        if(_lhandle != null) {
          // Product id and company info are read only when the open succeeded.
          _active = ( ZLMS_Open(id) != 0 );
          if(_active) {
            _GetProductId();
            _info = _GetInfo();
          }
        }
      } catch(DllNotFoundException dlle) {
        
      } catch(BadImageFormatException bfe) {

      } catch(ArgumentException ae) {

      } catch(FieldAccessException fe) {
        
      } catch(DirectoryNotFoundException dnfe) {
        return;
      } catch(TypeLoadException tle) {

      } catch(FileNotFoundException fnfe) {
        return;
      } catch(System.Security.SecurityException se) {

      }
      // The second attempt runs after a successful first one too; any SystemException here ends
      // construction with _active as last set.
      try {
        _lhandle = Assembly.LoadFrom(BaseDirectory);
        if(_lhandle != null) {
          _active = ( ZLMS_Open(id) != 0 );
          if(_active) {
            _GetProductId();
            _info = _GetInfo();
          }
        }
      } catch(DllNotFoundException) {
        return;
      } catch(BadImageFormatException) {
        return;
      } catch(SystemException) {
        return;
      }
    }

    public override void Dispose() {
      // Closes only when an assembly was loaded; _active is left as it was.
      if(_lhandle != null)
        ZLMS_Close();
    }
    #region Private Members
    private Assembly _lhandle = null;
    private SysInfoStruct _info;
    private string BaseDirectory {
      get {
        string codebase = _lhandle.GetName(true).CodeBase;
        if(codebase.Substring(0, 8) == "file:///")
          codebase = codebase.Substring(8);
        return Path.GetDirectoryName(codebase);
      }
    }

    /// <summary>
    /// The record is always built through the expiry constructor, so it is licensed and typed
    /// Subscription or Trial by the trial flag. The expiry lookup uses CurrentProductId as its tag.
    /// </summary>
    private ProductRecord _GetProduct(string productId) {
      DateTime expiry = new DateTime();
      bool licensed = false;
      bool trial = false;
      ZLMG_COMPANYEX_EXPIRY_DATE("", "", CurrentProductId, productId, out expiry);
      licensed = ( ZLMG_COMPANYEX_EXPIRY("", "", productId, out string income) != 0 );
      trial = ( ZLMG_COMPANYEX_TRIAL("", "", productId) != 0 );

      return new ProductRecord(productId, expiry, trial);
    }

    private void _GetProductId() {
      string product;
      // An empty item asks for the current product id; a zero return leaves it empty.
      int res = ZLMG_COMPANYEX_EXPIRY("", "", "", out product);
      CurrentProductId = res == 0 ? "" : product;
    }

    // Collects both DLL and License info 
    private SysInfoStruct _GetInfo() {
      // Structs are C++ terms, but are direct data reads, managed by the locally installed Lite+ dll
      SysInfoStruct sys = new SysInfoStruct();
      string str = "";
      // The return code is ignored, so a failed call leaves sys at its default values.
      ZLS_SysInfo(str, ref sys);
      return sys;
    }
    #endregion
  }
}
