/*
 * Drives the screensaver forms and the settings dialog with real windows and the real cursor.
 * Input is pushed through the controls' protected handlers by reflection, and controls are found
 * by type or position in a form's Controls. Each test then checks ExitRequested counts, visibility
 * and sizes, or what the preview and the registry hold afterwards. The constructor and Dispose
 * both clear the settings key, so every test loads from an empty key.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace WordClock.Tests
{
    // Runs on the X display; like SettingsTests it deletes the stored settings before and after.
    public class FormTests : IDisposable
    {
        public FormTests() { Registry.CurrentUser.DeleteSubKeyTree(SettingsTests.KeyPath, false); }

        public void Dispose() { Registry.CurrentUser.DeleteSubKeyTree(SettingsTests.KeyPath, false); }

        // Input reaches a control through its protected On... methods, as from the window system.
        static void Raise(Control c, string method, EventArgs e)
        {
            // GetMethod on the runtime type with NonPublic finds the inherited protected handler.
            // A misspelt name returns null, and Invoke then throws.
            c.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(c, new object[] { e });
        }

        static void MoveTo(Control c, int x, int y)
        {
            // Moves the real cursor as well, so code that reads Cursor.Position sees the same
            // point as the event arguments.
            Cursor.Position = new Point(x, y);
            Raise(c, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, x, y, 0));
        }

        // The control that the settings dialog placed after the label with this text.
        static Control After(Form form, string label)
        {
            // Stops one short of the end so that i + 1 is always valid.
            for (int i = 0; i < form.Controls.Count - 1; i++)
            {
                if (form.Controls[i] is Label && form.Controls[i].Text == label) return form.Controls[i + 1];
            }
            throw new ArgumentException(label);
        }

        static T Find<T>(Form form, Predicate<T> match) where T : Control
        {
            foreach (Control c in form.Controls)
            {
                T t = c as T;
                if (t != null && match(t)) return t;
            }
            throw new ArgumentException(typeof(T).Name);
        }

        [Fact]
        public void ScreensaverShowsTheClockWithTheTrialCaptionAndAKeyEndsIt()
        {
            ScreenSaverForm[] forms = Program.ShowScreensaver();
            Assert.Equal(Screen.AllScreens.Length, forms.Length);
            Assert.Equal(Screen.PrimaryScreen.Bounds, forms[0].Bounds);
            // The clock view is the form's first control.
            WordClockView view = (WordClockView)forms[0].Controls[0];
            Assert.True(view.Watermark);

            // A key on the first form raises ExitRequested. Its handler calls Application.Exit,
            // and DoEvents lets every form close.
            Raise(forms[0], "OnKeyDown", new KeyEventArgs(Keys.A));
            Application.DoEvents();
            foreach (ScreenSaverForm f in forms) Assert.False(f.Visible);
        }

        [Fact]
        public void MovesOfMoreThanEightPixelsAndClicksEndIt()
        {
            // A fresh Settings rather than the registry. The blue background shows that the form
            // without a clock ignores it.
            Settings settings = new Settings();
            settings.BackgroundColor = Color.Blue;
            using (ScreenSaverForm form = new ScreenSaverForm(new Rectangle(0, 0, 400, 300), settings, true))
            using (ScreenSaverForm blank = new ScreenSaverForm(new Rectangle(400, 0, 400, 300), settings, false))
            {
                int exits = 0;
                form.ExitRequested += delegate { exits++; };
                blank.ExitRequested += delegate { exits++; };
                Control view = form.Controls[0];
                // Clears the shared anchor so that moves from earlier tests do not count.
                ScreenSaverForm.ResetMouseOrigin();
                MoveTo(view, 100, 100);
                // Offsets of exactly 8 in x and y from (100, 100) do not end it; 9 in y alone
                // does.
                MoveTo(view, 108, 92);
                // The anchor is shared, so the form without a clock measures from it too.
                MoveTo(blank, 92, 108);
                Assert.Equal(0, exits);
                MoveTo(view, 100, 109);
                Assert.Equal(1, exits);
                // A click ends it wherever it lands.
                Raise(view, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
                Assert.Equal(2, exits);

                Assert.Empty(blank.Controls);
                Assert.Equal(Color.Black.ToArgb(), blank.BackColor.ToArgb());
            }
        }

        [Fact]
        public void PreviewTakesTheSizeOfItsHostTakesNoInputAndClosesWithIt()
        {
            // The host has no border, so its window and client area are both 152 by 112.
            Form host = new Form();
            host.FormBorderStyle = FormBorderStyle.None;
            host.ClientSize = new Size(152, 112);
            host.Show();
            ScreenSaverForm preview = new ScreenSaverForm(host.Handle, Settings.Load());
            int exits = 0;
            preview.ExitRequested += delegate { exits++; };
            preview.Show();
            Application.DoEvents();
            Assert.Equal(new Size(152, 112), preview.Size);
            // The preview ignores keys, so the count stays 0.
            Raise(preview, "OnKeyDown", new KeyEventArgs(Keys.A));
            Assert.Equal(0, exits);

            // Destroying the host window should close the preview. The loop pumps messages for up
            // to 3 s while waiting for that.
            host.Dispose();
            Stopwatch watch = Stopwatch.StartNew();
            while (!preview.IsDisposed && watch.ElapsedMilliseconds < 3000) Application.DoEvents();
            Assert.True(preview.IsDisposed);
        }

        [Fact]
        public void SettingsDialogPreviewsChangesAndOkSavesThem()
        {
            using (SettingsForm form = new SettingsForm())
            {
                form.Show();
                ((ComboBox)After(form, "Language")).SelectedIndex = 1;
                ((ToggleSwitch)After(form, "Minute dots")).Checked = false;
                ((NumericUpDown)After(form, "Size (%)")).Value = 50;
                // The dialog has one WordClockView. Its Settings already hold the edits before OK
                // is pressed.
                Settings shown = Find<WordClockView>(form, delegate(WordClockView v) { return true; }).Settings;
                Assert.Equal(1, shown.LanguageIndex);
                Assert.False(shown.MinuteDots);
                Assert.Equal(50, shown.SizePercent);

                // PerformClick runs the OK handler, which saves and then sets DialogResult.
                Find<Button>(form, delegate(Button b) { return b.Text == "OK"; }).PerformClick();
                Assert.Equal(DialogResult.OK, form.DialogResult);
            }
            // Loaded after the form is gone, so the values can only come from the registry.
            Settings saved = Settings.Load();
            Assert.Equal(1, saved.LanguageIndex);
            Assert.False(saved.MinuteDots);
            Assert.Equal(50, saved.SizePercent);
        }

        [Fact]
        public void SettingsDialogCancelSavesNothing()
        {
            using (SettingsForm form = new SettingsForm())
            {
                form.Show();
                ((ToggleSwitch)After(form, "Minute dots")).Checked = false;
                Find<Button>(form, delegate(Button b) { return b.Text == "Cancel"; }).PerformClick();
            }
            // The constructor deleted the key and Cancel writes nothing, so the key is still
            // absent.
            Assert.Null(Registry.CurrentUser.OpenSubKey(SettingsTests.KeyPath));
        }
    }
}
