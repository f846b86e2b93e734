/*
 * Keeps a per-user list of saved login entries as one BinaryFormatter blob in the registry value
 * Settings under the Ixlevik key, and answers remember-me and offline logins from it. Instance
 * loads the blob lazily, or starts with an empty list when there is none or it cannot be read.
 * Calls that change data first change the in-memory list, then Serialize writes the whole object
 * back, including the private LastLogin time. Entries are matched by exact email, and
 * GetUserBasedOnCredentials turns a matched entry into an ApiUserInfo.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using LoginApi.Interfaces;
using LoginApi.Utils;

namespace LoginApi.DataStructures
{
    /// <summary>
    /// BinaryFormatter serializes this whole object, list and nested entries included, and it
    /// requires this attribute on every type it writes.
    /// </summary>
    [Serializable]
    class SavedCredentials
    {
        private const string PerUserIxlevikKey = @"Software\Ixlevik Communications";
        private const string ValueName = "Settings";
        /// <summary>
        /// DidTheLoginTimeExpired compares whole days with strictly greater than, so 30 elapsed
        /// days still count as valid and 31 expire.
        /// </summary>
        private const int ExpirationDays = 30;

        /// <summary>
        /// This private field is still part of the serialized blob. If it is never set, it stays
        /// DateTime.MinValue, so the elapsed-days check treats the saved logins as expired.
        /// </summary>
        private DateTime LastLogin;

        /// <summary>
        /// One saved login entry. It must be serializable because it sits inside the list that
        /// BinaryFormatter writes for the outer object.
        /// </summary>
        [Serializable]
        internal class regCredentials
        {
            internal regCredentials(string email,
                string token,
                string firstName,
                string lastName,
                bool rememberMe,
                Dictionary<string, object> credentials)
            {
                Email = email;
                Token = token;
                FirstName = firstName;
                LastName = lastName;
                RememberMe = rememberMe;
                Credentials = credentials;
            }

            internal regCredentials(string email,
                string token,
                string firstName,
                string lastName,
                bool rememberMe,
                Dictionary<string, object> credentials,
                string apiKey)
                : this(email, token, firstName, lastName, rememberMe, credentials)
            {
                ApiKey = apiKey;
            }

            /// <summary>
            /// Serializes only this entry, not the surrounding list. Serialize writes the outer
            /// object through its own getByteArray.
            /// </summary>
            public byte[] getByteArray()
            {
                using (var memoryStream = new MemoryStream())
                {
                    var binaryFormatter = new BinaryFormatter();
                    binaryFormatter.Serialize(memoryStream, this);
                    return memoryStream.ToArray();
                }
            }

            internal string Email { get; private set; }
            internal string Token { get; private set; }
            /// <summary>
            /// Settable so UpdateCredentials can replace the dictionary without rebuilding the
            /// entry.
            /// </summary>
            internal Dictionary<string, object> Credentials { get; set; }
            internal string FirstName { get; private set; }
            internal string LastName { get; private set; }
            /// <summary>
            /// Cleared by DisableRememberMe, and by AuthenticateWithRememberMe when the last login
            /// time has expired.
            /// </summary>
            internal bool RememberMe { get; set; }
            internal string ApiKey { get; set; }
        }

        /// <summary>
        /// Holds one entry per email as long as entries are added only through SaveCredentials,
        /// which removes the old one first.
        /// </summary>
        internal List<regCredentials> Credentials { get; private set; }
        static SavedCredentials instance;

        private SavedCredentials()
        {
            Credentials = new List<regCredentials>();
        }

        /// <summary>
        /// Loaded once on first access. Later registry changes reach it only through
        /// refreshInstance, as in DisableRememberMe.
        /// </summary>
        public static SavedCredentials Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = DeserializeOrCreateEmpty();
                }

                return instance;
            }
        }

        private static SavedCredentials DeserializeOrCreateEmpty()
        {
            var result = Deserialize();
            if (result != null)
            {
                return result;
            }
            else
            {
                return new SavedCredentials();
            }
        }

        /// <summary>
        /// Returns null when the value is missing or cannot be read back. Creates the Ixlevik key
        /// if it is absent, so the read always has a key to open.
        /// </summary>
        private static SavedCredentials Deserialize()
        {
            SavedCredentials savedCredentials = null;

            var perUserIxlevikKey = Registry.CurrentUser.OpenSubKey(PerUserIxlevikKey, true);
            if (perUserIxlevikKey == null)
            {
                perUserIxlevikKey = Registry.CurrentUser.CreateSubKey(PerUserIxlevikKey);
            }

            var valueObject = perUserIxlevikKey.GetValue(ValueName);
            perUserIxlevikKey.Close();
            if (valueObject == null)
            {
                return savedCredentials;
            }

            try
            {
                // If the stored value is not a byte array, the as-cast yields null and the
                // MemoryStream constructor throws. The catch below turns that into a null result,
                // the same as for an unreadable blob.
                using (var ms = new MemoryStream(valueObject as byte[]))
                {
                    ms.Seek(0, SeekOrigin.Begin);
                    var bformatter = new BinaryFormatter();

                    savedCredentials = (SavedCredentials)bformatter.Deserialize(ms);
                }
            }
            catch (Exception e)
            {
                LogProvider.Instance.Debug(e.Message);
                return savedCredentials;
            }

            return savedCredentials;
        }

        public byte[] getByteArray()
        {
            using (var memoryStream = new MemoryStream())
            {
                var binaryFormatter = new BinaryFormatter();
                binaryFormatter.Serialize(memoryStream, this);
                return memoryStream.ToArray();
            }
        }

        /// <summary>
        /// Updates the Logintime to Datetime.Now
        /// </summary>
        public void RefreshLastOnlineLoginTime()
        {
            // Only changes memory. The time is persisted on the next Serialize, for example
            // through SaveCredentials.
            LastLogin = DateTime.Now;
        }

        /// <summary>
        /// Writes the whole object, list and LastLogin included, as a binary value. Unlike
        /// Deserialize, it throws when the Ixlevik key does not exist instead of creating it.
        /// </summary>
        private void Serialize()
        {
            var perUserIxlevikKey = Registry.CurrentUser.OpenSubKey(PerUserIxlevikKey, true);
            if (perUserIxlevikKey == null)
            {
                throw new Exception("No Ixlevik key found, possibly bad installation");
            }

            var valueObject = perUserIxlevikKey.GetValue(ValueName);
            if (valueObject == null)
            {
                Registry.CurrentUser.CreateSubKey(ValueName);
            }

            perUserIxlevikKey.SetValue(ValueName, this.getByteArray(), RegistryValueKind.Binary);
            perUserIxlevikKey.Close();
        }

        /// <summary>
        /// Replaces any entry with the same email, so saving a user again updates the name, token,
        /// API key and remember-me flag. The result is persisted immediately.
        /// </summary>
        public void SaveCredentials(ApiUserInfo user, bool rememberMe)
        {
            var existing = Credentials.Find(cred => cred.Email == user.Email);
            if (existing != null)
            {
                Credentials.Remove(existing);
            }

            regCredentials newEntry;
            newEntry = new regCredentials(email: user.Email, token: user.Token, firstName: user.FirstName,
                lastName: user.LastName, rememberMe: rememberMe, credentials: user.Credentials, apiKey: user.ApiKey);

            //add the new credentials
            Credentials.Add(newEntry);
            Serialize();
        }

        /// <summary>
        /// Only swaps the credentials dictionary of the matching entry and leaves its other fields
        /// as saved. It writes to the registry even when no entry matches.
        /// </summary>
        public void UpdateCredentials(ApiUserInfo user)
        {
            var existing = Credentials.Find(cred => cred.Email == user.Email);
            if (existing != null)
            {
                existing.Credentials = user.Credentials;
            }

            Serialize();
        }

        /// <summary>
        /// Works on a fresh copy read from the registry rather than on Instance. It clears every
        /// entry's flag, writes the copy back, then makes it the new Instance so memory and
        /// registry agree. When nothing is stored, nothing changes.
        /// </summary>
        public static void DisableRememberMe()
        {
            var credentials = SavedCredentials.Deserialize();
            if (credentials != null)
            {
                foreach (var cred in credentials.Credentials)
                {
                    cred.RememberMe = false;
                }

                credentials.Serialize();
                refreshInstance(credentials);
            }
        }

        /// <summary>
        /// This method is used after other instances update the saved credentials file.
        /// </summary>
        private static void refreshInstance(SavedCredentials newCredentials)
        {
            instance = newCredentials;
        }

        /// <summary>
        /// The offline mode validations and the remember me mode save a serialised copy of the credentials in the registry.
        /// This method returns the regCredentials from this serialised object. It will return null if there is no
        /// credentials saved in the registry.
        /// </summary>
        /// <param name="loginInfo">Info to find regCredentials for.</param>
        /// <returns></returns>
        private regCredentials GetRegCredentials(ILoginInfo loginInfo)
        {
            regCredentials currentCredentials = null;
            // Scans the whole list without stopping, so if two entries share an email, the last
            // match wins.
            foreach (var credential in Credentials)
            {
                if (loginInfo.Email == credential.Email)
                {
                    currentCredentials = credential;
                }
            }
            return currentCredentials;
        }

        /// <summary>
        /// Same lookup as GetRegCredentials but without token validation: returns the stored user
        /// for the email, or null.
        /// </summary>
        public ApiUserInfo GetUser(ILoginInfo loginInfo)
        {
            regCredentials currentCredentials = null;
            foreach (var credential in Credentials)
            {
                if (loginInfo.Email == credential.Email)
                {
                    currentCredentials = credential;
                }
            }

            if (currentCredentials != null)
            {
                var user = GetUserBasedOnCredentials(currentCredentials);
                return user;
            }

            return null;
        }

        /// <summary>
        /// Authenticates the user with remember me funcionality. This will use the last saved credentials from registry.
        /// If the credentials exist and if the Email address provided in ILoginInfo is the one associated with the
        /// credentials then the user will be logged in.
        /// </summary>
        /// <param name="loginInfo"></param>
        /// <returns></returns>
        public ApiUserInfo OfflineAuthenticate(ILoginInfo loginInfo)
        {
            ApiUserInfo user = null;
            var currentCredentials = GetRegCredentials(loginInfo);
            // software is online, the users credentials are saved locally
            // and the remember me token hasn't expired
            if (currentCredentials != null && AreCredentialsValid(loginInfo, currentCredentials))
            {
                user = GetUserBasedOnCredentials(currentCredentials);
            }

            return user;
        }

        /// <summary>
        /// Tests the serilaised credentials object's uder info against ILoginInfo object.
        /// </summary>
        /// <param name="loginInfo">Login infor from ui object.</param>
        /// <param name="credentials">Login info from registry.</param>
        /// <returns></returns>
        private bool AreCredentialsValid(ILoginInfo loginInfo, regCredentials credentials)
        {
            // The cached dictionary is decrypted and checked against the entered login info by
            // AuthUtils. That check alone decides whether the offline login succeeds.
            var cachedCredentials = credentials.Credentials;
            var decrypted = Utils.AuthUtils.DecryptToken(cachedCredentials);
            return AuthUtils.CheckUserInfoWithToken(loginInfo, decrypted);
        }

        /// <summary>
        /// Gets the user based on the serialised credentials object, rather than ILoginInfo.
        /// </summary>
        /// <param name="credentials">Serialised credentials object.</param>
        /// <returns></returns>
        private ApiUserInfo GetUserBasedOnCredentials(regCredentials credentials)
        {
            // An entry stores no company, so it comes back empty. ApiUserInfo's constructor throws
            // ArgumentException if the saved email fails validation, and builds a hash token when
            // the saved token is blank.
            return new ApiUserInfo(credentials.FirstName,
                                   credentials.LastName,
                                   "",
                                   credentials.Email,
                                   credentials.Credentials,
                                   credentials.Token,
                                   credentials.ApiKey);
        }

        public bool DidTheLoginTimeExpired()
        {
            // TimeSpan.Days is the whole-day part. For example, 30 days and 23 hours gives 30,
            // which is not expired, while 31 days gives 31, which is expired.
            var diff = DateTime.Now - this.LastLogin;
            if (diff.Days > ExpirationDays)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// If the login time has not expired, returns the user of the last entry with RememberMe
        /// set, or null if there is none. If it has expired, clears every RememberMe flag and
        /// returns null.
        /// </summary>
        public ApiUserInfo AuthenticateWithRememberMe()
        {
            bool daysExpired = DidTheLoginTimeExpired();

            ApiUserInfo result = null;
            foreach (var credentials in Credentials)
            {
                if (credentials.RememberMe)
                {
                    if (daysExpired)
                    {
                        credentials.RememberMe = false;
                    }
                    else
                    {
                        result = GetUserBasedOnCredentials(credentials);
                    }
                }
            }

            // Writes even when nothing changed, so any flags cleared above are persisted.
            Serialize();
            return result;
        }

        /// <summary>
        /// Deletes only the Settings value; the false argument suppresses the exception when the
        /// value is absent. An Instance that is already loaded keeps its entries.
        /// </summary>
        public static void RemoveCredentialsKey()
        {
            using (var perUserIxlevikKey = Registry.CurrentUser.OpenSubKey(PerUserIxlevikKey, true))
            {
                if (perUserIxlevikKey == null)
                {
                    return;
                }

                perUserIxlevikKey.DeleteValue(ValueName, false);
            }
        }
    }
}
