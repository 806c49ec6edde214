/*
 * A static hook asking the UI to confirm a post, with a yes or no answer passed back through the
 * Handled field.
 */
using System;

namespace Bbs
{
    public static class Event
    {
        public static EventHandler<BbsKakikoConfirmEventArgs> BbsKakikoConfirm;
        public static bool OnBbsKakikoConfirm(string message)
        {
            var evArgs = new BbsKakikoConfirmEventArgs();
            evArgs.Handled = false;
            evArgs.Message = message;
            if (Event.BbsKakikoConfirm != null)
                Event.BbsKakikoConfirm(null, evArgs);
            // False when no one subscribes. All subscribers share one args object, so the value
            // left after the last handler runs is what is returned.
            return evArgs.Handled;
        }
    }
}
