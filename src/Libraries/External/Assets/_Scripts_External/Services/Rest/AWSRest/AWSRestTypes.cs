// Missing from the first commit: the request and response types of IAWSRest (a REST call through the AWS SDK). Nothing in src
// implements IAWSRest or builds these, so they carry no members of their own; they are AWS SDK requests/responses as its callback needs.
namespace DraroZo.Services.Rest.AWSRest
{
    public class AWSRestGetRequest : Amazon.Runtime.AmazonWebServiceRequest
    {
    }

    public class AWSRestGetResponse : Amazon.Runtime.AmazonWebServiceResponse
    {
    }

    public class AWSRestPostRequest : Amazon.Runtime.AmazonWebServiceRequest
    {
    }

    public class AWSRestPostResponse : Amazon.Runtime.AmazonWebServiceResponse
    {
    }
}
