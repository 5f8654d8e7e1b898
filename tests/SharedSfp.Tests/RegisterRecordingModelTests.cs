/*
 * Checks the register recording model. Its stall, wait, synchronize and clear buttons each issue
 * one driver call. Start stops and then starts playback, then keeps polling RegisterRecordingWait
 * until it stops returning Playing, and Stop ends that loop. The TestDriver's PlaybackStates queue
 * scripts what each wait returns, falling back to Done once empty, and its Recording flag backs
 * the model's Recording property.
 */
using System.Threading;
using Agilent.ModularInstruments.Core.SharedSfp.Models;
using Xunit;

namespace Agilent.ModularInstruments.Core.SharedSfp.Tests
{
    public class RegisterRecordingModelTests
    {
        private readonly TestDriver mDriver = new TestDriver("M9000A");
        private readonly RegisterRecordingModel mModel;

        public RegisterRecordingModelTests()
        {
            mModel = new RegisterRecordingModel(mDriver);
        }

        [Fact]
        public void StallWaitSynchronizeAndClearReachTheDriver()
        {
            mModel.StallDelay = 0.5;
            mModel.WaitEvent = "UserEvent1";
            mModel.WaitTimeout = 2;

            // The stall delay is sent as given, 0.5.
            mModel.OnAction(ActionItemTags.ButtonStartTimer, null);
            // Without UseWaitTimeout the wait sends -1; once it is set, the 2-second timeout goes
            // out as 2000.
            mModel.OnAction(ActionItemTags.ButtonWait, null);
            mModel.UseWaitTimeout = true;
            mModel.OnAction(ActionItemTags.ButtonWait, null);
            mModel.OnAction(ActionItemTags.ButtonSynchronize, null);
            mModel.OnAction(ActionItemTags.DebugClear, null);

            Assert.Equal(new[]
            {
                "Stall M9000A 0.5", "WaitForEvent M9000A UserEvent1 -1", "WaitForEvent M9000A UserEvent1 2000",
                "Synchronize M9000A", "Clear M9000A",
            }, mDriver.Calls);
        }

        [Fact]
        public void StartPlaysUntilTheDriverReportsDone()
        {
            mDriver.PlaybackStates.Enqueue(PlaybackStatus.Playing);
            mDriver.PlaybackStates.Enqueue(PlaybackStatus.Timeout);
            mModel.Iterations = 3;
            mModel.PlayTimeout = 10;

            Assert.True(mModel.OnAction(ActionItemTags.ButtonStart, null));

            // Stop is issued before Start, and the play timeout of 10 goes out as 10000.
            Assert.Equal(new[] { "Stop M9000A", "Start M9000A 3 10000" }, mDriver.Calls);
            // Right after OnAction returns, the model is still playing. The poll then sees Playing
            // and then Timeout, and ends, which restores IsReady.
            Assert.True(mModel.IsPlaying);
            Assert.False(mModel.IsReady);
            Assert.True(SpinWait.SpinUntil(() => !mModel.IsPlaying, 5000));
            Assert.True(mModel.IsReady);
        }

        [Fact]
        public void StopEndsPlaying()
        {
            // A hundred Playing states keep the poll loop running while the test acts.
            for (int i = 0; i < 100; i++) mDriver.PlaybackStates.Enqueue(PlaybackStatus.Playing);
            mModel.OnAction(ActionItemTags.ButtonStart, null);
            // Clearing under the lock that RegisterRecordingWait takes means later waits return
            // Done, so the loop cannot hold playback open.
            lock (mDriver.PlaybackStates) mDriver.PlaybackStates.Clear();

            mModel.OnAction(ActionItemTags.ButtonStop, null);

            Assert.False(mModel.IsPlaying);
            Assert.Equal("Stop M9000A", mDriver.Calls[mDriver.Calls.Count - 1]);
        }

        [Fact]
        public void RecordingKeepsTheModelFromBeingReady()
        {
            // The setter reaches the driver's Recording flag, and while recording the model is not
            // ready.
            mModel.Recording = true;

            Assert.True(mDriver.Recording);
            Assert.False(mModel.IsReady);
        }

        [Fact]
        public void WaitEventsAreListedByNameForAKnownModule()
        {
            // The names follow the order of the driver's Events list. For model M9999A the model
            // lists no events.
            Assert.Equal(new[] { "Trigger1", "UserEvent1", "UserEvent2", "Timer1Expired" }, mModel.WaitEventItems);

            mModel.Module = new ModuleModel("M9999A");
            Assert.Empty(mModel.WaitEventItems);
        }
    }
}
