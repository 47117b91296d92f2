using com.evritra.writeanywhere;
using com.evritra.writeanywhere.Settings;
using com.evritra.writeanywhere.Settings.Enumerations;
using Xunit;

namespace WRITEit.Tests
{
    /// <summary>
    /// Writing and conversion (WRITEit's MainWindow): the rules it reads from the library parts.
    /// </summary>
    public class WritingTests
    {
        [Fact]
        public void EachConversionDelayIsReadUnderItsOwnKey()
        {
            // MainWindow's LoadSettingInternal: normal and short delays, pen and finger.
            SettingsBase defaults = new DefaultSettings(null, SettingsLocation.Default);
            int Read(SettingsKey key)
            {
                SettingsLocation location = SettingsLocation.Any;
                return defaults.GetSettings<int>(key.GetDescription(), ref location);
            }
            Assert.Equal(1400, Read(SettingsKey.TexetConvertTimeout));
            Assert.Equal(3000, Read(SettingsKey.TexetConvertTimeoutFinger));
            Assert.Equal(600, Read(SettingsKey.ShortTexetConvertTimeout));
            Assert.Equal(1500, Read(SettingsKey.ShortTexetConvertTimeoutFinger));
        }
    }
}
