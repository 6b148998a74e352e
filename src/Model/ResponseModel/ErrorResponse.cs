/*
 * Pairs a numeric status code with a message for error replies.
 */
namespace Model.ResponseModel
{
    public class ErrorResponse
    {
        public int statusCode { get; set; }
        public string message { get; set; }
    }
}
