/*
 * Paints the panel as a rounded rectangle on its parent's background colour, drawing shapes
 * through ExtendedGraphics. It can add a soft shadow, a gradient header band, a border and header
 * text. All drawing happens in OnPaint in that order, so later layers cover earlier ones.
 * OnPaintBackground is left empty because OnPaint clears the surface itself. The properties only
 * store values, and a change shows on the next repaint.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace CustomControlLibrary
{
    public partial class RoundedPanel : Panel
    {
        #region Constructor

        public RoundedPanel()
        {
            InitializeComponent();
            // Double buffering keeps the layered fills from flickering. The Resize handler
            // invalidates because every shape is sized from Width and Height.
            DoubleBuffered = true;
            Paint += RoundedPanel_Paint;
            Resize += RoundedPanel_Resize;
            // This runs after InitializeComponent has set Name, so the header text starts as that
            // name.
            _ht = this.Name;
            BorderStyle = BorderStyle.None;
            BackColor = Color.White;
        }

        #endregion

        #region Events

        private void RoundedPanel_Resize(object sender, EventArgs e)
        {
            this.Invalidate();
        }

        private void RoundedPanel_Paint(object sender, PaintEventArgs e)
        {

        }

        #endregion

        #region Paint

        private int _rcs=4;
        private bool _shadow=true; 
        private Color _bc=Color.Gray;
        private Color _hc=Color.FromArgb(217,232,255);
        private Color _hc2=Color.FromArgb(80,217,232,255);
        private int _hh = 24; 
        private Font _hf=new Font("Georgia",9,FontStyle.Bold); 
        private string _ht; 

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.Clear(Parent.BackColor);
            ExtendedGraphics.ExtendedGraphics eg = new ExtendedGraphics.ExtendedGraphics(e.Graphics);

            // shadow 
            if (_shadow)
            {
                using (SolidBrush sb = new SolidBrush(Color.FromArgb(30, Color.Gray)))
                {
                    // Four translucent copies, offset by 1 to 4 pixels, overlap so the shadow
                    // darkens where more copies stack. Shapes are Width - 4 wide so the copy at
                    // offset 4 ends at the control's edge. For Width 200, that copy spans x 4-200
                    // while the panel body spans 0-196.
                    eg.FillRoundRectangle(sb,1,1,Width - 4,Height-4,_rcs);
                    eg.FillRoundRectangle(sb,2,2,Width - 4,Height-4,_rcs);
                    eg.FillRoundRectangle(sb,3,3,Width - 4,Height-4,_rcs);
                    eg.FillRoundRectangle(sb,4,4,Width - 4,Height-4,_rcs);
                }
            }

            // main
            using (SolidBrush sb = new SolidBrush(BackColor))
            {
                eg.FillRoundRectangle(sb,0,0,Width - 4,Height-4,_rcs);
            }

            // header
            if (_hh > 0 && _hc != Color.Transparent)
            {
                // The gradient runs vertically, from HeaderColor2 at the top to HeaderColor, over
                // HeaderHeight pixels.
                using (LinearGradientBrush linGrBrush = new LinearGradientBrush(new Rectangle(0,0,3,_hh),_hc2,_hc,90))
                {
                    // The header is filled _rcs pixels taller than HeaderHeight. The following
                    // BackColor strip then repaints rows HeaderHeight to HeaderHeight + _rcs,
                    // leaving square corners under the rounded top ones. With 24 and 4, the fill
                    // covers rows 0-28 and the strip covers rows 24-28.
                    eg.FillRoundRectangle(linGrBrush, 0, 0, Width-4, _hh+_rcs, _rcs);
                }
                using (SolidBrush sb = new SolidBrush(BackColor))
                {
                    e.Graphics.FillRectangle(sb,0,_hh,Width-4,_rcs);
                }
            }

            // border 
            if (_bc != Color.Transparent)
            {
                // The border is drawn after the header so its outline stays visible over it.
                using (Pen p = new Pen(_bc))
                {
                    eg.DrawRoundRectangle(p, 0, 0, Width - 4, Height - 4, _rcs);
                }
            }

            // header text 
            if (_ht != "")
            {
                using (SolidBrush sb = new SolidBrush(ForeColor))
                {
                    e.Graphics.DrawString(_ht,_hf,sb,6,6);
                }
            }
            base.OnPaint(e);
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
                    
        }

        #endregion

        #region Properties

        /// <summary>
        /// Passed to ExtendedGraphics as the corner argument of every rounded shape. It is also the
        /// depth of the square strip under the header.
        /// </summary>
        public int RoundedCornerSize
        {
            get
            {
                return _rcs;
            }
            set
            {
                _rcs = value;
            }
        }

        public bool Shadow
        {
            get
            {
                return _shadow;
            }
            set
            {
                _shadow = value;
            }
        }

        public Color BorderColour
        {
            get
            {
                return _bc;
            }
            set
            {
                _bc = value;
            }
        }

        public Color HeaderColor
        {
            get
            {
                return _hc;
            }
            set
            {
                _hc = value;
            }
        }
        public Color HeaderColor2
        {
            get
            {
                return _hc2;
            }
            set
            {
                _hc2 = value;
            }
        }
        public int HeaderHeight
        {
            get
            {
                return _hh;
            }
            set
            {
                _hh = value;
            }
        }

        public string HeaderText
        {
            get
            {
                return _ht;
            }
            set
            {
                _ht = value;
            }
        }

        public Font HeaderFont
        {
            get
            {
                return _hf;
            }
            set
            {
                _hf = value;
            }
        }


        #endregion

    }
}
