/*
 * Adds Form extension methods for bringing a form forward, placing it and sizing it to its
 * contents. BringToFront2 moves the work to the UI thread and relies on Show2. Show2 moves a form
 * back into view when it first appears at (0,0), when it is hidden on a different screen from its
 * owner, or when ScreenUtils judges it off screen. It then centres the form on its owner or a
 * screen through the CenterOn overloads. htForms records which forms Show2 has already seen.
 */
using System.Windows.Forms;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Drawing;

namespace Quarelix.Core.UI
{
	public static class FormEx
	{
		/// <summary>
		/// From another thread, the method posts itself through BeginInvoke only when the handle
		/// exists and the form is not disposed, and it swallows any exception.
		/// </summary>
		public static void BringToFront2(this Form f)
		{			
			if (f == null)
				return;			
			
			if (f.InvokeRequired)
			{			
				try
				{
					if (f.IsHandleCreated && !f.IsDisposed)
						f.BeginInvoke(callBringToFront2, new Object[]{f});
				}
				catch
				{
				}
			}
			else
			{
				f.Show2();

				if (f.WindowState == FormWindowState.Minimized)
				{					
					f.WindowState = FormWindowState.Normal;
				}
				f.Activate();
				f.BringToFront();
				f.Focus();
			}
		}

		private static Action<Form> callBringToFront2 = new Action<Form>(f => BringToFront2(f));

		/// <summary>
		/// Entries are removed on Disposed, so disposed forms do not stay in the table.
		/// </summary>
		private static Hashtable htForms = new Hashtable();

		public static void Show2(this Form f)
		{		    
			Rectangle r = Rectangle.Empty;		

			if (f.WindowState == FormWindowState.Minimized)
				r = f.RestoreBounds;
			else
				r = f.Bounds;

			// On later calls, a hidden form with an owner moves only when ScreenUtils.MostOverlap
			// places the form and its owner on different screens.
			bool needToMove = false;

			// first time called for this window
			if (htForms[f] == null)
			{
				htForms[f] = f;
				f.Disposed += (sender, e) =>
					{
						htForms.Remove(f);
					};
				// this is required when a window was moved off screen
				needToMove = f.Location == Point.Empty;
			}
			else
			{
				if (!f.Visible)
				{
					Form parent = f.Owner;

					if (parent != null)
					{
						Rectangle r2 = Rectangle.Empty;
						if (parent.WindowState == FormWindowState.Minimized)
							r2 = parent.RestoreBounds;
						else
							r2 = parent.Bounds;

						needToMove = ScreenUtils.MostOverlap(r) != ScreenUtils.MostOverlap(r2);
					}
				}
			}

			// When the owner is missing or disposed, the form is centred on the screen it overlaps
			// most.
			if (needToMove || !ScreenUtils.IsOnScreen(r, .6))
			{
				Form parent = f.Owner;

				if (parent != null && !parent.IsDisposed)
				{
					f.CenterOn(parent);
				}
				else
				{
					Screen s = ScreenUtils.MostOverlap(r);
					f.CenterOn(s);
				}
			}

			if (f.WindowState == FormWindowState.Minimized)
			{
				f.WindowState = FormWindowState.Normal;
				f.Activate();
			}

			f.Show();
			f.Focus();			
		}

		/// <summary>
		/// A Form host is measured from its Location, and any other control from its screen origin.
		/// For example, a host at (100,100) sized 800x600 with a 400x300 form gives (300,250),
		/// before the FitOnScreen offset is added.
		/// </summary>
		public static void CenterOn(this Form f, Control host)
		{
			f.StartPosition = FormStartPosition.Manual;

			int x, y;
			int w, h;

			if (f.WindowState == FormWindowState.Minimized)
			{
				Rectangle r1 = f.RestoreBounds;
				w = r1.Width;
				h = r1.Height;
			}
			else
			{
				Size size = f.Size;
				w = size.Width;
				h = size.Height;
			}

			if (host == null)
			{
				Rectangle r1 = Screen.PrimaryScreen.WorkingArea;
				x = r1.X + ((r1.Width - w) / 2);
				y = r1.Y + ((r1.Height - h) / 2);
				f.Location = new Point(x, y);
			}
			else
			{
				Point p = (host is Form) ? host.Location : host.PointToScreen(Point.Empty);
				x = p.X + ((host.Width - w) / 2);
				y = p.Y + ((host.Height - h) / 2);
				f.Location = new Point(x, y);
			}

			Point p2 = ScreenUtils.FitOnScreen(x, y, w, h);
			// move the form to the left if necessary, otherwise the title bar is off to the right
			f.Location = new Point(x + p2.X, y + p2.Y);
		}

