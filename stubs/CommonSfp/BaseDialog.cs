// Stand-in for the common library's dialog base: a plain WPF window.
using System.Windows;

namespace Agilent.ModularInstruments.Common.Sfp
{
    public class BaseDialog : Window
    {
    }
}
