/*
 * Tests the helper library. ConfigLoader turns Modules/<ModuleName>/ModuleData/config.xml under
 * BasePath.Name into an object, and the base64 helpers give back the text and bytes they were
 * given.
 */
using System.IO;
using MyTools;
using TaleWorlds.Library;
using Xunit;

namespace AutoCrossbow.Tests
{
    public class MyToolsTests
    {
        public class SampleSettings
        {
            public string Greeting;
            public int Count;
        }

        [Fact]
        public void ConfigLoaderReadsTheConfigOfTheModuleNamedInUtils()
        {
            string folder = Path.Combine(BasePath.Name, "Modules", "SampleModule");
            Directory.CreateDirectory(Path.Combine(folder, "ModuleData"));
            File.WriteAllText(Path.Combine(folder, "ModuleData", "config.xml"), "<SampleSettings><Greeting>hello</Greeting><Count>3</Count></SampleSettings>");
            // The module name picks the folder ConfigLoader reads from. The finally block resets
            // the name and deletes the folder so no later test finds them.
            Utils.ModuleName = "SampleModule";
            try
            {
                SampleSettings settings = ConfigLoader<SampleSettings>.Instance.Config;
                Assert.Equal("hello", settings.Greeting);
                Assert.Equal(3, settings.Count);
            }
            finally
            {
                Utils.ModuleName = "";
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void Base64HelpersGiveBackWhatWentIn()
        {
            // The mixed non-ASCII and ASCII text checks that the string encoding survives the
            // round trip.
            Assert.Equal("连弩 crossbow", Utils.Base64ToString(Utils.StringToBase64("连弩 crossbow")));
            string file = Path.GetTempFileName();
            // The bytes 0, 254 and 255 check that the file round trip keeps raw bytes. 254 and 255
            // never occur in UTF-8 text.
            byte[] bytes = { 0, 1, 254, 255 };
            File.WriteAllBytes(file, bytes);
            try
            {
                Assert.Equal(bytes, Utils.Base64ToBytes(Utils.FileToBase64(file)));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
