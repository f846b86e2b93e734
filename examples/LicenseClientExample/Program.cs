using System;
using Ixlevik.PelleNor.ClientProxy;
using Ixlevik.PelleNor.Interfaces;

// Creates the licence client proxy (log in logs/ beside the program) and calls GetVersion,
// GetLicenseList and ActivateLicenses on the licence server at the first argument (default
// localhost, where nodedV2 runs), then on the second (default ::1, where nothing listens), and
// prints each result with its formatted error.
class Program
{
    static void Main(string[] args)
    {
        string server = args.Length > 0 ? args[0] : "localhost";
        string nothing = args.Length > 1 ? args[1] : "::1";
        string logs = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs");

        LicensePlusClientProxy proxy = new LicensePlusClientProxy(Guid.NewGuid(), "LicenseClientExample", logs);
        ILicenseAdministration admin = LicenseManager.LicenseAdministration;
        foreach (string host in new[] { server, nothing })
        {
            Console.WriteLine("Licence server " + host + ":");
            ServerVersionResponse version = admin.GetVersion(host);
            Print("GetVersion", version.Status, version.Version, version.FormattedError);
            LicenseResponse list = admin.GetLicenseList(host);
            Print("GetLicenseList", list.Status, list.Licenses.Count + " licence(s)", list.FormattedError);
            ServerResponse activate = admin.ActivateLicenses(host, new[] { new FulfillInfo() { ActivationCode = "1234-5678-9ABC-DEF0", Quantity = 1 } });
            Print("ActivateLicenses", activate.Status, "", activate.FormattedError);
        }
        proxy.CloseAllConnections();
    }

    static void Print(string call, bool status, string value, FormattedServerError error)
    {
        Console.WriteLine("  {0}: status {1} {2}", call, status, value);
        if (error != null && error.Message.Length > 0)
            Console.WriteLine("    {0}\n    {1}", error.Message, error.Suggestions);
    }
}
