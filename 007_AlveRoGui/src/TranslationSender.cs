/*
 * Collects translation edits made through native string translators and keeps them pending per
 * translator and per type. It later sends them one by one as JSON to a remote translation service
 * over a WCF client. All state is static and shared: the translator registry, the pending store,
 * and the client with its credentials and last-call time. A translator must be registered with
 * AddAssistedTranslator before UpdateTranslation records anything for it. The send paths ask the
 * user, log in again if the client has expired, place super tooltip images, post each edit, drop
 * the ones the service accepted and then resync the translator's local database.
 */
using AlveRo.PolyglotSvc;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Text.Json;
using System.Windows;
using System.Windows.Threading;

namespace AlveRo.Gui
{
	public class TranslationSender
	{
		/// <summary>
		/// Send paths index this with keys of the pending store, and AddAssistedTranslator fills
		/// both together.
		/// </summary>
		static Dictionary<long, Welvidex.Bim.Tools.Managed.StringTranslatorCs> assistedTranslators = new Dictionary<long, Welvidex.Bim.Tools.Managed.StringTranslatorCs>();

		/// <summary>
		/// One client is shared by every call. ValidConnection treats it as expired after 57 idle
		/// minutes (noActivityTimeoutMinutes 60 minus 3), and the same value sets the operation
		/// timeout.
		/// </summary>
		static Polyglot2Client proxy = null;
		static DateTime lastServiceCall = DateTime.MinValue;
		static int noActivityTimeoutMinutes = 60;

		static string userEmail = "";
		static string password = "";
		/// <summary>
		/// Sent as AuthCode with every request. GetUserInfo clears it on a failed login, so
		/// ValidConnection then reports no connection.
		/// </summary>
		static string passwordSha = "";

		static string userName = "";
		static string userCompany = "";

		/// <summary>
		/// Set only on an exit that finds pending strings, so later exit calls return without
		/// asking again.
		/// </summary>
		static bool remindedOnExit = false;
		/// <summary>
		/// Maps a translation type to the table name put into each AssistTranslationRequest.
		/// </summary>
		static Dictionary<Welvidex.Bim.Tools.Managed.TranslationTypeCs, string> tableName = new Dictionary<Welvidex.Bim.Tools.Managed.TranslationTypeCs, string>()
		{
			{ Welvidex.Bim.Tools.Managed.TranslationTypeCs.Empty,				"null"},
			{ Welvidex.Bim.Tools.Managed.TranslationTypeCs.Menu,					"Strings" },
			{ Welvidex.Bim.Tools.Managed.TranslationTypeCs.CommandString,		"ControlStrings"},
			{ Welvidex.Bim.Tools.Managed.TranslationTypeCs.ToolTip,				"ToolTips"},
			{ Welvidex.Bim.Tools.Managed.TranslationTypeCs.SuperToolTip,			"SuperToolTips"},
			{ Welvidex.Bim.Tools.Managed.TranslationTypeCs.Report,				"ReportStrings"},
			{ Welvidex.Bim.Tools.Managed.TranslationTypeCs.BarAndScheduleString,	"BarScheduleStrings"}
		};

		/// <summary>
		/// While false, a successful send counts as handled only if the service returns exactly one
		/// response.
		/// </summary>
		static bool InvalidateTranslationsInOtherLanguages = false;

		#region PENDING translations

		/// <summary>
		/// One edited string: originalTranslation is the text before the first edit, newTranslation
		/// is the latest edit, and devTranslation is the value the caller passed.
		/// </summary>
		class PendingTranslation
		{
			public string newTranslation = null;
			public string originalTranslation = null;
			public string devTranslation = null;

			public PendingTranslation(string oldStr, string newStr, string devStr)
			{
				originalTranslation = oldStr;
				newTranslation = newStr;
				devTranslation = devStr;
			}
		}

