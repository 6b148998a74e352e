using Amazon.Lambda.APIGatewayEvents;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;

public static class HttpService
{
    ///<summary> The is a method used to standardise response handling in the client application </summary>
    ///<param name="statusCode"> the http status code </param>
    ///<param name="payload"> The object to send back </param>
    ///<param name="exception"> Your custom exception </param>
    ///<param name="forcedResult"> Use to force false for when legacy uses statuses to indicate failures </param>
    ///<returns>
    ///Returns a CORS APIGatewayProxyResponse
    ///<returns>
    public static APIGatewayProxyResponse CreateResponse(int statusCode, object payload = null, Exception exception = null, bool? forcedResult = null, bool serializeToJson = true)
    {
        var body = string.Empty;
        object r = null;

        // A supplied forcedResult overrides the flag derived from the status, so a 200 can still
        // report result false. Otherwise 200–299 give true; for example 204 gives true and 404
        // gives false.
        if (forcedResult.HasValue)
            r = new { result = forcedResult.Value, payload = payload };
        else if (statusCode < 200 || statusCode >= 300)
            r = new { result = false, payload = payload };
        else
            r = new { result = true, payload = payload };


        if (exception == null)
        {
            // With serializeToJson set, a null payload gives an empty body, so the result flag is
            // dropped. Without it, the body is the anonymous object's ToString text, not JSON.
            body = serializeToJson ? payload != null ? JsonConvert.SerializeObject(r) : string.Empty : r.ToString();
        }
        else
        {
            // An exception replaces the whole wrapper with its message, yet the Content-Type
            // header still says JSON.
            body = exception.Message;
        }

        return new APIGatewayProxyResponse
        {
            StatusCode = statusCode,
            Body = body,
            Headers = new Dictionary<string, string>
            {
                {"Content-Type", "application/json"},
                { "Access-Control-Allow-Origin", "*" }
            }
        };
    }
}
