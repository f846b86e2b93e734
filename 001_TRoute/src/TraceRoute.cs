/*
 * Reads target hosts, one per line, from a file named "-traceroute" in the working directory and
 * deletes the file. It traces each host by pinging with TTL 1, then recursing with TTL+1 while
 * routers answer TtlExpired, and joins the hop addresses into one string.
 */
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Collections;

namespace TRoute
{
    public class TraceRoute
    {
        public string DoWork()
        {
            string trace = "";
            ArrayList argList = GetArguments();
            foreach (string arg in argList)
            {
                // A null result from a failed send adds nothing here.
                trace += GetTraceRoute(arg, 1);
            }
            // The trace is empty when the file is missing or empty or no ping gave a usable reply.
            if (trace != "") return trace;
            return "No chassis connected to this client";
        }
        private string GetTraceRoute(string hostNameOrAddress, int ttl)
        {
            Ping pingSender = new Ping();
            PingOptions options = new PingOptions(ttl, true);
            int timeout = 10000;
            byte[] buffer = Encoding.ASCII.GetBytes("aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa");
            PingReply reply = null;

            try
            {
                reply = pingSender.Send(hostNameOrAddress, timeout, buffer, options);
            }
            catch (PingException)
            {
                // A failed send returns null, which ends the recursion while earlier hops are
                // kept.
                return null;
            }
            catch (System.ArgumentException)
            {
                return null;
            }
            catch (SocketException)
            {
                return null;
            }
            List<string> retList = new List<string>();
            if (reply.Status == IPStatus.Success)
            {
                retList.Add(reply.Address.ToString());
            }

            else if (reply.Status == IPStatus.TtlExpired)
            {
                retList.Add(reply.Address.ToString());
                string tempReply = null;
                // Example: TTL 1 expires at A and TTL 2 reaches B, so the inner call returns "B\n"
                // and this call returns "A\nB\n\n".
                tempReply = GetTraceRoute(hostNameOrAddress, ttl + 1);
                retList.Add(tempReply);
            }
            // Statuses other than Success and TtlExpired leave retList empty, so null is returned.
            string finalHop = null;
            for (int i = 0; i < retList.Count; i++)
            {
                finalHop += retList[i];
                finalHop += "\n";
            }
            return finalHop;
        }
        private ArrayList GetArguments()
        {
            ArrayList argList = new ArrayList();
            if (!File.Exists("-traceroute")) return argList;
            string line;
            StreamReader file = new StreamReader("-traceroute");
            while ((line = file.ReadLine()) != null)
            {
                argList.Add(line);
            }
            file.Close();
            // Deleting the file after reading keeps a later call from tracing the same hosts
            // again.
            File.Delete("-traceroute");
            return argList;
        }
    }
}
