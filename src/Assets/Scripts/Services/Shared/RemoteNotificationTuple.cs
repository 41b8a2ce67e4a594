/*
 * Bundles a remote notification's body text, action flag and user-info dictionary into one value
 * set by its constructor.
 */
using System.Collections;

namespace DraroZo.Services
{
    public struct RemoteNotificationTuple
    {
        public string Body;
        public bool HasAction;
        /// <summary>
        /// A copy of this struct still points at the same dictionary, so changes to it show through
        /// every copy.
        /// </summary>
        public IDictionary UserInfo;

        public RemoteNotificationTuple(string body, bool hasAction, IDictionary userInfo)
        {
            Body = body;
            HasAction = hasAction;
            UserInfo = userInfo;
        }
    }
}
