using System;
using Ixlevik.RpFramework.Client;
using Ixlevik.RpFramework.stubs;

// Connects to a running PelmeFen (arguments: host, port; default localhost 5768), calls Ping and
// GetVersion on the server root, stores a value in the session and reads it back.
class Program
{
    static void Main(string[] args)
    {
        string host = args.Length > 0 ? args[0] : "localhost";
        int port = args.Length > 1 ? int.Parse(args[1]) : 5768;

        ITransactionContext context = TransactionFactory.Factory.CreateTransactionContext();
        context.Init(host, port, Environment.UserName, "", "RpfClientExample", "RpfClientExample");
        try
        {
            XPServerRemote.Ping(context);
            Console.WriteLine("Ping: ok");

            string version = null;
            XPServerRemote.GetVersion(ref version, context);
            Console.WriteLine("GetVersion: " + version);

            context.Session.SetData("greeting", "hello from " + host + ":" + port);
            string data = null;
            context.Session.GetData("greeting", ref data);
            Console.WriteLine("GetData(greeting): " + data);
        }
        finally
        {
            context.Close();
        }
    }
}
