/*
 * Names six indicator kinds numbered 1 through 6, so zero matches none.
 */
namespace Agilent.ModularInstruments.Core.SharedSfp.Models
{
    public enum IndicatorTypeEnum
    {
		IndicatorExtRef = 1,
		IndicatorIQ,
		IndicatorDAC,
		IndicatorALC,
		IndicatorADC,
		IndicatorProtection
	}
}
