/*
 * Contract for a disposable plugin that turns feeder data into drawables. Callers pass it feeder
 * start and stop, each received entry and resolution changes. It reports the drawables it adds or
 * removes through events and can show a settings form.
 */
using System;

using Quanonor.PocketPC.Drawing.GraphicsUI;
using Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Data;

namespace Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Visual
{
    public interface IVisualizer : IDisposable
    {
        event DrawableEventHandler DrawableAdded;
        event DrawableEventHandler DrawableRemoved;

        IDrawable[] GetDrawables();

        void ProcessResolutionChanged();

        void ProcessDataReceived(IFeeder feeder, IDataEntry entry);
        void ProcessFeederStarted(IFeeder feeder);
        void ProcessFeederStopped(IFeeder feeder);
        
        void ShowSettingsForm();
    }
}
