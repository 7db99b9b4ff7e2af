/*
 * Provides a user control that shows a window onto a larger virtual canvas and drives the native
 * scroll bars itself. VirtualSize holds the canvas size and Position the top-left offset.
 * SetVirtualSizeNoInvalidate clamps the offset and sets each bar's range and page, and OnResize
 * repeats this whenever the client size changes. WndProc takes the horizontal and vertical scroll
 * messages, works out the new offset from the request code in the low word, moves the bar and
 * raises ScrollEvent with a ScrollEventArgsExt holding the old and new values. SetGDIStyle and
 * Set3DStyle switch the painting flags between GDI drawing and a DirectX renderer.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace CADImport.FaceModule
{
  /// <summary>
  /// Summary description for CADPictureBox.
  /// </summary>
  public class CADPictureBox : System.Windows.Forms.UserControl
  {
    /// <summary>
    /// SetGDIStyle clears this flag; xnaStyle holds the flags that Set3DStyle turns on.
    /// </summary>
    public static ControlStyles gdiStyle = ControlStyles.ResizeRedraw;
    public static ControlStyles xnaStyle = ControlStyles.Opaque | ControlStyles.ResizeRedraw 
        | ControlStyles.AllPaintingInWmPaint;

    private System.ComponentModel.Container components = null;
    private System.Drawing.Size _VirtualSize;
    /// <summary>
    /// Top-left offset into the virtual canvas. SetPositionNoInvalidate keeps it between 0 and the
    /// canvas size less the client size, while the scroll handlers write it directly.
    /// </summary>
    internal System.Drawing.Point position;

    /// <summary>
    /// Only read and written through DoubleBuffering; it is separate from the inherited
    /// DoubleBuffered that the style methods switch.
    /// </summary>
    private bool doubleBuffering = true;
    public event ScrollEventHandlerExt ScrollEvent;

    /// <summary>
    /// Raises ScrollEvent when a handler is attached; the scroll handlers call it after position
    /// and the bar have been updated.
    /// </summary>
    public void OnScroll(object sender, ScrollEventArgsExt e)
    {
      if (ScrollEvent != null)  ScrollEvent(sender, e);
    }

    public Size VirtualSize
    {
      get  { return _VirtualSize; }
      // Setting the size re-clamps Position and rebuilds both bars without repainting.
      set  { SetVirtualSizeNoInvalidate(value); }
    }

    public bool DoubleBuffering
    {
      get  { return doubleBuffering; }
      set  { doubleBuffering = value; }
    }

    /// <summary>
    /// Editing in this box keeps moves horizontal or vertical while set.
    /// </summary>
    public bool Ortho { get; set; }

    /// <summary>
    /// The drawing grid that CADImage.Draw shows and snaps to while it is active.
    /// </summary>
    public Grid Grid { get; } = new Grid();

    /// <summary>
    /// 2 by 2 pixels for any border style except None; the setter ignores its value.
    /// </summary>
    public Size BorderSize
    {
      get  
      {
        if (BorderStyle == BorderStyle.None)
          return Size.Empty;
        return new Size(2, 2); 
      }
      set {}
    }

    public void SetGDIStyle()
    {
        //Set style for Win32 window
        SetStyle(ControlStyles.Opaque, false);
        // In GDI mode, WinForms double buffering is on, Opaque is off and ResizeRedraw is off.
        DoubleBuffered = true; // GDI
        SetStyle(gdiStyle, false);
    }

    public void Set3DStyle()
    {
        //Set style for DirectX window
        SetStyle(ControlStyles.OptimizedDoubleBuffer, false);
        // A DirectX surface paints the whole client area itself. Buffering is therefore off, and
        // the control is marked opaque with all painting in WM_PAINT, so WinForms does not erase
        // the background.
        DoubleBuffered = false; // DirectX
        SetStyle(xnaStyle, true);
    }

    public CADPictureBox()
    {
        doubleBuffering = true; 
        BackColor = Color.Black;
        // The control starts in GDI mode; Set3DStyle must be called to switch modes.
        SetGDIStyle();
        this.InitializeComponent();
    }

    public Point Position
    {
      get { return position; } 
      set { SetPositionNoInvalidate(value); } 
    }

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      if( disposing )
      {
        if (components != null)
        {
          components.Dispose();
        }
      }
      base.Dispose( disposing );
    }

    #region Component Designer generated code
    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
    }
    #endregion

    public void SetVirtualSizeNoInvalidate(Size value)
    {
        _VirtualSize = value;
        // The position is clamped to the new size before the bars are rebuilt.
        SetPositionNoInvalidate(position);

        // Each bar runs from 0 to the larger of client and canvas size, less one, with a page
        // equal to the client size. Example: height 300 and canvas 1000 give 0 to 999 with page
        // 300, so the thumb stops at 700, the same limit SetPositionNoInvalidate uses. A canvas of
        // 200 gives 0 to 299, and one page covers it all.
        Native.ScrollInfo SI =  new Native.ScrollInfo();
        SI.fMask = 3;
        SI.nMin = 0;
        SI.nMax = System.Math.Max(this.Height, _VirtualSize.Height) - 1;
        SI.nPage = this.Height;
        Native.ScrollApi.SetScrollInfo(new HandleRef(this, this.Handle), 1, SI, true);

        SI.fMask = 3;
        SI.nMin = 0;
        SI.nMax = System.Math.Max(this.Width, _VirtualSize.Width) - 1;
        SI.nPage = this.Width;
        Native.ScrollApi.SetScrollInfo(new HandleRef(this, this.Handle), 0, SI, true);
    }

    public void SetPositionNoInvalidate(Point value)
    {
      position = value;
      // The upper limits are applied before the zero floor. For example, a canvas width of 300
      // against a client width of 500 first gives -200 and then 0.
      if (position.X > _VirtualSize.Width - this.Width)
        position.X = _VirtualSize.Width - this.Width;
      if (position.Y > _VirtualSize.Height - this.Height)
        position.Y = _VirtualSize.Height - this.Height;
      if (position.X < 0) position.X = 0;
      if (position.Y < 0) position.Y = 0;
      Native.ScrollApi.SetScrollPos(new HandleRef(this, this.Handle), 0, position.X, false);
      Native.ScrollApi.SetScrollPos(new HandleRef(this, this.Handle), 1, position.Y, false);
    }

    internal void SetScrollPosition(int pos, byte ScrollBar)
    {
        Native.ScrollApi.SetScrollPos(new HandleRef(this, this.Handle), (int)ScrollBar, pos, false);
    }

    private void WmHScroll(ref Message m)
    {
      Point pt = position;
      // n is the largest offset the step requests may reach; it is never negative.
      int n = System.Math.Max(0, _VirtualSize.Width - this.Width);
      // The cast through long keeps only the low 32 bits of the message parameter, which hold the
      // request code and the thumb position.
      int wParam = (int)(long)m.WParam;
      int sc = LowWord(wParam);
      int sbPos = HighWord(wParam);

      ScrollEventArgsExt seet = CreateScrollEventArgs(sc);
      seet.oldValue = position.X;            
      seet.scrollOrientation = ScrollOrientation.HorizontalScroll;

      // GetScroll decodes the request from the message again, using the canvas width less the
      // window width, but not below zero, as the upper limit.
      pt.X = GetScroll(m, pt.X, n);

      // The value is assigned directly, so a thumb position is not clamped. Nothing repaints here;
      // only the position and the bar change, and any redraw is left to ScrollEvent handlers.
      position.X = pt.X;
      seet.NewValue = pt.X;
      SetScrollPosition(pt.X, 0);
      OnScroll(this, seet);
    } 

    private void WmVScroll(ref Message m)
    {
      Point pt = position;
      int n = System.Math.Max(0, _VirtualSize.Height - this.Height);
      int wParam = (int)(long)m.WParam;

      int sc = LowWord(wParam);
      int sbPos = HighWord(wParam);

      ScrollEventArgsExt seet = CreateScrollEventArgs(sc);
      seet.oldValue = position.Y;            
      seet.scrollOrientation = ScrollOrientation.VerticalScroll;

      pt.Y = GetScroll(m, pt.Y, n);

      position.Y = pt.Y;
      seet.NewValue = pt.Y;
      SetScrollPosition(pt.Y, 1);
      OnScroll(this, seet);
    } 

    /// <summary>
    /// Maps the request code to an event type: 0 to 3 are small and large steps, 4 and 5 both
    /// become ThumbTrack, 6 and 7 become First and Last, and any other code becomes ThumbPosition.
    /// </summary>
    private ScrollEventArgsExt CreateScrollEventArgs(int sc)
    {
      switch (sc)
      {
        case 0: return new ScrollEventArgsExt(ScrollEventType.SmallDecrement);
        case 1: return new ScrollEventArgsExt(ScrollEventType.SmallIncrement);
        case 2: return new ScrollEventArgsExt(ScrollEventType.LargeDecrement);
        case 3: return new ScrollEventArgsExt(ScrollEventType.LargeIncrement);
        case 4: return new ScrollEventArgsExt(ScrollEventType.ThumbTrack);
        case 5: return new ScrollEventArgsExt(ScrollEventType.ThumbTrack);
        case 6: return new ScrollEventArgsExt(ScrollEventType.First);
        case 7: return new ScrollEventArgsExt(ScrollEventType.Last);
        default: return new ScrollEventArgsExt(ScrollEventType.ThumbPosition);
      }
    } 

    /// <summary>
    /// Steps i by 5 for codes 0 and 1 and by 100 for codes 2 and 3, holding it between 0 and j.
    /// Codes 4 and 5 take the thumb position from the high word as it stands, and any other code
    /// returns i unchanged. Example: with i 98, j 100 and code 1, 98 is not below 95, so the result
    /// is 100.
    /// </summary>
    private int GetScroll(Message m, int i, int j)
    {
      int sc = LowWordFromPointer(m.WParam);
      switch (sc)
      {
        case 0:
            if (i > 5)
                i -= 5;
            else
                i = 0;
          break;

        case 1:
          if (i < j - 5)
            i += 5;
          else
            i = j;
          break;

        case 2:
          if (i > 100)
            i -= 100;
          else
            i = 0;
          break;

        case 3:
          if (i < j - 100)
            i += 100;
          else
            i = j;
          break;

        case 4:
        case 5:
          i = HighWordFromPointer(m.WParam);
          break;
      }
      return i;
    } 

    /// <summary>
    /// Works out a new value from a request code, thumb position pos, old value and maximum, writes
    /// it to seet.NewValue and returns it. Codes 4 and 5 use pos, code 7 uses max, and code 1 steps
    /// by 5 up to max.
    /// </summary>
    private int GetScroll2(int sc, int pos, int oldi, int max, ScrollEventArgsExt seet)
    {
      int i = oldi;
      int ss = 10;
      switch (sc)
      {
        case 0:
          i = oldi - 5; //SmallDecrement
          break;

        case 1:
          if (oldi < max - 5)
            i = oldi + 5;
          else
            i = max;
          break;

        case 2:
          ss = System.Math.Min(10, max + 1);
          if (oldi <= ss)
            i = 0;
          else
            i = oldi - ss;
          break;

        case 3:
          ss = System.Math.Min(10, max + 1); 
          if (oldi <= ss)
            i = 0;
          else
            i = oldi + ss;
          break;

        case 4:
        case 5:
          i = pos;
          break;

        case 6:
          i = sc;
          break;

        case 7:
          i = max;
          break;
      }
      seet.NewValue = i;
      return i;
    } 

    protected override void OnResize(EventArgs e)
    {
      // Re-applying the current virtual size refits the bar pages and the clamp to the new client
      // size before Resize handlers run.
      SetVirtualSizeNoInvalidate(_VirtualSize);
      base.OnResize(e);
    } 

    protected override void WndProc(ref Message m)
    {
      switch (m.Msg)
      {
        // Both scroll messages are handled here alone and are not passed on to the base WndProc.
        case 0x0114: WmHScroll(ref m); break;
        case 0x0115: WmVScroll(ref m); break;
        default: base.WndProc(ref m); break;
      }
    } 

    /// <summary>
    /// Example: 3276805, which is 50 times 65536 plus 5, gives 5 here and 50 from HighWord.
    /// </summary>
    internal static int LowWord(int word)
    {
      return word & 0xFFFF;
    }

    internal static int HighWord(int word)
    {
      // The mask after the shift drops sign bits, so a negative value still yields 0 to 65535.
      return (word >> 0x10) & 0xFFFF;
    }

    internal static int LowWordFromPointer(IntPtr word)
    {
      return LowWord((int)(long)word);
    }

    internal static int HighWordFromPointer(IntPtr word)
    {
      return HighWord((int)(long)word);
    }
  }

  /// <summary>
  /// Values a constructor does not receive stay -1 for the old and new values and the enum default
  /// for the orientation. NewValue can be set, and CADPictureBox writes the internal fields
  /// directly.
  /// </summary>
  public class ScrollEventArgsExt : EventArgs
  {
    private readonly ScrollEventType scrollType;

    internal int newValue;
    internal int oldValue;
    internal ScrollOrientation scrollOrientation;

    public ScrollEventArgsExt(ScrollEventType type)
    {
      this.oldValue = -1;
      this.scrollType = type;
      this.newValue = -1;
    }

    public ScrollEventArgsExt(ScrollEventType type, int newValue)
    {
      this.oldValue = -1;
      this.scrollType = type;
      this.newValue = newValue;
    }

    public ScrollEventArgsExt(ScrollEventType type, int oldValue, int newValue)
    {
      this.oldValue = -1;
      this.scrollType = type;
      this.newValue = newValue;
      this.oldValue = oldValue;
    }

    public ScrollEventArgsExt(ScrollEventType type, int newValue, ScrollOrientation scroll)
    {
      this.oldValue = -1;
      this.scrollType = type;
      this.newValue = newValue;
      this.scrollOrientation = scroll;
    }

    public ScrollEventArgsExt(ScrollEventType type, int oldValue, int newValue, ScrollOrientation scroll)
    {
      this.oldValue = -1;
      this.scrollType = type;
      this.newValue = newValue;
      this.scrollOrientation = scroll;
      this.oldValue = oldValue;
    }

    public int NewValue
    {
      get { return this.newValue; }
      set { this.newValue = value; }
    }
        
    public int OldValue
    {
      get  {  return this.oldValue;  }
    }

    public ScrollOrientation ScrollOrientation
    {
      get  { return this.scrollOrientation; }
    }

    public ScrollEventType Type
    {
      get { return this.scrollType; }
    }

  }
}
