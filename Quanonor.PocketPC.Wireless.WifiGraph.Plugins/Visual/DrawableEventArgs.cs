/*
 * Carries one IDrawable to handlers of DrawableEventHandler, the type used by the DrawableAdded
 * and DrawableRemoved events of IVisualizer. The reference is fixed at construction.
 */
using System;

using Quanonor.PocketPC.Drawing.GraphicsUI;

namespace Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Visual
{
    public class DrawableEventArgs : EventArgs
    {
        private IDrawable _drawable;

        public DrawableEventArgs(IDrawable drawable)
        {
            this._drawable = drawable;
        }

        public IDrawable Drawable
        {
            get
            {
                return this._drawable;
            }
        }
    }
}
