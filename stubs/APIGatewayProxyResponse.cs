// Stand-in for the package Amazon.Lambda.APIGatewayEvents, which no registry here serves:
// only the members that HttpService uses.
using System.Collections.Generic;

namespace Amazon.Lambda.APIGatewayEvents
{
    public class APIGatewayProxyResponse
    {
        public int StatusCode { get; set; }
        public string Body { get; set; }
        public IDictionary<string, string> Headers { get; set; }
    }
}
