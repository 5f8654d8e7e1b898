/*
 * Checks SharedIviConfigStore, which keeps one string under a fixed key among the data components
 * of a logical name's IVI session. The tests build logical names with empty sessions, write and
 * read AgilentSessionDataComponent, and check how three things affect reads, writes and
 * IsLogicalNameSupported: a non-string component under the key, a missing logical name, and the
 * RequiredSoftwareModule setting.
 */
using Agilent.ModularInstruments.Core.SharedSfp.Ivi;
using Ivi.ConfigServer.Interop;
using Xunit;

namespace Agilent.ModularInstruments.Core.SharedSfp.Tests
{
    public class SharedIviConfigStoreTests
    {
        /// <summary>
        /// A data component that is not an IviString, used to occupy the store's key with the wrong
        /// type.
        /// </summary>
        private class IntegerComponent : IviDataComponent
        {
            public string Name { get; set; }
            public string Description { get; set; }
            public string Type => "Integer";
        }

        private static IviLogicalName NewLogicalName()
        {
            // Each logical name gets its own new session, so no test sees another's data
            // components.
            return new IviLogicalName { Session = new IviSession() };
        }

        [Fact]
        public void AValueWrittenUnderALogicalNameReadsBack()
        {
            var store = new SharedIviConfigStore("SharedSfp") { LogicalName = NewLogicalName() };

            store.AgilentSessionDataComponent = "Model=M9000A";
            // The second write replaces the first, so only one value is kept under the key.
            store.AgilentSessionDataComponent = "Model=M9001A";

            Assert.Equal("Model=M9001A", store.AgilentSessionDataComponent);
        }

        [Fact]
        public void ANonStringComponentUnderTheKeyIsReplaced()
        {
            var name = NewLogicalName();
            name.Session.DataComponents.Add(new IntegerComponent { Name = "SharedSfp" });
            var store = new SharedIviConfigStore("SharedSfp") { LogicalName = name };
            // With an integer component under the key, the getter returns an empty string rather
            // than null.
            Assert.Equal("", store.AgilentSessionDataComponent);

            store.AgilentSessionDataComponent = "Model=M9000A";

            // Writing replaced the integer component with an IviString under the same key.
            Assert.IsAssignableFrom<IviString>(name.Session.DataComponents["SharedSfp"]);
            Assert.Equal("Model=M9000A", store.AgilentSessionDataComponent);
        }

        [Fact]
        public void WithoutALogicalNameNothingIsKept()
        {
            var store = new SharedIviConfigStore("SharedSfp");

            store.AgilentSessionDataComponent = "Model=M9000A";

            // Without a logical name, writes are dropped and the getter returns null.
            Assert.Null(store.AgilentSessionDataComponent);
        }

        [Fact]
        public void ALogicalNameIsSupportedWhenItHoldsTheKey()
        {
            var written = NewLogicalName();
            // Writing "x" through a first store puts the key into this logical name's session.
            new SharedIviConfigStore("SharedSfp") { LogicalName = written }.AgilentSessionDataComponent = "x";
            var store = new SharedIviConfigStore("SharedSfp") { RequiredSoftwareModule = "SharedSfp" };

            // With RequiredSoftwareModule set, support depends on the key being present in the
            // session.
            Assert.True(store.IsLogicalNameSupported(written));
            Assert.False(store.IsLogicalNameSupported(NewLogicalName()));

            store.RequiredSoftwareModule = null;
            // With RequiredSoftwareModule null, even a logical name without the key is accepted.
            Assert.True(store.IsLogicalNameSupported(NewLogicalName()));
        }
    }
}
