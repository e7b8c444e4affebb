using System;

namespace Lorvara {
  /// <summary>
  /// Used to run last-chance dispose logic for static instances.
  /// This allows you to add anything you want as a finalizer by
  /// subscribing to the Run event.
  /// </summary>
  public class Finalization: IDisposable {
    /// <summary>
    /// The only instance lives in this static field, so Run is raised when that instance is
    /// disposed or finalized.
    /// </summary>
    private static Finalization Instance = new Finalization();

  /// <summary> 
  /// Declare an event for a static class to add finalization code
  /// </summary>
  public static event Action Run;

    /// <summary>
    /// .NET runs no finalizers when the process exits, so the exit disposes this instance;
    /// disposing suppresses the finalizer, so Run is raised once.
    /// </summary>
    private Finalization() => AppDomain.CurrentDomain.ProcessExit += (s, e) => Dispose();
    /// <summary>
    /// The disposing flag is ignored, so the finalizer raises Run exactly as Dispose does.
    /// </summary>
    ~Finalization() => Dispose(false);

    /// <summary>
    /// Raises the Run event.
    /// </summary>
    public void Dispose() {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing) {
      // An event with no subscribers is null, hence the check.
      if (Run != null) {
        Run.Invoke();
      }
    }
  }
}
