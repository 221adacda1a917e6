/*
 * Downloads single files and JSON directory listings from a blob service, using a base URL and
 * bearer token that Init keeps in static fields. Both request methods return false until Init has
 * stored non-empty values. They also turn HTTP failures and exceptions into false instead of
 * throwing.
 */
using System.Collections.Generic;
using System.IO;
using System.Net.Http.Json;

namespace TelraNia
{
    public static class DownloaderClient
    {
        private static string baseUrl = string.Empty;
        private static string accessToken = string.Empty;
        /// <summary>
        /// Every request shares this one client, and the ten-minute timeout also covers buffering a
        /// large file body.
        /// </summary>
        private static readonly HttpClient httpClient = new()
        {
            Timeout = TimeSpan.FromMinutes(10)
        };

        /// <summary>
        /// Returns false and changes nothing when both values match the stored ones; otherwise it
        /// replaces both together.
        /// </summary>
        public static bool Init(string url, string token)
        {
            if (baseUrl == url && accessToken == token)
            {
                return false;
            }

            baseUrl = url;
            accessToken = token;
            return true;
        }

        public static bool DownloadFile(string blobFilePath, string downloadFolder)
        {
            if (string.IsNullOrEmpty(baseUrl)
                || string.IsNullOrEmpty(accessToken)
                || string.IsNullOrEmpty(blobFilePath)
                || string.IsNullOrEmpty(downloadFolder))
            {
                return false;
            }

            try
            {
                // Escaping keeps the path a single query value, so "a b/c.txt" is sent as
                // a%20b%2Fc.txt.
                string requestUrl = baseUrl + "/api/v1/blobs/download?path=" + Uri.EscapeDataString(blobFilePath);

                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, requestUrl);
                request.Headers.Add("Accept", "text/plain");
                request.Headers.Add("Authorization", "Bearer " + accessToken);

                HttpResponseMessage response = httpClient.Send(request);
                if (!response.IsSuccessStatusCode)
                {
                    return false;
                }

                var fileBytes = response.Content.ReadAsByteArrayAsync()
                    .ConfigureAwait(false)
                    .GetAwaiter()
                    .GetResult();

                // Only the blob's last path segment names the local file, so "logs/app.txt" lands
                // as app.txt in the folder, and WriteAllBytes replaces any existing file of that
                // name.
                string destinationPath = Path.Combine(downloadFolder, Path.GetFileName(blobFilePath));
                File.WriteAllBytes(destinationPath, fileBytes);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// ReadFromJsonAsync matches names case-insensitively, so these lowercase properties bind a
        /// body shaped like {"result":{"filePaths":[...]}}.
        /// </summary>
        public class DirectoryResult
        {
            public FilePaths result { get; set; }
        }

        public class FilePaths
        {
            public List<string> filePaths { get; set; }
        }

        // This method first checks if the directory exists in blob as we don't want to write directory content response locally
        // if it doesn't exist, result is true but filePaths is empty or null
        public static bool CheckDirectoryContent(string blobDirectoryPath, ref List<string> filePaths)
        {
            // The path is not checked here; a null path makes EscapeDataString throw inside the
            // try, which gives false.
            if (string.IsNullOrEmpty(baseUrl)
                || string.IsNullOrEmpty(accessToken))
            {
                return false;
            }
       
            try
            {
                DirectoryResult response = null;
                string requestUrl = baseUrl + "/api/v1/directories?path=" + Uri.EscapeDataString(blobDirectoryPath);

                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, requestUrl);
                request.Headers.Add("Accept", "text/plain");
                request.Headers.Add("Authorization", "Bearer " + accessToken);

                HttpResponseMessage downloadResponse = httpClient.Send(request);
                if (!downloadResponse.IsSuccessStatusCode)
                {
                    return false;
                }

                response = downloadResponse.Content.ReadFromJsonAsync<DirectoryResult>()
                    .ConfigureAwait(false)
                    .GetAwaiter()
                    .GetResult();

                // When the listing is missing, the caller's list is left exactly as it was passed
                // in.
                if (response?.result?.filePaths != null)
                {
                    filePaths = response.result.filePaths;
                }
   
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
