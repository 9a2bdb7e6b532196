/*
 * Round-trips Settings through the registry and checks how Load treats values it did not write
 * itself: a legacy flag, values out of range and values of the wrong kind. Store writes one raw
 * value with an explicit kind to create such data. FormTests uses KeyPath to clear the same key.
 */
using System;
using System.Drawing;
using Microsoft.Win32;
using Xunit;

namespace WordClock.Tests
{
    // Works on the real key, which it deletes before and after each test.
    public class SettingsTests : IDisposable
    {
        internal const string KeyPath = @"Software\Minovio Design\Word Clock Screensaver";

        /// <summary>
        /// Passing false means a missing key is not an error.
        /// </summary>
        public SettingsTests() { Registry.CurrentUser.DeleteSubKeyTree(KeyPath, false); }

        public void Dispose() { Registry.CurrentUser.DeleteSubKeyTree(KeyPath, false); }

        static void Store(string name, object value, RegistryValueKind kind)
        {
            // CreateSubKey opens the key, or creates it if it is absent.
            using (RegistryKey k = Registry.CurrentUser.CreateSubKey(KeyPath)) k.SetValue(name, value, kind);
        }

        [Fact]
        public void SavedSettingsLoadBack()
        {
            Settings s = new Settings();
            s.LanguageIndex = 1;
            s.ShowPrefix = false;
            s.MinuteDots = false;
            s.Animate = false;
            s.GlowPercent = 60;
            s.Shift = false;
            s.SizePercent = 45;
            s.UnlitPercent = 30;
            s.DimPercent = 20;
            s.AllDisplays = false;
            // Compared later via ToArgb, because Color equality also compares how the colour was
            // made, not only its value.
            s.BackgroundColor = Color.FromArgb(0x10, 0x20, 0x30);
            s.LitColor = Color.Yellow;
            s.FontName = "DejaVu Serif";
            s.FontBold = true;
            s.Save();

            Settings l = Settings.Load();
            // Packed into two arrays so that one assertion shows every mismatched field at once.
            Assert.Equal(new object[] { 1, false, false, false, 60, false, 45, 30, 20, false, "DejaVu Serif", true },
                         new object[] { l.LanguageIndex, l.ShowPrefix, l.MinuteDots, l.Animate, l.GlowPercent, l.Shift,
                                        l.SizePercent, l.UnlitPercent, l.DimPercent, l.AllDisplays, l.FontName, l.FontBold });
            Assert.Equal(s.BackgroundColor.ToArgb(), l.BackgroundColor.ToArgb());
            Assert.Equal(Color.Yellow.ToArgb(), l.LitColor.ToArgb());
            // Language resolves the stored index to the very object in Languages.All.
            Assert.Same(Languages.All[1], l.Language);
        }

        [Fact]
        public void OldGlowFlagCountsOnlyWithoutGlowPercent()
        {
            Store("Glow", 0, RegistryValueKind.DWord);
            // Without GlowPercent, the old Glow flag maps 0 to 0 and 1 to 25.
            Assert.Equal(0, Settings.Load().GlowPercent);
            Store("Glow", 1, RegistryValueKind.DWord);
            Assert.Equal(25, Settings.Load().GlowPercent);
            Store("Glow", 0, RegistryValueKind.DWord);
            // Once GlowPercent exists, the Glow flag is ignored.
            Store("GlowPercent", 60, RegistryValueKind.DWord);
            Assert.Equal(60, Settings.Load().GlowPercent);

            // Saving writes only the current names, so the old Glow value disappears.
            Settings.Load().Save();
            using (RegistryKey k = Registry.CurrentUser.OpenSubKey(KeyPath)) Assert.Null(k.GetValue("Glow"));
        }

        [Fact]
        public void LoadClampsAndFallsBackOnOtherKinds()
        {
            // Language 9 becomes the last index. The other values are clamped: 5 to 30, 99 to 40,
            // 95 to 90 and -3 to 0.
            Store("Language", 9, RegistryValueKind.DWord);
            Store("SizePercent", 5, RegistryValueKind.DWord);
            Store("UnlitPercent", 99, RegistryValueKind.DWord);
            Store("DimPercent", 95, RegistryValueKind.DWord);
            Store("GlowPercent", -3, RegistryValueKind.DWord);
            // A string where a DWord is expected is ignored, so ShowPrefix keeps true. A colour
            // string that cannot be parsed falls back to the colour a new Settings has.
            Store("ShowPrefix", "0", RegistryValueKind.String);
            Store("LitColor", "not a colour", RegistryValueKind.String);
            Settings s = Settings.Load();
            Assert.Equal(Languages.All.Length - 1, s.LanguageIndex);
            Assert.Equal(30, s.SizePercent);
            Assert.Equal(40, s.UnlitPercent);
            Assert.Equal(90, s.DimPercent);
            Assert.Equal(0, s.GlowPercent);
            Assert.True(s.ShowPrefix);
            Assert.Equal(new Settings().LitColor.ToArgb(), s.LitColor.ToArgb());
        }
    }
}
