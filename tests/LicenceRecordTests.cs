using EnumUSBClassLibrary;
using Xunit;

namespace DriverInstallHelper.Tests
{
    public class LicenceRecordTests : RegistryTest
    {
        private const string Key = @"SOFTWARE\Brother\DriverInstallHelper";

        [Fact]
        public void MissingRecordShowsTheLicenceAndAnAcceptedOneDoesNot()
        {
            Assert.False(HandleRegistry.CheckLocalMachineRegistryKeyExist(Key));
            Assert.Equal(0, HandleRegistry.GetLocalMachineRegistryValue<int>(Key, "EULA"));

            HandleRegistry.SetLocalMachineRegistryValue<int>(Key, "CustomInstallerProcessID", 0);
            Assert.True(HandleRegistry.CheckLocalMachineRegistryKeyExist(Key));
            Assert.Equal(0, HandleRegistry.GetLocalMachineRegistryValue<int>(Key, "EULA"));

            HandleRegistry.SetLocalMachineRegistryValue<int>(Key, "EULA", 1);
            Assert.Equal(1, HandleRegistry.GetLocalMachineRegistryValue<int>(Key, "EULA"));
        }
    }
}
