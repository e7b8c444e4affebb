/*
 * Renders the time remaining until a moment that a parameter supplies, labelled with Text. Every
 * instance subscribes to a static event when initialized and unsubscribes when disposed, so one
 * call to OnUpdateState re-renders all live timers. The countdown text only changes on such
 * re-renders.
 */
namespace DorteNex.Driver.UserPopup.Shared;

using Microsoft.AspNetCore.Components;

public partial class TimerInfo : ComponentBase, IDisposable
{
	private static event Func<Task>? UpdateState;

	public static void OnUpdateState()
	{
		// Read once, as the last timer may be disposed meanwhile.
		var updateState = UpdateState;
		if (updateState is not null)
		{
			// Task.Run invokes every subscribed handler off the caller's thread, and the resulting
			// task is not awaited.
			Task.Run(updateState);
		}
	}

	[Parameter]
	public bool SelfRender { get; set; }

	[Parameter]
	public string? Text { get; set; }

	[Parameter]
	public Func<DateTime>? GetTimerTime { get; set; }

	protected override void OnInitialized()
	{
		UpdateState += OnUpdateStateInternal;
	}

	private async Task OnUpdateStateInternal()
	{
		await InvokeAsync(StateHasChanged);
	}

	public void Dispose()
	{
		// Without this, the static event would keep calling the disposed component.
		UpdateState -= OnUpdateStateInternal;
	}

	private MarkupString GetTimerFormat()
	{
		string? value = GetTimerFormatIntl();

		if (!String.IsNullOrEmpty(value))
		{
			if (SelfRender)
			{
				return (MarkupString)$"<div class=\"timer-bar\"><span>{value}</span></div>";
			}

			return (MarkupString)$"<span>{value}</span>";
		}

		// A default MarkupString renders nothing.
		return default;
	}

	private string? GetTimerFormatIntl()
	{
		if (GetTimerTime is null)
		{
			return null;
		}

		DateTime time = GetTimerTime();
		DateTime now = DateTime.Now;

		if (time < now)
		{
			return null;
		}

		TimeSpan span = time - DateTime.Now;

		// Shows the two largest units: 1 day 5 hours gives "1 day 5 hours", 3 days gives "3 days",
		// and 90 seconds gives "1 min 30 sec".
		if (span.Days > 1)
		{
			return $"{Text}: {span.Days} days";
		}
		else if (span.Days > 0)
		{
			return $"{Text}: {span.Days} day {span.Hours} hours";
		}
		if (span.Hours > 1)
		{
			return $"{Text}: {span.Hours} hours";
		}
		else if (span.Hours > 0)
		{
			return $"{Text}: {span.Hours} hour {span.Minutes} min";
		}
		if (span.Minutes > 1)
		{
			return $"{Text}: {span.Minutes} min";
		}
		else if (span.Minutes > 0)
		{
			return $"{Text}: {span.Minutes} min {span.Seconds} sec";
		}
		if (span.Seconds > 0)
		{
			return $"{Text}: {span.Seconds} sec";
		}

		// Less than one second left shows nothing.
		return null;
	}
}
