/*
 * Mirrors the JSON of a Cognito user-pool trigger event, with CognitoObjectData as the root. The
 * root holds the pool, region and user name, the trigger source, and a CallerContext. A Request
 * carries the user's attributes and the message parameters. A Response has message and subject
 * fields typed as object, so any JSON value, null included, fits them.
 */
using System;

namespace Model.ResponseModel
{
    public class UserAttributes
    {
        public String sub { get; set; }
        public String email_verified { get; set; }
        public String name { get; set; }
        public String phone_number_verified { get; set; }
        public String phone_number { get; set; }
        public String email { get; set; }
    }

    public class Request
    {
        public UserAttributes userAttributes { get; set; }
        public String linkParameter { get; set; }
        public object usernameParameter { get; set; }
        /// <summary>
        /// codeParameter keeps the literal "####" whenever the incoming JSON leaves it out.
        /// </summary>
        public String codeParameter { get; set; } = "####";
    }

    public class Response
    {
        public object smsMessage { get; set; }
        public object emailMessage { get; set; }
        public object emailSubject { get; set; }
    }

    public class CognitoObjectData
    {
        public String version { get; set; }
        public String region { get; set; }
        public String userPoolId { get; set; }
        public String userName { get; set; }
        public CallerContext callerContext { get; set; }
        public String triggerSource { get; set; }
        public Request request { get; set; }
        public Response response { get; set; }
    }
}
