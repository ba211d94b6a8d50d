/*
 * Checks that registering Install_Started first creates its named mutex, then reports it as
 * already existing, because the first mutex stays held.
 */
using LDeviceInstaller.Util;
using Xunit;

namespace LDeviceInstaller.Tests
{
    public class MutexHelperTests
    {
        [Fact]
        public void InstallStartedIsCreatedOnceAndThenFoundHeld()
        {
            Assert.True(MutexHelper.RegisterMessage(MutexHelper.Messages.Install_Started));
            Assert.False(MutexHelper.RegisterMessage(MutexHelper.Messages.Install_Started));
        }
    }
}
