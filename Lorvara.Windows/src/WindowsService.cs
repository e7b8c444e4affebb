/*
 * Wraps one named Windows service around a Service Control Manager handle so it can be created,
 * started, stopped, restarted, deleted, queried and reconfigured, with each result reported as a
 * bool. The manager handle is opened by the constructors or handed in by the caller, and it is
 * closed on Dispose only when this object opened it. Each public operation first checks
 * Accessible, opens its own short-lived handle to the service, acts through the Win32 wrappers and
 * releases that handle in a using block. Stop(out dependents) stops active dependent services
 * before the service itself and returns their names, and Start(dependents) brings them back after
 * the service is running, which Restart chains together.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Linq;

namespace Lorvara.Windows
{
    using static Lorvara.Windows.Win32;

    public class WindowsService : IDisposable
    {
        /// <summary>
        /// Win32 access mask that asks for every right the caller can be granted; used for the
        /// manager and for most service handles.
        /// </summary>
        private const uint MAXIMUM_ALLOWED = 0x02000000;

        private HSERVICE mSCM;
        /// <summary>
        /// True only when the string/access constructor opened mSCM itself; a handle passed in by
        /// the caller is never disposed here.
        /// </summary>
        private bool mOwnsSCM;

        public bool Accessible
        {
            // Relies on HSERVICE's conversion to bool; every public operation returns false up
            // front when this is false.
            get
            {
                return mSCM;
            }
        }
        public string InternalName
        {
            get;
            private set;
        }

        public WindowsService(string name) : this(name, MAXIMUM_ALLOWED)
        { }
        /// <summary>
        /// OpenSCManagerW with null machine and database names targets the local manager. The
        /// chained constructor runs first and stores the handle, then this body marks it as owned.
        /// </summary>
        public WindowsService(string name, uint dwDesiredAccess) : this(name, OpenSCManagerW(null, null, dwDesiredAccess))
        {
            this.mOwnsSCM = true;
        }
        /// <summary>
        /// The caller keeps ownership of scm: mOwnsSCM stays false, so Dispose drops the reference
        /// without closing the handle.
        /// </summary>
        public WindowsService(string name, HSERVICE scm)
        {
            this.InternalName = name;
            this.mSCM = scm;
        }
        ~WindowsService()
        {
            // Called from the finalizer, so managed state may already be finalized; it goes
            // through the same path as Dispose().
            Dispose(false);
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            // mSCM is set to null once released, so a second Dispose, or the finalizer after
            // Dispose, finds nothing to do.
            if (mSCM != null)
            {
                if (mOwnsSCM)
                {
                    mSCM.Dispose();
                }
                mSCM = null;
            }
        }

        /// <summary>
        /// Uses InternalName as the display name and takes the auto-start, own-process and
        /// ignore-errors defaults from the overloads below.
        /// </summary>
        public bool Create(string filename)
        {
            return this.Create(InternalName, filename, (uint)SERVICE_START_TYPE.SERVICE_AUTO_START);
        }
        public bool Create(string displayName, string filename) // not required, if displayname and internal name is the same
        {
            return this.Create(displayName, filename, (uint)SERVICE_START_TYPE.SERVICE_AUTO_START);
        }
        /// <summary>
        /// Each shorter overload fills the missing arguments with defaults: own-process service
        /// type, error control set to ignore, no dependencies and no account.
        /// </summary>
        public bool Create(string displayName, string filename, uint startType)
        {
            return this.Create(displayName, filename, (uint)SERVICE_TYPE.SERVICE_WIN32_OWN_PROCESS, startType, (uint)SERVICE_ERROR_CONTROL.SERVICE_ERROR_IGNORE);
        }
        public bool Create(string displayName, string filename, uint serviceType, uint startType)
        {
            return this.Create(displayName, filename, serviceType, startType, (uint)SERVICE_ERROR_CONTROL.SERVICE_ERROR_IGNORE);
        }
        public bool Create(string displayName, string filename, uint serviceType, uint startType, uint errorControl)
        {
            return this.Create(displayName, filename, serviceType, startType, errorControl, null);
        }
        public bool Create(string displayName, string filename, uint serviceType, uint startType, uint errorControl, string[] dependencies)
        {
            return this.Create(displayName, filename, serviceType, startType, errorControl, dependencies, null, null);
        }
        public bool Create(string displayName, string filename, uint serviceType, uint startType, uint errorControl, string[] dependencies, string username, string password)
        {
            if (!this.Accessible)
            {
                return false;
            }
            // No load order group and no tag pointer are passed. The new handle is disposed as
            // soon as its bool value is read, so success only means the service was created.
            using (HSERVICE svc = CreateServiceW(mSCM, InternalName, displayName, MAXIMUM_ALLOWED, serviceType,
                startType, errorControl, filename, null, IntPtr.Zero, StringToMultiSzString(dependencies), username, password))
            {
                return svc;
            }
        }
        
        private HSERVICE OpenService()
        {
            return this.OpenService(MAXIMUM_ALLOWED);
        }
        /// <summary>
        /// The name overload is also used to open dependent services, which share this manager but
        /// not InternalName.
        /// </summary>
        private HSERVICE OpenService(uint dwDesiredAccess)
        {
            return this.OpenService(InternalName, dwDesiredAccess);
        }
        private HSERVICE OpenService(string lpServiceName, uint dwDesiredAccess)
        {
            return OpenServiceW(mSCM, lpServiceName, dwDesiredAccess);
        }
        /// <summary>
        /// Starts an already-open service and waits until it is running. A service in any state
        /// other than stopped or stop-pending, running or start-pending included, counts as success
        /// without a StartService call.
        /// </summary>
        private static bool Start(HSERVICE svc)
        {
            if (!QueryServiceStatus(svc, out SERVICE_STATUS status))
            {
                return false;
            }
            if (status.dwCurrentState != SERVICE_STOPPED && status.dwCurrentState != SERVICE_STOP_PENDING)
            {
                return true;
            }
            uint curTime = GetTickCount();
            uint pt = status.dwCheckPoint;

            while (status.dwCurrentState == SERVICE_STOP_PENDING)
            {
                // Poll interval is a tenth of the wait hint, clamped to 1 to 10 seconds: a 30000
                // ms hint gives 3000 ms, and a 5000 ms hint gives 500, raised to 1000.
                uint ms = status.dwWaitHint / 10;

                if (ms < 1000)
                {
                    ms = 1000;
                }
                if (ms > 10000)
                {
                    ms = 10000;
                }
                Sleep(ms);

                if (!QueryServiceStatus(svc, out status))
                {
                    return false;
                }
                // A rising checkpoint means the service is still making progress, so the timeout
                // clock restarts. Without progress, the wait fails once more than dwWaitHint ms
                // have passed. The uint subtraction stays right across a GetTickCount wrap.
                if (status.dwCheckPoint > pt)
                {
                    curTime = GetTickCount();
                    pt = status.dwCheckPoint;
                }
                else if (GetTickCount() - curTime > status.dwWaitHint)
                {
                    return false;
                }
            }
            // Called with no arguments; reached only once the service is fully stopped.
            if (!StartService(svc, 0, IntPtr.Zero))
            {
                return false;
            }
            if (!QueryServiceStatus(svc, out status))
            {
                return false;
            }
            curTime = GetTickCount();
            pt = status.dwCheckPoint;

            while (status.dwCurrentState == SERVICE_START_PENDING)
            {
                uint ms = status.dwWaitHint / 10;

                if (ms < 1000)
                {
                    ms = 1000;
                }
                else if (ms > 10000)
                {
                    ms = 10000;
                }

                Sleep(ms);

                // Failures inside this loop break rather than return, so the result depends on the
                // last status read being SERVICE_RUNNING.
                if (!QueryServiceStatus(svc, out status))
                {
                    break;
                }

                if (status.dwCheckPoint > pt)
                {
                    curTime = GetTickCount();
                    pt = status.dwCheckPoint;
                }
                else if (GetTickCount() - curTime > status.dwWaitHint)
                {
                    break;
                }
            }
            if (status.dwCurrentState == SERVICE_RUNNING)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Stops an already-open service and waits until it reports stopped. curTime is taken once
        /// here, so the 30-second limit covers the wait for a pending stop and the wait after the
        /// stop control together.
        /// </summary>
        private static bool Stop(HSERVICE svc)
        {
            if (!QueryServiceStatus(svc, out SERVICE_STATUS status))
            {
                return false;
            }
            if (status.dwCurrentState == SERVICE_STOPPED)
            {
                return true;
            }
            uint curTime = GetTickCount();

            // A stop already in progress is waited out with the same clamped interval that Start
            // uses, and no stop control is sent if it finishes.
            while (status.dwCurrentState == SERVICE_STOP_PENDING)
            {
                uint ms = status.dwWaitHint / 10;

                if (ms < 1000)
                {
                    ms = 1000;
                }
                else if (ms > 10000)
                {
                    ms = 10000;
                }

                Sleep(ms);

                if (!QueryServiceStatus(svc, out status))
                {
                    return false;
                }

                if (status.dwCurrentState == SERVICE_STOPPED)
                {
                    return true;
                }
                if (GetTickCount() - curTime > 30000)
                {
                    return false;
                }
            }
            // ControlService fills status with the state right after the control, so the loop
            // below may exit at once if the service stops immediately.
            if (!ControlService(svc, SERVICE_CONTROL_STOP, out status))
            {
                return false;
            }

            while (status.dwCurrentState != SERVICE_STOPPED)
            {
                // Sleeps for the full wait hint reported by the service, without the clamping used
                // in the loops above.
                Sleep(status.dwWaitHint);

                if (!QueryServiceStatus(svc, out status))
                {
                    return false;
                }

                if (status.dwCurrentState == SERVICE_STOPPED)
                {
                    return true;
                }
                if (GetTickCount() - curTime > 30000)
                {
                    return false;
                }
            }
            return true;
        }
        
        /// <summary>
        /// Expects the names produced by Stop(out dependents). The service itself is started first
        /// because dependents cannot run without it, then the dependents in reverse order of the
        /// list. Any open or start failure stops the sequence at that point.
        /// </summary>
        public bool Start(IEnumerable<string> dependents)
        {
            if (!this.Accessible)
            {
                return false;
            }
            using (HSERVICE svc = this.OpenService((uint)ACCESS_RIGHTS.SERVICE_QUERY_STATUS | (uint)ACCESS_RIGHTS.SERVICE_START))
            {
                if (!svc)
                {
                    return false;
                }
                if (!Start(svc))
                {
                    return false;
                }

                // Stop lists dependents in enumeration order and stops them first to last, so
                // reversing brings them back in the opposite order.
                foreach (string name in dependents.Reverse())
                {
                    using (HSERVICE depsvc = this.OpenService(name, (uint)ACCESS_RIGHTS.SERVICE_QUERY_STATUS | (uint)ACCESS_RIGHTS.SERVICE_START))
                    {
                        if (!depsvc)
                        {
                            return false;
                        }
                        if (!Start(depsvc))
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Only active dependents are stopped, each before the service itself. dependents stays
        /// null unless every dependent stopped, so a caller must not use it after a false return.
        /// </summary>
        public bool Stop(out IEnumerable<string> dependents)
        {
            dependents = null;

            if (!this.Accessible)
            {
                return false;
            }
            using (HSERVICE svc = this.OpenService((uint)ACCESS_RIGHTS.SERVICE_QUERY_STATUS | (uint)ACCESS_RIGHTS.SERVICE_ENUMERATE_DEPENDENTS | (uint)ACCESS_RIGHTS.SERVICE_STOP))
            {
                if (!svc)
                {
                    return false;
                }
                // A null result means enumeration failed; an empty array just skips the loop.
                EnumServiceStatus[] deps = EnumDependentServices(svc, SERVICE_ACTIVE);

                if (deps == null)
                {
                    return false;
                }
                List<string> names = new List<string>();
                foreach (EnumServiceStatus dep in deps)
                {
                    using (HSERVICE depsvc = this.OpenService(dep.ServiceName, (uint)ACCESS_RIGHTS.SERVICE_QUERY_STATUS | (uint)ACCESS_RIGHTS.SERVICE_STOP))
                    {
                        if (!depsvc)
                        {
                            return false;
                        }
                        if (!Stop(depsvc))
                        {
                            return false;
                        }
                    }
                    // Added only after its stop succeeded, so the list holds exactly the services
                    // this call stopped.
                    names.Add(dep.ServiceName);
                }
                dependents = names;
                return Stop(svc);
            }
        }

        public bool Restart()
        {
            // Short-circuiting keeps Start from running with the null list left by a failed Stop.
            // Dependents stopped before such a failure are not restarted.
            return Stop(out var dependents) && this.Start(dependents);
        }

        public bool Delete()
        {
            if (!this.Accessible)
            {
                return false;
            }
            // Opened with maximum access because the handle is used both to stop the service and
            // to delete it.
            using (HSERVICE svc = this.OpenService())
            {
                if (!svc)
                {
                    return false;
                }
                // Deletion is refused if the service cannot be brought to a stopped state.
                if (!Stop(svc))
                {
                    return false;
                }
                return DeleteService(svc);
            }
        }

        public bool WaitForStatus(uint state)
        {
            if (!this.Accessible)
            {
                return false;
            }
            using (HSERVICE svc = this.OpenService())
            {
                if (!svc)
                {
                    return false;
                }
                return WaitForStatus(svc, state);
            }
        }

        /// <summary>
        /// Polls up to 10 more times, 500 ms apart, so it waits about 5 seconds at most. The answer
        /// comes only from the last dwCurrentState read.
        /// </summary>
        private bool WaitForStatus(IntPtr svc, uint state)
        {
            QueryServiceStatus(svc, out SERVICE_STATUS status);

            for (int i = 0; status.dwCurrentState != state && i < 10; i++)
            {
                Thread.Sleep(500);
                QueryServiceStatus(svc, out status);
            }
            return (status.dwCurrentState == state);
        }

        /// <summary>
        /// state is 0 whenever false is returned, including when the manager or service cannot be
        /// opened.
        /// </summary>
        public bool GetServiceState(out uint state)
        {
            state = 0;

            if (!this.Accessible)
            {
                return false;
            }
            using (HSERVICE svc = this.OpenService())
            {
                if (svc && QueryServiceStatus(svc, out SERVICE_STATUS status))
                {
                    state = status.dwCurrentState;
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Stops only this service and leaves its dependents alone. Stop(out dependents) handles
        /// the dependents as well.
        /// </summary>
        public bool Stop()
        {
            if (!this.Accessible)
            {
                return false;
            }
            using (HSERVICE svc = this.OpenService())
            {
                return svc && Stop(svc);
            }
        }
        /// <summary>
        /// True when the service can be opened by InternalName with maximum access, so a lack of
        /// rights also reads as false.
        /// </summary>
        public bool Exists()
        {
            if (!this.Accessible)
            {
                return false;
            }
            using (HSERVICE svc = this.OpenService())
            {
                return svc;
            }
        }
        /// <summary>
        /// filename stays null on failure; on success it holds the binary path exactly as stored in
        /// the service configuration.
        /// </summary>
        public bool GetExecutable(out string filename)
        {
            filename = null;

            if (!this.Accessible)
            {
                return false;
            }
            using (HSERVICE svc = OpenService())
            {
                if (svc && QueryServiceConfig(svc, out QueryServiceConfig config))
                {
                    filename = config.BinaryPathName;
                    return true;
                }
                return false;
            }
        }
        public bool SetExecutable(string filename) 
        {
            return this.SetExecutable(filename, null, null);
        }        
        /// <summary>
        /// Read-modify-write: the current configuration is queried and passed back unchanged except
        /// for the binary path and the given account values. If the query fails,
        /// ChangeServiceConfig is not called.
        /// </summary>
        public bool SetExecutable(string filename, string username, string password)
        {
            if (!this.Accessible)
            {
                return false;
            }
            using (HSERVICE svc = OpenService())
            {
                return svc && QueryServiceConfig(svc, out QueryServiceConfig config) && ChangeServiceConfig(svc, config.ServiceType, config.StartType, config.ErrorControl,
                    filename, config.LoadOrderGroup, IntPtr.Zero, StringToMultiSzString(config.Dependencies), username, password, config.DisplayName);
            }
        }
        public bool GetConfig(out QueryServiceConfig config)
        {
            config = null;

            if (!this.Accessible)
            {
                return false;
            }
            using (HSERVICE svc = this.OpenService())
            {
                return svc && QueryServiceConfig(svc, out config);
            }
        }
        public bool SetConfigServiceType(uint serviceType) 
        {
            return SetConfigServiceType(serviceType, null, null);
        }
        /// <summary>
        /// Same read-modify-write pattern as SetExecutable, replacing only the service type and the
        /// account values.
        /// </summary>
        public bool SetConfigServiceType(uint serviceType, string username, string password)
        {
            if (!this.Accessible)
            {
                return false;
            }
            using (HSERVICE svc = this.OpenService())
            {
                return svc && QueryServiceConfig(svc, out QueryServiceConfig config) && ChangeServiceConfig(svc, serviceType, config.StartType,
                    config.ErrorControl, config.BinaryPathName, config.LoadOrderGroup, IntPtr.Zero,
                    StringToMultiSzString(config.Dependencies), username, password, config.DisplayName);
            }

        }
        public bool SetConfigStartType(uint startType) 
        {
            return SetConfigStartType(startType, null, null);
        }
        /// <summary>
        /// Same pattern, replacing only the start type and the account values.
        /// </summary>
        public bool SetConfigStartType(uint startType, string username, string password)
        {
            if (!this.Accessible)
            {
                return false;
            }
            using (HSERVICE svc = this.OpenService())
            {
                return svc && QueryServiceConfig(svc, out QueryServiceConfig config) && ChangeServiceConfig(svc, config.ServiceType, startType, config.ErrorControl,
                    config.BinaryPathName, config.LoadOrderGroup, IntPtr.Zero, StringToMultiSzString(config.Dependencies), username, password, config.DisplayName);
            }
        }
        public bool SetConfig(uint serviceType, uint startType) 
        {
            return SetConfig(serviceType, startType, null, null);
        }
        /// <summary>
        /// Same pattern, replacing the service type and start type together with the account
        /// values.
        /// </summary>
        public bool SetConfig(uint serviceType, uint startType, string username, string password)
        {
            if (!this.Accessible)
            {
                return false;
            }
            using (HSERVICE svc = this.OpenService())
            {
                return svc && QueryServiceConfig(svc, out QueryServiceConfig config) && ChangeServiceConfig(svc, serviceType, startType, config.ErrorControl,
                    config.BinaryPathName, config.LoadOrderGroup, IntPtr.Zero, StringToMultiSzString(config.Dependencies), username, password, config.DisplayName);
            }
        }
        public bool SetConfig(uint serviceType, uint startType, uint errorControl)
        {
            return SetConfig(serviceType, startType, errorControl, null, null);
        }
        /// <summary>
        /// Same pattern, also replacing error control; binary path, load order group, dependencies
        /// and display name come from the current configuration.
        /// </summary>
        public bool SetConfig(uint serviceType, uint startType, uint errorControl, string username, string password)
        {
            if (!this.Accessible)
            {
                return false;
            }
            using (HSERVICE svc = this.OpenService())
            {
                return svc && QueryServiceConfig(svc, out QueryServiceConfig config) && ChangeServiceConfig(svc, serviceType, startType, errorControl,
                    config.BinaryPathName, config.LoadOrderGroup, IntPtr.Zero, StringToMultiSzString(config.Dependencies), username, password, config.DisplayName);
            }
        }
        /// <summary>
        /// Writes every field from the arguments without querying the current configuration first.
        /// dependencies is passed straight through, so it must already be in the form the wrapper
        /// expects.
        /// </summary>
        public bool SetConfig(uint serviceType, uint startType, uint errorControl, string filename, string loadOrderGroup, string dependencies,
            string username, string password, string displayName)
        {
            if (!this.Accessible)
            {
                return false;
            }
            using (HSERVICE svc = this.OpenService())
            {
                return svc && ChangeServiceConfig(svc, serviceType, startType, errorControl, filename, loadOrderGroup, IntPtr.Zero,
                    dependencies, username, password, displayName);
            }
        }
    }
}
