using System;
using System.Globalization;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;

namespace classes
{
    /// <summary>
    /// Input cleaning, date checks and the certificate callback used by the services.
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// Drops every character that is not a letter, digit, white space or one of . , : - / _ @.
        /// Null stays null.
        /// </summary>
        public static string CleanInput(string input)
        {
            return input == null ? null : Regex.Replace(input, @"[^\p{L}\p{Nd}\s.,:\-/_@]", "");
        }

        public static bool IsValidDate(string date)
        {
            return DateTime.TryParse(date, CultureInfo.InvariantCulture, DateTimeStyles.None, out _);
        }

        /// <summary>
        /// HttpClientHandler callback: no certificate is pinned, so a server is trusted exactly
        /// when there is no SSL policy error.
        /// </summary>
        public static bool ServerCertificateCustomValidation(HttpRequestMessage requestMessage, X509Certificate2 certificate, X509Chain chain, SslPolicyErrors sslErrors)
        {
            return sslErrors == SslPolicyErrors.None;
        }
    }
}
