/*
 * Checks ModuleModel's labels for known and unknown model strings. It also checks that every
 * string property of the Resources class has a non-empty entry in the embedded resources.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using Agilent.ModularInstruments.Core.SharedSfp.Models;
using Agilent.ModularInstruments.Core.SharedSfp.Properties;
using Xunit;

namespace Agilent.ModularInstruments.Core.SharedSfp.Tests
{
    public class SmallPartsTests
    {
        [Fact]
        public void ModuleLabelsNameKnownModelsAndShowOthersAsGiven()
        {
            // The trailing R in "M9420AR" selects the receiver description, and the label shows
            // "M9420A" followed by that description.
            Assert.Equal("M9420A TRx Receiver", new ModuleModel("M9420AR").ToString());
            Assert.Equal("TRx Receiver", new ModuleModel("M9420AR").Description);
            // A string with no known model is shown unchanged.
            Assert.Equal("Multi-module Instrument", new ModuleModel("Multi-module Instrument").ToString());
        }

        /// <summary>
        /// Read from the manifest resource that Properties.Resources names: under Mono its
        /// ResourceManager cannot start, as it reads the assembly's attributes and WPF's ThemeInfo
        /// cannot be resolved there.
        /// </summary>
        [Fact]
        public void ResourceStringsAreEmbeddedUnderTheNameTheResourcesClassReads()
        {
            var strings = new Dictionary<string, string>();
            // ResourceReader reads the embedded .resources stream directly, so ResourceManager is
            // never created.
            using (var stream = typeof(Resources).Assembly.GetManifestResourceStream("Agilent.ModularInstruments.Core.SharedSfp.Properties.Resources.resources"))
            using (var reader = new ResourceReader(stream))
                foreach (DictionaryEntry entry in reader) strings[(string)entry.Key] = (string)entry.Value;

            // A property with no entry makes strings[name] throw KeyNotFoundException, which also
            // fails the test; the property name is the failure message.
            foreach (var name in typeof(Resources).GetProperties().Where(p => p.PropertyType == typeof(string)).Select(p => p.Name))
                Assert.False(string.IsNullOrEmpty(strings[name]), name);
        }
    }
}
