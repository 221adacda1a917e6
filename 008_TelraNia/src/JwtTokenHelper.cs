/*
 * Decides whether a JWT counts as expired by base64url-decoding its middle segment and reading the
 * exp claim through JsonSerializationHelper. Any blank, malformed, unreadable or exp-less token
 * counts as expired, so the method never throws.
 */
using System.Runtime.Serialization;
using System.Text;

namespace TelraNia
{
    public static class JwtTokenHelper
    {
        public static bool IsJwtTokenExpired(string jwtToken)
        {
            if (string.IsNullOrWhiteSpace(jwtToken))
            {
                return true;
            }

            try
            {
                string[] parts = jwtToken.Split('.');
                if (parts.Length != 3)
                {
                    return true;
                }

                string payloadJson = Base64UrlDecode(parts[1]);

                JwtPayload? payload = JsonSerializationHelper.DeserializeFromJson<JwtPayload>(payloadJson);
                if (payload == null || payload.Exp == 0)
                {
                    return true;
                }

                // A five-minute margin applies: with exp 1000000 the token is reported expired
                // from Unix time 999700 onward.
                DateTimeOffset expiration = DateTimeOffset
                    .FromUnixTimeSeconds(payload.Exp)
                    .Subtract(TimeSpan.FromMinutes(5));
                return DateTimeOffset.UtcNow >= expiration;
            }
            catch
            {
                return true;
            }
        }

        private static string Base64UrlDecode(string input)
        {
            input = input.Replace('-', '+').Replace('_', '/');
            // Base64url drops padding, so lengths with remainder 2 or 3 get "==" or "=", and a
            // 6-character segment becomes 8. Remainder 1 is never valid, so FromBase64String
            // throws and the caller returns true.
            switch (input.Length % 4)
            {
                case 2: input += "=="; break;
                case 3: input += "="; break;
            }
            byte[] bytes = Convert.FromBase64String(input);
            return Encoding.UTF8.GetString(bytes);
        }

        [DataContract]
        private class JwtPayload
        {
            [DataMember(Name = "exp")]
            public long Exp { get; set; }
        }
    }
}
