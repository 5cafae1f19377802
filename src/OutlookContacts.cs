/*
 * Attaches to an Outlook instance that is already running, using COM late binding, and reads every
 * item of the default folder fetched with code 10. It prints one JSON object with a status and a
 * contacts array to standard output. Main drives the whole flow: Get and Call wrap
 * reflection-based property reads and method calls, Text turns values into strings, Detail packs
 * one field with its label and type codes, and Write serializes the result. The app, session,
 * folder, items and each loop item are passed to Release in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Web.Script.Serialization;

static class OutlookContacts {
    static object Get(object target, string name) {
        return target.GetType().InvokeMember(name, System.Reflection.BindingFlags.GetProperty, null, target, null);
    }
    static object Call(object target, string name, params object[] args) {
        return target.GetType().InvokeMember(name, System.Reflection.BindingFlags.InvokeMethod, null, target, args);
    }
    static string Text(object item, string name) {
        // Falls back to an empty string so every text field in the JSON is a string, never null.
        return Convert.ToString(Get(item, name)) ?? "";
    }
    static void Release(object value) {
        if (value != null && Marshal.IsComObject(value)) Marshal.ReleaseComObject(value);
    }
    /// <summary>
    /// Blank fields are not filtered out, so each contact always carries all eleven detail entries,
    /// some with an empty value.
    /// </summary>
    static object Detail(object item, string field, int label, int type) {
        return new { value = Text(item, field), label = label, type = type };
    }
    [STAThread]
    static int Main() {
        object app = null, session = null, folder = null, items = null;
        object result;
        try {
            try {
                app = Marshal.GetActiveObject("Outlook.Application");
            } catch (COMException) {
                Write(new { status = "notRunning", contacts = new object[0] });
                return 0;
            }
            session = Get(app, "Session");
            folder = Call(session, "GetDefaultFolder", 10);
            items = Get(folder, "Items");
            int count = Convert.ToInt32(Get(items, "Count"));
            // Throwing here lands in the outer catch, so a folder with more than 10000 items
            // reports unavailable.
            if (count > 10000) throw new InvalidOperationException("Contact limit");
            string storeId = Text(folder, "StoreID");
            var contacts = new List<object>();
            // The Items collection is indexed from 1, so the loop runs from 1 to count inclusive.
            for (int i = 1; i <= count; i++) {
                object item = null;
                try {
                    item = items.GetType().InvokeMember("Item", System.Reflection.BindingFlags.GetProperty, null, items, new object[] { i });
                    // Skipping with continue still runs the finally below, so skipped items are
                    // released too.
                    if (Convert.ToInt32(Get(item, "Class")) != 40) continue;
                    string entryId = Text(item, "EntryID");
                    // One unsaved item aborts the whole export: the outer catch discards every
                    // contact gathered so far.
                    if (String.IsNullOrEmpty(entryId)) throw new InvalidOperationException("Unsaved contact");
                    string hashValue;
                    using (var sha = SHA256.Create()) {
                        // The id is the uppercase hex SHA-256 of store ID, a newline and entry ID,
                        // which gives 64 characters. It stays stable for the same item, and the
                        // raw IDs never appear in the output.
                        hashValue = BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(storeId + "\n" + entryId))).Replace("-", "");
                    }
                    contacts.Add(new {
                        id = hashValue,
                        firstName = Text(item, "FirstName"), lastName = Text(item, "LastName"),
                        fullName = Text(item, "FullName"), company = Text(item, "CompanyName"),
                        details = new[] {
                            Detail(item, "MobileTelephoneNumber", 0, 0),
                            Detail(item, "BusinessTelephoneNumber", 2, 0), Detail(item, "Business2TelephoneNumber", 2, 0),
                            Detail(item, "HomeTelephoneNumber", 1, 0), Detail(item, "Home2TelephoneNumber", 1, 0),
                            Detail(item, "OtherTelephoneNumber", 7, 0),
                            Detail(item, "BusinessFaxNumber", 5, 4), Detail(item, "HomeFaxNumber", 5, 4),
                            Detail(item, "Email1Address", 4, 1), Detail(item, "Email2Address", 4, 1),
                            Detail(item, "Email3Address", 4, 1)
                        }
                    });
                } finally {
                    Release(item);
                }
            }
            result = new { status = "granted", contacts = contacts };
        } catch (Exception) {
            // Every failure, including both limits above, yields unavailable, and the process
            // still returns 0.
            result = new { status = "unavailable", contacts = new object[0] };
        } finally {
            // Objects are released in the reverse order they were obtained.
            Release(items);
            Release(folder);
            Release(session);
            Release(app);
        }
        Write(result);
        return 0;
    }
    static void Write(object value) {
        var serializer = new JavaScriptSerializer();
        // Serialize throws on a result over 20 MiB. Write runs outside the try, so that error is
        // not turned into unavailable.
        serializer.MaxJsonLength = 20 * 1024 * 1024;
        string json = serializer.Serialize(value);
        // UTF8Encoding(false) writes no byte order mark, so the output begins directly with the
        // JSON.
        using (var stream = new StreamWriter(Console.OpenStandardOutput(), new UTF8Encoding(false))) stream.Write(json);
    }
}
