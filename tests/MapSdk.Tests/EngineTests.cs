/*
 * Checks the engine's process-wide utility calls. Licensing calls are refused while the engine is
 * unregistered. Version, settings, memory limit and logging calls return their expected error
 * codes. The MAC address check reads Linux's /sys/class/net, so that test needs a Linux host.
 */
using System;
using System.IO;
using System.Linq;
using GlobalMapper;
using GlobalMapper.Types;
using Xunit;

namespace MapSdk.Tests
{
    public class EngineTests
    {
        [Fact]
        public void LicenceCallsAreRefusedAndTheEngineStaysUnregistered()
        {
            // A fresh name under the temp folder, so a file found there afterwards could only have
            // come from the permit call.
            string permit = Path.Combine(Path.GetTempPath(), "permit-" + Guid.NewGuid().ToString("N") + ".txt");
            Assert.False(GM_Utility.IsRegistered());
            Assert.Equal(GM_Error_t32.Error_NotRegistered, GM_Utility.SetLicenseKey("<License key=\"1234\"/>", null));
            Assert.Equal(GM_Error_t32.Error_NotRegistered, GM_Utility.SetQuickPDFUnlockCode("unlock"));
            Assert.Equal(GM_Error_t32.Error_NotRegistered, GM_Utility.CreateS63UserPermitFile(permit));
            Assert.Equal(GM_Error_t32.Error_NotRegistered, GM_Utility.UpdatePyUsage());
            Assert.False(GM_Utility.IsRegistered());
            Assert.False(File.Exists(permit));

            // The reported address must equal the address file of one of the host's network
            // interfaces; each interface folder holds its address as text with a trailing newline,
            // hence Trim.
            string mac = GM_Utility.GetMACAddress();
            var addresses = Directory.GetDirectories("/sys/class/net")
                .Select(d => File.ReadAllText(Path.Combine(d, "address")).Trim()).ToList();
            Assert.Contains(mac, addresses);
        }

        [Fact]
        public void VersionSettingsAndLogging()
        {
            Assert.True(GM_Utility.GetSDKVersion() > 0);
            DateTime built = GM_Utility.GetSDKBuildDate();
            Assert.InRange(built, new DateTime(2020, 1, 1), DateTime.UtcNow.AddDays(1));

            Assert.Equal(GM_Error_t32.Error_None, GM_Utility.SetRegistryKey("MapSdkTests"));
            Assert.Equal(GM_Error_t32.Error_None, GM_Utility.SetSettingsFilePath(Path.Combine(Path.GetTempPath(), "settings.ini")));
            Assert.Equal(GM_Error_t32.Error_FileError, GM_Utility.SetSettingsFilePath("/no/such/folder/settings.ini"));
            GM_Utility.SetMemoryLimit(512);
            Assert.Equal(GM_Error_t32.Error_None, GM_Utility.LogMessage(GM_LogLevel_t8.Log_Status, "from the tests"));
            Assert.Equal(GM_Error_t32.Error_None, GM_Utility.LogMessage(GM_LogLevel_t8.Log_ExtremeDebug, "most verbose"));
            Assert.Equal(GM_Error_t32.Error_None, GM_Utility.LogMessage(GM_LogLevel_t8.Log_Timing, "timing"));
            // A cast past the named levels must be refused rather than logged.
            Assert.Equal(GM_Error_t32.Error_InvalidParam, GM_Utility.LogMessage((GM_LogLevel_t8)6, "no such level"));
            // Settings are process-wide; restoring them keeps this test's registry key, settings
            // path and memory limit out of later tests.
            GM_Utility.RestoreDefaultSettings();
        }
    }
}
