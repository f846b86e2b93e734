using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Win32;

namespace Tests.LoginApi
{
    /// <summary>
    /// Starts the sign-in stand-in (stubs/LoginServer/login_server.py) for a test and stops it on Dispose.
    /// Port 0 takes a free loopback port (point the UM path at it with <see cref="SetUmAddress"/>); port 443
    /// serves the AuthUtils path, whose host name the run maps to 127.0.0.1 in /etc/hosts (.ci/run does).
    /// While it runs, this process trusts the stand-in's self-signed certificate.
    /// </summary>
    public sealed class LoginStandIn : IDisposable
    {
        public const string UmKey = @"Software\Ixlevik Communications\Ixlevik UM";
        readonly Process process;
        readonly RemoteCertificateValidationCallback trust;
        bool stopped;

        /// <param name="port">0 for a free port.</param>
        /// <param name="users">"email:password" of each user the stand-in knows.</param>
        public LoginStandIn(int port, params string[] users)
        {
            string args = Quote(Script()) + " --port " + port;
            foreach (var user in users) args += " --user " + Quote(user);
            process = Process.Start(new ProcessStartInfo("python3", args)
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
            });
            string thumbprint;
            try
            {
                process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (Requests) Requests.Add(e.Data); };
                process.BeginErrorReadLine();
                string line = process.StandardOutput.ReadLine() ?? throw new InvalidOperationException("the login stand-in did not start");
                string[] words = line.Split(' ');          // listening on 127.0.0.1:PORT sha1 THUMBPRINT
                Port = int.Parse(words[2].Split(':')[1]);
                thumbprint = words[4];
            }
            catch
            {
                if (!process.HasExited) process.Kill();
                process.Dispose();
                throw;
            }
            trust = (s, certificate, chain, errors) => errors == SslPolicyErrors.None || certificate.GetCertHashString() == thumbprint;
            ServicePointManager.ServerCertificateValidationCallback += trust;
        }

        public int Port { get; }
        public string Address => "127.0.0.1:" + Port;

        /// <summary>The requests the stand-in has logged, one line each.</summary>
        public List<string> Requests { get; } = new List<string>();

        /// <summary>Sets (or, for null, removes) the registry value that sends logins to the UM server.</summary>
        public static void SetUmAddress(string address)
        {
            using (var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).CreateSubKey(UmKey))
            {
                if (address == null) key.DeleteValue("Address", false);
                else key.SetValue("Address", address);
            }
        }

        /// <summary>Forgets the saved credentials, in the registry and in the library's cached copy.</summary>
        public static void ResetSavedCredentials()
        {
            var saved = typeof(global::LoginApi.LoginApiFactory).Assembly.GetType("LoginApi.DataStructures.SavedCredentials");
            saved.GetMethod("RemoveCredentialsKey").Invoke(null, null);
            saved.GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        /// <summary>Stops the stand-in; a second call does nothing.</summary>
        public void Dispose()
        {
            if (stopped) return;
            stopped = true;
            ServicePointManager.ServerCertificateValidationCallback -= trust;
            if (!process.HasExited) process.Kill();
            process.WaitForExit();
            process.Dispose();
        }

        static string Script([CallerFilePath] string here = null)
        {
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(here), "..", "..", "stubs", "LoginServer", "login_server.py"));
        }

        static string Quote(string s) => "\"" + s + "\"";
    }
}
