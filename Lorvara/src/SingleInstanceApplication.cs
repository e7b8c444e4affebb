using System;
using System.Reflection;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Runtime.InteropServices;
using System.Threading;


namespace Lorvara {
  /// <summary>
  /// Inheritance of this class will only allow one instance per application.
  /// This is good when eg. having a user interface that contains settings.
  /// Using this class forces the application to allow at most one instance at a time.
  /// </summary>
  public class SingleInstanceApplication: IDisposable {
    /// <summary>
    /// Global\ names are visible across sessions; Local\ names only within the current session.
    /// </summary>
    const string GLOBAL = @"Global\";
    const string LOCAL = @"Local\";
    public readonly static MutexSecurity EveryoneSecurity;

    static SingleInstanceApplication() {
      EveryoneSecurity = new MutexSecurity();
      // Every account gets full control, so processes running as other users can open the same
      // mutex.
      EveryoneSecurity.AddAccessRule(new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), MutexRights.FullControl, AccessControlType.Allow));
    }

    public static string ApplicationGuid() {
      return ApplicationGuid(Assembly.GetEntryAssembly());
    }


    public static string ApplicationGuid(Type pType) {
      return ApplicationGuid(pType.Assembly);
    }


    public static string ApplicationGuid(Assembly pAssembly) {
      // Throws IndexOutOfRangeException when the assembly carries no GuidAttribute.
      return ((GuidAttribute)pAssembly.GetCustomAttributes(typeof(GuidAttribute), false).GetValue(0)).Value.ToString();
    }


    private Mutex mMutex;
    private bool mAquired;


    public SingleInstanceApplication(string pKey, bool global = false): this(pKey, EveryoneSecurity, global) {
    }

    public SingleInstanceApplication(string pKey, MutexSecurity pSecurity, bool global = false) {
      string prefix = global ? GLOBAL : LOCAL;
      // Keys that already carry the prefix are kept; otherwise leading backslashes go, so "\App"
      // becomes "Local\App".
      if (!pKey.StartsWith(prefix, StringComparison.InvariantCultureIgnoreCase)) {
        pKey = prefix + pKey.TrimStart('\\');
      }
      mMutex = new Mutex(false, pKey, out bool createdNew);
      mMutex.SetAccessControl(pSecurity);
    }

    ~SingleInstanceApplication() => Dispose(false);

    public void Dispose() {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing) {
      if (this.mMutex != null) {
        // A held mutex is let go first, so another instance can take it at once.
        if (mAquired) {
          try {
            this.mMutex.ReleaseMutex();
          } catch (ApplicationException) {
          }
          mAquired = false;
        }
        this.mMutex.Dispose();
        this.mMutex = null;
      }
    }

    public bool Aquire() {
      try {
        // An instance that holds the mutex keeps it; letting go to wait again would hand it to
        // another process for that moment.
        if (mAquired) {
          return true;
        }
        try {
          mAquired = this.mMutex.WaitOne(0, false);
        } catch (AbandonedMutexException E) {
          // An abandoned mutex is still handed to this thread, so it counts as acquired.
          mAquired = true;
        }

        return mAquired;
      } catch (Exception E) {
        return false;
      }
    }
  }
}
