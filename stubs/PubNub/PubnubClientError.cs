// Stand-in for the PubNub Unity SDK's error report (PubNubMessaging.Core.PubnubClientError), as its error callbacks receive it.
namespace PubNubMessaging.Core
{
    public class PubnubClientError
    {
        public PubnubClientError(int statusCode, string message, string description, string channel)
        {
            StatusCode = statusCode;
            Message = message;
            Description = description;
            Channel = channel;
        }

        public int StatusCode { get; }

        public string Message { get; }

        public string Description { get; }

        public string Channel { get; }

        public override string ToString()
        {
            return string.Format("{0} {1}: {2} ({3})", StatusCode, Message, Description, Channel);
        }
    }
}
