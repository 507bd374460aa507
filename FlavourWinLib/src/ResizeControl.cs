/*
 * Draws a gray selection frame with eight grab handles around another control and lets the user
 * move or resize that control by dragging the frame. The frame sits thickness pixels outside the
 * base control on every side. Mouse moves over a handle pick a drag type and cursor, and mouse
 * down records the base control's corners and the start point. Later moves while dragging
 * recompute the corners, clamp them to the parent's client area and apply them to both controls.
 * Mouse up ends the drag and raises the moved and resized events with the base control as sender.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.CompilerServices;

namespace FlavourWinLib
{
	/// <summary>
	/// Raised from OnMouseUp with the framed control, not the frame, as sender.
	/// </summary>
	public delegate void ControlMovedHandler(object sender, EventArgs e);
	public delegate void ControlResizedHandler(object sender, EventArgs e);

	public class ResizeControl : System.Windows.Forms.UserControl
	{
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// The framed control; its Location, Width and Height are read at mouse down and
		/// overwritten on every drag step.
		/// </summary>
		public Control BaseControl;

		/// <summary>
		/// Width of the frame band, side of each square handle, and the smallest width or height a
		/// resize can leave.
		/// </summary>
		private int thickness = 6 ; 
		public bool HasParent = true ;

		/// <summary>
		/// dragging is 1 between a left-button press and its release; dragType 0 means move and 1
		/// to 8 name the handle last hovered, as set in OnMouseMove.
		/// </summary>
		private int nopaint, dragging, dragType ;

		/// <summary>
		/// The base corners are taken at mouse down in parent coordinates; the new corners are
		/// recomputed on each drag step and compared with them on mouse up.
		/// </summary>
		private Point baseTopLeft, baseBottomRight, mouseStart, newTopLeft, newBottomRight ;

		/// <summary>
		/// Handle rectangles in this control's client coordinates, rebuilt on every paint, so hit
		/// tests use the last painted layout.
		/// </summary>
		private Rectangle topLeft, topMiddle, topRight, leftMiddle, rightMiddle, bottomLeft, bottomMiddle, bottomRight ;

		/// <summary>
		/// The control has no parent until the caller adds one, and the mouse handlers read Parent.
		/// </summary>
		public ResizeControl(Control baseControl)
		{
			InitializeComponent();
			BaseControl = baseControl ; 
			this.SetStyle(ControlStyles.UserPaint, true);
			this.SetStyle(ControlStyles.AllPaintingInWmPaint, true) ;
			this.SetStyle(ControlStyles.DoubleBuffer, true) ; 
			// Needs BaseControl already assigned, since it reads its location and size.
			refreshLocation();
			this.Visible = true ; 
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if ( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion

		/// <summary>
		/// Example: a base control at (50,40) sized 100x30 with thickness 6 gives a frame at
		/// (44,34) sized 112x42.
		/// </summary>
		public void refreshLocation()
		{
			this.Location = new Point(BaseControl.Location.X - thickness, BaseControl.Location.Y - thickness);
			this.Height = BaseControl.Height + (thickness * 2);
			this.Width = BaseControl.Width + (thickness * 2) ; 
			this.Refresh() ; 
		}

		/// <summary>
		/// r1 is the whole control and r2 the part over the base control; the selection frame fills
		/// the band between them.
		/// </summary>
		protected override void OnPaint(PaintEventArgs pe)
		{
			if (nopaint == 1) return ; 
			Graphics g = pe.Graphics ;
			Rectangle r1 = new Rectangle(0, 0, this.Width, this.Height) ;
			Rectangle r2 = new Rectangle(thickness, thickness, this.Width - (thickness * 2), this.Height - (thickness * 2)) ;
			ControlPaint.DrawSelectionFrame(g, true, r1, r2, Color.Gray) ;

			topLeft = new Rectangle(0, 0, thickness, thickness) ;
			bottomRight = new Rectangle(this.Width - thickness, this.Height - thickness, thickness, thickness) ;
			topRight = new Rectangle(this.Width - thickness, 0, thickness, thickness) ;
			bottomLeft = new Rectangle(0, this.Height - thickness, thickness, thickness) ;

			// Middle handles are centred with integer halves: width 112 gives x = 56 - 3 = 53.
			topMiddle = new Rectangle(this.Width / 2 - thickness / 2, 0, thickness, thickness) ;
			leftMiddle = new Rectangle(0, this.Height / 2 - thickness / 2, thickness, thickness) ;
			bottomMiddle = new Rectangle(this.Width / 2 - thickness / 2, this.Height - thickness, thickness, thickness) ;
			rightMiddle = new Rectangle(this.Width - thickness, this.Height / 2 - thickness / 2, thickness, thickness) ;

			ControlPaint.DrawGrabHandle(g, topLeft, true, true) ;
			ControlPaint.DrawGrabHandle(g, bottomRight, true, true) ;
			ControlPaint.DrawGrabHandle(g, topRight, true, true) ;
			ControlPaint.DrawGrabHandle(g, bottomLeft, true, true) ;
			ControlPaint.DrawGrabHandle(g, topMiddle, true, true) ;
			ControlPaint.DrawGrabHandle(g, leftMiddle, true, true) ;
			ControlPaint.DrawGrabHandle(g, bottomMiddle, true, true) ;
			ControlPaint.DrawGrabHandle(g, rightMiddle, true, true) ;

			// The frame goes to the front and then the base control above it, so the base control
			// covers the frame's interior; any OnPaint that runs while nopaint is 1 returns at
			// once.
			this.BringToFront() ; 
			nopaint = 1;

			
			BaseControl.BringToFront();
			nopaint = 0;
		}
		
		protected override void OnMouseMove(MouseEventArgs e)
		{
			// Corners are tested before middles, so where a small control makes them overlap, for
			// example width 12 with thickness 6, the corner wins.
			if (dragging == 0)
			{
				Point p = this.PointToClient(Cursor.Position) ; 
				if (topLeft.Contains(p)) 
				{
					this.Cursor = Cursors.SizeNWSE ;
					dragType = 1 ; 
				} 
				else if (bottomRight.Contains(p)) 
				{
					this.Cursor = Cursors.SizeNWSE ;  
					dragType = 2 ; 
				}
				else if (topRight.Contains(p)) 
				{
					this.Cursor = Cursors.SizeNESW ; 
					dragType = 3 ; 
				}
				else if (bottomLeft.Contains(p)) 
				{
					this.Cursor = Cursors.SizeNESW ; 
					dragType = 4 ; 
				}
				else if (topMiddle.Contains(p)) 
				{
					this.Cursor = Cursors.SizeNS ;  
					dragType = 5 ; 
				}
				else if (bottomMiddle.Contains(p)) 
				{
					this.Cursor = Cursors.SizeNS ; 
					dragType = 6 ; 
				}
				else if (leftMiddle.Contains(p)) 
				{
					this.Cursor = Cursors.SizeWE ; 
					dragType = 7 ; 
				}
				else if (rightMiddle.Contains(p)) 
				{
					this.Cursor = Cursors.SizeWE ; 
					dragType = 8 ; 
				}
				else
				{
					this.Cursor = Cursors.SizeAll ;
					dragType = 0 ;
				}
			}
			else if (dragging == 1)
			{
				// Each step starts from the corners recorded at mouse down, so the drag offset is
				// measured from the press, not added up.
				newTopLeft = baseTopLeft ; 
				newBottomRight = baseBottomRight ;
				// Example: a press at (200,100) and the cursor now at (215,95) gives relDragX 15
				// and relDragY -5.
				Point p = this.Parent.PointToClient(Cursor.Position) ;
				int relDragX = p.X - mouseStart.X ;
				int relDragY = p.Y - mouseStart.Y ; 
				switch (dragType) 
				{
					// A move keeps the size and shifts the whole rectangle back inside the parent;
					// the bottom and right clamps run before the zero clamps, so a control larger
					// than the parent ends up at 0.
					case 0: 
						newTopLeft = new Point(baseTopLeft.X + relDragX, baseTopLeft.Y + relDragY) ;
						if (newTopLeft.Y + BaseControl.Height > BaseControl.Parent.ClientRectangle.Height) newTopLeft.Y = BaseControl.Parent.ClientRectangle.Height - BaseControl.Height ; 
						if (newTopLeft.Y < 0) newTopLeft.Y = 0 ;
						if (newTopLeft.X + BaseControl.Width > BaseControl.Parent.ClientRectangle.Width) newTopLeft.X = BaseControl.Parent.ClientRectangle.Width - BaseControl.Width ; 
						if (newTopLeft.X < 0) newTopLeft.X = 0 ; 
						newBottomRight = new Point(newTopLeft.X + BaseControl.Width, newTopLeft.Y + BaseControl.Height) ;
						break ; 
					case 1:
						newTopLeft = new Point(baseTopLeft.X + relDragX, baseTopLeft.Y + relDragY) ; 
						break ; 
					case 2:
						newBottomRight = new Point(baseBottomRight.X + relDragX, baseBottomRight.Y + relDragY) ; 
						break ; 
					// Top-right handle: the vertical offset moves the top edge and the horizontal
					// offset moves the right edge.
					case 3:	
						newTopLeft = new Point(baseTopLeft.X, baseTopLeft.Y + relDragY) ; 
						newBottomRight = new Point(baseBottomRight.X + relDragX, baseBottomRight.Y) ; 
						break ; 
					case 4:	
						newTopLeft = new Point(baseTopLeft.X + relDragX, baseTopLeft.Y) ; 
						newBottomRight = new Point(baseBottomRight.X, baseBottomRight.Y + relDragY) ; 
						break ; 
					case 5:	
						newTopLeft = new Point(baseTopLeft.X, baseTopLeft.Y + relDragY) ;
						break ;
					case 6:	
						newBottomRight = new Point(baseBottomRight.X, baseBottomRight.Y + relDragY) ; 
						break ;
					case 7:	
						newTopLeft = new Point(baseTopLeft.X + relDragX, baseTopLeft.Y) ; 
						break ;
					case 8:	
						newBottomRight = new Point(baseBottomRight.X + relDragX, baseBottomRight.Y) ; 
						break ;
								
				}

				// Edge clamps apply to every drag type; the minimum-size rule then moves the
				// bottom or right edge. Example: left edge dragged to 150 past a right edge at 140
				// gives a right edge of 156.
				if (newTopLeft.X < 0) newTopLeft.X = 0 ; 
				if (newTopLeft.Y < 0) newTopLeft.Y = 0 ; 
				if (newBottomRight.X > BaseControl.Parent.ClientRectangle.Width) newBottomRight.X = BaseControl.Parent.ClientRectangle.Width ; 
				if (newBottomRight.Y > BaseControl.Parent.ClientRectangle.Height) newBottomRight.Y = BaseControl.Parent.ClientRectangle.Height ; 
				if (newBottomRight.X - newTopLeft.X < thickness) newBottomRight.X = newTopLeft.X + thickness ; 
				if (newBottomRight.Y - newTopLeft.Y < thickness) newBottomRight.Y = newTopLeft.Y + thickness ; 
				BaseControl.Location = newTopLeft ; 
				BaseControl.Width = newBottomRight.X - newTopLeft.X ; 
				BaseControl.Height = newBottomRight.Y - newTopLeft.Y ; 
				// Same offset as refreshLocation, so the frame stays thickness pixels outside the
				// base control.
				this.Location = new Point(newTopLeft.X - thickness, newTopLeft.Y - thickness);	
				this.Width = (newBottomRight.X - newTopLeft.X) + (thickness * 2);
				this.Height = (newBottomRight.Y - newTopLeft.Y) + (thickness * 2);
				// The parent is repainted to clear the frame from its old position.
				this.Parent.Refresh(); 
				this.Refresh();
				BaseControl.Refresh(); 
			}
		}

		/// <summary>
		/// Only the left button starts a drag, so releases of other buttons stop at the guard in
		/// OnMouseUp.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				dragging = 1 ;
				baseTopLeft = BaseControl.Location ;
				baseBottomRight = new Point(BaseControl.Location.X + BaseControl.Width, BaseControl.Location.Y +  BaseControl.Height) ;
				newTopLeft = baseTopLeft ; 
				newBottomRight = baseBottomRight ; 
				// Taken in parent coordinates, so moving the frame during the drag does not shift
				// this reference point.
				mouseStart = this.Parent.PointToClient(Cursor.Position) ;
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			// Only the release that ends a drag compares corners; the others would compare
			// those of the last drag again.
			if (dragging == 0) return ;
			dragging = 0 ; 
			// Moved is raised only when the top-left changed; resized is raised when either corner
			// changed, so a plain move raises both. Either is raised only when subscribed.
			if (newTopLeft != baseTopLeft) 
				controlMovedHandler?.Invoke(BaseControl, new EventArgs()) ; 
			if ((newTopLeft != baseTopLeft) || (newBottomRight != baseBottomRight))
				controlResizedHandler?.Invoke(BaseControl, new EventArgs()) ; 
		}

		#region ControlMovedEvent
		private ControlMovedHandler controlMovedHandler ; 
		public event ControlMovedHandler ControlMoved 
		{
			// Synchronized makes add and remove lock on this instance; OnMouseUp reads the field
			// without that lock.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add 
			{
				controlMovedHandler += value ; 
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove 
			{
				controlMovedHandler -= value ; 
			}
		}
		#endregion

		#region ControlResizedEvent
		private ControlResizedHandler controlResizedHandler ; 
		public event ControlResizedHandler ControlResized 
		{
			// Same locking as ControlMoved, on the same instance lock.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add 
			{
				controlResizedHandler += value ; 
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove 
			{
				controlResizedHandler -= value ; 
			}
		}
		#endregion

	}
}
