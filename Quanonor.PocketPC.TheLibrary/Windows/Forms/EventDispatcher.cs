using System;
using System.Windows.Forms;

namespace Quanonor.PocketPC.TheLibrary.Windows.Forms
{
    /// <summary>
    /// Provides a mechanism to forward events to a event handler. The event is invoked on the main thread.
    /// </summary>
    public sealed class EventDispatcher
    {
        private EventHandler _realHandler;
        private object _sender;
        private EventArgs _args;

        /// <summary>
        /// Invokes an <see cref="EventHandler"/> on a control.
        /// </summary>
        /// <param name="control"><see cref="Control"/> that should invoke the event.</param>
        /// <param name="handler"><see cref="EventHandler"/> to invoke.</param>
        /// <param name="sender">Sender of the original event.</param>
        /// <param name="args"><see cref="EventArgs"/> of the original event.</param>
        public static void Invoke(Control control, EventHandler handler, object sender, EventArgs args)
        {
            // Control.Invoke runs the delegate on the control's thread and blocks until it
            // returns. The original sender and args travel inside the dispatcher instance, because
            // the invoked EventHandler does not receive them.
            control.Invoke(new EventHandler(new EventDispatcher(handler, sender, args).ProxyHandler));
        }

        private EventDispatcher(EventHandler realHandler, object sender, EventArgs args)
        {
            _realHandler = realHandler;
            _sender = sender;
            _args = args;
        }

        private object Sender
        {
            get
            {
                return _sender;
            }
        }

        private EventArgs Args
        {
            get
            {
                return _args;
            }
        }

        private EventHandler RealHandler
        {
            get
            {
                return _realHandler;
            }
        }

        private void ProxyHandler(object sender, EventArgs args)
        {
            // The arguments supplied by Invoke are ignored in favour of the original sender and
            // args.
            RealHandler(Sender, Args);
        }
    }
}
