// Stand-in for the package AWSSDK.CognitoIdentity, which no registry here serves:
// only the two exception types that SecretsManager catches.
using Amazon.Runtime;

namespace Amazon.CognitoIdentity.Model
{
    public class InvalidParameterException : AmazonServiceException
    {
        public InvalidParameterException(string message) : base(message) { }
    }

    public class ResourceNotFoundException : AmazonServiceException
    {
        public ResourceNotFoundException(string message) : base(message) { }
    }
}