		/// <summary>
		/// No fit adjustment is made. A working area of (0,0,1920,1040) and an 800x600 form give
		/// (560,220).
		/// </summary>
		public static void CenterOn(this Form f, Screen s)		
		{
			Size size = Size.Empty;
			if (f.WindowState == FormWindowState.Minimized)
				size = f.RestoreBounds.Size;
			else
				size = f.Size;

			int w = size.Width;
			int h = size.Height;

			Rectangle r1 = s.WorkingArea;

			int x = r1.X + ((r1.Width - w) / 2);
			int y = r1.Y + ((r1.Height - h) / 2);
			
			f.Location = new Point(x, y);		
		}

		/// <summary>
		/// Width is the widest Fill child plus the summed Left and Right widths, and height is
		/// worked out the same way with Top and Bottom. Each is then raised to fit any single child
		/// and capped at 90% of the working area. For example, fill 300x200, a left panel 100 wide
		/// and a top bar 50 high give 400x250.
		/// </summary>
		public static Size PackSize(this Form f)
		{
			List<Control> lstLeftRight = Find(f, DockStyle.Left, DockStyle.Right);
			List<Control> lstTopBottom = Find(f, DockStyle.Top, DockStyle.Bottom);									
			List<Control> lstFill = Find(f, DockStyle.Fill);
						
			// get the preferred sizes
			Hashtable htPreferredSize = new Hashtable();
			foreach (Control c1 in f.Controls)
			{
				htPreferredSize[c1] = c1.PreferredSize;
			}
			
			int maxFillHeight = 0, maxFillWidth = 0;
			foreach (Control c1 in lstFill)
			{
				Size preferredSize = (Size)htPreferredSize[c1];
				if (preferredSize.Height > maxFillHeight) maxFillHeight = preferredSize.Height;
				if (preferredSize.Width > maxFillWidth) maxFillWidth = preferredSize.Width;				
			}
			
			foreach (Control c1 in lstLeftRight)
			{
				Size preferredSize = (Size)htPreferredSize[c1];
				maxFillWidth += preferredSize.Width;
			}
			
			foreach (Control c1 in lstTopBottom)
			{
				Size preferredSize = (Size)htPreferredSize[c1];
				maxFillHeight += preferredSize.Height;
			}

			foreach (Control c in f.Controls)
			{
				Size preferredSize = (Size)htPreferredSize[c];
				if (preferredSize.Width > maxFillWidth) maxFillWidth = preferredSize.Width;
				if (preferredSize.Height > maxFillHeight) maxFillHeight = preferredSize.Height;
			}

			Form owner = (f.Owner != null ? f.Owner : f);						
			Screen screen = Screen.FromControl(owner);

			int screenWidth = Math.Min(maxFillWidth, (int)(screen.WorkingArea.Width * .9));
			int screenHeight = Math.Min(maxFillHeight, (int)(screen.WorkingArea.Height * .9));
			
			return new Size(screenWidth, screenHeight);
		}

		/// <summary>
		/// The extras are added after the 90% cap, so the result can exceed it.
		/// </summary>
		public static void Pack(this Form f, int extraWidth = 0, int extraHeight = 0)
		{
			Size s = f.PackSize();
			s.Width += extraWidth;
			s.Height += extraHeight;
			f.ClientSize = s;
		}
		
		/// <summary>
		/// Searches only the form's direct children.
		/// </summary>
		private static List<Control> Find(Form f, params DockStyle[] ds)
		{
			List<Control> list = new List<Control>();

			foreach (Control c1 in f.Controls)
			{								
				if (new List<DockStyle>(ds).Contains(c1.Dock))
					list.Add(c1);
			}
			return list;
		}
	}
}
