using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace CADImport.FaceModule
{
  /// <summary>
  /// The window scroll bar calls CADPictureBox makes, done with WinForms scroll bars so that they
  /// work wherever WinForms does (also under Mono).
  /// </summary>
  internal static class Native
  {
    /// <summary>
    /// The SCROLLINFO record: fMask tells which of the other fields SetScrollInfo applies
    /// (1 range, 2 page, 4 position, 8 keep the bar shown but disabled when it cannot scroll).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal class ScrollInfo
    {
      public int cbSize = Marshal.SizeOf(typeof(ScrollInfo));
      public int fMask;
      public int nMin;
      public int nMax;
      public int nPage;
      public int nPos;
      public int nTrackPos;
    }

    /// <summary>
    /// SetScrollInfo and SetScrollPos for the two scroll bars of a window. Bar 0 is the
    /// horizontal bar and bar 1 the vertical one. The window is the control wrapped by the
    /// HandleRef (or the control owning the handle).
    /// The bars are a horizontal and a vertical ScrollBar laid along the bottom and right edges
    /// of the control, made the first time a bar is set. As the window's own bars do, they report
    /// the user's scrolling to the window as WM_HSCROLL / WM_VSCROLL messages whose wParam holds the
    /// request code in the low word and the thumb position in the high word; the window then moves
    /// the bar with SetScrollPos.
    /// </summary>
    internal static class ScrollApi
    {
      internal const int SB_HORZ = 0;
      internal const int SB_VERT = 1;
      internal const int SIF_RANGE = 1;
      internal const int SIF_PAGE = 2;
      internal const int SIF_POS = 4;
      internal const int SIF_DISABLENOSCROLL = 8;
      internal const int WM_HSCROLL = 0x0114;
      internal const int WM_VSCROLL = 0x0115;

      private static readonly ConditionalWeakTable<Control, WindowBars> windows = new ConditionalWeakTable<Control, WindowBars>();

      /// <summary>
      /// Applies the fields of si named by its mask to the bar and returns the bar's position.
      /// The bar is shown only while its page is smaller than its range (nMax - nMin + 1); with
      /// mask bit 8 it stays shown but disabled instead. The position is kept within
      /// nMin .. nMax - nPage + 1.
      /// </summary>
      public static int SetScrollInfo(HandleRef hWnd, int bar, ScrollInfo si, bool redraw)
      {
        WindowBar b = GetBar(hWnd, bar);
        if (b == null || si == null)
          return 0;
        if ((si.fMask & SIF_RANGE) != 0)
        {
          b.min = si.nMin;
          b.max = System.Math.Max(si.nMin, si.nMax);
        }
        if ((si.fMask & SIF_PAGE) != 0)
          b.page = System.Math.Max(0, si.nPage);
        b.disableNoScroll = (si.fMask & SIF_DISABLENOSCROLL) != 0;
        int pos = b.pos;
        if ((si.fMask & SIF_POS) != 0)
          pos = si.nPos;
        b.Apply(pos, redraw);
        return b.pos;
      }

      /// <summary>
      /// Moves the bar's thumb (clamped as in SetScrollInfo) and returns the previous position.
      /// </summary>
      public static int SetScrollPos(HandleRef hWnd, int bar, int pos, bool redraw)
      {
        WindowBar b = GetBar(hWnd, bar);
        if (b == null)
          return 0;
        int old = b.pos;
        b.Apply(pos, redraw);
        return old;
      }

      private static WindowBar GetBar(HandleRef hWnd, int bar)
      {
        Control window = hWnd.Wrapper as Control;
        if (window == null)
          window = Control.FromHandle(hWnd.Handle);
        if (window == null || window.IsDisposed || (bar != SB_HORZ && bar != SB_VERT))
          return null;
        WindowBars bars = windows.GetValue(window, w => new WindowBars(w));
        return bar == SB_HORZ ? bars.horz : bars.vert;
      }
    }

    /// <summary>
    /// The two bars of one window and their placement along its edges.
    /// </summary>
    private class WindowBars
    {
      internal readonly Control window;
      internal readonly WindowBar horz;
      internal readonly WindowBar vert;

      internal WindowBars(Control window)
      {
        this.window = window;
        horz = new WindowBar(this, new HScrollBar(), ScrollApi.WM_HSCROLL);
        vert = new WindowBar(this, new VScrollBar(), ScrollApi.WM_VSCROLL);
        window.Controls.Add(horz.bar);
        window.Controls.Add(vert.bar);
        window.Resize += delegate { Layout(); };
        Layout();
      }

      /// <summary>
      /// The horizontal bar runs along the bottom and the vertical one along the right edge; when
      /// both are shown the horizontal one stops short of the vertical one.
      /// </summary>
      internal void Layout()
      {
        System.Drawing.Size size = window.ClientSize;
        int h = SystemInformation.HorizontalScrollBarHeight;
        int w = SystemInformation.VerticalScrollBarWidth;
        bool hv = horz.bar.Visible;
        bool vv = vert.bar.Visible;
        horz.bar.SetBounds(0, size.Height - h, System.Math.Max(0, size.Width - (vv ? w : 0)), h);
        vert.bar.SetBounds(size.Width - w, 0, w, System.Math.Max(0, size.Height - (hv ? h : 0)));
      }
    }

    /// <summary>
    /// One bar: the range, page and position as SetScrollInfo knows them, shown on a ScrollBar.
    /// </summary>
    private class WindowBar
    {
      private readonly WindowBars owner;
      internal readonly ScrollBar bar;
      private readonly int message;
      internal int min;
      internal int max;
      internal int page;
      internal int pos;
      internal bool disableNoScroll;

      internal WindowBar(WindowBars owner, ScrollBar bar, int message)
      {
        this.owner = owner;
        this.bar = bar;
        this.message = message;
        bar.Visible = false;
        bar.TabStop = false;
        bar.Scroll += OnBarScroll;
      }

      /// <summary>
      /// True while the page does not cover the whole range.
      /// </summary>
      private bool CanScroll
      {
        get { return page < max - min + 1; }
      }

      /// <summary>
      /// Clamps and stores the position, then shows the range, page and position on the bar.
      /// </summary>
      internal void Apply(int newPos, bool redraw)
      {
        int top = max - System.Math.Max(page - 1, 0);
        if (newPos > top)
          newPos = top;
        if (newPos < min)
          newPos = min;
        pos = newPos;

        // Minimum is lowered first so that neither setter sees Minimum above Maximum.
        bar.Minimum = System.Math.Min(bar.Minimum, min);
        bar.Maximum = max;
        bar.Minimum = min;
        bar.LargeChange = System.Math.Max(page, 1);
        bar.Value = pos;

        bool shown = CanScroll || disableNoScroll;
        bar.Enabled = CanScroll;
        if (bar.Visible != shown)
        {
          bar.Visible = shown;
          owner.Layout();
        }
        if (redraw)
          bar.Invalidate();
      }

      /// <summary>
      /// Sends the user's request to the window as its scroll message, then leaves the thumb
      /// where the window put it with SetScrollPos. ScrollEventType numbers are the Win32 request
      /// codes (0 line up ... 5 thumb track, 8 end scroll).
      /// </summary>
      private void OnBarScroll(object sender, ScrollEventArgs e)
      {
        Control window = owner.window;
        if (window.IsDisposed)
          return;
        int wParam = ((e.NewValue & 0xFFFF) << 16) | ((int)e.Type & 0xFFFF);
        Message m = Message.Create(window.Handle, message, (IntPtr)wParam, IntPtr.Zero);
        window.WindowTarget.OnMessage(ref m);
        e.NewValue = pos;
      }
    }
  }
}
