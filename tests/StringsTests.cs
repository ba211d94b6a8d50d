/*
 * Checks that ModelFactory reads the shipped English coreui.xml when an earlier listed folder
 * lacks it, and that GetText falls back for unknown keys. It also checks that CreateModel returns
 * null when no listed folder has the file.
 */
using System;
using System.IO;
using LDeviceInstaller.Util;
using Xunit;

namespace LDeviceInstaller.Tests
{
    public class StringsTests
    {
        private static readonly string English = Path.Combine(AppContext.BaseDirectory, "Strings", "en");
        /// <summary>
        /// A culture folder expected to be absent, so CreateModel passes over it.
        /// </summary>
        private static readonly string Missing = Path.Combine(AppContext.BaseDirectory, "Strings", "xx-XX");

        [Fact]
        public void ShippedStringsAreReadFromTheFirstFolderThatHasThem()
        {
            string directory;
            // Missing is listed first, so finding English proves the search moves on to later
            // folders.
            StringDictionary strings = ModelFactory<StringDictionary>.CreateModel("coreui", out directory, Missing, English);

            Assert.Equal(English, directory);
            Assert.Equal("Setup failed", strings.GetText("Err:FailedTitle", "fallback"));
            Assert.Equal("fallback", strings.GetText("Err:NoSuchKey", "fallback"));
        }

        [Fact]
        public void NoListedFolderHoldingTheStringsGivesNull()
        {
            string directory;
            Assert.Null(ModelFactory<StringDictionary>.CreateModel("coreui", out directory, Missing));
        }
    }
}
