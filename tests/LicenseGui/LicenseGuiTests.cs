/*
 * Runs the licence-management view models without a window and checks what they show when the
 * licence service refuses them or when a registered administration reports licences. Most tests
 * start the daemon, wait for its listening line, drive a view model through its commands, and wait
 * for a result: either a message sent through ViewModelBase.Messenger, caught by Expect, or a
 * property polled by WaitUntil. Refusal asks the licence client directly for the message the
 * daemon gives, so the test compares against it instead of a fixed text. The floating statistics
 * test swaps process-wide state (the registered administration, the current directory and the
 * synchronization context) and restores all of it in its finally block.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ixlevik.PelleNor.GUI;
using Ixlevik.PelleNor.GUI.ViewModel;
using Ixlevik.PelleNor.Interfaces;
using Tests.Licensing;
using Xunit;

namespace Tests.LicenseGui
{
    /// <summary>
    /// The licence-management view models of 004, run without a window: their calls go through
    /// ClientProxy to the licence client of 003, which looks for the licence service on port 8890 of
    /// the host they are given. There nodedV2 runs (Tests.Licensing.Daemon, as README starts it); it
    /// knows no licence management class and refuses every call. Under Mono the WPF types that the
    /// view models touch come from the stand-ins in stubs/Wpf (no window shows).
    /// </summary>
    [Collection("nodedV2")]
    public class LicenseGuiTests
    {
        private const string Server = "localhost";

        [Fact]
        public void ActivatePastedCodesReachTheServerAndItsRefusalIsShown()
        {
            using (Daemon daemon = new Daemon("-console"))
            {
                daemon.WaitFor("listening on port 8890");
                var vm = new ActivateLicenseWindowViewModel(Server, string.Empty, false);
                // The assertion below expects codes to be upper-cased, split on whitespace and
                // commas, and deduplicated without regard to case. For example,
                // "889d-0cb0-bc3d-3179 , 10" becomes "889D-0CB0-BC3D-3179 10".
                // "F5A5-CA75-1AED-C0AC,5 AAAA-BBBB-CCCC-DDDD" becomes two rows, the second with no
                // quantity and so 1. The later "889D-0CB0-BC3D-3179, 3" is dropped, so the first
                // quantity, 10, is kept.
                vm.ActivationCodesText = string.Join(Environment.NewLine,
                    "889d-0cb0-bc3d-3179 , 10", "F5A5-CA75-1AED-C0AC,5 AAAA-BBBB-CCCC-DDDD", "889D-0CB0-BC3D-3179, 3");
                vm.LoadDataCommand.Execute(null);

                Assert.Equal(new[] { "889D-0CB0-BC3D-3179 10", "F5A5-CA75-1AED-C0AC 5", "AAAA-BBBB-CCCC-DDDD 1" },
                    vm.ActivationCodesList.Select(r => r.ActivationCode + " " + r.QuantityToActivate));
                Assert.Contains("duplicated activation codes", vm.ActivationCodesHintText);
                Assert.True(vm.ReviewSectionVisible);

                // The server gives no information on the codes: each row says so and is unticked.
                WaitUntil(() => !vm.RetrievingNotReady);
                // RetrievingNotReady is polled rather than read once, because the code details are
                // fetched in the background after LoadDataCommand.
                Assert.All(vm.ActivationCodesList, r => Assert.Equal("Unavailable", r.AvailableQuantity));
                Assert.All(vm.ActivationCodesList, r => Assert.False(r.IsChecked));

                // Rows are ticked by hand, because the refused lookup leaves every row unticked
                // and ActivateLicensesCommand acts only on ticked rows.
                foreach (FulfillInfoViewModel row in vm.ActivationCodesList)
                    row.IsChecked = true;
                // Expect registers for ShowErrorWindow before running the command, so a message
                // sent on any thread, even before Execute returns, is still caught.
                OperationResult result = (OperationResult)Expect("ShowErrorWindow", () => vm.ActivateLicensesCommand.Execute(null))[0];

                Assert.False(result.Status);
                Assert.Equal("Activate License", result.Operation);
                // Refusal() runs while the daemon is still up, so it gets the same refusal message
                // the view model received.
                Assert.Equal(Refusal().Message, result.FormattedError.Message);
                Assert.False(vm.ActivationRunning);
            }
        }

        [Fact]
        public void ActivateStopsBeforeTheServerWhenNoTickedCodeHasAQuantity()
        {
            // No daemon is started: the view model has to refuse the request itself, before it
            // contacts any server.
            var vm = new ActivateLicenseWindowViewModel(Server, string.Empty, false);
            vm.ActivationCodesText = "889D-0CB0-BC3D-3179, 0";
            vm.LoadDataCommand.Execute(null);
            // Even with no server, the lookup must finish before the rows can be ticked.
            WaitUntil(() => !vm.RetrievingNotReady);
            vm.ActivationCodesList[0].IsChecked = true;

            OperationResult result = (OperationResult)Expect("ShowErrorWindow", () => vm.ActivateLicensesCommand.Execute(null))[0];

            // A quantity of 0 is kept as typed, so the only ticked row asks for nothing and the
            // view model refuses with the message below.
            Assert.Equal("0", vm.ActivationCodesList[0].QuantityToActivate);
            Assert.Equal("There are no more quantities available for all selected activation codes.", result.FormattedError.Message);
        }

        [Fact]
        public void DeactivateTakesTheFullQuantitiesAndShowsTheRefusal()
        {
            using (Daemon daemon = new Daemon("-console"))
            {
                daemon.WaitFor("listening on port 8890");
                var licenses = new List<LicenseInfoGui> { new LicenseInfoGui { ActivationCode = "889D-0CB0-BC3D-3179", Quantity = "4", IsChecked = true } };
                var vm = new DeactivateLicenseWindowViewModel(Server, string.Empty, false, licenses);
                // MaxQtyToDeactivate copies each licence's Quantity, 4 here, into SelectedQty, as
                // the next assertion checks.
                vm.MaxQtyToDeactivate.Execute(null);
                Assert.Equal("4", vm.ActivationCodeList[0].SelectedQty);

                OperationResult result = (OperationResult)Expect("ShowErrorWindow", () => vm.DeactivateLicenseCommand.Execute(null))[0];

                Assert.Equal("Deactivate License", result.Operation);
                Assert.Equal(Refusal().Message, result.FormattedError.Message);
                // CanClose turns true only once the deactivation has finished. Waiting for it
                // keeps the daemon alive until the view model is done with it.
                WaitUntil(() => vm.CanClose);
            }
        }

        [Fact]
        public void SynchronizeShowsTheRefusal()
        {
            using (Daemon daemon = new Daemon("-console"))
            {
                daemon.WaitFor("listening on port 8890");
                var vm = new SyncViewModel { ActiveServerName = Server };

                OperationResult result = (OperationResult)Expect("ShowErrorWindow", () => vm.SyncLicenseServer(string.Empty, false))[0];

                Assert.Equal("Synchronize licenses", result.Operation);
                Assert.Equal(Refusal().Message, result.FormattedError.Message);
            }
        }

        [Fact]
        public void DiagnosticsRunsTheChecksAndShowsTheRefusal()
        {
            using (Daemon daemon = new Daemon("-console"))
            {
                daemon.WaitFor("listening on port 8890");
                var vm = new DiagnosticsViewModel(Server);
                vm.StartDiagnosticsCommand.Execute(null);
                // Read right after Execute: the checks run in the background and keep the GUI
                // disabled until they end.
                Assert.False(vm.DiagGuiEnabled);
                WaitUntil(() => vm.DiagGuiEnabled);

                // The same diagnosis the view model ran for its first check, asked for directly so
                // the expected log can include its exact message and suggestions.
                FormattedServerError refusal = ClientProxy.Instance.DiagnoseServer(Server, eDiagnoseOption.kActivationService).FormattedError;
                Assert.False(string.IsNullOrEmpty(refusal.Message));
                // The padding is 90 minus the length of the unformatted template, where "{0}. "
                // counts 5 characters. The formatted "1. " counts 3, so the formatted text plus
                // dots comes to 88 characters before the status word.
                string dots = new string('.', 90 - "{0}. Checking 'Ixlevik nodedv3' service connection (port 8890)".Length);
                // The expected log shows check 2 SKIPPED once check 1 has FAILED, and a summary
                // that repeats only the failed check's message and suggestions.
                Assert.Equal("Performing diagnostics check on server: localhost\n\n"
                    + "1. Checking 'Ixlevik nodedv3' service connection (port 8890)" + dots + "FAILED\n\n"
                    + "2. Checking 'Ixlevik Licensing Web Server' connection (port 443)" + new string('.', 90 - "{0}. Checking 'Ixlevik Licensing Web Server' connection (port 443)".Length) + "SKIPPED\n\n"
                    + "Summary:\n\n"
                    + "1. " + refusal.Message + refusal.Suggestions + "\n", vm.DiagnosticsLog);
            }
        }

        /// <summary>
        /// The licence server here never reports licences, so this test registers, through
        /// LicenseManager as the licence client does, an administration that reports two of them and
        /// their floating usage; ClientProxy hands the view model's calls on to it.
        /// </summary>
        [Fact]
        public void FloatingStatisticsMergesTheUsageAndExportsTheCsvOfTheInstalledFeatures()
        {
            // These three values are saved before anything is changed, so the finally block can
            // put them back whatever fails.
            ClientProxy proxy = ClientProxy.Instance;
            ILicenseAdministration client = LicenseManager.LicenseAdministration;
            // A random folder name keeps this test's export apart from files left by other runs.
            string folder = Path.Combine(Path.GetTempPath(), "licgui-" + Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            string directory = Environment.CurrentDirectory;
            SynchronizationContext context = SynchronizationContext.Current;
            try
            {
                LicenseManager.Register<ILicenseAdministration>(new ReportingAdministration());
                // The test looks for the exported CSV in this folder, which it makes the current
                // directory.
                Environment.CurrentDirectory = folder;
                // The plain SynchronizationContext posts work to the thread pool. Code that posts
                // to the current context therefore runs while the test thread sits in WaitUntil.
                SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());

                var vm = new FloatingLicenseStatisticsViewModel();
                vm.LoadFloatingLicenses(new LicenseServerViewModel(new LicenseServer(Server)));
                // All three conditions are awaited, because the usage list and the installed
                // features can arrive at different times.
                WaitUntil(() => vm.FloatingFeatures.Count > 0 && !vm.FeaturesLoading && vm.UncountedFeature.Count > 0);

                // Both F1 rows carry the same feature text, 5 available and 8 installed, with one
                // row per user. The two F1 usage entries are joined into one feature, and F2 has a
                // row with an empty user.
                Assert.Equal(new[] { "F1 Available: 5 8 anna", "F1 Available: 5 8 bo", "F2 Available: uncounted 0 " },
                    vm.FloatingFeatures.Select(f => f.FloatingFeature.FeatureName + " " + f.FloatingFeature.InstalledCount + " " + f.LicensedUser.User));
                // Three features in total: F1 and F2 of the first licence and F3 of the second.
                // The "Empty" licence has no features.
                Assert.Equal(3, vm.UncountedFeature.Count);

                Assert.True(vm.ExportGrid.CanExecute(null));
                vm.ExportGrid.Execute(null);
                string[] files = null;
                // Waiting for four lines, rather than for the file alone, avoids reading it while
                // the export is still writing.
                WaitUntil(() => (files = Directory.GetFiles(folder, "LicenseFeatures-*.csv")).Length == 1 && File.ReadAllLines(files[0]).Length == 4);

                // A field holding a comma is quoted, and inner quotes are doubled. F3's licence
                // sets no expiry or maintenance dates, so those fields are empty.
                Assert.Equal(new[]
                {
                    "Product,Part Number,PartNumber Description,Activation Code,Feature Name,Type,Expiry Date,Maintenance End Date,Count",
                    "Suite,P-1,\"Suite, full\",AC-1,F1,floating,2030-01-01,2029-01-01,8",
                    "Suite,P-1,\"Suite, full\",AC-1,F2,uncounted,2030-01-01,2029-01-01,0",
                    "Tool,P-2,\"Tool \"\"Pro\"\"\",AC-2,F3,nodelocked,,,1",
                }, File.ReadAllLines(files[0]));
            }
            finally
            {
                // The saved state is put back in reverse order. The administration is registered
                // again so later tests reach the real licence client.
                SynchronizationContext.SetSynchronizationContext(context);
                Environment.CurrentDirectory = directory;
                LicenseManager.Register(client);
                // The recursive delete also removes the exported CSV.
                Directory.Delete(folder, true);
            }
        }

        /// <summary>What the licence client answers when the licence service refuses it.</summary>
        private static FormattedServerError Refusal()
        {
            // An empty request list is enough to reach the service and get its refusal.
            return LicenseManager.LicenseAdministration.ActivateLicenses(Server, new FulfillInfo[0]).FormattedError;
        }

        /// <summary>Runs the action and gives the arguments of the first such message it sends.</summary>
        private static object[] Expect(string message, Action action)
        {
            var sent = new TaskCompletionSource<object[]>();
            // TrySetResult keeps only the first message's arguments. Later messages leave the
            // result unchanged.
            Action<object[]> callback = args => sent.TrySetResult(args);
            ViewModelBase.Messenger.Register(message, callback);
            action();
            // Wait returns false after 60 s with no message, and the assertion then fails with the
            // message name.
            Assert.True(sent.Task.Wait(60000), "no " + message);
            return sent.Task.Result;
        }

        private static void WaitUntil(Func<bool> condition)
        {
            // Polls every 50 ms and fails after 60 s. The condition is checked once more before
            // each sleep.
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.ElapsedMilliseconds < 60000, "timed out");
                Thread.Sleep(50);
            }
        }
    }

    /// <summary>
    /// Reports two installed licenses (three features) and the floating usage of F1 in two entries,
    /// as two license files give it; the view model merges them. Nothing else is called.
    /// </summary>
    internal sealed class ReportingAdministration : ILicenseAdministration
    {
        /// <summary>
        /// The third licence has only a product and no features, so it shows what the view model
        /// does with a licence that has nothing to list.
        /// </summary>
        public LicenseResponse GetLicenseList(string dns)
        {
            var response = new LicenseResponse { Status = true };
            response.Licenses.Add(new LicenseInfo
            {
                Product = "Suite", PartNumber = "P-1", Description = "Suite, full", ActivationCode = "AC-1",
                LicenseExpiration = "2030-01-01", MaintenanceExpiration = "2029-01-01",
                LicenseFeatureList = { new LicenseFeature { Name = "F1", Type = "floating", Count = "8" }, new LicenseFeature { Name = "F2", Type = "uncounted", Count = "0" } }
            });
            response.Licenses.Add(new LicenseInfo
            {
                Product = "Tool", PartNumber = "P-2", Description = "Tool \"Pro\"", ActivationCode = "AC-2",
                LicenseFeatureList = { new LicenseFeature { Name = "F3", Type = "nodelocked", Count = "1" } }
            });
            response.Licenses.Add(new LicenseInfo { Product = "Empty" });
            return response;
        }

        public FeatureUsageResponse GetFeatureUsage(string dns)
        {
            var response = new FeatureUsageResponse { Status = true };
            // F1 is split over two entries, 5 and 3 installed, with one user each; only the second
            // gives a numeric available count.
            response.Stats.Add(new FloatingLicenseStat { FeatureName = "F1", InstalledCount = "5", AvailableCount = "uncounted", Users = { new FloatingLicenseUserInfo { User = "anna" } } });
            response.Stats.Add(new FloatingLicenseStat { FeatureName = "F1", InstalledCount = "3", AvailableCount = "5", Users = { new FloatingLicenseUserInfo { User = "bo" } } });
            response.Stats.Add(new FloatingLicenseStat { FeatureName = "F2", InstalledCount = "0", AvailableCount = "uncounted" });
            return response;
        }

        /// <summary>
        /// Every other member throws NotSupportedException, so any unexpected call by the view
        /// model surfaces as an exception instead of a silent default.
        /// </summary>
        public ServerVersionResponse GetVersion(string dns) { throw new NotSupportedException(); }
        public HostIdResponse GetHostID(string dns) { throw new NotSupportedException(); }
        public ServerResponse ActivateLicenses(string dns, IEnumerable<FulfillInfo> requests) { throw new NotSupportedException(); }
        public ServerResponse DeactivateLicenses(string dns, IEnumerable<FulfillInfo> requests) { throw new NotSupportedException(); }
        public ServerResponse SynchronizeLicenses(string dns) { throw new NotSupportedException(); }
        public ServerProxyResponse ActivateProxyLicenses(string dns, IEnumerable<FulfillInfo> requests, LicenseServerInfo remoteServer) { throw new NotSupportedException(); }
        public ServerProxyResponse DeactivateProxyLicenses(string dns, IEnumerable<FulfillInfo> requests, LicenseServerInfo remoteServer) { throw new NotSupportedException(); }
        public ServerProxyResponse SynchronizeProxyLicenses(string dns, LicenseServerInfo remoteServer) { throw new NotSupportedException(); }
        public ServerResponse ImportProxyLicense(string dns, string licenseContent) { throw new NotSupportedException(); }
        public LicenseServerInfoResponse GetLicenseServerInfo(string dns) { throw new NotSupportedException(); }
        public ImportLicenseResponse ImportLicenseFile(string dns, string licensePath, string licontent) { throw new NotSupportedException(); }
        public DiagnoseResponse DiagnoseServer(string dns, eDiagnoseOption option) { throw new NotSupportedException(); }
        public ServerSettingsResponse GetServerSettings(string dns) { throw new NotSupportedException(); }
        public ConfirmationCodeResponse GetLastConfirmationCode(string dns) { throw new NotSupportedException(); }
        public OfflineRequest GetOfflineRequest(string dns) { throw new NotSupportedException(); }
        public CollectLogsResponse CollectDiagnostics(string dns) { throw new NotSupportedException(); }
        public EntitlementCodeResponse GetEntitltmentCodeInfo(string dns, string entitlementCode) { throw new NotSupportedException(); }
        public ActivationCodeInfoResponse GetActivationCodeInfo(string dns, string activationCode) { throw new NotSupportedException(); }
        public ProxySettingsResponse SetProxySettings(string dns, ProxySettings ieSettings) { throw new NotSupportedException(); }
        public ProxySettingsResponse GetProxySettings(string dns) { throw new NotSupportedException(); }
        public ProxySettingsResponse SetCloudCentralStatus(string dns, ProxySettings ieSettings) { throw new NotSupportedException(); }
        public ProxySettingsResponse GetCloudCentralStatus(string dns) { throw new NotSupportedException(); }
        public ProxySettingsResponse SetLicenseStatsServerSettings(string dns, ProxySettings ieSettings) { throw new NotSupportedException(); }
        public ProxySettingsResponse GetLicenseStatsServerSettings(string dns) { throw new NotSupportedException(); }
    }
}
