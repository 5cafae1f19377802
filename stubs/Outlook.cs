// Stand-in for Outlook and its COM lookup, for machines without them; compiled in off Windows.
// This global Marshal takes the place of System.Runtime.InteropServices.Marshal for
// OutlookContacts.cs; the running Outlook is the JSON store file that OUTLOOK_STORE names.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Web.Script.Serialization;

static class Marshal {
    public static object GetActiveObject(string progID) {
        string path = Environment.GetEnvironmentVariable("OUTLOOK_STORE");
        // Windows answers MK_E_UNAVAILABLE when no such object is running.
        if (path == null) throw new COMException(progID + " is not running", unchecked((int)0x800401E3));
        return new Application { Session = new JavaScriptSerializer().Deserialize<NameSpace>(File.ReadAllText(path)) };
    }
    public static bool IsComObject(object value) {
        return System.Runtime.InteropServices.Marshal.IsComObject(value);
    }
    public static int ReleaseComObject(object value) {
        return System.Runtime.InteropServices.Marshal.ReleaseComObject(value);
    }
}

class Application {
    public NameSpace Session { get; set; }
}

// The session, read from the store file: {"StoreID": "…", "Items": [{"Class": 40, "EntryID": "…", …}, …]}.
class NameSpace {
    public string StoreID { get; set; }
    public List<ContactItem> Items { get; set; }
    public Folder GetDefaultFolder(int folderType) {
        // 10 is olFolderContacts, the one default folder that a store file holds.
        if (folderType != 10) throw new COMException("No such default folder");
        return new Folder { StoreID = StoreID, Items = new Items { List = Items } };
    }
}

class Folder {
    public string StoreID { get; set; }
    public Items Items { get; set; }
}

class Items {
    public List<ContactItem> List;
    public int Count { get { return List.Count; } }
    // Outlook's collections start at 1.
    public ContactItem this[int index] { get { return List[index - 1]; } }
}

// A contact (Class 40) or a distribution list (Class 69); a property left out reads as null.
class ContactItem {
    public int Class { get; set; }
    public string EntryID { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string FullName { get; set; }
    public string CompanyName { get; set; }
    public string MobileTelephoneNumber { get; set; }
    public string BusinessTelephoneNumber { get; set; }
    public string Business2TelephoneNumber { get; set; }
    public string HomeTelephoneNumber { get; set; }
    public string Home2TelephoneNumber { get; set; }
    public string OtherTelephoneNumber { get; set; }
    public string BusinessFaxNumber { get; set; }
    public string HomeFaxNumber { get; set; }
    public string Email1Address { get; set; }
    public string Email2Address { get; set; }
    public string Email3Address { get; set; }
}
