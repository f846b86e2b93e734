using System;
using System.Collections.Generic;
using LoginApi.Interfaces;
using LoginApi.Utils;
using System.Globalization;

namespace LoginApi.DataStructures
{
    /// <summary>
    /// Immutable outside this class: every property has a private setter and is set only in the
    /// constructors.
    /// </summary>
    class ApiUserInfo : IUserInfo
    {
        /// <summary>
        /// Salt used when building a dummy token.
        /// </summary>
        internal const string Salt = "SALT_PLACEHOLDER";

        /// <summary>
        /// Initializes a new instance of the <see cref="ApiUserInfo"/> class.
        /// </summary>
        /// <param name="firstName">The first name.</param>
        /// <param name="lastName">The last name.</param>
        /// <param name="company">The company.</param>
        /// <param name="email">The email.</param>
        /// <param name="credentials">The credentials.</param>
        /// <param name="token">The token.</param>
        /// <exception cref="System.ArgumentException">Invalid e-mail.</exception>
        internal ApiUserInfo(string firstName,
                             string lastName,
                             string company,
                             string email,
                             Dictionary<string, object> credentials,
                             string token)
        {
            // Email is checked before any field is set, so an invalid address leaves no partly
            // built instance. The address is stored untrimmed, unlike the names.
            if (Validation.IsValidEmail(email) == false)
            {
                throw new ArgumentException(string.Format("{0} is not a valid email address.", email));
            }

            // Null or whitespace-only names and company become empty strings, so readers never see
            // null in these three properties.
            FirstName    = string.IsNullOrWhiteSpace(firstName) ? string.Empty : firstName.Trim();
            LastName     = string.IsNullOrWhiteSpace(lastName) ? string.Empty : lastName.Trim();
            Company      = string.IsNullOrWhiteSpace(company) ? string.Empty : company.Trim();
            Email        = email;
            // The dictionary is kept by reference, so later changes the caller makes through it
            // show up here.
            Credentials  = credentials;
            // A blank token is replaced by a hash of "{email}-{Salt}-" with an empty password, so
            // within one process the same email always yields the same text.
            Token        = string.IsNullOrWhiteSpace(token) ? GetDummyToken(email, String.Empty) : token;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ApiUserInfo"/> class.
        /// </summary>
        /// <param name="firstName">The first name.</param>
        /// <param name="lastName">The last name.</param>
        /// <param name="company">The company.</param>
        /// <param name="email">The email.</param>
        /// <param name="credentials">The credentials.</param>
        /// <param name="token">The token.</param>
        /// <param name="apiKey">The API key.</param>
        internal ApiUserInfo(string firstName,
                             string lastName,
                             string company,
                             string email,
                             Dictionary<string, object> credentials,
                             string token,
                             string apiKey
            )
            : this(firstName, lastName, company, email, credentials, token)
        {
            // Only this overload sets ApiKey. The six-argument constructor leaves it null, while a
            // blank key here becomes an empty string.
            ApiKey = string.IsNullOrWhiteSpace(apiKey) ? string.Empty : apiKey.Trim();
        }

        /// <summary>
        /// Gets the first name.
        /// </summary>
        /// <value>The first name.</value>
        public string FirstName { get; private set; }

        /// <summary>
        /// Gets the last name.
        /// </summary>
        /// <value>The last name.</value>
        public string LastName { get; private set; }

        /// <summary>
        /// Gets the company.
        /// </summary>
        /// <value>The company.</value>
        public string Company { get; private set; }

        /// <summary>
        /// Gets the email.
        /// </summary>
        /// <value>The email.</value>
        public string Email { get; private set; }

        /// <summary>
        /// Gets the API key.
        /// </summary>
        /// <value>The API key.</value>
        public string ApiKey { get; private set; }

        /// <summary>
        /// Gets the credentials.
        /// </summary>
        /// <value>The credentials.</value>
        public Dictionary<string, object> Credentials { get; private set; }

        /// <summary>
        /// Gets the token.
        /// </summary>
        /// <value>The token.</value>
        public string Token { get; private set; }

        /// <summary>
        /// Builds a dummy token for users without a real token.
        /// </summary>
        /// <param name="email">The email.</param>
        /// <param name="password">The password.</param>
        /// <returns>A hash of email, salt, and password</returns>
        private string GetDummyToken(string email, string password)
        {
            // The int hash is printed with invariant culture, giving plain digits with an optional
            // leading minus, e.g. "-1234567".
            return string.Format("{0}-{1}-{2}", email, Salt, password).GetHashCode().ToString(CultureInfo.InvariantCulture);
        }
    }
}
