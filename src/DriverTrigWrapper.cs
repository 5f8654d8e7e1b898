using System.Collections.Generic;

namespace Agilent.ModularInstruments.Core.SharedSfp
{
    /// <summary>
    /// Trigger settings for one trigger line of a module, as handed out by
    /// IDriverWrapper.GetTrigger for a model and trigger name.
    /// </summary>
    public interface IDriverTriggerWrapper
    {
        TriggerDirection Direction { get; set; }
        double Duration { get; set; }
        /// <summary>
        /// Reports the inclusive range Duration may be set to, so a panel can bound its input
        /// before writing the property.
        /// </summary>
        void GetDurationLimits(out double min, out double max);
        /// <summary>
        /// Lists only the sources this trigger accepts; a panel should offer these rather than
        /// every TriggerSource value.
        /// </summary>
        List<TriggerSource> GetSupportedSources();
        /// <summary>
        /// Reports the inclusive range Threshold may be set to, in the same way as
        /// GetDurationLimits.
        /// </summary>
        void GetThresholdLimits(out double min, out double max);
        TriggerTermination InputTermination { get; set; }
        bool Invert { get; set; }
        TriggerMode Mode { get; set; }
        bool OutputDriveEnabled { get; set; }
        TriggerPolarity Polarity { get; set; }
        /// <summary>
        /// Selects which of the eight PXI backplane lines the trigger uses.
        /// </summary>
        PxiTrigger PxiTrigger { get; set; }
        /// <summary>
        /// Must be one of the values returned by GetSupportedSources.
        /// </summary>
        TriggerSource Source { get; set; }
        double Threshold { get; set; }
        string Type { get; }
        bool Enabled { get; set; }
        string IntTrigger { get; }
    }

    /// <summary>
    /// Pulsed is the edge mode and Level the level mode, as the summaries below state.
    /// </summary>
    public enum TriggerMode
    {
        // Summary:
        // This is for using the edge mode.
        Pulsed = 0,
        //
        // Summary:
        // This is for using the level mode.
        Level = 1,
    }


    public enum TriggerPolarity
    {
        // Summary:
        // This is used to specify positive polarity.
        Positive = 0,
        //
        // Summary:
        // This is used to specify negative polarity.
        Negative = 1,
    }

    public enum TriggerDirection
    {
        // Summary:
        // This is used to specify input trigger direction.
        Input = 0,
        //
        // Summary:
        // This is used to specify output trigger direction.
        Output = 1,
    }

    /// <summary>
    /// The summaries name the physical load each value selects, so the enum names alone say less
    /// than the comments.
    /// </summary>
    public enum TriggerTermination
    {
        // Summary:
        // This is to use a high impedance (1MO) termination configuration for the trigger.
        HighImpedance = 0,
        //
        // Summary:
        // This is to use a 50 ohm termination configuration for the trigger.
        LowImpedance = 1,
    }


    /// <summary>
    /// Each value equals the number of the PXI backplane line it selects, so a cast to int gives
    /// the line number.
    /// </summary>
    public enum PxiTrigger
    {
        // Summary:
        // This is for trigger input/output on PXI backplane line 0.
        Trig0 = 0,
        //
        // Summary:
        // This is for trigger input/output on PXI backplane line 1.
        Trig1 = 1,
        //
        // Summary:
        // This is for trigger input/output on PXI backplane line 2.
        Trig2 = 2,
        //
        // Summary:
        // This is for trigger input/output on PXI backplane line 3.
        Trig3 = 3,
        //
        // Summary:
        // This is for trigger input/output on PXI backplane line 4.
        Trig4 = 4,
        //
        // Summary:
        // This is for trigger input/output on PXI backplane line 5.
        Trig5 = 5,
        //
        // Summary:
        // This is for trigger input/output on PXI backplane line 6.
        Trig6 = 6,
        //
        // Summary:
        // This is for trigger input/output on PXI backplane line 7.
        Trig7 = 7,
    }


