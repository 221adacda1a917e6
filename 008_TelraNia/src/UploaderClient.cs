/*
 * Talks to an upload service that issues JWTs and signed upload URLs and stores or deletes blobs,
 * keeping the API key and base URL in static fields shared by every call. Init stores them and at
 * once exchanges a client id and app id for a token. Callers then pass that token as jwtToken to
 * each upload or delete. A file from disk takes two requests: GetSasUrl asks the service for a
 * signed URL, then the bytes are PUT straight to that URL. Every public operation turns failures
 * into false or null instead of throwing.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Runtime.Serialization;
using System.Text.Json;

namespace TelraNia
{
    public static class UploaderClient
    {
        // Name of the header
        private const string X_Api_Key = "X-Api-Key";

        private static string apiKey = string.Empty;
        private static string baseUrl = string.Empty;

        /// <summary>
        /// One client serves the token, SAS, upload and delete requests, so headers are set on each
        /// message, not on the client; the 30-second timeout also bounds file PUTs.
        /// </summary>
        private static readonly HttpClient http = new()
        {
            Timeout = TimeSpan.FromSeconds(30)
        };

        /// <summary>
        /// JsonContent.Create and ReadFromJsonAsync use web defaults, camelCase on write and
        /// case-insensitive on read, so these Pascal-case properties line up with the keys named in
        /// the attributes.
        /// </summary>
        [DataContract]
        private class FileContentPayload
        {
            [DataMember(Name = "containerId")]
            public string ContainerId { get; set; }

            [DataMember(Name = "fileName")]
            public string FileName { get; set; }

            [DataMember(Name = "fileContent")]
            public string FileContent { get; set; }
        }

        [DataContract]
        private class SasUrlPayload
        {
            [DataMember(Name = "containerId")]
            public string ContainerId { get; set; }

            [DataMember(Name = "fileName")]
            public string FileName { get; set; }
        }

        [DataContract]
        private class AuthTokenResponse
        {
            [DataMember(Name = "token")]
            public string Token { get; set; } = string.Empty;
        }

        [DataContract]
        private class GenerateSasResponse
        {
            [DataMember(Name = "uploadUrl")]
            public string UploadUrl { get; set; } = string.Empty;

            [DataMember(Name = "expiresAt")]
            public string ExpiresAt { get; set; } = string.Empty;
        }

        [DataContract]
        private class AuthPayload
        {
            [DataMember(Name = "clientId")]
            public string ClientId { get; set; }

            [DataMember(Name = "appId")]
            public string AppId { get; set; }
        }

        /// <summary>
        /// Method: Init
        /// Description: Stores the API key and base URL and retrieves a new access token; returns false if both are unchanged
        /// </summary>
        /// <param name="key"></param>
        /// <param name="url"></param>
        /// <returns></returns>
        public static bool Init(string key, string url, string clientId, string appId, ref string accessToken)
        {
            // Only the key and URL decide whether anything changes; a new client id or app id
            // alone returns false and requests no token.
            if (apiKey == key && baseUrl == url)
            {
                return false;
            }

            // set the base URL
            apiKey = key;
            baseUrl = url;

            // Both fields must be set first because GetJwtTokenAsync reads them. accessToken
            // becomes null when either id is empty or the request fails, yet Init still returns
            // true.
            accessToken = GetJwtToken(clientId, appId);
                        
            return true;
        }

        public static bool SendFileFromDisk(string folderName, string fileName, string filePathOnLocalDisk, string jwtToken)
        {
            try
            {
                // Blocking on the async call keeps this method synchronous; a null or blank URL
                // means the service refused or failed, so the file is never opened.
                string sasUrl = GetSasUrl(folderName, fileName, jwtToken).GetAwaiter().GetResult();
                if (string.IsNullOrWhiteSpace(sasUrl))
                {
                    return false;
                }

                // The stream stays open through Send, which streams the file as the body, and is
                // disposed when the method returns; a missing file throws and ends in false.
                using var fileStream = File.OpenRead(filePathOnLocalDisk);

                var request = new HttpRequestMessage(HttpMethod.Put, sasUrl)
                {
                    Content = new StreamContent(fileStream)
                };

                request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");

                // The PUT carries no bearer token because a SAS URL authorizes itself through its
                // query string. Azure Blob Storage requires x-ms-blob-type on a Put Blob request,
                // and here it names a block blob.
                request.Headers.Add("x-ms-blob-type", "BlockBlob");

                var blobResponse = http.Send(request);

                return blobResponse.IsSuccessStatusCode;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The caller's JSON text travels as one string field inside another JSON body, so its
        /// quotes are escaped once more in the request.
        /// </summary>
        public static bool SendFileContent(string folderName, string fileName, string fileContentAsJSON, string jwtToken)
        {
            try
            {
                var payload = new FileContentPayload
                {
                    ContainerId = folderName,
                    FileName = fileName,
                    FileContent = fileContentAsJSON
                };

                var message = new HttpRequestMessage(HttpMethod.Post, baseUrl + "/api/blob/upload-content")
                {
                    Content = JsonContent.Create(payload)
                };

                message.Headers.Authorization = new AuthenticationHeaderValue("Bearer", jwtToken);

                var response = http.SendAsync(message).ConfigureAwait(false).GetAwaiter().GetResult();

                return response.IsSuccessStatusCode;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Task: GetSasUrl
        /// 
        /// Description: Gets the SAS URL for a specific file within a container.
        /// </summary>
        /// <param name="folderName">The identifier of the container where the file is stored.</param>
        /// <param name="fileName">The name of the file for which to generate the SAS URL.</param>
        /// <returns>
        /// The SAS URL if the request succeeds, or null if the request returns an error.
        /// </returns>
        private static async Task<string> GetSasUrl(string folderName, string fileName, string jwtToken)
        {
            try
            {                      
                var payload = new SasUrlPayload
                {
                    ContainerId = folderName,
                    FileName = fileName
                };

                var message = new HttpRequestMessage(HttpMethod.Post, baseUrl + "/api/blob/generate-sas")
                {
                    Content = JsonContent.Create(payload)
                };
                
                message.Headers.Authorization = new AuthenticationHeaderValue("Bearer", jwtToken);
                
                var response = await http.SendAsync(message).ConfigureAwait(false);          

                // Both a non-success status and an exception give null, the value SendFileFromDisk
                // checks for before reading the file.
                if (!response.IsSuccessStatusCode)
                {
                    return null;
                }              

                var result = await response.Content.ReadFromJsonAsync<GenerateSasResponse>().ConfigureAwait(false);
                return result?.UploadUrl;
            }
            catch
            {
                return null;
            }
        }

        public static bool DeleteFile(string folderName, string fileName, string jwtToken)
        {
            try
            {
                // Both query values are escaped, so a file name like "r&d.txt" becomes r%26d.txt
                // and cannot split the query.
                string url = $"{baseUrl}/api/blob/delete-file?containerId={Uri.EscapeDataString(folderName)}&fileName={Uri.EscapeDataString(fileName)}";

                var message = new HttpRequestMessage(HttpMethod.Delete, url);
                message.Headers.Authorization = new AuthenticationHeaderValue("Bearer", jwtToken);

                var response = http.Send(message);

                return response.IsSuccessStatusCode;
            }
            catch
            {
                return false;
            }
        }

        public static string GetJwtToken(string clientId, string appId)
        {
            // Empty ids skip the network call entirely and return null.
            if (string.IsNullOrEmpty(clientId) || string.IsNullOrEmpty(appId))
            {
                return null;
            }

            // The API key goes on the token request alone (see GetJwtTokenAsync), not on the shared
            // client's default headers, so requests sent by other threads meanwhile never carry it.
            return GetJwtTokenAsync(clientId, appId).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Task: GetJwtTokenAsync
        /// Description: Retrieves the JWT token from API
        /// </summary>
        /// <param name="clientId">The client id</param>
        /// <param name="appId">The app id</param>
        /// <returns></returns>
        private static async Task<string> GetJwtTokenAsync(string clientId, string appId)
        {
            try
            {
                var payload = new AuthPayload { ClientId = clientId, AppId = appId };

                var request = new HttpRequestMessage(HttpMethod.Post, baseUrl + "/api/auth/token")
                {
                    Content = JsonContent.Create(payload)
                };

                request.Headers.Add(X_Api_Key, apiKey);

                var response = await http.SendAsync(request).ConfigureAwait(false);

                // The null-conditional comparison treats a missing response like an error status
                // and returns null before the body is read.
                if (response?.IsSuccessStatusCode != true)
                {
                    return null;
                }

                // A body without a token key returns an empty string from the property's
                // initializer, while a literal null body returns null.
                var result = await response.Content.ReadFromJsonAsync<AuthTokenResponse>();
                return result?.Token;
            }
            catch
            {
                return null;
            }
        }
    }
}
