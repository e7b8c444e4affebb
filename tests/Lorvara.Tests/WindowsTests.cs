/*
 * Tests the service wrapper and the file change listener from Lorvara.Windows. The static
 * constructor touches WinApi.Dir so that LORVARA_WINAPI_DIR is set before any service call. The
 * service test walks one dependency chain, where TalvetorUi depends on TalvetorSpooler, which
 * depends on TalvetorDb. Along that chain it covers create, config changes, start, stop with
 * dependents, restart and delete, in that order.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Lorvara.Windows;
using Xunit;
using static Lorvara.Windows.Win32;

namespace Lorvara.Tests
{
    public class WindowsTests
    {
        static WindowsTests()
        {
            // Reading the field forces WinApi's static initialisation, which sets the environment
            // variable. Discarding the value is enough.
            _ = WinApi.Dir;
        }

        [Fact]
        public void WindowsService_CreatesQueriesChangesStartsStopsAndDeletes()
        {
            // Nested using blocks dispose in reverse order: ui, then svc, then db.
            using (var db = new WindowsService("TalvetorDb"))
            using (var svc = new WindowsService("TalvetorSpooler"))
            using (var ui = new WindowsService("TalvetorUi"))
            {
                // Accessible is true before the service exists, while Exists reports separately
                // that it is missing.
                Assert.True(svc.Accessible);
                Assert.False(svc.Exists());
                Assert.True(db.Create("Database", "/opt/db"));
                Assert.True(svc.Create("Talvetor Spooler", "/opt/spooler", (uint)SERVICE_TYPE.SERVICE_WIN32_OWN_PROCESS, (uint)SERVICE_START_TYPE.SERVICE_DEMAND_START,
                    (uint)SERVICE_ERROR_CONTROL.SERVICE_ERROR_NORMAL, new[] { "TalvetorDb" }));
                Assert.True(ui.Create("Talvetor UI", "/opt/ui", (uint)SERVICE_TYPE.SERVICE_WIN32_OWN_PROCESS, (uint)SERVICE_START_TYPE.SERVICE_DEMAND_START,
                    (uint)SERVICE_ERROR_CONTROL.SERVICE_ERROR_NORMAL, new[] { "TalvetorSpooler" }));
                // Create on an existing service name fails with false instead of replacing it.
                Assert.False(svc.Create("again"));

                Assert.True(svc.GetConfig(out var config));
                Assert.Equal("Talvetor Spooler", config.DisplayName);
                Assert.Equal(new[] { "TalvetorDb" }, config.Dependencies);
                Assert.Equal((uint)SERVICE_START_TYPE.SERVICE_DEMAND_START, config.StartType);
                Assert.True(svc.SetExecutable("/opt/spooler2"));
                Assert.True(svc.GetExecutable(out var exe));
                Assert.Equal("/opt/spooler2", exe);
                // Changing only the start type must keep the dependency list, which the following
                // asserts check.
                Assert.True(svc.SetConfigStartType((uint)SERVICE_START_TYPE.SERVICE_AUTO_START));
                Assert.True(svc.GetConfig(out config));
                Assert.Equal((uint)SERVICE_START_TYPE.SERVICE_AUTO_START, config.StartType);
                Assert.Equal(new[] { "TalvetorDb" }, config.Dependencies);

                Assert.True(svc.GetServiceState(out var state));
                Assert.Equal(SERVICE_STOPPED, state);
                // Only ui is started, yet db is then expected to be running, so Start brings up
                // the dependency chain first.
                Assert.True(ui.Start(new string[0]));
                Assert.True(db.GetServiceState(out state));
                Assert.Equal(SERVICE_RUNNING, state);

                // The running dependent is stopped first and named, so a restart brings it back.
                Assert.True(svc.Stop(out var dependents));
                // The dependents out value lists what Stop stopped besides svc, here only ui.
                // Passing it to Start brings them back after svc.
                Assert.Equal(new[] { "TalvetorUi" }, dependents);
                Assert.True(ui.GetServiceState(out state));
                Assert.Equal(SERVICE_STOPPED, state);
                Assert.True(svc.Start(dependents));
                Assert.True(ui.WaitForStatus(SERVICE_RUNNING));
                // Restart is expected to bring the dependent ui back as well, which WaitForStatus
                // confirms.
                Assert.True(svc.Restart());
                Assert.True(ui.WaitForStatus(SERVICE_RUNNING));

                // Deleting a service that another still depends on fails. So ui is deleted first,
                // then svc, then db.
                Assert.False(svc.Delete());
                Assert.True(ui.Delete());
                Assert.True(svc.Delete());
                Assert.False(svc.Exists());
                Assert.True(db.Delete());
            }
        }

        [Fact]
        public void FileChangeListener_RaisesChangedForItsFileOnly()
        {
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            var file = Path.Combine(dir, "config.json");
            File.WriteAllText(file, "{}");
            // The semaphore turns the Changed event into something the test thread can wait on. A
            // write to a sibling file must not fire within 500 ms, while a write to the watched
            // file must fire within 5 s with its full path.
            using (var changed = new SemaphoreSlim(0))
            using (var listener = new FileChangeListener(file, NotifyFilters.LastWrite | NotifyFilters.Size))
            {
                string seen = null;
                listener.Changed += x => { seen = x; changed.Release(); };
                File.WriteAllText(Path.Combine(dir, "other.json"), "{ \"a\": 1 }");
                Assert.False(changed.Wait(500));
                File.WriteAllText(file, "{ \"b\": 2 }");
                Assert.True(changed.Wait(5000));
                Assert.Equal(file, seen);
            }
        }
    }
}
