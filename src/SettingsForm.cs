/*
 * Builds the settings dialog as a stack of label-and-control rows. Every control writes straight
 * into one Settings instance loaded at start, then passes that instance to the preview view. Rows
 * are placed by a running top offset. The preview, the buttons and the client size are then
 * derived from where the last row ended. OK closes only after Save succeeds; Cancel closes and the
 * edited instance is dropped with the form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace WordClock {
  // The settings dialog: one control a setting, on the left, and a live preview on the right.
  // Changes go to the loaded settings and to the preview at once; only OK saves them.
  internal class SettingsForm : Form {
    /// <summary>
    /// Labels are 120 px wide and controls 200 px, so controls start at x = 132; rows are 30 px
    /// apart.
    /// </summary>
    const int LabelWidth = 120, ControlWidth = 200, RowHeight = 30;

    /// <summary>
    /// Loaded once. Every handler below changes this same object.
    /// </summary>
    readonly Settings settings = Settings.Load();
    readonly WordClockView preview = new WordClockView();
    /// <summary>
    /// Grows by RowHeight per AddRow. With the 14 rows below it ends at 12 + 14 * 30 = 432.
    /// </summary>
    int nextTop = 12;

    public SettingsForm() {
      Text = "Word Clock Settings";
      FormBorderStyle = FormBorderStyle.FixedDialog;
      MaximizeBox = false;
      MinimizeBox = false;
      StartPosition = FormStartPosition.CenterScreen;

      ComboBox language = new ComboBox();
      language.DropDownStyle = ComboBoxStyle.DropDownList;
      // Items are added in Languages.All order, so the selected index is exactly the LanguageIndex
      // to store.
      foreach (Language l in Languages.All) language.Items.Add(l.Name);
      language.SelectedIndex = settings.LanguageIndex;
      // The handler is attached after the initial selection, so building the dialog does not
      // trigger Changed.
      language.SelectedIndexChanged += (s, e) => { settings.LanguageIndex = language.SelectedIndex; Changed(); };
      AddRow("Language", language);

      AddToggle("Show \"It is\"", settings.ShowPrefix, v => settings.ShowPrefix = v);
      AddToggle("Minute dots", settings.MinuteDots, v => settings.MinuteDots = v);
      AddToggle("Fade", settings.Animate, v => settings.Animate = v);
      AddToggle("Drift", settings.Shift, v => settings.Shift = v);
      AddToggle("All displays", settings.AllDisplays, v => settings.AllDisplays = v);
      AddToggle("Bold letters", settings.FontBold, v => settings.FontBold = v);

      // The ranges are the ones Settings.Load clamps to.
      AddSlider("Glow", 0, 100, settings.GlowPercent, v => settings.GlowPercent = v);
      AddSlider("Size", 30, 100, settings.SizePercent, v => settings.SizePercent = v);
      AddSlider("Unlit letters", 0, 40, settings.UnlitPercent, v => settings.UnlitPercent = v);
      AddSlider("Dim", 0, 90, settings.DimPercent, v => settings.DimPercent = v);

      AddColour("Background", settings.BackgroundColor, c => settings.BackgroundColor = c);
      AddColour("Letters", settings.LitColor, c => settings.LitColor = c);

      ComboBox font = new ComboBox();
      font.DropDownStyle = ComboBoxStyle.DropDownList;
      foreach (FontFamily f in FontFamily.Families) font.Items.Add(f.Name);
      font.SelectedItem = settings.FontName;
      font.SelectedIndexChanged += (s, e) => { settings.FontName = (string)font.SelectedItem; Changed(); };
      AddRow("Font", font);

      // 120 + 200 + 36 = 356, which leaves a 24 px gap to the right of the controls.
      int previewLeft = LabelWidth + ControlWidth + 36;
      preview.SetBounds(previewLeft, 12, 480, 360);
      preview.Watermark = !License.IsLicensed;
      // Hands the loaded settings to the preview before it is first shown.
      Changed();
      Controls.Add(preview);

      Button ok = new Button();
      ok.Text = "OK";
      // Buttons sit right-aligned under the preview, 8 px below the last row. OK spans 666 to 746
      // and Cancel 756 to 836.
      ok.SetBounds(previewLeft + 480 - 170, nextTop + 8, 80, 28);
      ok.Click += (s, e) => {
        try {
          // If Save throws, the dialog stays open with the edits still in place, so the user can
          // retry or cancel.
          settings.Save();
          DialogResult = DialogResult.OK;
          Close();
        } catch (Exception ex) {
          MessageBox.Show(this, "The settings could not be saved: " + ex.Message, Text,
                          MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
      };
      Button cancel = new Button();
      cancel.Text = "Cancel";
      cancel.DialogResult = DialogResult.Cancel;
      cancel.SetBounds(previewLeft + 480 - 80, nextTop + 8, 80, 28);
      cancel.Click += (s, e) => Close();
      Controls.Add(ok);
      Controls.Add(cancel);
      AcceptButton = ok;
      CancelButton = cancel;
      // Width 356 + 480 + 12 = 848. Height is nextTop + 48, which fits the 8 px gap, the 28 px
      // buttons and a 12 px margin.
      ClientSize = new Size(previewLeft + 480 + 12, nextTop + 48);
    }

    // The preview clones what it is given, so it is assigned again after every change.
    void Changed() { preview.Settings = settings; }

    /// <summary>
    /// Adds the label and then its control right after it; FormTests.After depends on that
    /// adjacency in Controls.
    /// </summary>
    void AddRow(string label, Control control) {
      Label text = new Label();
      text.Text = label;
      // Shifted 4 px down so the label text lines up with the taller control.
      text.SetBounds(12, nextTop + 4, LabelWidth, RowHeight - 6);
      control.SetBounds(12 + LabelWidth, nextTop, ControlWidth, RowHeight - 4);
      Controls.Add(text);
      Controls.Add(control);
      nextTop += RowHeight;
    }

    void AddToggle(string label, bool value, Action<bool> set) {
      ToggleSwitch toggle = new ToggleSwitch();
      // Set before the handler is attached, so the initial value does not fire Changed.
      toggle.Checked = value;
      toggle.CheckedChanged += (s, e) => { set(toggle.Checked); Changed(); };
      AddRow(label, toggle);
    }

    void AddSlider(string label, int min, int max, int value, Action<int> set) {
      NumericUpDown number = new NumericUpDown();
      number.Minimum = min;
      number.Maximum = max;
      // NumericUpDown rejects a Value outside Minimum..Maximum. The ranges match what Load clamps
      // to, so a loaded value always fits.
      number.Value = value;
      number.ValueChanged += (s, e) => { set((int)number.Value); Changed(); };
      // The row label becomes for example "Size (%)", which is the text the tests look up.
      AddRow(label + " (%)", number);
    }

    void AddColour(string label, Color value, Action<Color> set) {
      Button button = new Button();
      button.BackColor = value;
      button.Click += (s, e) => {
        using (ColorDialog dialog = new ColorDialog()) {
          dialog.Color = button.BackColor;
          // A cancelled colour dialog leaves both the button and the setting unchanged.
          if (dialog.ShowDialog(this) != DialogResult.OK) return;
          button.BackColor = dialog.Color;
          set(dialog.Color);
          Changed();
        }
      };
      AddRow(label, button);
    }
  }
}
