/*
 * Unit-tests two helpers directly, without starting a program. ConfigReader splits each line at
 * its first '=', so "a=b" is a value; it skips blank lines, throws for a missing key, and throws
 * when a line has no '='. OnSaleConverter maps "1" to true and "0" or "" to false, and throws
 * InvalidCastException for any other text.
 */
using System;
using System.IO;
using ConfigNamespace;
using Xunit;
using static navigator.Program;

namespace Beacon.Tests
{
    public class RuleTests
    {
        [Fact]
        public void ConfigReaderRefusesMalformedLineAndMissingSetting()
        {
            string config = Path.Combine(Programs.NewFolder(), "beacon.cfg");
            File.WriteAllText(config, "appToken=abc\n\nappSecret=a=b\n\n");
            ConfigReader reader = new ConfigReader(config);
            Assert.Equal("a=b", reader.ReadSetting("appSecret"));
            Assert.Equal("Setting 'version' not found in the configuration file.", Assert.Throws<Exception>(() => reader.ReadSetting("version")).Message);

            File.WriteAllText(config, "appToken=abc\nversion\n");
            Assert.Equal("Malformed configuration file.", Assert.Throws<Exception>(() => new ConfigReader(config)).Message);
        }

        [Fact]
        public void OnSaleConverterReadsOneAndZeroOnly()
        {
            OnSaleConverter converter = new OnSaleConverter();
            Assert.Equal(true, converter.ConvertFromString("1", null, null));
            Assert.Equal(false, converter.ConvertFromString("0", null, null));
            Assert.Equal(false, converter.ConvertFromString("", null, null));
            Assert.Throws<InvalidCastException>(() => converter.ConvertFromString("true", null, null));
        }
    }
}
