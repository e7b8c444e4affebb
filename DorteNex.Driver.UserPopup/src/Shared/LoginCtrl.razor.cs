/*
 * Renders a sign-in panel that offers a username/password form with an optional print code,
 * external-provider buttons, a scannable-code area and card-reader entry, choosing which ones
 * appear from Helper.Config. Every route ends in CreateParams, which moves onto the renderer and
 * calls SetParent to upload the collected RequestParam values and raise OnParentId with the result
 * and a login lifetime. Static events pass JavaScript MQTT callbacks and external refresh requests
 * to the instances that subscribed in OnInitialized, and Dispose must remove those subscriptions.
 * While a background token call runs, mLoadingLogin shows the wait overlay; it is set before a
 * re-render and cleared on failure or after SetParent.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace DorteNex.Driver.UserPopup.Shared
{
	public class LoginCtrl : ComponentBase, IDisposable
	{
		/// <summary>
		/// True while a login call is running; it drives the Please wait overlay rendered at the
		/// end of BuildRenderTree.
		/// </summary>
		bool mLoadingLogin = false;
		/// <summary>
		/// Selects the username/password form instead of the provider buttons. It starts from
		/// Config.legacyloginfirst and flips in SwitchToTalvetorLogin, while Config.legacyloginonly
		/// forces the form regardless of it.
		/// </summary>
		bool mLoginUserPass = false;
		bool mVisiblePassword = false;
		bool mVisiblePrintCode = false;
		/// <summary>
		/// Static, so the typed or remembered username is shared by all instances and outlives any
		/// one control; ReloadUsername overwrites it.
		/// </summary>
		public static string mUsername = null;
		public static bool mUsersave = false;
		string mPassword = null;
		string mPrintCode = null;
		/// <summary>
		/// Set by ReloadUsername so that the next OnAfterRenderAsync repeats the input focusing
		/// that normally happens only on the first render.
		/// </summary>
		bool mRerender = false;

		/// <summary>
		/// The latest validated scannable-code session: its topic is matched against MQTT messages
		/// and its id goes to external authorization. The time is in milliseconds since the Unix
		/// epoch.
		/// </summary>
		TalvetorApiV1QrSession mLastSession = null;
		double mLastSessionTime = 0.0;
		/// <summary>
		/// True once this instance has joined the static MQTT events; it gates session creation and
		/// unsubscription.
		/// </summary>
		bool mSubcribed = false;

		[Inject]
		private NavigationManager NavMan { get; set; }

		[Inject]
		private IJSRuntime JS { get; set; }

		/// <summary>
		/// Raised by SetParent with the upload result, the parameters sent and the login lifetime,
		/// which is six hours or Helper.FiveYears.
		/// </summary>
		[Parameter]
		public EventCallback<(PmdApiV1UploadRequest, RequestParam[], TimeSpan)> OnParentId
		{
			get;
			set;
		}

		/// <summary>
		/// Static, so one JavaScript callback reaches every subscribed instance; handlers get to
		/// the renderer through InvokeAsync.
		/// </summary>
		private static event Action<PahoMessage> MessageFromMqttEvent;
		private static event Action RefreshMqttEvent;
		private static event Func<Task> UpdateState;

		/// <summary>
		/// Sequence numbers are fixed per source position so the diff can match elements between
		/// renders; keep each one constant and unique when editing branches.
		/// </summary>
		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.AddMarkupContent(0, "<div class=\"bar\"></div>\n");
			builder.OpenElement(1, "div");
			builder.AddAttribute(2, "class", "login");
			if (mLoginUserPass || Helper.Config.legacyloginonly)
			{
				builder.OpenElement(3, "div");
				builder.AddAttribute(4, "class", "loginuw");

				builder.OpenElement(5, "div");
				builder.AddAttribute(6, "class", "userword");
				builder.AddMarkupContent(7, "<div class=\"userimg\"><span class=\"oi oi-person\" aria-hidden=\"true\"></span></div>\n\t\t\t\t");
				builder.OpenElement(8, "div");
				builder.AddAttribute(9, "class", "userinfo");
				// With a fixed configured user, the name is shown read-only instead of in an
				// editable field.
				if (string.IsNullOrWhiteSpace(Helper.Config.fixedlegacyuser))
				{
					builder.OpenElement(10, "input");
					builder.AddAttribute(11, "class", "input username");
					builder.AddAttribute(12, "type", "text");
					builder.AddAttribute(13, "placeholder", "Email");
					builder.AddAttribute(14, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, KeyboardEventHandler));
					builder.AddAttribute(15, "value", BindConverter.FormatValue(mUsername));
					builder.AddAttribute(16, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => mUsername = value, mUsername));
					builder.SetUpdatesAttributeName("value");
					builder.CloseElement();
				}
				else
				{
					builder.OpenElement(17, "span");
					builder.AddAttribute(18, "class", "input username");
					builder.AddContent(19, mUsername);
					builder.CloseElement();
				}
				builder.CloseElement();
				builder.CloseElement();

				if (string.IsNullOrWhiteSpace(Helper.Config.fixedlegacyuser) && Helper.Config.rememberusername)
				{
					builder.OpenElement(20, "div");
					builder.AddAttribute(21, "class", "usersave");
					builder.OpenElement(22, "div");
					builder.AddAttribute(23, "class", "userinfo");
					builder.OpenElement(24, "input");
					builder.AddAttribute(25, "class", "input keepuser");
					builder.AddAttribute(26, "type", "checkbox");
					builder.AddAttribute(27, "checked", BindConverter.FormatValue(mUsersave));
					builder.AddAttribute(28, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => mUsersave = value, mUsersave));
					builder.SetUpdatesAttributeName("checked");
					builder.CloseElement();
					builder.AddContent(29, "Remember me");
					builder.CloseElement();
					builder.CloseElement();
				}

				// The password row is hidden only when anonymous login and the print code are both
				// enabled; in that mode the print code field takes its place.
				if (!Helper.Config.anonymouslogin || !Helper.Config.showprintcode)
				{
					builder.OpenElement(30, "div");
					builder.AddAttribute(31, "class", "userpass" + (mVisiblePassword ? "" : " hiddenpassword"));
					builder.AddMarkupContent(32, "<div class=\"userimg\"><span class=\"oi oi-lock-locked\" aria-hidden=\"true\"></span></div>\n\t\t\t\t\t");
					builder.OpenElement(33, "div");
					builder.AddAttribute(34, "class", "userinfo");
					builder.OpenElement(35, "input");
					builder.AddAttribute(36, "class", "input password");
					builder.AddAttribute(37, "type", mVisiblePassword ? "text" : "password");
					builder.AddAttribute(38, "placeholder", "Password");
					builder.AddAttribute(39, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, KeyboardEventHandler));
					builder.AddAttribute(40, "value", BindConverter.FormatValue(mPassword));
					builder.AddAttribute(41, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => mPassword = value, mPassword));
					builder.SetUpdatesAttributeName("value");
					builder.CloseElement();
					builder.CloseElement();
					builder.AddMarkupContent(42, "\n\t\t\t\t\t");
					builder.OpenElement(43, "div");
					builder.AddAttribute(44, "class", "userimg");
					builder.OpenElement(45, "span");
					builder.AddAttribute(46, "class", "oi oi-eye");
					builder.AddAttribute(47, "aria-hidden", "true");
					builder.AddAttribute(48, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, TogglePasswordVisibility));
					builder.CloseElement();
					builder.CloseElement();
					builder.CloseElement();
				}

				if (Helper.Config.showprintcode)
				{
					builder.OpenElement(49, "div");
					builder.AddAttribute(50, "class", "usercode" + (mVisiblePrintCode ? "" : " hiddenpassword"));
					// In anonymous mode the tooltip presents the code as needed; otherwise it
					// presents it as optional.
					if (Helper.Config.anonymouslogin)
					{
						builder.AddMarkupContent(51, "<div class=\"userimg\"><span class=\"oi oi-grid-three-up question-cursor\" aria-hidden=\"true\" title=\"Specify a number to authenticate you at the printer!\"></span></div>");
					}
					else
					{
						builder.AddMarkupContent(52, "<div class=\"userimg\"><span class=\"oi oi-grid-three-up question-cursor\" aria-hidden=\"true\" title=\"You may optionally specify a number to authenticate you at the printer!\"></span></div>");
					}
					builder.OpenElement(53, "div");
					builder.AddAttribute(54, "class", "userinfo");
					builder.OpenElement(55, "input");
					builder.AddAttribute(56, "class", "input password");
					builder.AddAttribute(57, "type", mVisiblePrintCode ? "text" : "password");
					builder.AddAttribute(58, "placeholder", "Print Code");
					builder.AddAttribute(59, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, KeyboardEventHandler));
					builder.AddAttribute(60, "value", BindConverter.FormatValue(mPrintCode));
					builder.AddAttribute(61, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => mPrintCode = value, mPrintCode));
					builder.SetUpdatesAttributeName("value");
					builder.CloseElement();
					builder.CloseElement();
					builder.AddMarkupContent(62, "\n\t\t\t\t\t");
					builder.OpenElement(63, "div");
					builder.AddAttribute(64, "class", "userimg");
					builder.OpenElement(65, "span");
					builder.AddAttribute(66, "class", "oi oi-eye");
					builder.AddAttribute(67, "aria-hidden", "true");
					builder.AddAttribute(68, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, TogglePrintCodeVisibility));
					builder.CloseElement();
					builder.CloseElement();
					builder.CloseElement();
				}

				builder.OpenElement(69, "button");
				builder.AddAttribute(70, "class", "btn btn-ex-talvetor");
				builder.AddAttribute(71, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoginClick));
				// The label reads Print only when anonymous login shows the print code field.
				builder.AddContent(72, GetSignInText());
				builder.CloseElement();

				builder.CloseElement();
			}
			else
			{
				builder.OpenElement(73, "div");
				builder.AddAttribute(74, "class", "loginex");

				builder.OpenElement(75, "button");
				builder.AddAttribute(76, "class", "btn btn-ex-google");
				// Each provider button does nothing until mLastSession has a topic; see
				// DoExternalLogin.
				builder.AddAttribute(77, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs x) => DoExternalLogin(TalvetorApi.ExternalProvider.Google)));
				builder.AddMarkupContent(78, "<img src=\"/assets/google_icon.png\" alt>");
				builder.AddMarkupContent(79, "<span>Sign in with Google</span>");
				builder.CloseElement();
				builder.AddMarkupContent(80, "\n\t\t\t");

				builder.OpenElement(81, "button");
				builder.AddAttribute(82, "class", "btn btn-ex-facebook");
				builder.AddAttribute(83, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs x) => DoExternalLogin(TalvetorApi.ExternalProvider.Facebook)));
				builder.AddMarkupContent(84, "<img src=\"/assets/facebook_icon.png\" alt>");
				builder.AddMarkupContent(85, "<span>Sign in with Facebook</span>");
				builder.CloseElement();
				builder.AddMarkupContent(86, "\n\t\t\t");

				builder.OpenElement(87, "button");
				builder.AddAttribute(88, "class", "btn btn-ex-microsoft");
				builder.AddAttribute(89, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs x) => DoExternalLogin(TalvetorApi.ExternalProvider.Microsoft)));
				builder.AddMarkupContent(90, "<img src=\"/assets/microsoft_icon.png\" alt>");
				builder.AddMarkupContent(91, "<span>Sign in with Microsoft</span>");
				builder.CloseElement();

				builder.CloseElement();
			}

			// The OR separator appears whenever a second route exists: scannable code, an attached
			// reader, or the external and TALVETOR buttons.
			if (Helper.Config.qrcodelogin || MainForm.Instance.ReaderExists || !Helper.Config.legacyloginonly)
			{
				builder.AddMarkupContent(92, "<div class=\"loginsp\"><div class=\"spd-text\">OR</div></div>\n\t\t");
				builder.OpenElement(93, "div");
				builder.AddAttribute(94, "class", "loginex");
				// The switch button's label depends on the current mode: it leads back to other
				// methods from the form, or into the form from the provider list.
				if (!Helper.Config.legacyloginonly)
				{
					if (mLoginUserPass)
					{
						builder.OpenElement(95, "button");
						builder.AddAttribute(96, "class", "btn btn-secondary");
						builder.AddAttribute(97, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SwitchToTalvetorLogin));
						builder.AddContent(98, "Use other sign in methods");
						builder.CloseElement();
					}
					else
					{
						builder.OpenElement(99, "button");
						builder.AddAttribute(100, "class", "btn btn-ex-talvetor");
						builder.AddAttribute(101, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SwitchToTalvetorLogin));
						builder.AddMarkupContent(102, "<img src=\"/assets/talvetor_icon.png\" alt>");
						builder.AddMarkupContent(103, "<span>Sign in with TALVETOR</span>");
						builder.CloseElement();
					}
				}

				builder.OpenElement(104, "div");
				builder.AddAttribute(105, "class", "loginqr none");
				if (Helper.Config.qrcodelogin)
				{
					builder.AddMarkupContent(106, "<div class=\"qrcode\"></div>");
				}
				// An attached reader shows its image; if readers are counted but ReaderExists is
				// false, a wrench offers setup at /reader instead.
				if (MainForm.Instance.ReaderExists)
				{
					builder.AddMarkupContent(107, "<div class=\"cardreader\"><img src=\"/assets/reader.png\" alt></div>");
				}
				else if (MainForm.Instance.NumReaders > 0)
				{
					builder.OpenElement(108, "div");
					builder.AddAttribute(109, "class", "cardreader");
					builder.OpenElement(110, "div");
					builder.AddAttribute(111, "class", "setup question-cursor");
					builder.AddAttribute(112, "title", "TALVETOR Print has detected a card reader that you can use for authentication. Click here to set it up!");
					builder.AddAttribute(113, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SetupCardReader));
					builder.AddMarkupContent(114, "<img src=\"/assets/reader.png\" alt>\n\t\t\t\t\t\t\t<span class=\"oi oi-wrench\" aria-hidden=\"true\"></span>");
					builder.CloseElement();
					builder.CloseElement();
				}
				builder.CloseElement();

				builder.CloseElement();
			}

			// Rendered inside the login div, after every route, while a login call runs.
			if (mLoadingLogin)
			{
				builder.AddMarkupContent(115, "<div class=\"loginqq\"><div class=\"lds-ring\"><div></div><div></div><div></div><div></div></div>\n\t\t\t<span>Please wait...</span></div>");
			}
			builder.CloseElement();
		}

		/// <summary>
		/// Lets other code ask every instance to reload the username and re-render; Task.Run means
		/// the caller does not wait on the handlers.
		/// </summary>
		public static void OnUpdateState()
		{
			// Read once, as the last control may be disposed meanwhile.
			var updateState = UpdateState;
			if (updateState != null)
			{
				Task.Run(updateState);
			}
		}

		/// <summary>
		/// MQTT is needed for the scannable code and for the provider buttons, whose sessions are
		/// watched on the session topic.
		/// </summary>
		private bool NeedMqtt()
		{
			return Helper.Config.qrcodelogin || !Helper.Config.legacyloginonly;
		}

		/// <summary>
		/// Stores a session only when it has a link, id and topic. On any failure the error is
		/// logged and the previous session, if any, is kept. The stored time is UtcNow minus
		/// 1970-01-01, in milliseconds.
		/// </summary>
		private void CreateQrCodeSession()
		{
			try
			{
				TalvetorApiV1QrSession session = TalvetorApi.CreateQrSessionAuth();
				if (session == null || string.IsNullOrEmpty(session.qrCodeLink) || string.IsNullOrEmpty(session.id) || string.IsNullOrEmpty(session.topic))
				{
					throw new Exception("External login session is invalid.");
				}
				mLastSession = session;
				mLastSessionTime = DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalMilliseconds;
			}
			catch (Exception ex)
			{
				Helper.LogFileWriteLine(ex);
			}
		}

		/// <summary>
		/// Runs after OnInitialized, so mSubcribed already reflects NeedMqtt, and a session exists
		/// before OnAfterRenderAsync hands it to script.
		/// </summary>
		protected override async Task OnInitializedAsync()
		{
			MainForm.Instance.EnsureReaderState();
			if (mSubcribed)
			{
				CreateQrCodeSession();
			}
			await Task.CompletedTask;
		}

		/// <summary>
		/// Entry point for page script; it forwards the message to subscribed instances and is
		/// ignored when there are none.
		/// </summary>
		[JSInvokable]
		public static void MessageFromMqtt(PahoMessage msg)
		{
			if (MessageFromMqttEvent != null)
			{
				MessageFromMqttEvent(msg);
			}
		}

		[JSInvokable]
		public static void RefreshMqtt()
		{
			if (RefreshMqttEvent != null)
			{
				RefreshMqttEvent();
			}
		}

		/// <summary>
		/// Order of precedence: the fixed configured user, which is never remembered; then the
		/// saved name, when both the global and user settings allow remembering; otherwise no name.
		/// </summary>
		private void ReloadUsername()
		{
			mRerender = true;
			if (!string.IsNullOrWhiteSpace(Helper.Config.fixedlegacyuser))
			{
				mUsername = Helper.Config.fixedlegacyuser;
				mUsersave = false;
			}
			else if (Helper.Config.rememberusername && Helper.UserConfig.rememberusername)
			{
				mUsername = Helper.UserConfig.username;
				mUsersave = Helper.UserConfig.rememberusername;
			}
			else
			{
				mUsername = null;
				mUsersave = false;
			}
		}

		/// <summary>
		/// Every += here has a matching -= in Dispose; otherwise the static events would keep
		/// calling a disposed control.
		/// </summary>
		protected override void OnInitialized()
		{
			mLoginUserPass = Helper.Config.legacyloginfirst;
			ReloadUsername();
			UpdateState += OnUpdateStateInternal;
			if (NeedMqtt())
			{
				MessageFromMqttEvent += DoMessageFromMqttEvent;
				RefreshMqttEvent += DoRefreshMqttEvent;
				mSubcribed = true;
			}
			MainForm.DeviceArriveRemove += OnDeviceArriveRemove;
			MainForm.ReadCard += OnReadCard;
		}

		/// <summary>
		/// Uses InvokeAsync because OnUpdateState runs its handlers on a pool thread.
		/// </summary>
		private async Task OnUpdateStateInternal()
		{
			ReloadUsername();
			await InvokeAsync(StateHasChanged);
		}

		/// <summary>
		/// MQTT handlers are removed only if they were added, which mSubcribed tracks.
		/// </summary>
		public void Dispose()
		{
			MainForm.ReadCard -= OnReadCard;
			MainForm.DeviceArriveRemove -= OnDeviceArriveRemove;
			if (mSubcribed)
			{
				mSubcribed = false;
				RefreshMqttEvent -= DoRefreshMqttEvent;
				MessageFromMqttEvent -= DoMessageFromMqttEvent;
			}
			UpdateState -= OnUpdateStateInternal;
		}

		/// <summary>
		/// Refreshes reader state when a device changes, so the reader or setup area re-renders.
		/// </summary>
		private void OnDeviceArriveRemove()
		{
			MainForm.Instance.EnsureReaderState();
			InvokeAsync(StateHasChanged);
		}

		/// <summary>
		/// Only a statuschange payload on the current session topic starts authorization. The
		/// spinner renders first, and then GetAuthorizeSession runs in the continuation.
		/// </summary>
		private void DoMessageFromMqttEvent(PahoMessage msg)
		{
			if (!string.IsNullOrEmpty(mLastSession?.topic) && string.Equals(mLastSession.topic, msg.topic) && string.Equals(msg.payloadString, "statuschange"))
			{
				mLoadingLogin = true;
				InvokeAsync(StateHasChanged).ContinueWith((x) =>
				{
					GetAuthorizeSession();
				});
			}
		}

		/// <summary>
		/// Replaces the session with a fresh one, then hands it to script again.
		/// </summary>
		private async void DoRefreshMqttEvent()
		{
			if (mSubcribed)
			{
				CreateQrCodeSession();
				await EnsureMqttSessionStateAsync();
			}
		}

		/// <summary>
		/// Pressing Enter with no modifier in any field submits, the same as the button.
		/// </summary>
		private void KeyboardEventHandler(KeyboardEventArgs args)
		{
			if (!args.CtrlKey && !args.AltKey && !args.ShiftKey && args.Key == "Enter")
			{
				LoginClick();
			}
		}

		/// <summary>
		/// Card data from MainForm follows the same pattern as MQTT login: spinner first, then
		/// authorization.
		/// </summary>
		private void OnReadCard(string data)
		{
			mLoadingLogin = true;
			InvokeAsync(StateHasChanged).ContinueWith((x) =>
			{
				GetCardReaderDataSession(data);
			});
		}

		private void SwitchToTalvetorLogin()
		{
			mLoginUserPass = !mLoginUserPass;
		}

		private void TogglePasswordVisibility()
		{
			mVisiblePassword = !mVisiblePassword;
		}

		private void TogglePrintCodeVisibility()
		{
			mVisiblePrintCode = !mVisiblePrintCode;
		}

		/// <summary>
		/// Copies the session and its time once so both values belong to the same session. Nothing
		/// is sent until a session with a topic exists. The assembly name is what script needs to
		/// address the static JSInvokable methods.
		/// </summary>
		private async Task EnsureMqttSessionStateAsync()
		{
			TalvetorApiV1QrSession tempSession = mLastSession;
			double tempSessionTime = mLastSessionTime;
			if (!string.IsNullOrEmpty(tempSession?.topic))
			{
				await JS.InvokeSafeAsync("EnsureMqtt", Helper.Config.mqtt, typeof(LoginCtrl).Assembly.GetName().Name, tempSession, (long)tempSessionTime);
			}
		}

		/// <summary>
		/// While subscribed, every render sends the session again; focus moves only on the first
		/// render or after ReloadUsername.
		/// </summary>
		protected override async Task OnAfterRenderAsync(bool firstRender)
		{
			if (mSubcribed)
			{
				await EnsureMqttSessionStateAsync();
			}
			if (firstRender || mRerender)
			{
				mRerender = false;
				if (mLoginUserPass || Helper.Config.legacyloginonly)
				{
					// With a remembered name present, focus goes to the password field; otherwise
					// it goes to the username field.
					if (Helper.Config.rememberusername && Helper.UserConfig.rememberusername &&
						!string.IsNullOrEmpty(mUsername))
					{
						await JS.InvokeSafeAsync("EnsurePasswordFocus");
					}
					else
					{
						await JS.InvokeSafeAsync("EnsureUsernameFocus");
					}
				}
			}
		}

		/// <summary>
		/// Saves the username first, according to Remember me. Anonymous login skips the token call
		/// and uploads the guest name with a six-hour lifetime. The job code comes from the print
		/// code field when that field is shown and from the password field otherwise, and it is
		/// passed as null when empty.
		/// </summary>
		private void LoginClick()
		{
			Helper.SaveUsernameIfNecessary(mUsername, mUsersave);
			if (Helper.Config.anonymouslogin)
			{
				if (Helper.Config.showprintcode)
				{
					CreateParams(true, TimeSpan.FromHours(6), new RequestParam("Guest-Username", mUsername),
					                                          !string.IsNullOrEmpty(mPrintCode) ? new RequestParam("Guest-Job-Code", mPrintCode) : null);
				}
				else
				{
					CreateParams(true, TimeSpan.FromHours(6), new RequestParam("Guest-Username", mUsername),
					                                          !string.IsNullOrEmpty(mPassword) ? new RequestParam("Guest-Job-Code", mPassword) : null);
				}
			}
			else
			{
				// Authenticated login: shows the spinner, then fetches the token in the
				// continuation.
				mLoadingLogin = true;
				InvokeAsync(StateHasChanged).ContinueWith((x) =>
				{
					GetUsernamePasswordToken();
				});
			}
		}

		/// <summary>
		/// On any failure the spinner is cleared and nothing is uploaded. A print code shortens the
		/// lifetime from Helper.FiveYears to six hours and is also sent as the job code.
		/// </summary>
		private void GetUsernamePasswordToken()
		{
			string refToken;
			try
			{
				refToken = TalvetorApi.GetToken(mUsername, mPassword);
			}
			catch (Exception)
			{
				mLoadingLogin = false;
				InvokeAsync(StateHasChanged);
				return;
			}
			CreateParams(false, string.IsNullOrEmpty(mPrintCode) ? Helper.FiveYears : TimeSpan.FromHours(6),
			                    new RequestParam("SKUARIO-Token-Reference", refToken),
			                    !string.IsNullOrEmpty(mPrintCode) ? new RequestParam("Guest-Job-Code", mPrintCode) : null);
		}

		/// <summary>
		/// Same flow as GetUsernamePasswordToken, but it authorizes the stored session and always
		/// uses Helper.FiveYears.
		/// </summary>
		private void GetAuthorizeSession()
		{
			string refToken;
			try
			{
				refToken = TalvetorApi.AuthorizeQrSession(mLastSession);
			}
			catch (Exception)
			{
				mLoadingLogin = false;
				InvokeAsync(StateHasChanged);
				return;
			}
			CreateParams(false, Helper.FiveYears, new RequestParam("SKUARIO-Token-Reference", refToken));
		}

		/// <summary>
		/// Same flow, with the card data; a failure also refreshes reader state so the reader area
		/// is current.
		/// </summary>
		private void GetCardReaderDataSession(string data)
		{
			string refToken;
			try
			{
				refToken = TalvetorApi.Authorize(data);
			}
			catch (Exception)
			{
				mLoadingLogin = false;
				MainForm.Instance.EnsureReaderState();
				InvokeAsync(StateHasChanged);
				return;
			}
			CreateParams(false, Helper.FiveYears, new RequestParam("SKUARIO-Token-Reference", refToken));
		}

		/// <summary>
		/// With requiresUiUpdate, the spinner renders before SetParent. The token paths have
		/// already rendered it, so they pass false and only move onto the renderer.
		/// </summary>
		private void CreateParams(bool requiresUiUpdate, TimeSpan loginTTL, params RequestParam[] args)
		{
			if (requiresUiUpdate)
			{
				mLoadingLogin = true;
				InvokeAsync(StateHasChanged).ContinueWith((x) =>
				{
					return InvokeAsync(() =>
					{
						SetParent(args, loginTTL);
					});
				});
			}
			else
			{
				InvokeAsync(() =>
				{
					SetParent(args, loginTTL);
				});
			}
		}

		/// <summary>
		/// Stops the MainForm timer before uploading. On success the parent receives the result; if
		/// the upload throws, the parent is not called and reader state is refreshed instead. In
		/// both cases the spinner clears.
		/// </summary>
		private void SetParent(RequestParam[] args, TimeSpan loginTTL)
		{
			try
			{
				MainForm.Instance.EnsureTimerOff();
				PmdApiV1UploadRequest result = PmdApi.UploadRequest(args);
				OnParentId.InvokeAsync((result, args, loginTTL));
			}
			catch (Exception)
			{
				MainForm.Instance.EnsureReaderState();
			}
			finally
			{
				mLoadingLogin = false;
				InvokeAsync(StateHasChanged);
			}
		}

		/// <summary>
		/// Does nothing until a session with a topic exists; the session id ties the provider
		/// sign-in to the topic that DoMessageFromMqttEvent watches.
		/// </summary>
		private void DoExternalLogin(TalvetorApi.ExternalProvider provider)
		{
			TalvetorApiV1QrSession session = mLastSession;
			if (!string.IsNullOrEmpty(session?.topic))
			{
				TalvetorApi.DoExternalAuthorization(provider, session.id);
			}
		}

		private void SetupCardReader()
		{
			// Passing false keeps client-side navigation instead of a full page load.
			NavMan.NavigateTo("/reader", false);
		}

		private string GetSignInText()
		{
			return Helper.Config.anonymouslogin && Helper.Config.showprintcode ? "Print" : "Sign in";
		}
	}
}
