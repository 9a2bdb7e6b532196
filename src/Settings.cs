/*
 * Holds the screensaver options as public fields with defaults, stored under a per-user registry
 * key. Load starts from defaults and overwrites each field that has a valid stored value, clamping
 * integers to their ranges. Any exception stops reading and returns what was read so far, with
 * defaults for the rest. Save writes every field back, using DWORDs for numbers and booleans and
 * HTML-style strings for colours. Dimmed and UnlitColor derive drawing colours from the
 * percentages, and Clone gives a shallow copy to edit.
 */
using System;
using System.Drawing;
using Microsoft.Win32;

namespace WordClock {
  // Everything the screensaver is configured by, kept in the current user's registry.
  internal class Settings {
    const string KeyPath = @"Software\Minovio Design\Word Clock Screensaver";

    public int LanguageIndex = 0;
    public bool ShowPrefix = true;
    public bool MinuteDots = true;
    public bool Animate = true;
    public int GlowPercent = 25;          // 0 = off
    public bool Shift = true;
    public int SizePercent = 80;          // 30-100
    public int UnlitPercent = 14;         // how bright unlit letters are (0-40)
    public int DimPercent = 0;            // 0 = background colour as chosen
    public bool AllDisplays = true;

    public Color BackgroundColor = Color.Black;
    public Color LitColor = Color.FromArgb(0xF2, 0xF2, 0xF2);
    public string FontName = "Bahnschrift";
    public bool FontBold = false;

    /// <summary>
    /// Indexes Languages.All directly. Load clamps LanguageIndex, but an out-of-range value set
    /// elsewhere would throw here.
    /// </summary>
    public Language Language { get { return Languages.All[LanguageIndex]; } }

    // A copy to preview with, so changes can be tried without committing.
    public Settings Clone() { return (Settings)MemberwiseClone(); }

    public Color Dimmed(Color c) {
      // Each channel is scaled by 1 - DimPercent/100, with alpha forced to 255. For example,
      // DimPercent 25 turns (200,100,40) into (150,75,30).
      double f = 1.0 - DimPercent / 100.0;
      return Color.FromArgb(255, (int)Math.Round(c.R * f), (int)Math.Round(c.G * f), (int)Math.Round(c.B * f));
    }

    // The unlit letters blend from the background colour toward the lit colour.
    public Color UnlitColor {
      get {
        // This is a linear blend. On a black background with lit (242,242,242) and 14%, each
        // channel is 242*0.14 = 33.88, which rounds to 34.
        double t = UnlitPercent / 100.0;
        Color bg = BackgroundColor, lit = LitColor;
        return Color.FromArgb(255,
          (int)Math.Round(bg.R + (lit.R - bg.R) * t),
          (int)Math.Round(bg.G + (lit.G - bg.G) * t),
          (int)Math.Round(bg.B + (lit.B - bg.B) * t));
      }
    }

    public static Settings Load() {
      Settings s = new Settings();
      try {
        using (RegistryKey k = Registry.CurrentUser.OpenSubKey(KeyPath)) {
          // A missing key means nothing was ever saved, so pure defaults are returned.
          if (k == null) return s;
          s.LanguageIndex = Clamp(GetInt(k, "Language", s.LanguageIndex), 0, Languages.All.Length - 1);
          s.ShowPrefix = GetBool(k, "ShowPrefix", s.ShowPrefix);
          s.MinuteDots = GetBool(k, "MinuteDots", s.MinuteDots);
          s.Animate = GetBool(k, "Animate", s.Animate);
          // GlowPercent was a checkbox ("Glow") first; honour an old setting as 0/25.
          if (!GetBool(k, "Glow", true)) s.GlowPercent = 0;
          s.GlowPercent = Clamp(GetInt(k, "GlowPercent", s.GlowPercent), 0, 100);
          s.Shift = GetBool(k, "Shift", s.Shift);
          s.SizePercent = Clamp(GetInt(k, "SizePercent", s.SizePercent), 30, 100);
          s.UnlitPercent = Clamp(GetInt(k, "UnlitPercent", s.UnlitPercent), 0, 40);
          // Capped at 90, so Dimmed keeps at least a tenth of each channel.
          s.DimPercent = Clamp(GetInt(k, "DimPercent", s.DimPercent), 0, 90);
          s.AllDisplays = GetBool(k, "AllDisplays", s.AllDisplays);
          s.BackgroundColor = GetColor(k, "BackgroundColor", s.BackgroundColor);
          s.LitColor = GetColor(k, "LitColor", s.LitColor);
          // A value that is not a string falls back to the default.
          s.FontName = k.GetValue("FontName", s.FontName) as string ?? s.FontName;
          s.FontBold = GetBool(k, "FontBold", s.FontBold);
        }
      } catch (Exception) { /* unreadable registry: fall back to defaults */ }
      return s;
    }

    public void Save() {
      // CreateSubKey opens or creates the key. There is no try here, so registry errors reach the
      // caller.
      using (RegistryKey k = Registry.CurrentUser.CreateSubKey(KeyPath)) {
        k.SetValue("Language", LanguageIndex, RegistryValueKind.DWord);
        SetBool(k, "ShowPrefix", ShowPrefix);
        SetBool(k, "MinuteDots", MinuteDots);
        SetBool(k, "Animate", Animate);
        k.SetValue("GlowPercent", GlowPercent, RegistryValueKind.DWord);
        // Drops the old Glow value; false means no error if it is absent.
        k.DeleteValue("Glow", false);
        SetBool(k, "Shift", Shift);
        k.SetValue("SizePercent", SizePercent, RegistryValueKind.DWord);
        k.SetValue("UnlitPercent", UnlitPercent, RegistryValueKind.DWord);
        k.SetValue("DimPercent", DimPercent, RegistryValueKind.DWord);
        SetBool(k, "AllDisplays", AllDisplays);
        // ToHtml yields a name for named colours and #RRGGBB otherwise, for example #F2F2F2 for
        // the default lit colour. FromHtml in GetColor reads both forms.
        k.SetValue("BackgroundColor", ColorTranslator.ToHtml(BackgroundColor), RegistryValueKind.String);
        k.SetValue("LitColor", ColorTranslator.ToHtml(LitColor), RegistryValueKind.String);
        k.SetValue("FontName", FontName ?? "", RegistryValueKind.String);
        SetBool(k, "FontBold", FontBold);
      }
    }

    static int Clamp(int v, int min, int max) { return v < min ? min : (v > max ? max : v); }
    static int GetInt(RegistryKey k, string name, int def) {
      // Only a DWORD, which comes back as a boxed int, counts. A string or QWORD value yields the
      // default.
      object v = k.GetValue(name); return v is int ? (int)v : def;
    }
    /// <summary>
    /// Any nonzero DWORD reads as true.
    /// </summary>
    static bool GetBool(RegistryKey k, string name, bool def) { return GetInt(k, name, def ? 1 : 0) != 0; }
    static void SetBool(RegistryKey k, string name, bool value) {
      k.SetValue(name, value ? 1 : 0, RegistryValueKind.DWord);
    }
    static Color GetColor(RegistryKey k, string name, Color def) {
      string s = k.GetValue(name) as string;
      if (string.IsNullOrEmpty(s)) return def;
      // Alpha is forced to 255. An unparsable string returns the default.
      try { Color c = ColorTranslator.FromHtml(s); return Color.FromArgb(255, c.R, c.G, c.B); }
      catch (Exception) { return def; }
    }
  }
}
