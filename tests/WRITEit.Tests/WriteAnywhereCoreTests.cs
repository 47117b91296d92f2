using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using com.evritra.writeanywhere.Core;
using com.evritra.writeanywhere.Settings;
using com.evritra.writeanywhere.Settings.Enumerations;
using Xunit;

namespace WRITEit.Tests
{
    /// <summary>
    /// com.evritra.writeanywhere's rules that load without WPF: the live settings (WASettings) over the settings chain
    /// as SettingsManager builds it and their change events.
    /// (WindowClassMgr, TargetWindow, TextFormatter.Format and EditBubble need UI Automation or
    /// WPF at run time.) The user's settings folder is moved to a temporary folder. The policy
    /// level reads the Windows registry, which throws here, so SettingsManager is given the chain
    /// below it (web subscription, user, local, defaults) as SettingsTests builds it, for these
    /// tests only: they run alone, after the others.
    /// </summary>
    [Collection("WriteAnywhereCore")]
    public class WriteAnywhereCoreTests : IDisposable
    {
        private static readonly FieldInfo Chain = typeof(SettingsManager).GetField("configSettings", BindingFlags.NonPublic | BindingFlags.Instance);

        static WriteAnywhereCoreTests()
        {
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("XDG_CONFIG_HOME")))
            {
                string home = Path.Combine(Path.GetTempPath(), "WRITEit.CoreTests." + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(home);
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
            }
        }

        public WriteAnywhereCoreTests()
        {
            var local = new LocalSettings(new DefaultSettings(null, SettingsLocation.Default), SettingsLocation.Local);
            Chain.SetValue(SettingsManager.Instance, new WebSubscriptionSettings(new UserSettings(local, SettingsLocation.User), SettingsLocation.WebSubscription));
        }

        public void Dispose()
        {
            Chain.SetValue(SettingsManager.Instance, null);
        }

        [Fact]
        public void WASettings_ReadsDefaultsAndReadsBackWhatItWrites()
        {
            WASettings settings = WASettings.getInstance();
            Assert.Equal(CommandGestureDisambiguationMode.HoldAfter, settings.CommandGestureDisambiguationMode);
            Assert.Equal(StrokeRenderingMethod.WindowsBezier, settings.StrokeRenderingMethodFinger);

            settings.StrokeRenderingMethodPen = StrokeRenderingMethod.EvritraSpeed;
            Assert.Equal(StrokeRenderingMethod.EvritraSpeed, WASettings.getInstance().StrokeRenderingMethodPen);
            Assert.Equal("EvritraSpeed", SettingsManager.Instance.Get<string>(SettingsKey.StrokeRenderingMethodPen, SettingsLocation.User));
            settings.StrokeRenderingMethodPen = StrokeRenderingMethod.EVRITRA_PRESSURE;
            Assert.Equal(StrokeRenderingMethod.EvritraPressure, settings.StrokeRenderingMethodPen);
        }

        [Fact]
        public void WASettings_ChangeEventsCarryTheNamesTheirListenersCompare()
        {
            WASettings settings = WASettings.getInstance();
            TouchMode mode = settings.TouchMode;
            WriteableIndicatorCondition condition = settings.WriteableIndicatorCondition;
            var names = new List<string>();
            PropertyChangedEventHandler record = (s, e) => names.Add(e.PropertyName);
            settings.PropertyChanged += record;
            try
            {
                TouchMode other = mode == TouchMode.Pen ? TouchMode.Finger : TouchMode.Pen;
                settings.TouchMode = other;
                Assert.Contains(SettingsKey.TouchMode.ToString(), names);
                // Pen and finger keep their own indicator condition (StylusHover and Always by
                // default): the mode change reloads it and announces it.
                Assert.Contains("WriteableIndicatorCondition", names);
                Assert.NotEqual(condition, settings.WriteableIndicatorCondition);
                settings.TouchMode = mode;
                Assert.Equal(condition, settings.WriteableIndicatorCondition);

                names.Clear();
                double delay = settings.TimeDelayHideIndicatorsAfterTapToShow;
                settings.TimeDelayHideIndicatorsAfterTapToShow = delay;
                Assert.Empty(names);
                settings.TimeDelayHideIndicatorsAfterTapToShow = delay + 100;
                settings.TimeDelayHideIndicatorsAfterTapToShow = delay;
                Assert.Equal(new[] { SettingsKey.IndicatorOffTimerMs.ToString(), SettingsKey.IndicatorOffTimerMs.ToString() }, names);

                names.Clear();
                settings.CommandGestureDisambiguationMode = CommandGestureDisambiguationMode.CommandButtonOnly;
                Assert.Equal(CommandGestureDisambiguationMode.CommandButtonOnly, settings.CommandGestureDisambiguationMode);
                settings.CommandGestureDisambiguationMode = CommandGestureDisambiguationMode.Lazy;
                Assert.Equal(new[] { SettingsKey.LassoHoldSettings.ToString(), SettingsKey.LassoHoldSettings.ToString() }, names);
                Assert.Equal(CommandGestureDisambiguationMode.HoldAfter, settings.CommandGestureDisambiguationMode);
            }
            finally
            {
                settings.PropertyChanged -= record;
            }
        }
    }

    [CollectionDefinition("WriteAnywhereCore", DisableParallelization = true)]
    public class WriteAnywhereCoreCollection
    {
    }
}
