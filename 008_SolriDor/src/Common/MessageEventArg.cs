/*
 * Carries a message text with its category in readonly fields set once by the constructor.
 */
namespace SolriDor.Common
{
    public class MessageEventArg
    {
        public readonly MessageCategory Category;
        public readonly string Message;

        public MessageEventArg(MessageCategory category, string message)
        {
            Category = category;
            Message = message;
        }
    }
}
