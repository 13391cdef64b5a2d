/*
 * Checks MainWindowData's derived TargetSamplerate and the PropertyChanged notifications its
 * setters raise. Each test uses a fresh instance, records every notified property name in order,
 * and compares the whole list, so any extra, missing or reordered notification fails.
 */
using System.Collections.Generic;
using Xunit;

namespace IDS.Blog2Csv.Tests
{
    public class MainWindowDataTests
    {
        [Fact]
        public void TargetSamplerateIsKHzOverSamples()
        {
            var md = new MainWindowData { KHz = 1000, Samples = 4 };

            // 1000 kHz divided by 4 samples gives 250, compared as a float.
            Assert.Equal(250f, md.TargetSamplerate);
        }

        [Fact]
        public void SettingSamplesNotifiesSamplesAndTargetSamplerate()
        {
            var md = new MainWindowData();
            var changed = new List<string>();
            md.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

            // As LoadHeader does for a new file.
            md.Samples = 2;
            // Two different values in a row, so the expected list holds the Samples then
            // TargetSamplerate pair twice.
            md.Samples = 1;

            Assert.Equal(new[] { "Samples", "TargetSamplerate", "Samples", "TargetSamplerate" }, changed);
        }

        [Fact]
        public void SettingKHzNotifiesTargetSamplerate()
        {
            var md = new MainWindowData();
            var changed = new List<string>();
            md.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

            // A new frequency while the skip factor stays the same.
            md.KHz = 1000;

            // Samples is not expected here, only KHz followed by TargetSamplerate.
            Assert.Equal(new[] { "KHz", "TargetSamplerate" }, changed);
        }
    }
}
