// Stand-in for the common library's shared delegate types.
namespace Agilent.ModularInstruments.Common.Sfp
{
    public static class GenericDelegates
    {
        public delegate void NoOutputOneInput<T>(T input);
    }
}
