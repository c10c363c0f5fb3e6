/*
 * Keeps a WPF window on screen: it first clamps the window into the virtual screen that spans all
 * monitors, then nudges it off every taskbar found. GetTaskBarLocationPerScreen derives each
 * taskbar rectangle, in WinForms pixels, from the gap between a monitor's bounds and its working
 * area.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using System.Windows.Forms;

namespace EngineCommon
{
    public static class WindowScreenHelper
    {
        // Moves a window so that it fits into the screen.
        public static void
        moveIntoScreen(this Window window)
        {
            // Top and left are clamped before right and bottom, so a window larger than the
            // virtual screen ends with its right and bottom edges on the virtual screen's, hanging
            // past the left and top.
            if(window.Top < SystemParameters.VirtualScreenTop)
                window.Top = SystemParameters.VirtualScreenTop;

            if(window.Left < SystemParameters.VirtualScreenLeft)
                window.Left = SystemParameters.VirtualScreenLeft;

            if(window.Left + window.Width
                > SystemParameters.VirtualScreenLeft + SystemParameters.VirtualScreenWidth)
            {
                window.Left = SystemParameters.VirtualScreenWidth
                              + SystemParameters.VirtualScreenLeft
                              - window.Width;
            }

            if(window.Top + window.Height
                > SystemParameters.VirtualScreenTop + SystemParameters.VirtualScreenHeight)
            {
                window.Top = SystemParameters.VirtualScreenHeight
                             + SystemParameters.VirtualScreenTop
                             - window.Height;
            }

            // Then push the window off each taskbar area. The window's device-independent WPF
            // units are scaled to the pixels of the WinForms rectangles, and each move back.
            var dpi = System.Windows.Media.VisualTreeHelper.GetDpi(window);
            foreach(var screen in GetTaskBarLocationPerScreen())
            {
                var rect = new Rectangle
                    ((int)(window.Left * dpi.DpiScaleX), (int)(window.Top * dpi.DpiScaleY),
                     (int)(window.Width * dpi.DpiScaleX), (int)(window.Height * dpi.DpiScaleY));
                var monitor = System.Windows.Forms.Screen.FromRectangle(screen).Bounds;

                // At most 24 moves per taskbar: i starts at 25 and the loop stops when the
                // decrement reaches zero, even if overlap remains.
                for(int i = 25; rect.IntersectsWith(screen);)
                {
                    if(--i == 0)
                        break;

                    var intersect = Rectangle.Intersect(screen, rect);

                    // The window moves sideways only when the overlap is narrower than the window
                    // or fully inside the taskbar; a bar at its monitor's left edge pushes right,
                    // otherwise left.
                    if(intersect.Width < rect.Width || screen.Contains(rect))
                    {
                        if(screen.Left == monitor.Left)
                            window.Left += intersect.Width / dpi.DpiScaleX;
                        else window.Left -= intersect.Width / dpi.DpiScaleX;
                    }

                    // Example at 100% scale: a bottom bar 0,1040,1920,40 and a window
                    // 100,880,400,200 overlap in 100,1040,400,40. The width equals the window's,
                    // so there is no sideways move. The height 40 is smaller and the bar is not at
                    // the monitor top, so Top drops by 40 to 840 and the overlap ends.
                    if(intersect.Height < rect.Height || screen.Contains(rect))
                    {
                        if(screen.Top == monitor.Top)
                            window.Top += intersect.Height / dpi.DpiScaleY;
                        else window.Top -= intersect.Height / dpi.DpiScaleY;
                    }

                    // The pixel rectangle is rebuilt from the moved window so the next
                    // intersection test sees the new position.
                    rect.X = (int)(window.Left * dpi.DpiScaleX);
                    rect.Y = (int)(window.Top * dpi.DpiScaleY);
                    rect.Width = (int)(window.Width * dpi.DpiScaleX);
                    rect.Height = (int)(window.Height * dpi.DpiScaleY);
                }
            }
        }

        // +++ !!! If the screen can have 3+ TaskBars, this is wrong. !!!
        static List<Rectangle>
        GetTaskBarLocationPerScreen()
        {
            var rects = new List<Rectangle>();
            foreach(var screen in System.Windows.Forms.Screen.AllScreens)
            {
                // Only monitors whose working area differs from their bounds are taken to have a
                // taskbar.
                if(!screen.Bounds.Equals(screen.WorkingArea))
                {
                    Rectangle rect = new Rectangle();

                    // Absolute values keep the gap positive on monitors left of or above the
                    // primary: bounds left -1920 and working left -1872 give 48.
                    int leftDifference
                        = Math.Abs(Math.Abs(screen.Bounds.Left) - Math.Abs(screen.WorkingArea.Left));

                    int topDifference
                        = Math.Abs(Math.Abs(screen.Bounds.Top) - Math.Abs(screen.WorkingArea.Top));

                    // The right and bottom gaps are what remains of the size after the left or top
                    // gap and the working area: bounds width 1920, left gap 0 and working width
                    // 1872 give 48.
                    int rightDifference
                        = screen.Bounds.Width - leftDifference - screen.WorkingArea.Width;

                    int bottomDifference
                         = screen.Bounds.Height - topDifference - screen.WorkingArea.Height;

                    // Sides are tested left, right, top, bottom, and only the first positive gap
                    // becomes a rectangle spanning that side; with none positive the rectangle
                    // stays empty.
                    if(leftDifference > 0)
                    {
                        rect.X = screen.Bounds.Left;
                        rect.Y = screen.Bounds.Top;
                        rect.Width = leftDifference;
                        rect.Height = screen.Bounds.Height;
                    }
                    else if(rightDifference > 0)
                    {
                        rect.X = screen.WorkingArea.Right;
                        rect.Y = screen.Bounds.Top;
                        rect.Width = rightDifference;
                        rect.Height = screen.Bounds.Height;
                    }
                    else if(topDifference > 0)
                    {
                        rect.X = screen.WorkingArea.Left;
                        rect.Y = screen.Bounds.Top;
                        rect.Width = screen.WorkingArea.Width;
                        rect.Height = topDifference;
                    }
                    else if(bottomDifference > 0)
                    {
                        rect.X = screen.WorkingArea.Left;
                        rect.Y = screen.WorkingArea.Bottom;
                        rect.Width = screen.WorkingArea.Width;
                        rect.Height = bottomDifference;
                    }

                    rects.Add(rect);
                }
            }
            return rects;
        }
    }
}
