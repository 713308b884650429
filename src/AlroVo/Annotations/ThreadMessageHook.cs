using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace AlroVo.Annotations
{
    /// <summary>
    /// Passes every message of the UI thread through a handler before its window gets it; the
    /// message is swallowed when the handler returns true. Hooks installed later are asked first,
    /// so an active tool sees a click before the selection does.
    /// </summary>
    internal sealed class ThreadMessageHook : IDisposable
    {
        /// <summary>
        /// One filter per thread serves all hooks of that thread. It is added once and never taken
        /// out, so installing or removing a hook from inside a handler never changes the
        /// application's own filter list while it is being walked.
        /// </summary>
        [ThreadStatic]
        static Dispatcher dispatcher;

        readonly Func<IntPtr, int, IntPtr, IntPtr, bool> handler;
        Dispatcher installedOn;

        internal ThreadMessageHook(Func<IntPtr, int, IntPtr, IntPtr, bool> handler)
        {
            if (handler == null)
                throw new ArgumentNullException("handler");
            this.handler = handler;
        }

        internal void Install()
        {
            if (installedOn != null)
                return;
            if (dispatcher == null)
            {
                dispatcher = new Dispatcher();
                Application.AddMessageFilter(dispatcher);
            }
            dispatcher.Hooks.Add(this);
            installedOn = dispatcher;
        }

        internal void Remove()
        {
            if (installedOn == null)
                return;
            installedOn.Hooks.Remove(this);
            installedOn = null;
        }

        public void Dispose()
        {
            Remove();
        }

        sealed class Dispatcher : IMessageFilter
        {
            internal readonly List<ThreadMessageHook> Hooks = new List<ThreadMessageHook>();

            public bool PreFilterMessage(ref Message m)
            {
                if (Hooks.Count == 0)
                    return false;

                // A copy, newest first: a handler may install or remove hooks while this runs.
                ThreadMessageHook[] hooks = Hooks.ToArray();
                for (int i = hooks.Length - 1; i >= 0; i--)
                {
                    // A hook removed by an earlier handler for this same message is skipped.
                    if (hooks[i].installedOn == null)
                        continue;
                    if (hooks[i].handler(m.HWnd, m.Msg, m.WParam, m.LParam))
                        return true;
                }
                return false;
            }
        }
    }
}
