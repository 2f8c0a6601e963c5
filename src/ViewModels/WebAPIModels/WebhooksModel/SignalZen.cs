/*
 * Describes JSON exchanged with a chat service. SignalZenMessagesResponse is a page of messages
 * with limit, offset and total counts, and each message carries its sender.
 * UserChatResponseViewModel is an incoming event named by event_type, whose data block carries
 * either user fields or message fields.
 */
using Briletro.Repo.HelperModels;

namespace Briletro.Repo.ViewModels.WebAPIModels.WebhooksModel
{
    public class SignalZenMessagesResponse
    {
        public int limit { get; set; }
        public int offset { get; set; }
        public int total { get; set; }
        public List<SignalZenMessage> messages { get; set; }
    }
    public class SignalZenMessage
    {
        public int id { get; set; }
        public string body { get; set; }
        public bool read_by_user { get; set; }
        /// <summary>
        /// created_at is kept as raw text here, unlike the DateTime timestamps of DataDetails, so
        /// no date parsing happens for listed messages.
        /// </summary>
        public string created_at { get; set; }
        public string file_url { get; set; }
        public bool auto_invitation { get; set; }
        public string sender_type { get; set; }
        public bool read_by_operator { get; set; }
        public SignalZenSender sender { get; set; }
    }

    public class SignalZenSender
    {
        public int id { get; set; }
        public string name { get; set; }
        public string email { get; set; }
        public string forename { get; set; }
        public string surname { get; set; }
        public string picture_thumb_url { get; set; }
    }

    public class UserChatResponseViewModel : CommonModel
    {
        public DataDetails data { get; set; }
        public string event_type { get; set; }
        /// <summary>
        /// SecretKey sits beside data and event_type at the top level rather than inside the data
        /// block.
        /// </summary>
        public string SecretKey { get; set; }
        /// <summary>
        /// One shape serves user and message events: fields an event lacks keep their defaults, so
        /// strings are null, read_by_operator is false and the timestamps are DateTime.MinValue.
        /// </summary>
        public class DataDetails
        {
            public int id { get; set; }
            public string name { get; set; }
            public string email { get; set; }
            public string reference { get; set; }
            public DateTime created_at { get; set; }
            public DateTime updated_at { get; set; }
            public DateTime online_at { get; set; }
            public string last_url { get; set; }
            public List<UserAttribute> user_attributes { get; set; }

            public string body { get; set; }
            /// <summary>
            /// read_by_user is a string in this shape but a bool in SignalZenMessage.
            /// </summary>
            public string read_by_user { get; set; }
            public string file_url { get; set; }
            public string type { get; set; }
            public string rating { get; set; }
            public string sender_type { get; set; }
            public bool read_by_operator { get; set; }
            public sender sender { get; set; }
        }
        public class UserAttribute
        {
            public string name { get; set; }
            public string value { get; set; }
        }

        /// <summary>
        /// Distinct from SignalZenSender; this lower-case nested type holds only id, name and
        /// email.
        /// </summary>
        public class sender
        {
            public int id { get; set; }
            public string name { get; set; }
            public string email { get; set; }
        }
    }
}
