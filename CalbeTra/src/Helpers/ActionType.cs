/*
 * Numbers the actions from 1, so the default value 0 matches no action.
 */
namespace CalbeTra.Helpers
{
    public enum ActionType
    {
        Decline = 1,
        Delete = 2,
        Accept = 3,
        Reject = 4,
        Send = 5,
        SendToAccountant = 6,
    }
}
