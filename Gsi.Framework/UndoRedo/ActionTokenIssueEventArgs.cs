/*
 * Event data carrying the ActionToken issued for an action to the event's handlers.
 */
using System;

namespace Gsi.Framework.UndoRedo
{
    public class ActionTokenIssueEventArgs : EventArgs
    {
        public ActionTokenIssueEventArgs(ActionToken actionToken)
        {
            ActionToken = actionToken;
        }

        public ActionToken ActionToken { get; private set; }
    }
}
