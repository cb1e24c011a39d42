/*
 * Holds back change notifications for settings classes: a subclass calls OnModified after each
 * change, and between BeginModify and EndModify that call only sets a pending flag instead of
 * raising Modified. EndModify clears the suspend flag before checking the pending flag, so its own
 * OnModified call raises the event once.
 */
using System;

namespace Quanonor.PocketPC.Wireless.WifiGraph.Plugins
{
    public abstract class BaseSettings
    {
        /// <summary>
        /// A single flag, so nested BeginModify calls do not stack; the first EndModify resumes
        /// notification.
        /// </summary>
        private bool _isBeginModify;
        private bool _isModified;

        public event EventHandler Modified;

        protected virtual void OnModified(EventArgs args)
        {
            if (this.IsBeginModify)
            {
                _isModified = true;
            }
            else
            {
                if (Modified != null)
                {
                    Modified(this, args);
                }

                // Cleared after raising, so a later EndModify with no new change raises nothing.
                _isModified = false;
            }
        }

        /// <summary>
        /// Suspends raising the Modified event.
        /// </summary>
        public virtual void BeginModify()
        {
            this._isBeginModify = true;
        }

        /// <summary>
        /// Resumes raising the Modified event and raises it if a change
        /// was made since BeginModify.
        /// </summary>
        public virtual void EndModify()
        {
            this._isBeginModify = false;

            if (IsModified)
                OnModified(EventArgs.Empty);
        }

        protected bool IsBeginModify
        {
            get
            {
                return this._isBeginModify;
            }
        }

        protected bool IsModified
        {
            get
            {
                return this._isModified;
            }
        }
    }
}
