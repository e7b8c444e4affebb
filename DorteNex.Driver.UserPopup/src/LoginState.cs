using Newtonsoft.Json;

namespace DorteNex.Driver.UserPopup;

public static class LoginState
{
    /// <summary>
    /// Guards the login data, the arguments and their expiry times; LastHideTiming is read and
    /// written without this lock.
    /// </summary>
    private static object UpdateLock = new();

    private static PmdApiV1UploadRequest LastData;
    private static DateTime LastDataUpdate;
    private static RequestParam[] LastArgs;
    private static DateTime LastArgsUpdate;
    private static DateTime LastTimerLogin;

    static DateTime LastHideTiming;

    /// <summary>
    /// Call once from Main to restore the stored login state.
    /// </summary>
    public static void InitLoginState()
    {
	    // Restores what StoreCredentials saved, with passwordticks holding the argument expiry as
	    // DateTime ticks.
	    LastArgs = JsonConvert.DeserializeObject<RequestParam[]>(Helper.UserConfig.password);
	    LastArgsUpdate = new DateTime(Helper.UserConfig.passwordticks);
    }

    /// <summary>
    /// Starts or refreshes the timer watchdog for logout.
    /// </summary>
    static void SetLogoutTimer()
	{
	    if (Helper.Config.logouttimer.HasValue)
	    {
	        lock (UpdateLock)
	        {
                // A logouttimer of zero makes this expiry equal to now, and only a positive value
                // starts the UI timeout timer.
                LastTimerLogin = DateTime.Now.AddSeconds(Helper.Config.logouttimer.Value);
            }

	        if (Helper.Config.logouttimer.Value > 0)
	        {
		        MainForm.Instance.SetTimoutTimer(true);
	        }
	    }
    }

	/// <summary>
	/// Logs out immediately when the logout timer is zero, otherwise refreshes the logout timer if configured.
	/// </summary>
	static void ResetStateIfTimeoutOrRefresh()
	{
		if (Helper.Config.logouttimer.HasValue)
		{
			// Zero means the login serves a single read through GetLoginState and is then logged
			// out.
			if (Helper.Config.logouttimer.Value == 0)
				Logout(false);
			else if (Helper.Config.refreshtimer)
				SetLogoutTimer();
		}
	}

    public static void SetLoginState(PmdApiV1UploadRequest req)
    {
        lock (UpdateLock)
        {
            LastData = req;
            // Upload data is kept for six hours, independent of the token lifetime.
            LastDataUpdate = DateTime.Now.AddHours(6);
        }

        SetLogoutTimer();

        EnsureHideTimer();
    }

    public static void SetLoginState(PmdApiV1UploadRequest req, RequestParam[] args, TimeSpan loginTTL)
    {
        lock (UpdateLock)
        {
            LastData = req;
            LastDataUpdate = DateTime.Now.AddHours(6);

            LastArgs = args;
            // The token expiry follows loginTTL rather than the six-hour data expiry.
            LastArgsUpdate = DateTime.Now.Add(loginTTL);
        }

		SetLogoutTimer();

		EnsureHideTimer();

        // Runs after the state is stored, so uploads see the new login.
        PrintJobManager.RunFileUpload();
    }
		
    /// <summary>
    /// Check if login data is present and has not expired.
    /// </summary>
    public static bool HasLoginDataAtShutdown()
    {
	    lock (UpdateLock)
	    {
		    if (LastData == null)
			    return false;

		    // Expiry is inclusive, so data is still valid at exactly LastDataUpdate.
		    return (DateTime.Now <= LastDataUpdate);
	    }
    }

    /// <summary>
    /// Gets the last values of the login state, then resets it if the logout timer is zero, or
    /// refreshes the logout timer if configured.
    /// </summary>
    public static void GetLoginState(out PmdApiV1UploadRequest req, out DateTime dateTime)
    {
	    lock (UpdateLock)
        {
            req = LastData;
            dateTime = LastDataUpdate;
        }

	    // Runs after the lock is released; the out values were read first, so a caller still
	    // receives them when this logs out.
	    ResetStateIfTimeoutOrRefresh();
    }

    public static void GetTokenState(out RequestParam[] args, out DateTime dateTime)
    {
        lock (UpdateLock)
        {
            args = LastArgs;
            dateTime = LastArgsUpdate;
        }
    }

    public static DateTime GetTokenExpiry()
    {
        lock (UpdateLock)
        {
            return LastArgsUpdate;
        }
    }

    public static DateTime GetTimerExpiry()
    {
        lock (UpdateLock)
        {
            return LastTimerLogin;
        }
    }


    /// <summary>
    /// Returns the login reference id, such that jobs can be removed immediately.
    /// </summary>
    public static string Reset()
    {
        lock (UpdateLock)
        {
            // The parent id is taken before clearing, so the caller can delete that login's
            // unstarted jobs.
            var ret = LastData?.parentId;

            LastData = null;
            LastDataUpdate = DateTime.MinValue;
            LastArgs = null;
            LastArgsUpdate = DateTime.MinValue;
            LastTimerLogin = DateTime.MinValue;
            return ret;
        }
    }

    /// <summary>
    /// Store the credentials in Windows USER space, so that they are retained over system restart on the same domain.
    /// </summary>
    public static void StoreCredentials()
    {
	    lock (UpdateLock)
	    {
		    Helper.SavePassword(JsonConvert.SerializeObject(LastArgs), LastArgsUpdate.Ticks);
	    }
    }

    /// <summary>
    /// Top-level logout function - away with the print jobs and clear state
    /// </summary>
    public static void Logout(bool fromUI)
    {
        var reqParent = Reset();

        // Runs after Reset, so it persists null arguments and zero ticks, and a restart restores
        // no login.
        StoreCredentials();

        PrintJobManager.DeleteJobsNotStarted(reqParent);
        MainForm.Instance.SetTimoutTimer(false);
        MainForm.Instance.SetHideTimer(false);

        if (fromUI)
            MainForm.Instance.EnsureReaderState();
    }

    /// <summary>
    /// Simple getter for the hiding time
    /// </summary>
    public static DateTime GetHideTiming()
    {
	    return LastHideTiming;
    }

    /// <summary>
    /// When the form is not displayed, hide it after the configured time has elapsed.
    /// This also follows the expiry timer of the login.
    /// </summary>
    public static void EnsureHideTimer()
	{
		if (!MainForm.Instance.IsActivated && (Helper.Config.hidetimer ?? 0) > 0)
		{
			// The hide timer only starts while the token is still valid.
			if (GetTokenExpiry() > DateTime.Now)
			{
				Helper.WriteDebugLine("Start Hide Timer");

				LastHideTiming = DateTime.Now.AddSeconds(Helper.Config.hidetimer.Value);
				MainForm.Instance.SetHideTimer(true);
			}
		}
	}

	/// <summary>
	/// Called when the form is shown to make sure there is no hide ocurring after the timer fires.
	/// </summary>
    public static void ResetHideTimer()
	{
		// MinValue marks that no hide is pending.
		LastHideTiming = DateTime.MinValue;
	}
}
