/*
 * Observable list of status indicator items, notifying bound views on add and remove.
 */
namespace Agilent.ModularInstruments.Core.SharedSfp.Models
{
    using System.Collections.ObjectModel;

    public class InstrStatusIndicatorItems : ObservableCollection<InstrStatusIndicatorItem>
    {
    }
}
