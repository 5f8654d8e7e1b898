/*
 * Checks that StatusControlLogic raises StatusEvent only on DoRefresh until PollEnabled is set,
 * then on each poll, and no longer once Exit has run.
 */
using System.Threading;
using Agilent.ModularInstruments.Core.SharedSfp.Instrument;
using Xunit;

namespace Agilent.ModularInstruments.Core.SharedSfp.Tests
{
    public class StatusControlLogicTests
    {
        [Fact]
        public void StatusEventsComeWhilePollingIsEnabledUntilExit()
        {
            var logic = new StatusControlLogic(new TestDriver()) { PollInterval = 10 };
            int events = 0;
            logic.StatusEvent += (sender, args) => Interlocked.Increment(ref events);

            // At a 10 ms interval, 100 ms would yield several events if polling ran by default.
            Thread.Sleep(100);
            Assert.Equal(0, events);
            Assert.True(logic.DoRefresh());
            Assert.Equal(1, events);

            logic.PollEnabled = true;
            // Reaching three events needs at least two from polling, beyond the one from the
            // refresh.
            Assert.True(SpinWait.SpinUntil(() => events >= 3, 5000));

            logic.Exit();
            // The count is taken after Exit and must not grow over the next 100 ms.
            int afterExit = events;
            Thread.Sleep(100);
            Assert.Equal(afterExit, events);
        }
    }
}
