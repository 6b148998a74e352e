/*
 * Fixes the response that HttpService.CreateResponse builds: a JSON body of a result flag and the
 * payload, a JSON content type, an open CORS origin, and a plain body when an exception is given.
 */
using System;
using Xunit;

public class HttpServiceTests
{
    [Fact]
    public void SuccessWrapsPayloadWithCorsHeaders()
    {
        var response = HttpService.CreateResponse(200, new { id = 7 });

        Assert.Equal(200, response.StatusCode);
        Assert.Equal("{\"result\":true,\"payload\":{\"id\":7}}", response.Body);
        Assert.Equal("application/json", response.Headers["Content-Type"]);
        Assert.Equal("*", response.Headers["Access-Control-Allow-Origin"]);
    }

    [Theory]
    [InlineData(404, null, false)]
    [InlineData(199, null, false)]
    [InlineData(299, null, true)]
    [InlineData(500, true, true)]
    [InlineData(200, false, false)]
    public void ResultFollowsStatusUnlessForced(int status, bool? forced, bool expected)
    {
        // Result is true only for 200 to 299, so 199 and 404 give false and 299 gives true. A
        // forcedResult that is not null overrides the status either way.
        var response = HttpService.CreateResponse(status, "x", forcedResult: forced);

        Assert.Equal($"{{\"result\":{expected.ToString().ToLower()},\"payload\":\"x\"}}", response.Body);
    }

    [Fact]
    public void ExceptionMessageOrNoPayloadMakesTheBody()
    {
        Assert.Equal("boom", HttpService.CreateResponse(500, "x", new Exception("boom")).Body);
        // With no payload and no exception, the body is empty rather than JSON.
        Assert.Equal("", HttpService.CreateResponse(200).Body);
    }
}
