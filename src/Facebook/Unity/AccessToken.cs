/*
 * Holds one access token's string, user id, expiry and permissions, checked on construction, and
 * turns them into a flat JSON object whose keys are the LoginResult key constants and whose values
 * are all strings. CurrentAccessToken is a static slot for one shared token, and it can be set
 * only from inside the assembly.
 */
namespace Facebook.Unity
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Represents an access token returned by the Facebook SDK.
    /// </summary>
    public class AccessToken
    {
        public AccessToken(
            string tokenString,
            string userId,
            DateTime expirationTime,
            IEnumerable<string> permissions)
        {
            if (string.IsNullOrEmpty(tokenString))
            {
                throw new ArgumentNullException("tokenString");
            }

            if (string.IsNullOrEmpty(userId))
            {
                throw new ArgumentNullException("userId");
            }

            // An unset DateTime equals DateTime.MinValue, so a default expiry is rejected here; an
            // empty permissions sequence is still accepted below.
            if (expirationTime == DateTime.MinValue)
            {
                throw new ArgumentException("Expiration time is unassigned");
            }

            if (permissions == null)
            {
                throw new ArgumentNullException("permissions");
            }

            this.TokenString = tokenString;
            this.ExpirationTime = expirationTime;
            this.Permissions = permissions;
            this.UserId = userId;
        }

        public static AccessToken CurrentAccessToken { get; internal set; }

        public string TokenString { get; internal set; }

        public DateTime ExpirationTime { get; internal set; }

        public IEnumerable<string> Permissions { get; internal set; }

        public string UserId { get; internal set; }

        internal string ToJson()
        {
            var result = new Dictionary<string, string>();
            // Permissions are comma-joined, e.g. {"email","public_profile"} gives
            // "email,public_profile", and no permissions give "".
            result[LoginResult.PermissionsKey] = string.Join(",", Permissions.ToArray());
            // The expiry is stored as Utilities.TotalSeconds of the time, written as a string like
            // every other value.
            result[LoginResult.ExpirationTimestampKey] = Utilities.TotalSeconds(this.ExpirationTime).ToString();

            result[LoginResult.AccessTokenKey] = this.TokenString;
            result[LoginResult.UserIdKey] = this.UserId;

            return MiniJSON.Json.Serialize(result);
        }
    }
}
