// Missing from the first commit (Swagger-generated model): Status, the answer of the friend and town update calls; callers only check that one came back (any JSON object).
using System.Runtime.Serialization;

namespace DraroZo.Services.Rest.API.Model
{
    [DataContract]
    public class Status
    {
    }
}
