using System;

namespace classes
{
    /// <summary>
    /// Settings read from the environment.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Base address of the iForce/eNaTIS payment API, ending in a slash.
        /// </summary>
        public static string IFORCE_ENATIS_API_BASE_URL => Environment.GetEnvironmentVariable("IFORCE_ENATIS_API_BASE_URL");

        /// <summary>
        /// AWS region of the secrets; eu-west-1 when AWS_REGION is not set.
        /// </summary>
        public static string REGION => Environment.GetEnvironmentVariable("AWS_REGION") ?? "eu-west-1";
    }
}