		/// <summary>
		/// Pending edits of one translator, with one inner dictionary per translation type keyed by
		/// automation id, plus the application id passed along when sending.
		/// </summary>
		class PendingTranslationsData
		{
			public Dictionary<Welvidex.Bim.Tools.Managed.TranslationTypeCs, Dictionary<long, PendingTranslation>> dicTranslations
						= new Dictionary<Welvidex.Bim.Tools.Managed.TranslationTypeCs, Dictionary<long, PendingTranslation>>();

			public int polyglotAppId = 0;

			public PendingTranslationsData(int polyglotAppId)
			{
				this.polyglotAppId = polyglotAppId;
				// Pre-creates a dictionary for every enum value, so later code indexes
				// dicTranslations[type] without checking.
				foreach (Welvidex.Bim.Tools.Managed.TranslationTypeCs someEnum in Enum.GetValues(typeof(Welvidex.Bim.Tools.Managed.TranslationTypeCs)))
				{
					dicTranslations[someEnum] = new Dictionary<long, PendingTranslation>();
				}
			}

			/// <summary>
			/// Sums over all types. For example, 2 menu strings and 1 tooltip give 3.
			/// </summary>
			public int Count()
			{
				int nRes = 0;
				foreach (var p in dicTranslations)
					nRes += p.Value.Count();
				return nRes;
			}
		}

		/// <summary>
		/// Keyed by translator id. Keys are never removed here; only their inner dictionaries are
		/// emptied.
		/// </summary>
		static Dictionary<long, PendingTranslationsData> dicPendingTranslationsDictionaries = new Dictionary<long, PendingTranslationsData>();

		#endregion

		public TranslationSender()
		{
		}

		/// <summary>
		/// Reuses the current client when ValidConnection passes. Otherwise, unless tryToConnect is
		/// false, it prompts with the last credentials prefilled, stores the new ones and builds a
		/// client whose first call checks the login. A cancelled dialog returns false and keeps the
		/// old credentials.
		/// </summary>
		public static async Task<bool> IsConnected(bool tryToConnect = true)
		{
			if (ValidConnection())
				return true;

			if (!tryToConnect)
				return false;

			//else try to create it:
			var serverLogin = new ServerLoginDialog(userEmail, password);
			serverLogin.ShowDialog();
			if (!serverLogin.DialogResult.GetValueOrDefault())
				return false;

			userEmail = serverLogin.emailControl.Text;
			password = serverLogin.passControl.Password;
			passwordSha = CalculateSHA1Hash(password);

			return await CreateAndCheckProxy();
		}
		/// <summary>
		/// Rejects a missing client, a faulted, closing or closed one, one idle too long, or an
		/// empty hash. lastServiceCall starts at MinValue, so the check before the first call
		/// always fails.
		/// </summary>
		static bool ValidConnection()
		{
			if (proxy == null)
				return false;
			if (proxy.State == System.ServiceModel.CommunicationState.Faulted || proxy.State == System.ServiceModel.CommunicationState.Closing || proxy.State == System.ServiceModel.CommunicationState.Closed)
				return false;
			//to avoid calling Abort()
			if ((DateTime.Now - lastServiceCall).TotalMinutes > noActivityTimeoutMinutes - 3)
				return false;

			if (string.IsNullOrEmpty(passwordSha))
				return false;

			return true;
		}

		public static async Task<bool> CreateAndCheckProxy()
		{
			// The primary address comes from POLYGLOT_SERVICE_URL with a built-in default. The
			// fallback is tried only when the first client cannot be created.
			string s_SVCToStartWith = Environment.GetEnvironmentVariable("POLYGLOT_SERVICE_URL") ?? "http://translation.example/Polyglot2.svc";
			bool proxyCreated = CreateProxy(s_SVCToStartWith);
			if (!proxyCreated)
			{
				//Fallback solution if the client cannot resolve the server's host name
				string s_SVCFallback = Environment.GetEnvironmentVariable("POLYGLOT_SERVICE_FALLBACK_URL") ?? "http://203.0.113.10/Polyglot2.svc";
				proxyCreated = CreateProxy(s_SVCFallback);
			}

			if (!proxyCreated)
			{
				// Both attempts failed, so resetting proxy makes ValidConnection reject it.
				proxy = null;
				MessageBox.Show("Connection to server failed! Please try again.", "Welvidex Translation Assist", MessageBoxButton.OK, MessageBoxImage.Stop);
				return false;
			}

			//else test it
			return await GetUserInfo();
		}

