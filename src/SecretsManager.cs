/*
 * Reads two JSON secrets from AWS Secrets Manager and turns them into DbUser and SesUser objects.
 * Both methods run the same steps: build a client for Constants.REGION, ask for the AWSCURRENT
 * version of a fixed secret ARN, block on the async call, and pass any caught error back up. They
 * then deserialize SecretString or, when that is null, the base64 text inside SecretBinary.
 * Nothing is cached, so every call makes a fresh request.
 */
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using Amazon;
using Amazon.Runtime;
using Amazon.SecretsManager;
using Amazon.SecretsManager.Model;
using Newtonsoft.Json;
using classes;

public static class SecretsManager
{
    ///<summary> Retrieves the DB User secret </summary>    
    ///<returns>
    ///DbUser is returned
    ///<returns>
    public static DbUser GetDBSecret()
    {
        string secretName = "arn:aws:secretsmanager:eu-west-1:000000000000:secret:YOUR_DB_SECRET_NAME";
        string region = Constants.REGION;
        
        using IAmazonSecretsManager client = new AmazonSecretsManagerClient(RegionEndpoint.GetBySystemName(region));

        GetSecretValueRequest request = new GetSecretValueRequest();
        request.SecretId = secretName;
        // AWSCURRENT picks the version now labelled current, so a rotated secret is seen on the
        // next call.
        request.VersionStage = "AWSCURRENT"; 

        GetSecretValueResponse response = null;
                    
        try
        {
            // .Result blocks the caller until the request finishes, and errors from the task
            // arrive wrapped in an AggregateException.
            response = client.GetSecretValueAsync(request).Result;
        }
        catch (DecryptionFailureException e)
        {
            throw e;           
        }
        catch (InternalServiceErrorException e)
        {
            throw e;
        }
        catch (Amazon.CognitoIdentity.Model.InvalidParameterException e)
        {
            throw e;
        }
        catch (InvalidRequestException e)
        {
            throw e;
        }
        catch (Amazon.CognitoIdentity.Model.ResourceNotFoundException e)
        {
            throw e;
        }
        catch (AggregateException ae)
        {
            throw ae;            
        }
        
        // A secret stored as text is used as is; the binary form is read only when SecretString is
        // null.
        if (response.SecretString != null)
        {
            return JsonConvert.DeserializeObject<DbUser>(response.SecretString);
        }
        else
        {
            // The binary stream is read as text, decoded from base64, then read as UTF-8 JSON.
            // Text that is not valid base64 makes Convert.FromBase64String throw a
            // FormatException.
            StreamReader reader = new StreamReader(response.SecretBinary);
            return JsonConvert.DeserializeObject<DbUser>(Encoding.UTF8.GetString(Convert.FromBase64String(reader.ReadToEnd())));
        }
    }

    ///<summary> Retrieves the SES User secret </summary>    
    ///<returns>
    ///SesUser is returned
    ///<returns>
    public static SesUser GetSesUser()
    {
        // The same blocking fetch, rethrow and deserialize steps as GetDBSecret; only the secret
        // ARN and the target type differ.
        string secretName = "arn:aws:secretsmanager:eu-west-1:000000000000:secret:YOUR_SMTP_SECRET_NAME";
        string region = Constants.REGION;

        using IAmazonSecretsManager client = new AmazonSecretsManagerClient(RegionEndpoint.GetBySystemName(region));

        GetSecretValueRequest request = new GetSecretValueRequest();
        request.SecretId = secretName;
        request.VersionStage = "AWSCURRENT"; 
        GetSecretValueResponse response = null;
                
        try
        {
            response = client.GetSecretValueAsync(request).Result;
        }
        catch (DecryptionFailureException e)
        {
            throw e;           
        }
        catch (InternalServiceErrorException e)
        {
            throw e;
        }
        catch (Amazon.CognitoIdentity.Model.InvalidParameterException e)
        {
            throw e;
        }
        catch (InvalidRequestException e)
        {
            throw e;
        }
        catch (Amazon.CognitoIdentity.Model.ResourceNotFoundException e)
        {
            throw e;
        }
        catch (AggregateException ae)
        {
            throw ae;            
        }
        
        if (response.SecretString != null)
        {
            return JsonConvert.DeserializeObject<SesUser>(response.SecretString);
        }
        else
        {
            StreamReader reader = new StreamReader(response.SecretBinary);
            return JsonConvert.DeserializeObject<SesUser>(Encoding.UTF8.GetString(Convert.FromBase64String(reader.ReadToEnd())));
        }
    }
}
