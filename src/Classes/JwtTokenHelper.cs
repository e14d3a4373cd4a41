/*
 * Reads a JWT's expiry by Base64URL-decoding its middle segment and parsing the exp claim as Unix
 * seconds; malformed input yields null, not an exception.
 */
using Newtonsoft.Json;
using System.Globalization;
using System.Text;

namespace BelteLor.Classes
{
    public static class JwtTokenHelper
    {
        /// <summary>
        /// Lee claim exp del JWT (segundos UNIX) y lo convierte a DateTimeOffset UTC.
        /// </summary>
        public static DateTimeOffset? GetExpiration(string token)
        {
            if (string.IsNullOrWhiteSpace(token)) return null;

            var parts = token.Split('.');
            if (parts.Length < 2) return null;

            try
            {
                var json = Encoding.UTF8.GetString(Base64UrlDecode(parts[1]));
                var payload = JsonConvert.DeserializeObject<System.Collections.Generic.Dictionary<string, object>>(json);
                if (payload == null) return null;

                if (!payload.TryGetValue("exp", out var expObj) || expObj == null) return null;

                // Newtonsoft returns integer claims as long, so they round-trip through the
                // invariant string; an exp with a fractional part fails long.TryParse and returns
                // null.
                var expStr = Convert.ToString(expObj, CultureInfo.InvariantCulture);
                if (!long.TryParse(expStr, out var expSeconds)) return null;

                return DateTimeOffset.FromUnixTimeSeconds(expSeconds).ToUniversalTime();
            }
            catch
            {
                return null;
            }
        }

        public static byte[] Base64UrlDecode(string input)
        {
            // Base64 URL-safe: reemplaza - y _, y añade padding '='
            input = input.Replace('-', '+').Replace('_', '/');
            // Restores dropped padding: a 6-char segment gets "==" to reach 8, and a 7-char one
            // gets "=". A remainder of 1 is left alone, and Convert.FromBase64String then throws.
            switch (input.Length % 4)
            {
                case 2: input += "=="; break;
                case 3: input += "="; break;
            }
            return Convert.FromBase64String(input);
        }
    }
}
