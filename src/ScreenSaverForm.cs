/*
 * Shows the word clock in one of two modes: as a topmost borderless window covering the given
 * bounds, or embedded as a child inside a preview window handle. Both public constructors chain
 * into the private one, which builds the view and wires input handlers only when there is no
 * preview parent. Input never closes the form itself; it raises ExitRequested, and the subscriber
 * decides what to do. In preview mode, OnLoad reparents the window through user32 and a 500 ms
 * timer closes it once the parent window is gone.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace WordClock {
  // Hosts WordClockView full-screen. The same class backs the real screensaver
  // (input closes it) and the frameless preview (when parent is non-zero it is
  // parented into that window and sized to its client area).
  internal class ScreenSaverForm : Form {
    const int GWL_STYLE = -16, WS_CHILD = 0x40000000;
    const int MouseTolerance = 8;
    /// <summary>
    /// Static, so every instance, one per display, shares a single anchor. int.MinValue means no
    /// anchor yet. Cursor.Position is in screen coordinates, so one shared anchor works across
    /// forms.
    /// </summary>
    static Point mouseOrigin = new Point(int.MinValue, int.MinValue);

    readonly IntPtr previewParent;
    Timer parentWatch;

    public event EventHandler ExitRequested;

    public ScreenSaverForm(Rectangle bounds, Settings settings, bool showClock)
        : this(settings, showClock, IntPtr.Zero) {
      // Bounds are set after the chained constructor has built the controls.
      Bounds = bounds;
      TopMost = true;
    }

    public ScreenSaverForm(IntPtr parent, Settings settings) : this(settings, true, parent) { }

    ScreenSaverForm(Settings settings, bool showClock, IntPtr parent) {
      previewParent = parent;
      Text = "Word Clock";
      FormBorderStyle = FormBorderStyle.None;
      StartPosition = FormStartPosition.Manual;
      ShowInTaskbar = false;
      KeyPreview = true;
      BackColor = showClock ? settings.Dimmed(settings.BackgroundColor) : Color.Black;

      // Handlers go on the docked view when there is one, because it fills the form and receives
      // the mouse events instead of the form.
      Control interactive = this;
      if (showClock) {
        WordClockView view = new WordClockView();
        view.Dock = DockStyle.Fill;
        view.Settings = settings;
        view.Watermark = !License.IsLicensed;
        Controls.Add(view);
        interactive = view;
      }

      if (parent == IntPtr.Zero) {
        interactive.MouseMove += OnMouseMoved;
        interactive.MouseDown += (s, e) => RequestExit();
        // This works even while the view has focus, because KeyPreview lets the form see keys
        // first.
        KeyDown += (s, e) => RequestExit();
      }
    }

    // Forgets the anchor point, so the next mouse move sets a new one.
    public static void ResetMouseOrigin() { mouseOrigin = new Point(int.MinValue, int.MinValue); }

    protected override void OnLoad(EventArgs e) {
      base.OnLoad(e);
      if (previewParent == IntPtr.Zero) return;

      SetParent(Handle, previewParent);
      // Adding WS_CHILD after SetParent makes the window act as a child, clipped to and moving
      // with the preview window.
      SetWindowLong(Handle, GWL_STYLE, GetWindowLong(Handle, GWL_STYLE) | WS_CHILD);
      RECT rc;
      GetClientRect(previewParent, out rc);
      Location = Point.Empty;
      // For example, a client rect of (0,0,152,112) sizes the form to 152x112 at the parent's
      // origin.
      Size = new Size(rc.Right - rc.Left, rc.Bottom - rc.Top);

      parentWatch = new Timer { Interval = 500 };
      // Polls because nothing here is notified when the host window is destroyed.
      parentWatch.Tick += (s, e2) => { if (!IsWindow(previewParent)) Close(); };
      parentWatch.Start();
    }

    protected override void Dispose(bool disposing) {
      // The timer exists only in preview mode, hence the null check.
      if (disposing && parentWatch != null) parentWatch.Dispose();
      base.Dispose(disposing);
    }

    void OnMouseMoved(object sender, MouseEventArgs e) {
      Point p = Cursor.Position;
      // The first move only sets the anchor. After that, exit needs more than 8 pixels on either
      // axis: for an anchor (100,100) and a cursor at (105,109), Y differs by 9 and exit is
      // requested.
      if (mouseOrigin.X == int.MinValue) { mouseOrigin = p; return; }
      if (Math.Abs(p.X - mouseOrigin.X) > MouseTolerance || Math.Abs(p.Y - mouseOrigin.Y) > MouseTolerance)
        RequestExit();
    }

    void RequestExit() {
      // Copying to a local means an unsubscribe between the check and the call cannot leave a null
      // handler.
      EventHandler h = ExitRequested;
      if (h != null) h(this, EventArgs.Empty);
    }

    [StructLayout(LayoutKind.Sequential)]
    struct RECT { public int Left, Top, Right, Bottom; }

    [DllImport("user32.dll")] static extern IntPtr SetParent(IntPtr child, IntPtr parent);
    [DllImport("user32.dll")] static extern int GetWindowLong(IntPtr hWnd, int index);
    [DllImport("user32.dll")] static extern int SetWindowLong(IntPtr hWnd, int index, int value);
    [DllImport("user32.dll")] static extern bool GetClientRect(IntPtr hWnd, out RECT rect);
    [DllImport("user32.dll")] static extern bool IsWindow(IntPtr hWnd);
  }
}
