/*
 * IDriverTriggerWrapper implementation that holds every trigger setting in plain properties
 * without touching hardware. The constructor classifies the name and sets fixed defaults, and the
 * limit methods return constants that the setters do not enforce.
 */
using System;
using System.Collections.Generic;

namespace Agilent.ModularInstruments.Core.SharedSfp.Wrappers
{
    public class MockDriverTriggerWrapper : IDriverTriggerWrapper
    {
        public MockDriverTriggerWrapper(string triggerName)
        {
            // The comparison ignores case, so "trig1" and "TRIG2" are analog and every other name
            // is a backplane (CardToCard) trigger. A null name throws.
            Type = (triggerName.Equals("TRIG1", StringComparison.InvariantCultureIgnoreCase) || triggerName.Equals("TRIG2", StringComparison.InvariantCultureIgnoreCase))? "AnalogTrigger" : "CardToCard";
            IntTrigger = triggerName;

            // Defaults: an input, pulsed, positive, non-inverted trigger of 1 µs with
            // high-impedance termination, threshold 1.0, source Off and output drive disabled.
            // Enabled is not set here and stays false.
            Direction = TriggerDirection.Input;
            Duration = 1e-6;
            InputTermination = TriggerTermination.HighImpedance;
            Invert = false;
            Mode = TriggerMode.Pulsed;
            OutputDriveEnabled = false;
            Polarity = TriggerPolarity.Positive;
            PxiTrigger = PxiTrigger.Trig0;
            Source = TriggerSource.Off;
            Threshold = 1.0;
        }

        public TriggerDirection Direction { get; set; }

        public double Duration { get; set; }

        public void GetDurationLimits(out double min, out double max)
        {
            min = 1e-9;
            max = 10;
        }

        /// <summary>
        /// A new list of thirteen sources is built on each call, so a caller may change it without
        /// affecting later calls.
        /// </summary>
        public List<TriggerSource> GetSupportedSources()
        {
            return new List<TriggerSource>() { TriggerSource.Off, TriggerSource.Trigger1, TriggerSource.Trigger2, TriggerSource.Trigger3, 
                TriggerSource.Trigger4, TriggerSource.Trigger5, TriggerSource.Trigger6, TriggerSource.Trigger7, TriggerSource.Trigger8,
                TriggerSource.UserEvent1, TriggerSource.UserEvent2, TriggerSource.Timer1Expired, TriggerSource.Timer2Expired };
        }

        public void GetThresholdLimits(out double min, out double max)
        {
            min = -4.0;
            max = 4.0;
        }

        public TriggerTermination InputTermination { get; set; }

        public bool Invert { get; set; }

        public TriggerMode Mode { get; set; }

        public bool OutputDriveEnabled { get; set; }

        public TriggerPolarity Polarity { get; set; }

        public PxiTrigger PxiTrigger { get; set; }

        public TriggerSource Source { get; set; }

        public double Threshold { get; set; }

        /// <summary>
        /// Type and IntTrigger are fixed by the constructor; IntTrigger keeps the name exactly as
        /// passed, including its case.
        /// </summary>
        public string Type { get; private set; }

        public bool Enabled { get; set; }

        public string IntTrigger { get; private set; }
    }
}
