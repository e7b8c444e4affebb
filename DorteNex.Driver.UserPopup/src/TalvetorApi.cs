/*
 * Turns an RFID card value, a QR login session or a username and password into a token reference
 * by calling a configured web API, and starts external-provider login in the browser. Every URL
 * starts from the configured base path, and every request sends the fixed key in an APIKEY header.
 * The QR flow needs two calls in order: CreateQrSessionAuth first, then AuthorizeQrSession with
 * the id and secret it returned.
 */
using System.Diagnostics;
using System.Globalization;
using System.Net;
using Newtonsoft.Json;

namespace DorteNex.Driver.UserPopup;

static class TalvetorApi
{
	const string ApiKey = "YOUR_API_KEY";

	public enum ExternalProvider
	{
		Apple,
		Google,
		Facebook,
		Microsoft
	}

	static string GetApiPath() => Helper.Config.kuarioapi.TrimEnd('/');

	public static string Authorize(string card)
	{
		using (var wc = new WebClient())
		{
			wc.Headers["APIKEY"] = ApiKey;

			// The card value is escaped so characters such as & or = cannot break the query
			// string.
			var responseJson = wc.DownloadString($"{GetApiPath()}/v1/personidentifications?type=rfid&value={Uri.EscapeDataString(card)}");
			var ret = JsonConvert.DeserializeObject<TalvetorApiV1AuthUser>(responseJson);
			// An empty or missing tokenReference means the card is unknown, and this is reported
			// by throwing, not by returning null.
			if (!string.IsNullOrEmpty(ret.tokenReference))
			    return ret.tokenReference;
			else
				throw new Exception("Unknown TALVETOR API user.");
		}
	}

	public static TalvetorApiV1QrSession CreateQrSessionAuth()
	{
		using (var wc = new WebClient())
		{
			wc.Headers["APIKEY"] = ApiKey;

            // This posts an empty body, and the reply carries the id and secret that
            // AuthorizeQrSession sends back.
            var responseJson = wc.UploadString($"{GetApiPath()}/v1/personidentifications/session", string.Empty);
			return JsonConvert.DeserializeObject<TalvetorApiV1QrSession>(responseJson);
		}
	}

	public static string AuthorizeQrSession(TalvetorApiV1QrSession sess)
	{
		using (var wc = new WebClient())
		{
			wc.Headers["APIKEY"] = ApiKey;

			var responseJson = wc.DownloadString($"{GetApiPath()}/v1/personidentifications/session?id={Uri.EscapeDataString(sess.id)}&secret={Uri.EscapeDataString(sess.secret)}");
			var ret = JsonConvert.DeserializeObject<TalvetorApiV1AuthUser>(responseJson);
			if (!string.IsNullOrEmpty(ret.tokenReference))
				return ret.tokenReference;
			else
				throw new Exception("Unknown TALVETOR API user.");
		}
	}

	public static string GetToken(string username, string password)
	{
		using (var httpClient = new HttpClient())
		{
			httpClient.DefaultRequestHeaders.Add("APIKEY", ApiKey);

	        var response = Lorvara.Async.Await<string, JsonContent, HttpResponseMessage>(httpClient.PostAsync,
	            $"{GetApiPath()}/v1/personauthorizations",
	            new JsonContent(new { username = username, password = password }));
	        // The status is checked before the body is read, so a rejected login throws
	        // HttpRequestException.
	        response.EnsureSuccessStatusCode();

	        var json = Lorvara.Async.Await<string>(response.Content.ReadAsStringAsync);
	        var tokenObj = JsonConvert.DeserializeObject<TalvetorApiV1AuthToken>(json);
	        return tokenObj?.skuarioTokenReference;
		}
	}

	/// <summary>
	/// The provider name is lowercased, so Google gives provider=google.
	/// </summary>
	static string GetAuthorizeWinFormsUri(ExternalProvider auth, string sessionId) =>
		GetApiPath() + string.Format(
			CultureInfo.InvariantCulture,
			"/auth/Account/ExternalLogin?provider={0}&loginSessionId={1}",
			Enum.GetName(typeof(ExternalProvider), auth).ToLowerInvariant(),
			sessionId);

	public static void DoExternalAuthorization(ExternalProvider auth, string sessionId)
	{
		// UseShellExecute lets the system open the URL in the default browser instead of running
		// it as a program.
		Process.Start(new ProcessStartInfo(GetAuthorizeWinFormsUri(auth, sessionId)) 
		{
			UseShellExecute = true
		});
	}
}
