/*
 * Keeps an editable copy of a print job's ticket settings: copies, color, duplex, collate, and a
 * single finishing choice that is either a staple or a punch value. OnParametersSet and OnCancel
 * copy the ticket into the fields. The property setters store a value and then compare all fields
 * with the ticket to switch edit mode on or off. OnSave writes the fields back to the ticket and
 * sends it with PmdApi.SetJobTicket. The continuation clears the updating state, records any
 * failure on Doc, re-renders, and notifies the parent only on failure.
 */
namespace DorteNex.Driver.UserPopup.Shared;

using Microsoft.AspNetCore.Components;
using System.Net;

public partial class SettingsItem : ComponentBase
{
	/// <summary>
	/// mEdit is true while the fields differ from the ticket; mUpdating is true from a save until
	/// its callback runs.
	/// </summary>
	private bool mEdit;
	private bool mUpdating;

	private int mCopies;
	private bool mColor;
	private bool mDuplex;
	private bool mCollate;
	private string? mFinish;

	[Parameter]
	public JobUIInfo? Doc { get; set; }

	[Parameter]
	public EventCallback UpdateParent { get; set; }

	private PrintTicket Ticket => Doc!.Ticket;

	private void InitValues()
	{
		mCopies = Ticket.Copies;
		mColor = Ticket.Color;
		mDuplex = Ticket.Duplex;
		mCollate = Ticket.Collate;

		// A staple value wins over a punch value, so Staple "staple-top-left" with Punch
		// "punch-dual-left" loads "staple-top-left".
		if (!String.IsNullOrEmpty(Ticket.Staple))
		{
			mFinish = Ticket.Staple;
		}
		else
		{
			mFinish = Ticket.Punch;
		}
	}

	private void SetValues()
	{
		Ticket.Copies = mCopies;
		Ticket.Color = mColor;
		Ticket.Duplex = mDuplex;
		Ticket.Collate = mCollate;

		// Only these four strings are recognized; null or any other value clears both staple and
		// punch.
		switch (mFinish)
		{
			case "staple-top-left":
			case "staple-dual-left":
			{
				Ticket.Staple = mFinish;
				Ticket.Punch = null;
			}
			break;
			case "punch-dual-left":
			case "punch-quad-left":
			{
				Ticket.Punch = mFinish;
				Ticket.Staple = null;
			}
			break;
			default:
			{
				// "None" clears both.
				Ticket.Staple = null;
				Ticket.Punch = null;
			}
			break;
		}

		mEdit = false;
		// While this is set, OnChange ignores edits until the callback clears it.
		mUpdating = true;

		try
		{
			// The catch below only sees exceptions thrown while starting the call; request
			// failures reach SetValuesCallback through the task.
			PmdApi.SetJobTicket(Doc!).ContinueWith(SetValuesCallback);
		}
		catch (Exception ex)
		{
			Helper.LogFileWriteLine(ex);
		}
	}

	private async Task SetValuesCallback(Task task)
	{
		mUpdating = false;

		bool updateParent = false;

		try
		{
			task.EnsureDone();
		}
		catch (HttpRequestException ex) when (ex.StatusCode == HttpStatusCode.NotFound)
		{
			Doc!.MarkedForDeletion = true;

			Doc!.Error = DateTime.Now;
			Doc!.ErrorMessage = "The print job does not exist anymore.";

			Helper.LogFileWriteLine(ex);

			updateParent = true;
		}
		catch (Exception ex)
		{
			Doc!.Error = DateTime.Now;
			Doc!.ErrorMessage = ex.Message;

			Helper.LogFileWriteLine(ex);

			updateParent = true;
		}

		// InvokeAsync is used because the continuation may run outside the renderer's context.
		await OnUpdateStateInternal();

		if (updateParent)
		{
			await UpdateParent.InvokeAsync();
		}
	}

	private async Task OnUpdateStateInternal()
	{
		await InvokeAsync(StateHasChanged);
	}

	protected override void OnParametersSet()
	{
		InitValues();
	}

	private void OnCancel()
	{
		InitValues();
		mEdit = false;
	}

	private void OnSave()
	{
		SetValues();
	}

	private void OnChange()
	{
		if (mUpdating)
		{
			return;
		}

		// Edit mode turns off when every field matches the ticket; the finish matches when it and
		// both ticket fields are empty, or when its "staple" or "punch" prefix selects the ticket
		// field it must equal, for example "punch-quad-left" against Ticket.Punch.
		if (Copies == Ticket.Copies
		 && Color == Ticket.Color
		 && Duplex == Ticket.Duplex
		 && Collate == Ticket.Collate
		 && (String.IsNullOrEmpty(Finish) && String.IsNullOrEmpty(Ticket.Staple) && String.IsNullOrEmpty(Ticket.Punch)
		  || Finish?.StartsWith("staple") == true && Helper.CheckEquality(Finish, Ticket.Staple)
		  || Finish?.StartsWith("punch") == true && Helper.CheckEquality(Finish, Ticket.Punch)))
		{
			mEdit = false;
			return;
		}

		mEdit = true;
	}

	private int Copies
	{
		get => mCopies;
		set
		{
			mCopies = value;
			OnChange();
		}
	}

	private bool Color
	{
		get => mColor;
		set
		{
			mColor = value;
			OnChange();
		}
	}

	private bool Duplex
	{
		get => mDuplex;
		set
		{
			mDuplex = value;
			OnChange();
		}
	}

	private bool Collate
	{
		get => mCollate;
		set
		{
			mCollate = value;
			OnChange();
		}
	}

	private string Finish
	{
		// The null-forgiving operator only silences the compiler; this returns null when the
		// ticket has neither staple nor punch.
		get => mFinish!;
		set
		{
			mFinish = value;
			OnChange();
		}
	}
}