		/// <summary>
		/// Other exceptions are shown in a message box and give false. A freshly built client is in
		/// the Created state, so a successful build returns true.
		/// </summary>
		static bool CreateProxy(string serverAddress)
		{
			try
			{
				var endpoint = new System.ServiceModel.EndpointAddress(serverAddress);
				//the client resolves the host only at the first call: an unknown host name fails here, so the fallback address is tried
				try { System.Net.Dns.GetHostAddresses(endpoint.Uri.DnsSafeHost); }
				catch (System.Net.Sockets.SocketException) { return false; }
				var binding = new System.ServiceModel.WSHttpBinding();

				binding.Security.Mode = System.ServiceModel.SecurityMode.None;

				//increase 3bis: try to increase the size of the message we send to the web service
				binding.MaxBufferPoolSize = 2147483647;
				binding.MaxReceivedMessageSize = 2147483647;
				binding.ReaderQuotas.MaxDepth = 32;
				binding.ReaderQuotas.MaxStringContentLength = 5242880;
				binding.ReaderQuotas.MaxArrayLength = 16384;
				binding.ReaderQuotas.MaxBytesPerRead = 4096;
				binding.ReaderQuotas.MaxNameTableCharCount = 16384;

				proxy = new Polyglot2Client(binding, endpoint);
				// Each operation may run up to noActivityTimeoutMinutes, which is 60 minutes here.
				proxy.InnerChannel.OperationTimeout = new TimeSpan(0, noActivityTimeoutMinutes, 0);
				if (proxy.State == System.ServiceModel.CommunicationState.Opening ||
					proxy.State == System.ServiceModel.CommunicationState.Opened ||
					proxy.State == System.ServiceModel.CommunicationState.Created)
					return true;
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.ToString(), "Exception");
			}
			return false;
		}

		/// <summary>
		/// Serves as the login check: the credentials count as valid only if the service returns at
		/// least one user. On success, the first user's email replaces the one typed in the dialog,
		/// and its name and company are kept.
		/// </summary>
		public static async Task<bool> GetUserInfo()
		{
			var getAllUsersReq = new GetUsersRequest();
			var getAllUsersResp = await ProxyCall<GetUsersRequest, GetUsersResponse>(getAllUsersReq, true);

			if (getAllUsersResp == null || !(getAllUsersResp.Users?.Count() > 0))
			{
				// call failed!
				MessageBox.Show("Wrong password or user name! Please try again.", "Welvidex Translation Assist", MessageBoxButton.OK, MessageBoxImage.Stop);
				// Clearing both forces the next IsConnected to show the login dialog again.
				passwordSha = null;
				proxy = null;
				return false;
			}

			userEmail = getAllUsersResp.Users[0].Email;
			userName = getAllUsersResp.Users[0].Name;
			userCompany = getAllUsersResp.Users[0].Company;

			return true;
		}