    /// <summary>
    /// Values are grouped by hundreds, one block per kind of source, and the last digit counts
    /// within a block; new members should keep to the block of their kind so the numbering stays
    /// readable.
    /// </summary>
    public enum TriggerSource
    {
        //
        // Summary:
        // Off.
        Off = 0,
        //
        // Summary:
        // Trigger 1.
        Trigger1 = 1,
        //
        // Summary:
        // Trigger 2.
        Trigger2 = 2,
        //
        // Summary:
        // Trigger 3.
        Trigger3 = 3,
        //
        // Summary:
        // Trigger 4.
        Trigger4 = 4,
        //
        // Summary:
        // Trigger 5.
        Trigger5 = 5,
        //
        // Summary:
        // Trigger 6.
        Trigger6 = 6,
        //
        // Summary:
        // Trigger 7.
        Trigger7 = 7,
        //
        // Summary:
        // Trigger 8.
        Trigger8 = 8,
        //
        // Summary:
        // Sync trigger.
        SyncTrig = 9,
        //
        // Summary:
        // Sync idle.
        SyncIdle = 10,
        //
        // Summary:
        // Schedule event.
        ScheduleEvent = 11,
        //
        // Summary:
        // User event 1.
        UserEvent1 = 101,
        //
        // Summary:
        // User event 2.
        UserEvent2 = 102,
        //
        // Summary:
        // User event 3.
        UserEvent3 = 103,
        //
        // Summary:
        // User event 4.
        UserEvent4 = 104,
        //
        // Summary:
        // Timer 1 expired.
        Timer1Expired = 201,
        //
        // Summary:
        // Timer 2 expired.
        Timer2Expired = 202,
        //
        // Summary:
        // Timer 3 expired.
        Timer3Expired = 203,
        //
        // Summary:
        // Timer 4 expired.
        Timer4Expired = 204,
        //
        // Summary:
        // ID state 1.
        IdleState1 = 301,
        //
        // Summary:
        // ID state 2.
        IdleState2 = 302,
        //
        // Summary:
        // ID state 3.
        IdleState3 = 303,
        //
        // Summary:
        // ID state 4.
        IdleState4 = 304,
        //
        // Summary:
        // Trigger state 1.
        TrigState1 = 401,
        //
        // Summary:
        // Trigger state 2.
        TrigState2 = 402,
        //
        // Summary:
        // Trigger state 3.
        TrigState3 = 403,
        //
        // Summary:
        // Trigger state 4.
        TrigState4 = 404,
        //
        // Summary:
        // Run state 1.
        RunState1 = 501,
        //
        // Summary:
        // Run state 2.
        RunState2 = 502,
        //
        // Summary:
        // Run state 3.
        RunState3 = 503,
        //
        // Summary:
        // Run state 4.
        RunState4 = 504,
        //
        // Summary:
        // Done state 1.
        DoneState1 = 601,
        //
        // Summary:
        // Done state 2.
        DoneState2 = 602,
        //
        // Summary:
        // Done state 3.
        DoneState3 = 603,
        //
        // Summary:
        // Done state 4.
        DoneState4 = 604,
        //
        // Summary:
        // Overload 1.
        Overload1 = 701,
        //
        // Summary:
        // Overload 2.
        Overload2 = 702,
        //
        // Summary:
        // Overload 3.
        Overload3 = 703,
        //
        // Summary:
        // Overload 4.
        Overload4 = 704,
        //
        // Summary:
        // Pulse 1.
        Pulse1 = 801,
        //
        // Summary:
        // Pulse 2.
        Pulse2 = 802,
        //
        // Summary:
        // Signal 1.
        Signal1 = 901,
        //
        // Summary:
        // Signal 2.
        Signal2 = 902,
        //
        // Summary:
        // Sequence mark 0.
        SeqMark0 = 1001,
        //
        // Summary:
        // Sequence mark 1.
        SeqMark1 = 1002,
        //
        // Summary:
        // Sequence mark 2.
        SeqMark2 = 1003,
        //
        // Summary:
        // Sequence mark 3.
        SeqMark3 = 1004,
        //
        // Summary:
        // Field mark 0.
        FiedlMark0 = 1005,
        //
        // Summary:
        // Field mark 1.
        FiedlMark1 = 1006,
        //
        // Summary:
        // Field mark 2.
        FiedlMark2 = 1007,
        //
        // Summary:
        // Field mark 3.
        FiedlMark3 = 1008,
        //
        // Summary:
        // Data mark 0.
        DataMark0 = 1009,
        //
        // Summary:
        // Data mark 1.
        DataMark1 = 1010,
        //
        // Summary:
        // Data mark 2.
        DataMark2 = 1011,
        //
        // Summary:
        // Data mark 3.
        DataMark3 = 1012,
        //
        // Summary:
        // Periodic mark.
        PeriodicMark = 1013,
        //
        // Summary:
        // PDW source enabled mark.
        SrcEnMark = 1014,
        //
        // Summary:
        // S2C user line 0.
        S2C_USER0 = 1015,
        //
        // Summary:
        // S2C user line 1.
        S2C_USER1 = 1016,
        //
        // Summary:
        // S2C user line 2.
        S2C_USER2 = 1017,
        //
        // Summary:
        // S2C user line 3.
        S2C_USER3 = 1018,
    }
}
