// Missing part of SolriDor.Common: the category that MessageEventArg carries. No code in the
// repository names a category, so the enum has no members yet.
namespace SolriDor.Common
{
    /// <summary>Kind of a message passed in a MessageEventArg.</summary>
    public enum MessageCategory
    {
    }
}
