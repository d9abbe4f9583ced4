// Stand-in for XNA's Microsoft.Xna.Framework.GamerServices (the phone's store and system dialogs),
// which MonoGame does not have. Only the members Castle War calls. It is the store: it answers
// trial (unpaid) unless a test's own call sets SimulateTrialMode; the message box prints its
// title and text and completes with no button chosen; the marketplace buys nothing.
using System;
using System.Threading;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum MessageBoxIcon
    {
        None,
        Alert,
        Error,
        Warning
    }

    public static class GamerServicesDispatcher
    {
    }

    public static class Guide
    {
        private class MessageBoxResult : IAsyncResult
        {
            public object AsyncState { get; set; }

            public WaitHandle AsyncWaitHandle
            {
                get { return new ManualResetEvent(true); }
            }

            public bool CompletedSynchronously
            {
                get { return true; }
            }

            public bool IsCompleted
            {
                get { return true; }
            }
        }

        static Guide()
        {
            SimulateTrialMode = true;
        }

        public static bool SimulateTrialMode { get; set; }

        public static bool IsTrialMode
        {
            get { return SimulateTrialMode; }
        }

        public static IAsyncResult BeginShowMessageBox(string title, string text, System.Collections.Generic.IEnumerable<string> buttons,
            int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            Console.WriteLine("[message box] " + title + ": " + text + " [" + string.Join("/", buttons) + "]");
            IAsyncResult result = new MessageBoxResult { AsyncState = state };
            if (callback != null)
            {
                callback(result);
            }

            return result;
        }

        public static int? EndShowMessageBox(IAsyncResult result)
        {
            return null;
        }

        public static void ShowMarketplace(PlayerIndex player)
        {
            Console.WriteLine("[marketplace] no store here: nothing bought");
        }
    }
}
