/*
 * Keeps the local edits made in translation-assist mode and sends them to the Polyglot translation
 * service over a WCF client. Translators are registered first with AddAssistedTranslator.
 * UpdateTranslation then writes each edit to the translator's local store and records it in
 * per-translator, per-type pending dictionaries. Sending confirms with the user and calls
 * IsConnected, which may show a login dialog, create the client and check the credentials with a
 * GetUsers call. After that, each pending string goes out as its own JSON request through
 * ProxyCall, and only the strings the server accepts leave the pending set. All state is static
 * and shared by every caller.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Text.Json;
using Welvidex.Bim.Tools.Managed;
using AlveRo.PolyglotSvc;
using System.Windows;
using System.Security.Cryptography;
using System.IO;
using System.Windows.Forms;
using System.Linq;
using System.Text;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using System.Net.Mail;
using System.Threading.Tasks;
using Convert = System.Convert;
using MessageBox = System.Windows.MessageBox;
using MessageBoxButton = System.Windows.MessageBoxButton;
using System.Runtime.ConstrainedExecution;

namespace AlveRo.Gui
{
	// wrapper for the Translation service 
	public class TranslationSender
	{
		// assisted translators (strings, controlstrings, tooltips, images, ...)
		static Dictionary<long, StringTranslatorCs> assistedTranslators = new Dictionary<long, StringTranslatorCs>();

		// svc connection data
		static Polyglot2Client proxy = null;
		/// <summary>
		/// Set after every completed service call and read by ValidConnection. Its MinValue start
		/// makes the connection count as idle until the first call returns.
		/// </summary>
		static DateTime lastServiceCall = DateTime.MinValue;
		/// <summary>
		/// One value serves as both the WCF operation timeout and the idle limit used by
		/// ValidConnection.
		/// </summary>
		static int noActivityTimeoutMinutes = 60;
		static string userEmail = "";
		/// <summary>
		/// The plain password is kept so the login dialog can be prefilled. Only its hash,
		/// passwordSha, is sent as AuthCode.
		/// </summary>
		static string password = "";
		static string passwordSha = "";
		static string userName = "";
		static string userCompany = "";

		// send reminder only once on close
		static bool remindedOnExit = false;
		// check if connection is valid (otherwise should reconnect)
		public static async Task<bool> IsConnected(bool tryToConnect = true)
		{
			// A live client with a recent call and a stored hash is reused without showing the
			// dialog.
			if (ValidConnection())
				return true;

			if (tryToConnect == false)
				return false;

			ServerLoginDialog serverLogin = new ServerLoginDialog(userEmail, password);
			serverLogin.ShowDialog();

			// A DialogResult of null or false (cancel or close) returns false and leaves the
			// stored credentials unchanged.
			if (!serverLogin.DialogResult.GetValueOrDefault())
				return false;

			userEmail = serverLogin.emailControl.Text;
			password = serverLogin.passControl.Password;
			// The hash must be stored before CreateAndCheckProxy, because GetUserInfo sends it as
			// AuthCode through ProxyCall.
			passwordSha = CalculateSHA1Hash(password);

			return await CreateAndCheckProxy();
		}

		// check if connection is valid (otherwise should reconnect)
		private static bool ValidConnection()
		{
			if (proxy == null)
				return false;
			if (proxy.State == CommunicationState.Closed || proxy.State == CommunicationState.Closing)
				return false;
			if (proxy.State == CommunicationState.Faulted)
				return false;
			// The connection counts as stale 3 minutes before the activity window ends. With 60
			// minutes, a gap of more than 57 minutes since the last call forces a reconnect.
			if ((DateTime.Now - lastServiceCall).TotalMinutes > noActivityTimeoutMinutes - 3)
				return false;
			// GetUserInfo clears the hash after a failed login, so the next IsConnected asks for
			// credentials again.
			if (string.IsNullOrEmpty(passwordSha))
				return false;
			return true;
		}

		// create and check proxy connection
		public static async Task<bool> CreateAndCheckProxy()
		{
			// An environment variable overrides the built-in address. The fallback address below
			// is tried only when no client can be created for this one.
			string uriSVC = Environment.GetEnvironmentVariable("POLYGLOT_SERVICE_URL") ?? "http://translation.service.example/Polyglot2.svc";
			bool proxyCreated = CreateProxy(uriSVC);

			if (proxyCreated == false)
			{
				uriSVC = Environment.GetEnvironmentVariable("POLYGLOT_SERVICE_FALLBACK_URL") ?? "http://203.0.113.10/Polyglot2.svc";
				proxyCreated = CreateProxy(uriSVC);
			}

			if (proxyCreated==false)
			{
				proxy = null; // failed to connect, set proxy to null
				System.Windows.MessageBox.Show("Connection to server failed! Please try again.", "Welvidex Translation Assist", MessageBoxButton.OK, MessageBoxImage.Error);
				return false;
			}

			return await GetUserInfo();
		}

		/// <summary>
		/// Returns true when a client object exists in a usable state. No service call is made
		/// here, so wrong credentials are only detected later by GetUserInfo.
		/// </summary>
		private static bool CreateProxy(string serverAddress)
		{
			try
			{
				var endPoint = new EndpointAddress(serverAddress);
				// the client resolves the host only at the first call: an unknown host name fails here, so the fallback address is tried
				try { System.Net.Dns.GetHostAddresses(endPoint.Uri.DnsSafeHost); }
				catch (System.Net.Sockets.SocketException) { return false; }
				var binding = new WSHttpBinding();
				// With no WS security, the request authenticates only through the UserEmail and
				// AuthCode fields that ProxyCall writes into each JSON request.
				binding.Security.Mode = SecurityMode.None;
				binding.MaxBufferPoolSize = int.MaxValue;
				binding.MaxReceivedMessageSize = int.MaxValue;
				binding.ReaderQuotas.MaxDepth = 32;
				binding.ReaderQuotas.MaxStringContentLength = 5242880;
				binding.ReaderQuotas.MaxArrayLength = 16384;
				binding.ReaderQuotas.MaxBytesPerRead = 4096;
				binding.ReaderQuotas.MaxNameTableCharCount = 16384;

				proxy = new Polyglot2Client(binding, endPoint);
				proxy.InnerChannel.OperationTimeout = new TimeSpan(0, noActivityTimeoutMinutes, 0);
				// A newly constructed ClientBase is in the Created state, so this normally returns
				// true once the host name resolves.
				return proxy.State == CommunicationState.Opening || proxy.State == CommunicationState.Created || proxy.State == CommunicationState.Opened;
			}
			catch (Exception e)
			{
				System.Windows.MessageBox.Show(e.ToString(), "Exception");
				return false;
			}
		}

		/// <summary>
		/// Acts as the login check. An empty or failed user list shows an error, clears the hash
		/// and the client, and returns false, so ValidConnection fails next time.
		/// </summary>
		public static async Task<bool> GetUserInfo()
		{
			GetUsersRequest userRequest = new GetUsersRequest();
			GetUsersResponse userResponse = await ProxyCall<GetUsersRequest, GetUsersResponse>(userRequest);
			if (userResponse?.Users?.Count()>0)
			{
				// Only the first returned user is used. The email is replaced with the one the
				// server holds.
				userEmail = userResponse.Users[0].Email;
				userName = userResponse.Users[0].Name;
				userCompany = userResponse.Users[0].Company;
				return true;
			}
			else
			{
				System.Windows.MessageBox.Show("Wrong password or user name! Please try again.", "Welvidex Translation Assist", MessageBoxButton.OK, MessageBoxImage.Error);
				passwordSha = null;
				proxy = null; // failed to connect, set proxy to null
				return false;
			}
		}

		// wrapper for the WCF proxy call
		private static async Task<Tresp> ProxyCall<Treq, Tresp>(Treq request, bool showError = true)
			where Treq : RequestBase, new()
			where Tresp : ResponseBase, new()
		{
			if (request == null)
				return null;

			try
			{
				// Credentials are stamped on every request, so callers only fill the operation
				// fields.
				request.UserEmail = userEmail;
				request.AuthCode = passwordSha;

                string jsonRequest = JsonSerializer.Serialize<Treq>(request);

                // lastServiceCall is updated only after a reply arrives. A thrown call leaves it
                // unchanged and is caught below, which shows the exception and returns null.
                string jsonResponse = await proxy.CommandAsync(jsonRequest);
				lastServiceCall = DateTime.Now;

				// deserialize
				Tresp deserializedResponse = JsonSerializer.Deserialize<Tresp>(jsonResponse);
				// Server-side errors are shown as "Type - Detail" lines but the response is still
				// returned, so callers must check Success themselves.
				if (showError == true && deserializedResponse?.Errors?.Count > 0)
				{
					List<string> errors = new List<string>();
					foreach (var res in deserializedResponse.Errors)
					{
						errors.Add(res.Type + " - " + (res.Detail ?? "?"));
					}
					MessageBox.Show(String.Join("\n", errors));
				}
				return deserializedResponse;
			}
			catch (Exception e)
			{
				System.Windows.MessageBox.Show(e?.ToString());
			}

			return null;
		}

		
		/// <summary>
		/// Produces the AuthCode by hashing the UTF-8 bytes of the password with SHA-1.
		/// </summary>
		static string CalculateSHA1Hash(string input)
		{
			// Create a SHA1
			using (SHA1 sha1 = SHA1.Create())
			{
				// Convert the input string to a byte array and compute the hash
				byte[] data = sha1.ComputeHash(Encoding.UTF8.GetBytes(input));

				// Create a new StringBuilder to collect the bytes and create a string
				StringBuilder sBuilder = new StringBuilder();

				// Loop through each byte of the hashed data and format each one as a decimal string
				for (int i = 0; i < data.Length; i++)
				{
					// Each byte is written as an unpadded decimal number, so bytes 5 and 200
					// become "5200" rather than hex digits.
					sBuilder.Append(data[i].ToString());
				}

				// Return the string
				return sBuilder.ToString();
			}
		}


		/// <summary>
		/// Maps each translation type to the table name put into AssistTranslationRequest.Table.
		/// Unknown maps to the text "null".
		/// </summary>
		static Dictionary<TranslationTypeCs, string> tableName = 
			new Dictionary<TranslationTypeCs, string>()
		{
			{ TranslationTypeCs.Unknown, "null" },
			{ TranslationTypeCs.Strings, "Strings" },
			{ TranslationTypeCs.ControlStrings, "ControlStrings" },
			{ TranslationTypeCs.ToolTips, "ToolTips" },
            { TranslationTypeCs.SuperToolTips, "SuperToolTips" },
            { TranslationTypeCs.ReportStrings, "ReportStrings" },
			{ TranslationTypeCs.BarScheduleStrings,"BarScheduleStrings" }
		};

		// true - invalidate also in other languages when translation is present
		static bool InvalidateTranslationsInOtherLanguages = false;

		// pending activity - dictionary organised by {translatorId, TranslationTYpe, translationKey, translationData}
		static Dictionary<long, PendingTranslationsData> dicPendingTranslationsDictionaries = new Dictionary<long, PendingTranslationsData>();
		/// <summary>
		/// The originalTranslation is the text before the first edit. Later edits of the same
		/// string overwrite only newTranslation.
		/// </summary>
		internal class PendingTranslation
		{
			public PendingTranslation(string oldStr, string newStr, string devStr)
			{
				originalTranslation = oldStr;
				newTranslation = newStr;
				devTranslation = devStr;
			}
			public string newTranslation = null;
			public string originalTranslation = null;
			public string devTranslation = null;
		};
		/// <summary>
		/// One instance per registered translator, holding the app id sent with that translator's
		/// image handling.
		/// </summary>
		internal class PendingTranslationsData
		{
			public int polyglotAppId = 0;

			public PendingTranslationsData(int polyglotAppId)
			{
				this.polyglotAppId = polyglotAppId;
				// Pre-creating a dictionary for every enum value lets UpdateTranslation and the
				// send loop index dicTranslations[type] without a missing-key check.
				foreach (TranslationTypeCs type in Enum.GetValues(typeof(TranslationTypeCs)))
				{
					dicTranslations[type] = new Dictionary<long, PendingTranslation>();
				}
			}

			// current translations - TranslationType and StringID > StringData
			public Dictionary<TranslationTypeCs, Dictionary<long, PendingTranslation>> dicTranslations = new Dictionary<TranslationTypeCs, Dictionary<long, PendingTranslation>>();

			/// <summary>
			/// Sums the entries across all types, for example 2 ToolTips plus 3 Strings gives 5.
			/// </summary>
			public int Count()
			{
				int count = 0;
				foreach (KeyValuePair<TranslationTypeCs, Dictionary<long, PendingTranslation>> kvp in dicTranslations)
					count += kvp.Value.Count();
				return count;
			}

		};

		/// <summary>
		/// Repeat calls for the same id change nothing. A different polyglotAppId given later does
		/// not replace the first one.
		/// </summary>
		public static void AddAssistedTranslator(long translatorId, int polyglotAppId)
		{
			if (!assistedTranslators.ContainsKey(translatorId))
				assistedTranslators[translatorId] = StringTranslatorCs.GetInstance(translatorId);

			if (!dicPendingTranslationsDictionaries.ContainsKey(translatorId))
				dicPendingTranslationsDictionaries[translatorId] = new PendingTranslationsData(polyglotAppId);
		}

		// save pending translation and update mdb
		public static bool UpdateTranslation(long translatorId, TranslationTypeCs type, int automationId, string newTranslation, string devTranslation)
		{
			if (!assistedTranslators.ContainsKey(translatorId))
				return false;

			if (!dicPendingTranslationsDictionaries.ContainsKey(translatorId))
				return false;

			var translator = assistedTranslators[translatorId];
			string strOld = "";
			// If the current text cannot be read, the old value is taken as empty, so any
			// non-empty edit counts as a change.
			if (!translator.TranslateString(automationId, ref strOld, type))
			{
				strOld = "";
			}

			// An edit equal to the current text returns false and records nothing.
			if (newTranslation.CompareTo(strOld) == 0)
				return false;

			// update mdb
			if (!translator.UpdateTranslation(type, automationId, newTranslation))
				return false;

			// Recording happens only after the local store accepted the edit, so every pending
			// entry matches stored text.
			PendingTranslationsData pendingTranslationsData = dicPendingTranslationsDictionaries[translatorId];
			if (pendingTranslationsData.dicTranslations[type].ContainsKey(automationId))
				pendingTranslationsData.dicTranslations[type][automationId].newTranslation = newTranslation;
			else
				pendingTranslationsData.dicTranslations[type].Add(automationId, new PendingTranslation(strOld, newTranslation, devTranslation));
			
			return true;
		}

		public static int CountPendingTranslations()
		{
			int cnt = 0;
			foreach (var v in dicPendingTranslationsDictionaries.Values)
				cnt += v.Count();
			return cnt;
		}

		/// <summary>
		/// Empties the per-type dictionaries but keeps the translators and their type keys, so
		/// later updates still work.
		/// </summary>
		public static void ClearPendingTranslations()
		{
			foreach (var translatorData in dicPendingTranslationsDictionaries.Values)
			{
				foreach (var transData in translatorData.dicTranslations.Values)
				{
					transData.Clear();
				}
			}
		}

		// send pending translations - optionally send reminder
		public static void SendPendingTranslationsOnExit()
		{
			// The reminder runs once per session, even when the user declined to send the first
			// time.
			if (remindedOnExit)
				return;

			int cnt = CountPendingTranslations();
			if (cnt == 0)
				return;

			// Set before sending so that an exit request during the nested loop below does not
			// start a second send.
			remindedOnExit = true;
			// the exit goes on only when the sends have ended: the dispatcher runs until then
			DispatcherFrame sending = new DispatcherFrame();
			SendPendingTranslations().ContinueWith(t => sending.Continue = false);
			// The nested frame keeps the dispatcher running while exit waits, so the awaits in
			// SendPendingTranslations can resume on it. ContinueWith ends the frame whether the
			// task finished or failed.
			Dispatcher.PushFrame(sending);
		}

		// just starts sending without asking
		public static async void SendPendingTranslationsOnApply()
		{
			int cnt = CountPendingTranslations();
			if (cnt == 0)
			{
				MessageBox.Show("There are currently no pending strings to be sent",
								 "Welvidex Translation Assist", MessageBoxButton.OK, MessageBoxImage.Information);
				return;
			}
			await SendPendingTranslations();
		}

		// ask before sending
		public static async void SendPendingTranslationsOnDialog()
		{
			// Needs no count check here, since SendPendingTranslations returns silently when
			// nothing is pending.
			await SendPendingTranslations();
		}

		// check if the text is a translation that has not been sent yet
		public static bool IsPendingTranslation(string translationText)
		{
			foreach (var translatorData in dicPendingTranslationsDictionaries.Values)
			{
				foreach (var transData in translatorData.dicTranslations.Values)
				{
					foreach (var kvp in transData)
					{
						if (kvp.Value.newTranslation.Equals(translationText))
							return true;
					}
				}
			}
			return false;
		}

#pragma warning disable VSTHRD100
		/// <summary>
		/// Confirms with the user, ensures a connection, then sends one request per pending string.
		/// Accepted entries are removed per translator and that translator's local store is
		/// updated.
		/// </summary>
		private static async Task SendPendingTranslations()
		{
			int totalTranslations = CountPendingTranslations();
			if (totalTranslations == 0)
				return;

			if (MessageBox.Show(String.Format($"There are {totalTranslations} unsent translated strings. Send those translation requests?"),
								"Welvidex Translation Assist",
								MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
				return;

			// check Connection
			if (await IsConnected() == false)
				return;

			bool bRemindError = true; // remind only once about errors on server
            // The loop runs over a snapshot copy of the translator dictionary, not the live one.
            foreach (var activeTranslator in dicPendingTranslationsDictionaries.ToList())
			{
				PendingTranslationsData translationData = activeTranslator.Value;

				StringTranslatorCs translator = assistedTranslators[activeTranslator.Key];
				string strDatabase = System.IO.Path.GetFileName(translator.GetDatabaseFullPath());
				string strLanguage = translator.GetLanguageName();
				int translatorId = translator.GetTranslatorId();

				// collected translation ids in order to remove them when processed
				Dictionary<TranslationTypeCs, List<long>> dicTransTypeToTransIds = new Dictionary<TranslationTypeCs, List<long>>();
				foreach (TranslationTypeCs cur in Enum.GetValues(typeof(TranslationTypeCs)))
				{
					dicTransTypeToTransIds[cur] = new List<long>();
				}

				foreach (KeyValuePair<TranslationTypeCs, Dictionary<long, PendingTranslation>> kvp in translationData.dicTranslations)
				{
					TranslationTypeCs type = kvp.Key;
					string strType = ((int)type).ToString();

					foreach (KeyValuePair<long, PendingTranslation> translationKvp in kvp.Value.ToList())
					{
						long transId = translationKvp.Key;
						string devTranslation = translationKvp.Value.devTranslation;
						string translation = translationKvp.Value.newTranslation;

						// The text is passed by ref, so a super tooltip is sent with its image
						// path already rewritten. If the image cannot be moved, the entry is
						// skipped and stays pending.
						if (!TranslationSender.MoveAndUploadSuperToolTipImage(translatorId, translationData.polyglotAppId, (int)transId, strDatabase, type, ref translation))
							continue;

						TranslationsRequest request = new TranslationsRequest
						{
							AssistRequests = new List<AssistTranslationRequest>
							{
								new AssistTranslationRequest
								{
									Database = strDatabase,
									Table	= tableName[type],
									Column	= strLanguage,
									Keys	= new List<string>{ "IdAutomation" },
									Values	= new List<object>{ transId },
									Dev		= devTranslation,
									Translation = translation,
								}
							}
						};

						// string needs to be sent
						TranslationsResponse response = await ProxyCall<TranslationsRequest, TranslationsResponse>(request, bRemindError);
                        // Every string that is not accepted stays in the pending set and is
                        // retried on the next send.
                        bool requestSucceeded = false;
						// With InvalidateTranslationsInOtherLanguages false, success needs exactly
						// one response. Two responses, which means other languages were touched,
						// keep the string pending.
						if (response?.Success == true && response?.Responses?.Count > 0 &&
							// succeeded if we got a response in another language
							(InvalidateTranslationsInOtherLanguages ||
							 response.Responses.Count() == 1 /*current language after update*/))
						{
                            // Accepted ids are collected and removed only after the type loop
                            // finishes.
                            dicTransTypeToTransIds[type].Add(transId);
							translator.AddStringIdToUpdateInLocalMdb((int)transId, type);
							requestSucceeded = true;
						}
						else if (bRemindError == true &&
							 response?.Responses?.Count > 0 &&
							 response.Responses[0].Error != null)
						{
							var error = response.Responses[0].Error;
							MessageBox.Show(error.Detail ?? "?", error.Type ?? "Error");
						}

						//Messsage box about the an unsent string
						if (requestSucceeded == false && bRemindError == true)
						{
							// Answering No turns off these prompts and also the error lists in
							// ProxyCall for the rest of this send.
							if (MessageBox.Show("Could not save translation '" + translation + "'.\n" + "Do you want to continue receiving errors like this?",
												"Error", MessageBoxButton.YesNo) == MessageBoxResult.No)
								bRemindError = false;
						}
                        
                    }
				}

				// delete successful translations
				foreach (var kvp in dicTransTypeToTransIds)
				{
					TranslationTypeCs type = kvp.Key;
					foreach (var cur in kvp.Value)
						translationData.dicTranslations[type].Remove(cur);
				}
                translator.UpdateLocalMdb();

            }

			// The count sent is the drop in the pending count. For example, 5 pending with 3
			// accepted reports "3 strings successfully sent".
			int delta = totalTranslations - CountPendingTranslations();
			MessageBox.Show(delta.ToString() + " strings successfully sent",
								"Welvidex Translation Assist", MessageBoxButton.OK, MessageBoxImage.Information);

		}

		/// <summary>
		/// Applies only to super tooltips whose text names an existing image file; other
		/// translations pass through unchanged with true. Returns false only when the image folder
		/// is unknown or the copy fails.
		/// </summary>
		public static bool MoveAndUploadSuperToolTipImage(int translatorId, int applicationId, int automationId, string strMdbName, TranslationTypeCs type, ref string strTranslation)
		{
			if (type != TranslationTypeCs.SuperToolTips)
				return true;

			//extract image full path
			string imageFullPath = SuperTooltipData.ExtractToken(strTranslation, "<P>");
			if (String.IsNullOrEmpty(imageFullPath) || false == File.Exists(imageFullPath))
				return true;

			// copy image
			string strCombinedTranslatorPath = SuperTooltipData.GetSTTImagesPath(translatorId);
			if (String.IsNullOrEmpty(strCombinedTranslatorPath))
				return false;

			// The copy is given a fixed name from the automation id: id 42 with a .png image
			// becomes tooltip42.png. Any existing file of that name is overwritten.
			string strShortenedFileName = "tooltip" + automationId.ToString() + Path.GetExtension(imageFullPath);
			string destinationPath = Path.Combine(strCombinedTranslatorPath, strShortenedFileName);
			try { File.Copy(imageFullPath, destinationPath, true); }
			catch (Exception e) when (e is IOException || e is UnauthorizedAccessException) { return false; }
			// replace path in translation with a cleaned path
			strTranslation = strTranslation.Replace(imageFullPath, Path.GetFileName(strShortenedFileName));
			StringTranslatorCs translator = StringTranslatorCs.GetInstance(translatorId);
			translator.UpdateTranslation(TranslationTypeCs.SuperToolTips, automationId, strTranslation);

			return true;

		}

		/// <summary>
		/// Reads from the current position to the end in 16 KB chunks. On any read error it shows
		/// the message and returns null. The stream is not closed.
		/// </summary>
		public static byte[] ReadFully(FileStream input)
		{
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
			catch (System.Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
			return null;
		}
    }
}
