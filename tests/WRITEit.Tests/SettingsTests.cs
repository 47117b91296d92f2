using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using com.evritra.writeanywhere;
using com.evritra.writeanywhere.Settings;
using com.evritra.writeanywhere.Settings.Enumerations;
using Xunit;

namespace WRITEit.Tests
{
    /// <summary>
    /// The settings chain (com.evritra) as SettingsManager builds it, less the policy level, which needs
    /// the Windows registry: web subscription → user XML → local XML → built-in defaults. The
    /// user's settings folder is moved to a temporary folder.
    /// </summary>
    public class SettingsTests
    {
        static SettingsTests()
        {
            string home = Path.Combine(Path.GetTempPath(), "WRITEit.SettingsTests." + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
        }

        public SettingsTests()
        {
            // Each test starts without a user settings file. Its path is joined with "\", so off
            // Windows the file stands beside the settings folder.
            string parent = Path.GetDirectoryName(SettingsUtil.GetSettingsFolder());
            if (Directory.Exists(parent))
                Directory.Delete(parent, true);
        }

        static SettingsBase Chain()
        {
            var local = new LocalSettings(new DefaultSettings(null, SettingsLocation.Default), SettingsLocation.Local);
            var user = new UserSettings(local, SettingsLocation.User);
            return new WebSubscriptionSettings(user, SettingsLocation.WebSubscription);
        }

        static T Get<T>(SettingsBase chain, SettingsKey key, SettingsLocation location = SettingsLocation.Any)
        {
            return chain.GetSettings<T>(key.GetDescription(), ref location);
        }

        [Fact]
        public void DefaultIsReadWhenNoUserValue_UserValueOverridesAndSurvivesReload()
        {
            SettingsBase chain = Chain();
            Assert.Equal(6.0, Get<double>(chain, SettingsKey.STROKE_WIDTH));
            Assert.Equal("HoldAfter", Get<string>(chain, SettingsKey.CommandGestureDisambiguationMode, SettingsLocation.Default));
            Assert.Null(Get<string>(chain, SettingsKey.PenStrokeColor, SettingsLocation.User));

            Assert.True(chain.SetSettings(SettingsKey.STROKE_WIDTH.GetDescription(), 9.5, SettingsLocation.User));
            SettingsLocation found = SettingsLocation.Any;
            Assert.Equal(9.5, chain.GetSettings<double>(SettingsKey.STROKE_WIDTH.GetDescription(), ref found));
            Assert.Equal(SettingsLocation.User, found);
            // A cleared (null) value is refused and leaves the stored one.
            Assert.False(chain.SetSettings(SettingsKey.STROKE_WIDTH.GetDescription(), (double?)null, SettingsLocation.User));

            chain.Dispose();
            SettingsBase reloaded = Chain();
            Assert.Equal(9.5, Get<double>(reloaded, SettingsKey.STROKE_WIDTH));
            Assert.Equal(6.0, Get<double>(reloaded, SettingsKey.STROKE_WIDTH, SettingsLocation.Default));
        }

        [Fact]
        public void TextWithMarkupCharactersRoundTrips_ElementsWithChildrenComeBackAsMarkup()
        {
            SettingsBase chain = Chain();
            Assert.True(chain.SetSettings(SettingsKey.DefaultSaveLocation.GetDescription(), @"C:\a&b <notes>", SettingsLocation.User));
            Assert.Equal(@"C:\a&b <notes>", Get<string>(Chain(), SettingsKey.Default_Live_Ink_Share_Path));

            // The window configuration is read as markup and parsed by its reader (com.evritra.writeanywhere).
            string conditions = Get<string>(chain, SettingsKey.WINDOW_CONDITIONS, SettingsLocation.DEFAULT);
            Assert.Contains("<WindowCondition Name=\"ForChrome\"", conditions);
        }

        [Fact]
        public void ValueSetUnderOneNameIsReadUnderTheOther()
        {
            SettingsBase chain = Chain();
            Assert.True(chain.SetSettings(SettingsKey.MetricsOn.GetDescription(), false, SettingsLocation.AppDataUser));
            Assert.False(Get<bool>(chain, SettingsKey.IsMetricsEnabled, SettingsLocation.User));
            Assert.True(Get<bool>(chain, SettingsKey.IsMetricsEnabled, SettingsLocation.Default));

            Assert.True(chain.SetSettings(SettingsKey.AutoUpdateTimerLastChecked.GetDescription(), "2020-01-02", SettingsLocation.WRITEitData));
            Assert.Equal("2020-01-02", Get<string>(chain, SettingsKey.AutomaticUpdateCheckDateTime, SettingsLocation.User));

            // Change events carry the key's name: the names of one setting give one name.
            Assert.Equal(SettingsKey.TouchMode.ToString(), SettingsKey.TOUCH_MODE.ToString());
        }

        [Fact]
        public void EachSettingKeepsItsOwnStoredValue()
        {
            // A name equal to another setting's value would read and write that setting's key.
            foreach (FieldInfo field in typeof(SettingsKey).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                string own = field.GetCustomAttribute<DescriptionAttribute>()?.Description;
                Assert.Equal(own, ((SettingsKey)field.GetValue(null)).GetDescription());
            }

            SettingsBase chain = Chain();
            Assert.True(chain.SetSettings(SettingsKey.AutoRun.GetDescription(), true, SettingsLocation.User));
            Assert.True(Get<bool>(chain, SettingsKey.OptInBoot, SettingsLocation.User));
            Assert.Null(Get<string>(chain, SettingsKey.TutorialShowTimes, SettingsLocation.User));
        }

        [Fact]
        public void ReadOnlyLevelsRefuseWrites()
        {
            SettingsBase chain = Chain();
            Assert.False(chain.SetSettings(SettingsKey.TouchMode.GetDescription(), "Pen", SettingsLocation.Default));
            Assert.False(chain.SetSettings(SettingsKey.TouchMode.GetDescription(), "Pen", SettingsLocation.WebSubscription));
            Assert.Equal("Finger", Get<string>(chain, SettingsKey.TouchMode));
        }
    }
}