		/// <summary>
		/// Stamps the stored email and hash on the request, sends it as JSON through the single
		/// CommandAsync operation and deserializes the reply into Tresp. A null request or any
		/// exception gives null, and exceptions are shown whatever showError says. lastServiceCall
		/// moves only after a reply arrives, which drives the idle check in ValidConnection.
		/// </summary>
		static async Task<Tresp> ProxyCall<Treq, Tresp>(Treq request, bool showError = true) where Treq : RequestBase, new() where Tresp : ResponseBase, new()
		{
			if (request == null)
				return default(Tresp);

			try
			{
				request.UserEmail = userEmail;
				request.AuthCode = passwordSha;
				string jsonRequest = string.Empty;
				jsonRequest = JsonSerializer.Serialize(request);

				var jsonResponse = await proxy.CommandAsync(jsonRequest);
				lastServiceCall = DateTime.Now;

				Tresp deserializedResponse = JsonSerializer.Deserialize<Tresp>(jsonResponse);

				//If showError is true, the method ProxyCall will check if the Errors property is 
				//valid and will display a MessageBox to the user
				if (showError && deserializedResponse?.Errors?.Count > 0)
				{
					List<string> errors = new List<string>();
					foreach (var anError in deserializedResponse.Errors)
					{
						// For example, an error with Type 'Auth' and no Detail shows 'Auth - ?'.
						errors.Add(anError.Type + " - " + (anError.Detail ?? "?"));
					}
					MessageBox.Show(string.Join("\n", errors));
				}

				return deserializedResponse;
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex?.ToString());
			}

