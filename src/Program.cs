using System;
using System.Windows.Forms;

namespace WordClock {
  // The start. Takes the Windows screensaver arguments, case-insensitive, with / or -:
  // /s runs the screensaver, /p <handle> the preview inside that window, and /c, /c:<handle> or no
  // argument opens the settings dialog. A handle follows a space or a colon.
  internal static class Program {
    [STAThread]
    static void Main(string[] args) {
      Application.EnableVisualStyles();
      Application.SetCompatibleTextRenderingDefault(false);

      char mode = 'c';
      string handle = null;
      if (args.Length > 0 && args[0].Length > 1 && (args[0][0] == '/' || args[0][0] == '-')) {
        mode = char.ToLowerInvariant(args[0][1]);
        if (args[0].Length > 3 && args[0][2] == ':') handle = args[0].Substring(3);
        else if (args.Length > 1) handle = args[1];
      }

      if (mode == 's') {
        ShowScreensaver();
        Cursor.Hide();
        Application.Run();
      } else if (mode == 'p' && handle != null) {
        Application.Run(new ScreenSaverForm(new IntPtr(long.Parse(handle)), Settings.Load()));
      } else if (mode == 'c') {
        Application.Run(new SettingsForm());
      }
    }

    // One form per screen; the clock shows on the primary screen, and on the others too when
    // AllDisplays is set. Any form's exit request ends the whole program.
    internal static ScreenSaverForm[] ShowScreensaver() {
      Settings settings = Settings.Load();
      ScreenSaverForm.ResetMouseOrigin();
      Screen[] screens = Screen.AllScreens;
      ScreenSaverForm[] forms = new ScreenSaverForm[screens.Length];
      for (int i = 0; i < screens.Length; i++) {
        forms[i] = new ScreenSaverForm(screens[i].Bounds, settings, settings.AllDisplays || screens[i].Primary);
        forms[i].ExitRequested += (s, e) => Application.Exit();
        forms[i].Show();
      }
      return forms;
    }
  }
}
