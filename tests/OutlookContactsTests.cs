/*
 * Runs the exporter as a child process and checks its JSON output. Run feeds the program a store
 * and captures standard output. Id reproduces a contact's expected id, and Fields flattens each
 * exported contact into one pipe-joined string, so a whole export compares as a list.
 */
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Xunit;

// Each test runs the built program under mono on a store file for the stand-in stubs/Outlook.cs.
public class OutlookContactsTests {
    static string Run(string store) {
        var start = new ProcessStartInfo("mono", Path.Combine(AppContext.BaseDirectory, "OutlookContacts.exe")) { RedirectStandardOutput = true };
        string path = Path.GetTempFileName();
        File.WriteAllText(path, store ?? "");
        // A null store removes the variable, so the stub's GetActiveObject throws as if Outlook
        // were not running; an empty temp file is still written and later deleted.
        if (store != null) start.Environment["OUTLOOK_STORE"] = path; else start.Environment.Remove("OUTLOOK_STORE");
        using var process = Process.Start(start);
        // ReadToEnd returns only once the program closes its output, so the store file is deleted
        // after the program has finished with it.
        string output = process.StandardOutput.ReadToEnd();
        File.Delete(path);
        return output;
    }

    /// <summary>
    /// Upper-case hex SHA-256 of the store ID "S" that every test store uses, a newline, then the
    /// entry ID.
    /// </summary>
    static string Id(string entryId) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes("S\n" + entryId)));

    /// <summary>
    /// Each detail becomes "value label type", so a detail with no value, as in E2's " 2 0", still
    /// takes a slot.
    /// </summary>
    static string Fields(JsonElement contact) => string.Join("|", new[] { "id", "firstName", "lastName", "fullName", "company" }
        .Select(name => contact.GetProperty(name).ToString())
        .Concat(contact.GetProperty("details").EnumerateArray().Select(d => $"{d.GetProperty("value")} {d.GetProperty("label")} {d.GetProperty("type")}")));

    [Fact]
    public void ExportsTheContactsInOrder() {
        var root = JsonDocument.Parse(Run(@"{""StoreID"": ""S"", ""Items"": [
            {""Class"": 40, ""EntryID"": ""E1"", ""FirstName"": ""Ada"", ""LastName"": ""L"", ""FullName"": ""Ada L"", ""CompanyName"": ""C"",
             ""MobileTelephoneNumber"": ""m"", ""BusinessTelephoneNumber"": ""b"", ""Business2TelephoneNumber"": ""b2"",
             ""HomeTelephoneNumber"": ""h"", ""Home2TelephoneNumber"": ""h2"", ""OtherTelephoneNumber"": ""o"", ""BusinessFaxNumber"": ""bf"",
             ""HomeFaxNumber"": ""hf"", ""Email1Address"": ""e1"", ""Email2Address"": ""e2"", ""Email3Address"": ""e3""},
            {""Class"": 69, ""EntryID"": ""D""},
            {""Class"": 40, ""EntryID"": ""E2"", ""FullName"": ""T""}]}")).RootElement;
        Assert.Equal("granted", root.GetProperty("status").GetString());
        // The Class 69 item D is absent from the expected list, and E2's unset properties come out
        // as empty fields.
        Assert.Equal(new[] {
            Id("E1") + "|Ada|L|Ada L|C|m 0 0|b 2 0|b2 2 0|h 1 0|h2 1 0|o 7 0|bf 5 4|hf 5 4|e1 4 1|e2 4 1|e3 4 1",
            Id("E2") + "|||T|| 0 0| 2 0| 2 0| 1 0| 1 0| 7 0| 5 4| 5 4| 4 1| 4 1| 4 1"
        }, root.GetProperty("contacts").EnumerateArray().Select(Fields));
    }

    [Fact]
    public void ReportsOutlookNotRunning() {
        Assert.Equal(@"{""status"":""notRunning"",""contacts"":[]}", Run(null));
    }

    [Theory]
    [InlineData("{}", 10001)] // over the 10,000-item limit
    [InlineData(@"{""Class"": 40}", 1)] // a contact with no EntryID
    public void ReportsAnIncompleteReadAsUnavailable(string item, int count) {
        // Joins count copies of item into one Items array, for example 10,001 empty objects.
        string store = @"{""StoreID"": ""S"", ""Items"": [" + string.Join(",", Enumerable.Repeat(item, count)) + "]}";
        Assert.Equal(@"{""status"":""unavailable"",""contacts"":[]}", Run(store));
    }
}
