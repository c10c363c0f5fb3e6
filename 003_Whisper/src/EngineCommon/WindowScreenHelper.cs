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
            // First clamp to the virtual desktop bounds spanning all monitors; the right and
            // bottom checks come after so they win for oversized windows.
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

            // Then push the window off each taskbar area. Device-independent WPF units are
            // compared with pixel rectangles from WinForms.
            foreach(var screen in GetTaskBarLocationPerScreen())
            {
                var rect = new Rectangle
                    ((int)window.Left, (int)window.Top, (int)window.Width, (int)window.Height);

                // At most 24 steps per taskbar, so a window that can never clear it does not loop
                // forever.
                for(int i = 25; rect.IntersectsWith(screen);)
                {
                    if(--i == 0)
                        break;

                    var intersect = Rectangle.Intersect(screen, rect);

                    // The window moves sideways only when the overlap is narrower than the window
                    // or fully inside the taskbar; a bar at x 0 pushes right, otherwise left.
                    if(intersect.Width < window.Width || screen.Contains(rect))
                    {
                        if(screen.Left == 0)
                            window.Left += intersect.Width;
                        else window.Left -= intersect.Width;
                    }

                    if(intersect.Height < window.Height || screen.Contains(rect))
                    {
                        if(screen.Top == 0)
                            window.Top += intersect.Height;
                        else window.Top -= intersect.Height;
                    }

                    // The rectangle is rebuilt after each move so the next intersection test uses
                    // the new position.
                    rect.X = (int)window.Left;
                    rect.Y = (int)window.Top;
                    rect.Width = (int)window.Width;
                    rect.Height = (int)window.Height;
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
                // A screen whose working area equals its bounds has no docked taskbar and adds
                // nothing.
                if(!screen.Bounds.Equals(screen.WorkingArea))
                {
                    Rectangle rect = new Rectangle();

                    // The difference of absolute values assumes both edges share a sign; with a
                    // 1920 wide monitor at x -1920 and a 40 px left bar, the result is 40.
                    int leftDifference
                        = Math.Abs(Math.Abs(screen.Bounds.Left) - Math.Abs(screen.WorkingArea.Left));

                    int topDifference
                        = Math.Abs(Math.Abs(screen.Bounds.Top) - Math.Abs(screen.WorkingArea.Top));

                    int rightDifference
                        = screen.Bounds.Width - leftDifference - screen.WorkingArea.Width;

                    int bottomDifference
                         = screen.Bounds.Height - topDifference - screen.WorkingArea.Height;

                    // Only one edge is picked, in left, right, top, bottom order, so each screen
                    // yields one rectangle.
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
