/*
 * Runs the real adb tool through AdbUtils.AdbCmd. It checks that output lines reach the first
 * callback and come back as newline-ended text, and that an adb error reaches the second callback
 * while the call returns "failedException".
 */
using System;
using System.Collections.Generic;
using GarravikCenter.Utils;
using Xunit;

namespace ZaldeZa.Tests
{
    public class AdbUtilsTests
    {
        [Fact]
        public void AdbCmd_HandsEachLineOnAndReturnsOutput()
        {
            var lines = new List<string>();
            string result = AdbUtils.AdbCmd("version", lines.Add, null);
            Assert.StartsWith("Android Debug Bridge version", lines[0]);
            Assert.Equal(string.Join(Environment.NewLine, lines) + Environment.NewLine, result);
        }

        [Fact]
        public void AdbCmd_NoDevice_HandsOnAdbErrorAndFails()
        {
            var errors = new List<string>();
            // adb fails for a serial that no device has, so the line naming it lands in the error
            // callback.
            string result = AdbUtils.AdbCmd("-s no-such-device shell reboot", null, errors.Add);
            Assert.Equal("failedException", result);
            Assert.Contains(errors, line => line.Contains("no-such-device"));
        }
    }
}
