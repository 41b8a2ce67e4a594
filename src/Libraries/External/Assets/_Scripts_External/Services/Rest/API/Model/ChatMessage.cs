// Missing from the first commit (Swagger-generated model): ChatMessage, a line of the bot chat (body and answer of POST /bots/sarah).
using System.Runtime.Serialization;

namespace DraroZo.Services.Rest.API.Model
{
    [DataContract]
    public class ChatMessage
    {
        public ChatMessage(string Text = default(string))
        {
            this.Text = Text;
        }

        [DataMember(Name = "text", EmitDefaultValue = false)]
        public string Text { get; set; }
    }
}