			return default(Tresp);
		}

		/// <summary>
		/// Hashes the UTF-8 bytes and joins each byte's decimal value without separators, so bytes
		/// 7 and 200 give '7200'.
		/// </summary>
		static string CalculateSHA1Hash(string input)
		{
			System.Security.Cryptography.SHA1 sha1 = System.Security.Cryptography.SHA1.Create();
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			var resultedBytes = sha1.ComputeHash(System.Text.Encoding.UTF8.GetBytes(input));
			for (int i = 0; i < resultedBytes.Length; i++)
			{
				sb.Append(resultedBytes[i].ToString());
			}
			return sb.ToString();
		}

		/// <summary>
		/// Register a Welvidex.Bim.Tools.Managed.StringTranslatorCs in the Dictionary of added string translators
		/// </summary>
		/// <param name="translatorId"></param>
		/// <param name="polyglotAppId"></param>
		public static void AddAssistedTranslator(long translatorId, int polyglotAppId)
		{
			//prepare assisted translator
			if (!assistedTranslators.ContainsKey(translatorId))
				assistedTranslators[translatorId] = Welvidex.Bim.Tools.Managed.StringTranslatorCs.GetInstance(translatorId);

			// Existing pending data is kept, so registering again neither clears edits nor changes
			// the stored polyglotAppId.
			if (!dicPendingTranslationsDictionaries.ContainsKey(translatorId))
				dicPendingTranslationsDictionaries[translatorId] = new PendingTranslationsData(polyglotAppId);
		}

		//return true if translatorId exists as an assisted translator and translation was successfully updated
		public static bool UpdateTranslation(long translatorId, Welvidex.Bim.Tools.Managed.TranslationTypeCs type, int automationId, string newTranslation, string devTranslation)
		{
			if (!assistedTranslators.ContainsKey(translatorId) || !dicPendingTranslationsDictionaries.ContainsKey(translatorId))
				return false;

			var stringTranslator = assistedTranslators[translatorId];

			//call internal tangent code
			string origTranslation = "";
			// The translator's current text becomes the baseline. If the lookup fails the baseline
			// is empty, so any non-empty new text counts as a change.
			if (!stringTranslator.TranslateString(automationId, ref origTranslation, type))
				origTranslation = "";

			if (newTranslation.CompareTo(origTranslation) == 0)
				return false;

			//update the translation in the mdb
			if (!stringTranslator.UpdateTranslation(type, automationId, newTranslation))
				return false;

			// A repeat edit of the same id only replaces newTranslation. For example, edits 'A' to
			// 'B' and then 'B' to 'C' keep original 'A' and the first devTranslation.
			var pendingTranslationsData = dicPendingTranslationsDictionaries[translatorId];

			//update container:
			if (pendingTranslationsData.dicTranslations[type].ContainsKey(automationId))
				pendingTranslationsData.dicTranslations[type][automationId].newTranslation = newTranslation;
			else pendingTranslationsData.dicTranslations[type].Add(automationId, new PendingTranslation(origTranslation, newTranslation, devTranslation));

			return true;
		}


		/// <summary>
		/// Sums over every registered translator. SendPendingTranslations compares this count
		/// before and after sending to report how many were sent.
		/// </summary>
		public static int CountPendingTranslations()
		{
			int nPending = 0;
			foreach (var pendingTranslationsData in dicPendingTranslationsDictionaries.Values)
			{
				nPending += pendingTranslationsData.Count();
			}

			return nPending;
		}

		/// <summary>
		/// Empties the inner dictionaries but keeps the translator entries. Text already written to
		/// the local database by UpdateTranslation is not reverted here.
		/// </summary>
		public static void ClearPendingTranslations()
		{
			foreach (var pendingTranslationsData in dicPendingTranslationsDictionaries.Values)
			{
				foreach (var dict in pendingTranslationsData.dicTranslations.Values)
				{
					dict.Clear();
				}
			}
		}


		/// <summary>
		/// Only the first exit with pending strings sends them. remindedOnExit is set before the
		/// prompt, so declining still suppresses later reminders. PushFrame runs a nested
		/// dispatcher loop that keeps message boxes and awaits working until the send task finishes
		/// in any state.
		/// </summary>
		public static void SendPendingTranslationsOnExit()
		{
			if (remindedOnExit)
				return;

			int pending = CountPendingTranslations();
			if (pending == 0)
				return;

			remindedOnExit = true;
			//the exit goes on only when the sends have ended: the dispatcher runs until then
			DispatcherFrame sending = new DispatcherFrame();
			SendPendingTranslations().ContinueWith(t => sending.Continue = false);
			Dispatcher.PushFrame(sending);
		}

		/// <summary>
		/// Unlike the dialog path, it tells the user when nothing is pending.
		/// </summary>
		public static async void SendPendingTranslationsOnApply()
		{
			int pending = CountPendingTranslations();
			if (pending == 0)
			{
				MessageBox.Show("There are currently no pending strings to be sent", "Welvidex Translation Assist", MessageBoxButton.OK, MessageBoxImage.Information);
				return;
			}
			await SendPendingTranslations();
		}

		/// <summary>
		/// Stays silent when nothing is pending, because SendPendingTranslations returns at zero
		/// without a message.
		/// </summary>
		public static async void SendPendingTranslationsOnDialog()
		{
			await SendPendingTranslations();
		}

		/// <summary>
		/// Looks for an exact match with Equals against the latest text of every pending entry,
		/// across all translators and types.
		/// </summary>
		public static bool IsPendingTranslation(string translationText)
		{
			foreach (var pendingTranslationsData in dicPendingTranslationsDictionaries.Values)
			{
				foreach (var pendingData in pendingTranslationsData.dicTranslations.Values)
				{
					foreach (var pendingTranslation in pendingData)
						if (pendingTranslation.Value.newTranslation.Equals(translationText))
							return true;
				}
			}

			return false;
		}
		/// <summary>
		/// For each translator, sends every pending string as its own request, removes only those
		/// the service accepted, then asks the translator to update its local database. Declining
		/// the prompt or the login leaves everything pending.
		/// </summary>
		static async Task SendPendingTranslations()
		{
			int nPending = CountPendingTranslations();
			if (nPending == 0)
				return;

			MessageBoxResult toSend = MessageBox.Show(string.Format("There are {0} unsent translated strings. Send those translation requests?", nPending), "Welvidex Translation Assist", MessageBoxButton.YesNo, MessageBoxImage.Question);
			if (toSend != MessageBoxResult.Yes)
				return;

			bool bIsConnected = await IsConnected(true);
			if (!bIsConnected)
				return;

			// Send all requests to the backend in a TranslationsRequest object
			foreach (var dicItem in dicPendingTranslationsDictionaries.ToList())
			{
				PendingTranslationsData data = dicItem.Value;
				// The database file name and the language name identify the target database and
				// column on the service.
				var dataMdbPath = assistedTranslators[dicItem.Key].GetDatabaseFullPath();
				var dataMdbName = System.IO.Path.GetFileName(dataMdbPath);
				var language = assistedTranslators[dicItem.Key].GetLanguageName();
				int translatorId = assistedTranslators[dicItem.Key].GetTranslatorId();

				// Container for keeping track of what was received back as responses
				Dictionary<Welvidex.Bim.Tools.Managed.TranslationTypeCs, List<long>> dicHandledData = new Dictionary<Welvidex.Bim.Tools.Managed.TranslationTypeCs, List<long>>();
				// Accepted ids are collected per type and removed only after the loops over
				// dicTranslations have finished.
				foreach (var translationType in Enum.GetValues(typeof(Welvidex.Bim.Tools.Managed.TranslationTypeCs)))
				{
					dicHandledData[(Welvidex.Bim.Tools.Managed.TranslationTypeCs)translationType] = new List<long>();
				}

				// Declared per translator: once the user answers No, later failures of this
				// translator are neither shown by ProxyCall nor asked about.
				bool showDetailsAboutErrors = true;
				foreach (var translationDictionary in data.dicTranslations)
				{
					Welvidex.Bim.Tools.Managed.TranslationTypeCs someType = translationDictionary.Key;
					foreach (var dicItemData in translationDictionary.Value.ToList())
					{
						long automationId = dicItemData.Key;
						var devTranslation = dicItemData.Value.devTranslation;

						var newTranslation = dicItemData.Value.newTranslation;
						// May rewrite newTranslation to name the copied image. On false the string
						// is skipped and stays pending.
						if (!TranslationSender.MoveAndUploadSuperToolTipImage(translatorId, data.polyglotAppId, (int)automationId, dataMdbName, someType, ref newTranslation))
						{
							continue;
						}

						// Each request carries one row: the table by type, the column by language,
						// and key IdAutomation with the automation id.
						var translationReq = new TranslationsRequest()
						{
							AssistRequests = new List<AssistTranslationRequest>()
						{
							new AssistTranslationRequest()
							{
								Database = dataMdbName,
								Table = tableName[someType],
								Column = language,
								Keys = new List<string>(){"IdAutomation"},
								Values = new List<object>(){automationId},
								Dev = devTranslation,
								Translation = newTranslation,
							}
						}
						};


						TranslationsResponse translationResp = await ProxyCall<TranslationsRequest, TranslationsResponse>(translationReq, showDetailsAboutErrors);

						//to avoid showing too many messages
						bool isCurrentTranslationHandled = false;
						// A failed call returns null, which counts as unsuccessful here.
						if (translationResp?.Success ?? false)
						{
							//new feature: set value to null in other ('visible') languages as well
							if (translationResp.Responses?.Count() > 0 && (InvalidateTranslationsInOtherLanguages || translationResp.Responses.Count() == 1))
							{
								//only one response: we're sending one translation request and we got it for one language
								dicHandledData[someType].Add(automationId);
								// Queues the id on the translator ahead of the UpdateLocalMdb call
								// after this translator's loop.
								assistedTranslators[dicItem.Key].AddStringIdToUpdateInLocalMdb((int)automationId, someType);
								isCurrentTranslationHandled = true;
							}
						}
						else if (showDetailsAboutErrors &&
								translationResp?.Responses?.Count > 0 &&
								translationResp.Responses[0].Error != null)
						{
							var error = translationResp.Responses[0].Error;
							MessageBox.Show(error.Detail ?? "?", error.Type ?? "Error");
						}

						// Any string not marked handled prompts the user while details are on,
						// whether the call succeeded or not.
						if (!isCurrentTranslationHandled && showDetailsAboutErrors)
						{
							var messageBoxResult = MessageBox.Show("Could not save translation '" + (newTranslation ?? "null") + "'.\nDo you want to continue receiving errors like this?", "Error", MessageBoxButton.YesNo);
							if (messageBoxResult == MessageBoxResult.No)
								showDetailsAboutErrors = false;
						}
					}
				}


				// Remove all sent translations (however it will only remove the ones that have
				// complete OK statuses)
				foreach (var dicHandledItem in dicHandledData)
				{
					var transType = dicHandledItem.Key;
					foreach (var automationId in dicHandledItem.Value)
					{
						data.dicTranslations[transType].Remove(automationId);
					}
				}

				//at the end of translation update, make sure the local mdb is in sync with the translations on the server 
				assistedTranslators[dicItem.Key].UpdateLocalMdb();
			}

			// For example, 5 pending before and 2 after give '3 strings successfully sent'.
			int nPendingAfterSending = CountPendingTranslations();
			MessageBox.Show((nPending - nPendingAfterSending).ToString() + " strings successfully sent", "Welvidex Translation Assist", MessageBoxButton.OK, MessageBoxImage.Information);
		}

		/// <summary>
		/// For a super tooltip translation that refers to an existing image file, copies the image
		/// to the tooltip images folder and points the translation to the copied file.
		/// Returns false if the image cannot be placed.
		/// </summary>
		/// <param name="translatorId"></param>
		/// <param name="applicationId"></param>
		/// <param name="automationId"></param>
		/// <returns></returns>
		public static bool MoveAndUploadSuperToolTipImage(int translatorId, int applicationId, int automationId, string strMdbName, Welvidex.Bim.Tools.Managed.TranslationTypeCs type, ref string strTranslation)
		{
			// Only super tooltips carry images; other types go through unchanged.
			if (type != Welvidex.Bim.Tools.Managed.TranslationTypeCs.SuperToolTip)
				return true;

			// The image path is read from the '<P>' token of the translation text.
			var pathToImage = SuperTooltipData.ExtractToken(strTranslation, "<P>");
			if (string.IsNullOrEmpty(pathToImage) || !File.Exists(pathToImage))
				return true; //nothing to upload, but we shouldn't fail the upload of the string just because the user didn't provide an image

			// Without a target folder the image cannot be placed, so the string is skipped and
			// stays pending.
			var serverImagesPath = SuperTooltipData.GetSTTImagesPath(translatorId);
			if (string.IsNullOrEmpty(serverImagesPath))
				return false;

			// For example, automationId 42 and 'C:\pics\a.png' give 'tooltip42.png', overwriting
			// any earlier image for that id.
			string tooltipName = "tooltip" + automationId.ToString() + Path.GetExtension(pathToImage);

			string serverPath = Path.Combine(serverImagesPath, tooltipName);
			// An IO or access failure skips the string. Other exceptions propagate to the caller.
			try { File.Copy(pathToImage, serverPath, true); }
			catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException) { return false; }
			// The path inside the text becomes the bare file name. The translator's stored text is
			// updated to match, so the request and the local database carry the same text.
			strTranslation = strTranslation.Replace(pathToImage, Path.GetFileName(tooltipName));
			var translator = Welvidex.Bim.Tools.Managed.StringTranslatorCs.GetInstance(translatorId);
			translator.UpdateTranslation(Welvidex.Bim.Tools.Managed.TranslationTypeCs.SuperToolTip, automationId, strTranslation);
			return true;
		}

		/// <summary>
		/// Read a whole file stream into a byte array.
		/// Returns null if reading fails.
		/// </summary>
		/// <param name="input"></param>
		/// <returns></returns>
		public static byte[] ReadFully(FileStream input)
		{
			// Copies in 16 KiB chunks from the stream's current position until Read returns 0. Any
			// exception is shown and yields null.
			try
			{
				byte[] buffer = new byte[16 * 1024];
				using (MemoryStream ms = new MemoryStream())
				{
					int read;
					while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
					{
						ms.Write(buffer, 0, read);
					}
					return ms.ToArray();
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}

			return null;
		}
	}
}
