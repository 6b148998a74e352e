/*
 * Holds the caller's SDK version and client id inside a Cognito trigger event.
 */
using System;

namespace Model.ResponseModel
{
    public class CallerContext
    {
        public String awsSdkVersion { get; set; }
        public String clientId { get; set; }
    }
}
