/*
 * Contract for panels that are given an instrument model context and told to refresh.
 */
using Agilent.ModularInstruments.Core.SharedSfp.Models;
using System.Windows.Controls;

namespace Agilent.ModularInstruments.Core.SharedSfp.Panels
{
    public interface IControlPanel
    {
        void SetModuleContext(AbstractInstrModel context);
        void DoRefresh();
    }
}
