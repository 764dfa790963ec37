/*
 * Draws a bar on which each of several marks picks a value range with two draggable triangles,
 * laid out horizontally or vertically. RangeToPixel maps values to pixels and PixelToRange maps
 * them back, with a MarkWidth margin at each end. Painting stores each triangle's corners in its
 * Mark, and the mouse handlers hit-test against those stored points, so a mark can only be grabbed
 * where it was last drawn. Drags, the '+'/'-' keys and the public setters all change values
 * through SetRangeMinimumValue or SetRangeMaximumValue, which clamp the value and push the first
 * and last marks.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace PrileBex.Controls
{
    /// <summary>
    ///     A slider control with two sliders allowing the user to select a range*
    /// </summary>
	class RangeBar : UserControl
	{
        #region Inner Types

        /// <summary>
        /// Holds one selectable range: its two values, its fill colour, its snapping step, and the
        /// triangle corners that PaintMark writes and the mouse hit tests read. A new Mark starts
        /// at 3 to 5, and those values are not clamped to the bar's Minimum and Maximum until a
        /// setter runs on them.
        /// </summary>
        private class Mark
        {
            #region Variables
            /// <summary>
            /// Three corners of the lower-value triangle. PaintMark overwrites them on every paint,
            /// and the mouse handlers use their bounding box as the grab area.
            /// </summary>
            private readonly Point[] _leftMarkPoint= new Point[3];
            private readonly Point[] _rightMarkPoint = new Point[3];
            private double _rangeMinValue = 3;
            private double _rangeMaxValue = 5;
            private Color _colorInner = Color.LightGreen;
            private double _interval = 1.0;

            #endregion

            #region Properties

            public Point[] LeftMarkPoint{ get { return _leftMarkPoint; }}
            public Point[] RightMarkPoint{ get { return _rightMarkPoint; }}

            public double RangeMinValue
            {
                get { return _rangeMinValue; }
                set { _rangeMinValue = value; }
            }

            public double RangeMaxValue {
                get { return _rangeMaxValue; }
                set { _rangeMaxValue = value; }
            }

            public Color ColorInner
            {
                get { return _colorInner; }
                set { _colorInner = value; }
            }

            public double Interval
            {
                get { return _interval; }
                set
                {
                    // Zero or a negative step is refused because PixelToRange divides by the
                    // interval to count snapping steps.
                    if (value <= 0)
                    {
                        throw new ArgumentException("The interval must be greater then 0."); 
                    }
                    _interval = value;
                }
            }



            #endregion
        }

        /// <summary>
        ///     Indicates the orientation of the bar*
        /// </summary>
        public enum RangeBarOrientation
        {
            Horizontal,
            Vertical
        }

        /// <summary>
        ///     Indicates which of the marks is active*
        /// </summary>
        public enum ActiveMarkType
        {
            None,
            Left,
			Right
        }

        /// <summary>
        ///     Indicates which side of the bar to display the scale up. Available selection: Top, Bottom and Both
        /// </summary>
        public enum TopBottomOrientation
        {
            Top,
            Bottom,
            Both
        }

        #endregion

        #region Variables

        /// <summary>
        /// Width in pixels of the bar's edge lines; it is also part of the end margin in the
        /// value-to-pixel mapping.
        /// </summary>
        private const int sizeShadow = 1;
	    private readonly Color _colorRange = Color.FromKnownColor(KnownColor.Control);
	    private readonly Color _colorShadowLight = Color.FromKnownColor(KnownColor.ControlLightLight);
	    private readonly Color _colorShadowDark  = Color.FromKnownColor(KnownColor.ControlDarkDark);
	    private int _maximum = 10;
	    private int _minimum ;
        /// <summary>
        /// Smallest gap kept between one mark's own minimum and maximum; 0 lets the two meet.
        /// </summary>
        private int _minRangeLimitInternal;
	    /// <summary>
	    /// Gap the cascade setters keep when one mark pushes the first or last mark's values, 1 by
	    /// default.
	    /// </summary>
	    private int _minRangeLimitExternal = 1;
        /// <summary>
        /// The mark and triangle that the '+'/'-' keys move and that gets a grip line; set by a
        /// click or drag and cleared only when focus leaves.
        /// </summary>
        private ActiveMarkType _activeMarkType;
        private Mark _activeMark;
	    private RangeBarOrientation _orientationBar = RangeBarOrientation.Horizontal;
        private TopBottomOrientation _orientationScale = TopBottomOrientation.Bottom ;
	    private Mark[] _marks;
        /// <summary>
        /// _movingMark and _moveMark describe the drag in progress. They are set on mouse down over
        /// a triangle and cleared on mouse up; while they are set, that mark's numbers are drawn.
        /// </summary>
        private ActiveMarkType _movingMark;
        private Mark _moveMark;
	    private int _barHeight = 8;
	    private int _markHeight = 16;
	    private int _tickHeight = 6;
        private int _numAxisDivision = 10;
        private bool _alwaysShowNumbers;
	    /// <summary>
	    /// Pixels kept free at each end of the value axis so the triangles at Minimum and Maximum
	    /// stay inside the control.
	    /// </summary>
	    const int MarkWidth = 15;
        const int FontSize = 10;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates two marks with default values.
        /// </summary>
        public RangeBar()
        {
            Init(2);
            InitializeComponent();
        }

        public RangeBar(int numMarks)
        {
            Init(numMarks);
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            SuspendLayout();
            Name = "RangeBar";
            Size = new Size(344, 64);
            ResumeLayout(false);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Kept between 1 and the bar height; with an 8-pixel bar, setting 20 gives 8.
        /// </summary>
        public int HeightOfTick {
            get { return _tickHeight; }
            set {
                _tickHeight = Math.Min(Math.Max(1, value), _barHeight);
            Invalidate(); 
                Update();
            }
        }

        public int HeightOfMark {
            get { return _markHeight; }
            set {
                // A mark stays at least 2 pixels taller than the bar, so with an 8-pixel bar any
                // value below 10 becomes 10.
                _markHeight = Math.Max(_barHeight + 2, value);
                Invalidate(); 
                Update();
            }
        }

        public int HeightOfBar {
            get { return _barHeight; }
            set {
                // Caps the bar at 2 pixels below the mark height; with 16-pixel marks, setting 20
                // gives 14. No lower bound is applied.
                _barHeight = Math.Min(value, _markHeight - 2); 
                Invalidate(); 
                Update();
            }
        }

        public RangeBarOrientation Orientation {
			get
			{
				return _orientationBar;
			}
			set {
                _orientationBar = value;
				Invalidate();
                Update();
            }
		}

        public TopBottomOrientation ScaleOrientation
        {
            get {  return _orientationScale; }
            set {
                _orientationScale = value;
				Invalidate();
                Update();
            }
        }

        [System.ComponentModel.DefaultValue(2)] 
        public int NumMarks {
            get { return _marks.Length; }
            // Replaces all marks with fresh ones at their 3-to-5 defaults, so earlier values,
            // colours and intervals are lost.
            set {
                Init(value);
                Invalidate();
            }
        }

        public int Maximum {
			get { return _maximum; }
			// After the bound changes, each mark's maximum goes through the cascade again to be
			// clamped. With a mark at 3..5, lowering Maximum to 2 sets its maximum to 2, and the
			// internal-gap rule then pulls its minimum down to 2.
			set {
                _maximum = value;

                foreach (Mark m in _marks)
                {
                    SetRangeMaximumValue(m, m.RangeMaxValue);
                }
	            Invalidate(true);
            }	
		}
		
		public int Minimum {
			get { return _minimum; }
			// Each mark's minimum is re-applied so any value below the new bound is raised to it,
			// which can in turn push maximums up.
			set
			{
				_minimum = value;
                foreach (Mark m in _marks)
                {
                    SetRangeMinimumValue(m, m.RangeMinValue);
                }
                Invalidate(true);
			}
		}

        public int MinRangeLimitInternal
        {
            get { return _minRangeLimitInternal; }
            set { _minRangeLimitInternal = value; }
        }

        public int MinRangeLimitExternal
        {
            get { return _minRangeLimitExternal; }
            set { _minRangeLimitExternal = value; }
        }

        /// <summary>
        /// Number of equal steps the scale is split into; a value of 1 or less draws no ticks.
        /// </summary>
        public int DivisionNum {
            get { return _numAxisDivision; }
            set
            {
                _numAxisDivision = value;
                Refresh();
            }
        }

        /// <summary>
        /// When false, a mark's numbers appear only while that mark is being dragged.
        /// </summary>
        public bool ShowNumbers {
            get { return _alwaysShowNumbers; }
            set {
                _alwaysShowNumbers = value;
                Invalidate();
            }
        }

        /// <summary>
        /// The cascade setters treat array order as left-to-right order. Only the first and last
        /// marks get pushed, so marks in between are never moved by another mark.
        /// </summary>
        private Mark Leftmost{ get { return _marks[0]; } }
        private Mark Rightmost{get { return _marks[_marks.Length - 1]; }}

        #endregion

        #region Public Methods

        /// <summary>
        /// These index-based setters run the same clamping cascade as dragging, so setting one mark
        /// may also move the first or last mark.
        /// </summary>
        public void SetRangeMaximumValue(int index, double value) { SetRangeMaximumValue(_marks[index], value);}
		public double GetRangeMaximumValue(int index) { return _marks[index].RangeMaxValue; }

		public void SetRangeMinimumValue(int index, double value) { SetRangeMinimumValue(_marks[index], value); }
		public double GetRangeMinimumValue(int index) { return _marks[index].RangeMinValue; }

		public void SetInnerColor(int index, Color value)
		{
		    _marks[index].ColorInner = value;
		    Refresh();
		}

		public Color GetInnerColor(int index) { return _marks[index].ColorInner; }

        /// <summary>
        /// Setting the step does not re-snap existing values; only later drags snap to the new
        /// interval.
        /// </summary>
        public void SetInterval(int index, double interval) { _marks[index].Interval = interval; }
        public double GetInterval(int index) { return _marks[index].Interval; }

        #endregion

        #region Public Methods

        /// <summary>
        /// The minimum is applied first, then the maximum, each through the cascade. For a mark at
        /// 3..5, asking for 7..9 first raises its own maximum to 7 by the internal-gap rule and
        /// then sets it to 9; other marks may be pushed along the way.
        /// </summary>
        public void SelectRangeValue(int index ,int left, int right)
		{
			SetRangeMinimumValue(index, left);
			SetRangeMaximumValue(index, right);
            Invalidate(true);
		}

		public void SetRangeLimit(int left, int right)
		{
			// The new Maximum is stored before Minimum is applied, so the marks are clamped to the
			// new bounds, even to a range that lies wholly above the old Maximum.
			_maximum = right;
			Minimum = left;
			Maximum = right;
		}

        #endregion

        #region Events

        public event EventHandler<RangeChangedEventArgs> RangeChanged;
        public event EventHandler RangeChanging;


        /// <summary>
        /// Raised on mouse-up and on each '+'/'-' key step, but not during a drag.
        /// </summary>
        public virtual void OnRangeChanged(RangeChangedEventArgs e)
        {
            if(RangeChanged != null) RangeChanged(this, e);
        }

        /// <summary>
        /// Raised on every mouse move while a mark is being dragged, even when the snapped value
        /// did not change.
        /// </summary>
        public virtual void OnRangeChanging(EventArgs e)
        {
            if (RangeChanging != null) RangeChanging(this, e);
        }

        #endregion

        #region Override Methods


        /// <summary>
        /// Draws the bar and ticks first, then every mark's fill, then every mark's triangles, so
        /// no triangle is hidden under another mark's fill.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint (e);
            int barYOffset = GetBarYOffset(Height, Width);
			Pen    penShadowDark = new Pen(_colorShadowDark);
			SolidBrush brushShadowLight = new SolidBrush(_colorShadowLight);
			SolidBrush brushShadowDark = new SolidBrush(_colorShadowDark);
            DrawBar(e.Graphics, Height, Width, penShadowDark,brushShadowLight, brushShadowDark,barYOffset);

			foreach (Mark mark in _marks)
			{
                Brush brushInner;
                if (Enabled)
                {
                    // An alpha of 79 makes the fill translucent, so overlapping ranges and the bar
                    // show through each other.
                    brushInner = new SolidBrush(Color.FromArgb(79, mark.ColorInner));
                }
                else
                {
                    brushInner = new SolidBrush(Color.FromKnownColor(KnownColor.Control));
                }

                DrawHighlights(e.Graphics, mark, brushInner,  barYOffset);
                brushInner.Dispose();
			}
            // Painting the triangles also refreshes the corner points that the mouse handlers
            // hit-test against.
            foreach (Mark mark in _marks)
            {
                PaintMark(e.Graphics, mark);
            }
            penShadowDark.Dispose();
            brushShadowLight.Dispose();
            brushShadowDark.Dispose();
        }

        /// <summary>
        /// Every mark is tested, so where triangles of several marks overlap, the last matching
        /// mark in the array takes the drag.
        /// </summary>
        protected override void OnMouseDown( MouseEventArgs e )
		{
			base.OnMouseDown (e);

            foreach (Mark mark in _marks)
            {
                OnMouseDown(e, mark);
            }
        }

	    protected override void OnMouseUp( MouseEventArgs e )
		{
			base.OnMouseUp (e);
			if (!Enabled) return;
		    // Releasing capture and clearing the drag state hides the dragged mark's numbers on
		    // the repaint unless ShowNumbers is set.
		    Capture = false;
			_movingMark = ActiveMarkType.None;
			_moveMark = null;
			Invalidate();
			// Raised on every enabled mouse-up, even when no drag happened; Array.IndexOf gives -1
			// when no mark has been activated since focus was last lost.
			OnRangeChanged(new RangeChangedEventArgs(Array.IndexOf(_marks,_activeMark)));
		}

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // The cursor is reset first, and the per-mark handler switches it to a resize cursor
            // when the pointer is over any triangle or a drag is in progress.
            Cursor = Cursors.Arrow;
            foreach (Mark mark in _marks)
            {
                OnMouseMove(e, mark);
            }
        }

        protected override void OnResize( EventArgs e )
		{
			base.OnResize (e);
			Invalidate(true);
		}

        protected override void OnKeyPress( KeyPressEventArgs e )
		{
			base.OnKeyPress (e);
			if (!Enabled || _activeMark == null) return;

		    // A key press steps the active triangle by its own mark's interval. The new value
		    // still goes through the cascade, so it stops at Minimum or Maximum.
		    double interval = _activeMark.Interval;

        
                    if (_activeMarkType == ActiveMarkType.Left)
                    {
                        if (e.KeyChar== '+')
                        {
                            SetRangeMinimumValue(_activeMark, _activeMark.RangeMinValue + interval);
                            OnRangeChanged(new RangeChangedEventArgs(Array.IndexOf(_marks, _activeMark)));
                        }
                        else if (e.KeyChar== '-') {
                            SetRangeMinimumValue(_activeMark, _activeMark.RangeMinValue - interval);
                            OnRangeChanged(new RangeChangedEventArgs(Array.IndexOf(_marks, _activeMark)));
                        }
                    }
                    else if (_activeMarkType== ActiveMarkType.Right)
                        if (e.KeyChar== '+') {
                            SetRangeMaximumValue(_activeMark, _activeMark.RangeMaxValue + interval);
                            OnRangeChanged(new RangeChangedEventArgs(Array.IndexOf(_marks, _activeMark)));
                        }
                        else if (e.KeyChar== '-')
                        {
                            SetRangeMaximumValue(_activeMark, _activeMark.RangeMaxValue - interval);
                            OnRangeChanged(new RangeChangedEventArgs(Array.IndexOf(_marks, _activeMark)));
                        }
                        Invalidate(true);
        }

        protected override void OnLoad( EventArgs e )
		{
			base.OnLoad (e);
			// Double buffering, with all painting done in WM_PAINT, keeps the frequent repaints
			// during a drag from flickering.
			SetStyle(ControlStyles.DoubleBuffer, true);
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.UserPaint, true);
		}

        protected override void OnSizeChanged( EventArgs e )
		{
			// Pixel positions depend on Width and Height, so a size change is redrawn at once.
			base.OnSizeChanged (e);
			Invalidate(true);
			Update();
		}

	    protected override void OnLeave( EventArgs e )
		{
			base.OnLeave (e);
			// Losing focus drops the active mark, which stops '+'/'-' handling and removes the
			// grip line on the next paint.
			_activeMarkType = ActiveMarkType.None;
			_activeMark = null;
		}


        #endregion

        #region Helper Methods
        /// <summary>
        /// Axis-aligned box around a triangle's three points, used as its grab area; the box is
        /// larger than the triangle itself.
        /// </summary>
        private static RectangleF GetBoundingRectangle( Point[] points )
		{
			using (GraphicsPath p = new GraphicsPath())
			{
				p.AddLines( points );
				return p.GetBounds();
			}
		}


		/// <summary>
		/// Integer mean, truncated toward zero by integer division.
		/// </summary>
		private static int Avg(int one, int two)
		{
			return (one + two) / 2;
		}
        /// <summary>
        /// Clamps the value to Minimum..Maximum, then pushes other values. The last mark's maximum
        /// is moved to lie MinRangeLimitExternal above this one, the first mark's maximum and
        /// minimum to lie that far below, and this mark's own minimum is lowered to keep
        /// MinRangeLimitInternal. Each push recurses, so pushed values are clamped and may push
        /// back in turn.
        /// </summary>
        private void SetRangeMaximumValue(Mark mark, double value)
        {
            mark.RangeMaxValue = value;
            if (mark.RangeMaxValue < Minimum)
            {
                mark.RangeMaxValue = Minimum;
            }
            else if (mark.RangeMaxValue > Maximum)
            {
                mark.RangeMaxValue = Maximum;
            }
            // With limits 0..10, marks 2..4 and 6..8 and default gaps, setting the first mark's
            // maximum to 10 pushes the last mark's to 11, which is clamped to 10. That in turn
            // pushes the first mark's maximum back to 9, leaving 2..9 and 6..10.
            if (mark.RangeMaxValue >= Rightmost.RangeMaxValue && mark!= Rightmost)
            {
                SetRangeMaximumValue(Rightmost, mark.RangeMaxValue + MinRangeLimitExternal);
            }
            if (mark.RangeMaxValue <= Leftmost.RangeMaxValue && mark != Leftmost)
            {
                SetRangeMaximumValue(Leftmost, mark.RangeMaxValue- MinRangeLimitExternal);
            }
            if (mark.RangeMaxValue <= Leftmost.RangeMinValue && mark != Leftmost)
            {
                SetRangeMinimumValue(Leftmost, mark.RangeMaxValue - MinRangeLimitExternal);
            }
            // Keeps this mark's own span at least MinRangeLimitInternal wide by lowering its
            // minimum.
            if (mark.RangeMaxValue < mark.RangeMinValue + MinRangeLimitInternal)
            {
                SetRangeMinimumValue(mark, mark.RangeMaxValue - MinRangeLimitInternal);
            }
            Invalidate(true);
        }

        /// <summary>
        /// Creates numMarks marks with default values; nothing is clamped here.
        /// </summary>
        private void Init(int numMarks)
        {
            _marks = new Mark[numMarks];
            for (int i = 0; i < numMarks; i++)
            {
                _marks[i] = new Mark();
            }
        }

        /// <summary>
        /// Mirror of SetRangeMaximumValue for the lower value. After clamping, the first mark's
        /// minimum is pushed below this one, the last mark's maximum and minimum above it, and this
        /// mark's own maximum is raised when the internal gap is broken.
        /// </summary>
        private void SetRangeMinimumValue(Mark mark, double value)
        {
            mark.RangeMinValue = value;
            if (mark.RangeMinValue < Minimum)
            {
                mark.RangeMinValue = Minimum;
            }
            else if (mark.RangeMinValue > Maximum)
            {
                mark.RangeMinValue = Maximum;
            }
            // With limits 0..10 and marks 2..4 and 6..8, setting the last mark's minimum to 0
            // pushes the first mark's minimum to -1, which is clamped to 0. That then pushes the
            // last mark's minimum back up to 1, giving 0..4 and 1..8.
            if (mark.RangeMinValue <= Leftmost.RangeMinValue && mark != Leftmost)
            {
                SetRangeMinimumValue(Leftmost, mark.RangeMinValue - MinRangeLimitExternal);
            }
            if (mark.RangeMinValue >= Rightmost.RangeMaxValue && mark != Rightmost)
            {
                SetRangeMaximumValue(Rightmost, mark.RangeMinValue + MinRangeLimitExternal);
            }
            if (mark.RangeMinValue >= Rightmost.RangeMinValue && mark != Rightmost)
            {
                SetRangeMinimumValue(Rightmost, mark.RangeMinValue + MinRangeLimitExternal);
            }
            // Raises this mark's own maximum so the span stays at least MinRangeLimitInternal
            // wide.
            if (mark.RangeMinValue > mark.RangeMaxValue - MinRangeLimitInternal)
            {
                SetRangeMaximumValue(mark, mark.RangeMinValue + MinRangeLimitInternal);
            }
            Invalidate(true);
        }

        /// <summary>
        /// Draws one mark's two triangles at the pixels of its values and stores their corners in
        /// the mark for hit testing. It adds the grip line to the active triangle and writes the
        /// values when numbers are shown or the mark is being dragged.
        /// </summary>
        private void PaintMark(Graphics g, Mark mark)
        {
            int h = Height;
            int w = Width;
            Pen penShadowLight = new Pen(_colorShadowLight);
            Pen penShadowDark = new Pen(_colorShadowDark);
            SolidBrush brushRange = new SolidBrush(_colorRange);
            int left = RangeToPixel(mark.RangeMinValue);
            int right = RangeToPixel(mark.RangeMaxValue);
            Font f = new Font("Arial", FontSize);
            SolidBrush brushFont = new SolidBrush(_colorShadowDark);
            StringFormat format = new StringFormat();
            format.Alignment = StringAlignment.Center;
            format.LineAlignment = StringAlignment.Near;
            if (_orientationBar ==  RangeBarOrientation.Horizontal) {
                int barYOffset = GetBarYOffset(h, w);
                int tickYOffset, tickYOffset2;
                GetTickOffsetHorizontal(barYOffset, out tickYOffset, out tickYOffset2);
                // Aligns the mark's bottom with the bar's bottom. With a 64-pixel-high control, an
                // 8-pixel bar and 16-pixel marks, the bar starts at 28 and the mark spans 20 to
                // 36.
                int markYOffset = barYOffset + (_barHeight - _markHeight);
                // Draw Left Mark
                mark.LeftMarkPoint[0].X = left;
                mark.LeftMarkPoint[0].Y = markYOffset;
                mark.LeftMarkPoint[1].X = left;
                mark.LeftMarkPoint[1].Y = markYOffset + _markHeight;
                mark.LeftMarkPoint[2].X = left - 7;
                mark.LeftMarkPoint[2].Y = markYOffset + _markHeight;
                // The left triangle has its vertical edge on the value's pixel and widens 7 pixels
                // to the left at its foot.
                g.FillPolygon(brushRange, mark.LeftMarkPoint);
                g.DrawLine(penShadowDark,
                    mark.LeftMarkPoint[1].X, mark.LeftMarkPoint[1].Y, mark.LeftMarkPoint[2].X, mark.LeftMarkPoint[2].Y);
                g.DrawLine(penShadowLight,
                    mark.LeftMarkPoint[0].X, mark.LeftMarkPoint[0].Y, mark.LeftMarkPoint[2].X, mark.LeftMarkPoint[2].Y);
                // The vertical edges are drawn only when the two values land on different pixels.
                if (left< right) {
                    g.DrawLine(penShadowDark,
                        mark.LeftMarkPoint[0].X, mark.LeftMarkPoint[0].Y, mark.LeftMarkPoint[1].X, mark.LeftMarkPoint[1].Y);
                }
                if (_activeMarkType == ActiveMarkType.Left && _activeMark == mark)
                    DrawActiveMarkHorizontal(g, penShadowLight, penShadowDark, mark.LeftMarkPoint);

                // Draw Right Mark
                mark.RightMarkPoint[0].X = right;
                mark.RightMarkPoint[0].Y = markYOffset;
                mark.RightMarkPoint[1].X = right;
                mark.RightMarkPoint[1].Y = markYOffset + _markHeight;
                mark.RightMarkPoint[2].X = right + 7;
                mark.RightMarkPoint[2].Y = markYOffset + _markHeight;
                // The right triangle mirrors the left one, widening 7 pixels to the right.
                g.FillPolygon(brushRange, mark.RightMarkPoint);
                g.DrawLine(penShadowDark,
                    mark.RightMarkPoint[0].X, mark.RightMarkPoint[0].Y, mark.RightMarkPoint[2].X, mark.RightMarkPoint[2].Y);
                g.DrawLine(penShadowDark,
                    mark.RightMarkPoint[2].X, mark.RightMarkPoint[2].Y, mark.RightMarkPoint[1].X, mark.RightMarkPoint[1].Y);
                if (left< right) {
                    g.DrawLine(penShadowLight,
                        mark.RightMarkPoint[0].X, mark.RightMarkPoint[0].Y, mark.RightMarkPoint[1].X, mark.RightMarkPoint[1].Y);
                }
                if (_activeMarkType == ActiveMarkType.Right && _activeMark == mark)
                    DrawActiveMarkHorizontal(g, penShadowLight, penShadowDark, mark.RightMarkPoint);


                // Draw Number
                if (!_alwaysShowNumbers && _moveMark != mark)
                {
                    return;
                }
                // Because the text comes last, the early return above skips only the numbers. The
                // minimum is written at the foot of the first tick row, and the maximum just above
                // the mark.
                g.DrawString(mark.RangeMinValue.ToString(), f, brushFont,
                           left, tickYOffset + _tickHeight, format);
                g.DrawString(mark.RangeMaxValue.ToString(), f, brushFont,
                           right, markYOffset - f.Height, format);
            }            
            else
            {
                int barYOffset = GetBarYOffset(h, w);
                int tickYOffset, tickYOffset2;
                GetTickOffsetVertical(barYOffset, out tickYOffset, out tickYOffset2);
                // The axes are swapped here: values run along Y, and markYOffset is the mark's X,
                // placed so the mark is centred on the bar's middle.
                int markYOffset = barYOffset - _barHeight / 2 - _markHeight / 2;

                // Draw Left Mark
                mark.LeftMarkPoint[0].Y = left;
                mark.LeftMarkPoint[0].X = markYOffset;
                mark.LeftMarkPoint[1].Y = left;
                mark.LeftMarkPoint[1].X = markYOffset + _markHeight;
                mark.LeftMarkPoint[2].Y = left - 7;
                mark.LeftMarkPoint[2].X = markYOffset + _markHeight;
                g.FillPolygon(brushRange, mark.LeftMarkPoint);
                g.DrawLine(penShadowDark,
                    mark.LeftMarkPoint[1].X, mark.LeftMarkPoint[1].Y, mark.LeftMarkPoint[2].X, mark.LeftMarkPoint[2].Y);
                g.DrawLine(penShadowLight,
                    mark.LeftMarkPoint[0].X, mark.LeftMarkPoint[0].Y, mark.LeftMarkPoint[2].X, mark.LeftMarkPoint[2].Y);
                if (left< right)
                {
                    g.DrawLine(penShadowDark,
                        mark.LeftMarkPoint[0].X, mark.LeftMarkPoint[0].Y, mark.LeftMarkPoint[1].X, mark.LeftMarkPoint[1].Y);
                }

                if (_activeMarkType == ActiveMarkType.Left && _activeMark == mark)
                {
                    DrawActiveMarkVertical(g, penShadowLight, penShadowDark, mark.LeftMarkPoint);
                }
                // Draw Right Mark
                mark.RightMarkPoint[0].Y = right;
                mark.RightMarkPoint[0].X = markYOffset;
                mark.RightMarkPoint[1].Y = right;
                mark.RightMarkPoint[1].X = markYOffset + _markHeight;
                mark.RightMarkPoint[2].Y = right + 7;
                mark.RightMarkPoint[2].X = markYOffset + _markHeight;
                g.FillPolygon(brushRange, mark.RightMarkPoint);
                g.DrawLine(penShadowDark,
                    mark.RightMarkPoint[0].X, mark.RightMarkPoint[0].Y, mark.RightMarkPoint[2].X, mark.RightMarkPoint[2].Y);
                g.DrawLine(penShadowDark,
                    mark.RightMarkPoint[2].X, mark.RightMarkPoint[2].Y, mark.RightMarkPoint[1].X, mark.RightMarkPoint[1].Y);
                if (left < right)
                {
                    g.DrawLine(penShadowLight,
                        mark.RightMarkPoint[0].X, mark.RightMarkPoint[0].Y, mark.RightMarkPoint[1].X, mark.RightMarkPoint[1].Y);
                }
                if (_activeMarkType == ActiveMarkType.Right && _activeMark == mark)
                    DrawActiveMarkVertical(g, penShadowLight, penShadowDark, mark.RightMarkPoint);


                // Draw Number
                if (_alwaysShowNumbers || _moveMark == mark)
                 {
                    g.DrawString(mark.RangeMinValue.ToString(), f, brushFont,
                                tickYOffset + _tickHeight + 2, left, format);
                    g.DrawString(mark.RangeMaxValue.ToString(), f, brushFont,
                                tickYOffset + _tickHeight, right, format);
                  }  
            }
        }

	    /// <summary>
	    /// Fills the span between a mark's two values inside the bar's edge lines.
	    /// </summary>
	    private void DrawHighlights(Graphics g, Mark mark, Brush brushInner, int barYOffset)
		{
			int left = RangeToPixel(mark.RangeMinValue);
			int right = RangeToPixel(mark.RangeMaxValue);
			if (_orientationBar ==  RangeBarOrientation.Horizontal )
			{
                g.FillRectangle(brushInner, left, barYOffset + sizeShadow, right - left, _barHeight - sizeShadow - 2);
			}
			else
			{
                g.FillRectangle(brushInner, barYOffset - _barHeight + sizeShadow, left, _barHeight - sizeShadow - sizeShadow, right - left);
			}
		}

	    /// <summary>
	    /// For a horizontal bar this is the bar's top edge, centred vertically: (64 - 8) / 2 = 28.
	    /// For a vertical bar it is the right edge, and the bar is drawn from this value minus its
	    /// height: (344 + 8) / 2 = 176, so the bar spans 168 to 176.
	    /// </summary>
	    private int GetBarYOffset(int h, int w)
		{
			return _orientationBar ==  RangeBarOrientation.Horizontal ? (h- _barHeight)/2 : (w + _barHeight) /2;
		}

        private void DrawBar(Graphics g, int h, int w, Pen penShadowDark, Brush brushShadowLight, Brush brushShadowDark, int barYOffset)
		{
			if (_orientationBar ==  RangeBarOrientation.Horizontal)
			{
                DrawHorizontalBar( g,  w, penShadowDark,  brushShadowLight,  brushShadowDark,  barYOffset) ;
			}
			else
			{
                DrawVerticalBar(g, h, penShadowDark, brushShadowLight, brushShadowDark, barYOffset);
			}
		}

        /// <summary>
        /// Draws the bar's one-pixel edges, dark on the top and left and light on the right and
        /// bottom, then the ticks.
        /// </summary>
        private void DrawVerticalBar(Graphics g, int h, Pen penShadowDark, Brush brushShadowLight, Brush brushShadowDark, int barYOffset)
		{
			int tickYOffset, tickYOffset2;
			GetTickOffsetVertical(barYOffset, out tickYOffset, out tickYOffset2);
			// dark shadow
            g.FillRectangle(brushShadowDark, barYOffset - _barHeight, 0, _barHeight , sizeShadow);
			g.FillRectangle(brushShadowDark, barYOffset - _barHeight, 0, sizeShadow, h - sizeShadow);
			// light shadow
            g.FillRectangle(brushShadowLight, barYOffset, 0, sizeShadow, h - sizeShadow);
            g.FillRectangle(brushShadowLight, barYOffset - _barHeight, h - sizeShadow, _barHeight , sizeShadow);

			// The ticks split the span from Minimum's pixel to Maximum's into equal parts and
			// include both ends, so DivisionNum + 1 lines are drawn.
			if (_numAxisDivision <= 1) return;
			double pixelDis = (double)(RangeToPixel(Maximum) - RangeToPixel(Minimum)) / _numAxisDivision;
			for (int i = 0; i < _numAxisDivision + 1; i ++) {
				int yOffset = (int) Math.Round(i * pixelDis);
				if( _orientationScale == TopBottomOrientation.Bottom || _orientationScale == TopBottomOrientation.Both)
                    g.DrawLine(penShadowDark, tickYOffset, MarkWidth + sizeShadow + yOffset, tickYOffset + _tickHeight, MarkWidth + sizeShadow + yOffset);
				if( _orientationScale == TopBottomOrientation.Top || _orientationScale == TopBottomOrientation.Both)
                    g.DrawLine(penShadowDark, tickYOffset2, MarkWidth + sizeShadow + yOffset, tickYOffset2 +  _tickHeight, MarkWidth + sizeShadow + yOffset);
			}
		}

        private void DrawHorizontalBar(Graphics g, int w, Pen penShadowDark, Brush brushShadowLight, Brush brushShadowDark, int barYOffset)
		{
			int tickYOffset, tickYOffset2;
			GetTickOffsetHorizontal(barYOffset, out tickYOffset, out tickYOffset2);
			// dark shadow
            g.FillRectangle(brushShadowDark, 0, barYOffset, w - sizeShadow, sizeShadow);
            g.FillRectangle(brushShadowDark, 0, barYOffset, sizeShadow, _barHeight - sizeShadow);
			// light shadow
            g.FillRectangle(brushShadowLight, 0, barYOffset + _barHeight - sizeShadow - sizeShadow, w - sizeShadow, sizeShadow);
            g.FillRectangle(brushShadowLight, w - sizeShadow - sizeShadow, barYOffset, sizeShadow, _barHeight - sizeShadow);
			if (_numAxisDivision <= 1) return;
			// With the default width the span is 312 pixels, so 10 divisions give 31.2 pixels
			// each, and tick 3 sits at 16 + round(93.6) = 110.
			double pixelDis = (double) (RangeToPixel(Maximum) - RangeToPixel(Minimum))/_numAxisDivision;
			for (int i = 0; i < _numAxisDivision + 1; i++)
			{
				int xOffset = (int) Math.Round(i*pixelDis);
				if (_orientationScale == TopBottomOrientation.Bottom || _orientationScale == TopBottomOrientation.Both)
                    g.DrawLine(penShadowDark, MarkWidth + sizeShadow + xOffset , tickYOffset, MarkWidth + sizeShadow + xOffset, tickYOffset + _tickHeight);
				if (_orientationScale == TopBottomOrientation.Top || _orientationScale == TopBottomOrientation.Both)
                    g.DrawLine(penShadowDark, MarkWidth + sizeShadow + xOffset, tickYOffset2, MarkWidth + sizeShadow + xOffset, tickYOffset2 + _tickHeight);
			}
		}

        /// <summary>
        /// Gives the tick column positions. Bottom puts the ticks right of the bar and Top left of
        /// it; Both uses the first offset for the right side and the second for the left.
        /// </summary>
        private void GetTickOffsetVertical(int barYOffset, out int tickYOffset1, out int tickYOffset2)
		{
			if (_orientationScale == TopBottomOrientation.Bottom)
			{
                tickYOffset1 = tickYOffset2 = barYOffset + 2;
				return;
			}
			if (_orientationScale == TopBottomOrientation.Top)
			{
                tickYOffset1 = tickYOffset2 = barYOffset - _barHeight - 2 - _tickHeight;
			    return;
			}
            tickYOffset1 = barYOffset + 2;
            tickYOffset2 = barYOffset - _barHeight - 2 - _tickHeight;
		}

        /// <summary>
        /// Gives the tick row positions. For a bar starting at 28, 8 pixels high, with 6-pixel
        /// ticks, Bottom gives 38 and Top gives 18, and Both returns 38 and then 18.
        /// </summary>
        private void GetTickOffsetHorizontal(int barYOffset, out int tickYOffset1, out int tickYOffset2)
		{
			if (_orientationScale == TopBottomOrientation.Bottom)
			{
                tickYOffset1 = tickYOffset2 = barYOffset + _barHeight + 2;
				return;
			}
			if (_orientationScale == TopBottomOrientation.Top)
			{
                tickYOffset1 = tickYOffset2 = barYOffset - _tickHeight -  4 ;
				return;
			}
            tickYOffset1 = barYOffset + _barHeight + 2;
            tickYOffset2 = barYOffset - _tickHeight - 4;
		}

        /// <summary>
        /// Draws a short two-line grip across the triangle, halfway between its edge and its tip,
        /// running from half to three quarters of the mark's depth.
        /// </summary>
        private void DrawActiveMarkVertical(Graphics g, Pen penShadowLight, Pen penShadowDark, IList<Point> points)
		{
			int gripStart = points[0].X + _markHeight / 2 ;
			int mid = Avg(points[0].Y, points[2].Y) ;
            int gripEnd = points[0].X + 3 * _markHeight / 4 ;
			g.DrawLine( penShadowLight, gripStart , mid , gripEnd , mid  );
			g.DrawLine( penShadowDark, gripStart , mid + 1, gripEnd , mid + 1) ;
		}

        private void DrawActiveMarkHorizontal(Graphics g, Pen penShadowLight, Pen penShadowDark, IList<Point> points)
		{
			// A left triangle at x 172 has its tip at 165, so the grip sits at 168. With the mark
			// starting at 20 and 16 pixels high, the grip runs from 28 to 32.
			int mid = Avg(points[0].X, points[2].X);
			int gripStart = points[0].Y + _markHeight/2 ;
            int gripEnd = points[0].Y + 3 * _markHeight / 4 ;
			g.DrawLine(penShadowLight, mid - 1, gripStart, mid - 1, gripEnd);
			g.DrawLine(penShadowDark , mid , gripStart, mid, gripEnd  ) ;
		}

        /// <summary>
        /// The right triangle is checked after the left one, so where a mark's two boxes overlap,
        /// the right one wins. Mouse capture keeps move events coming while the pointer is outside
        /// the control.
        /// </summary>
        private void OnMouseDown( MouseEventArgs e, Mark mark )
		{
			if (!Enabled) return;
			RectangleF boundingRect = GetBoundingRectangle( mark.LeftMarkPoint );
			RectangleF boundingRect2 = GetBoundingRectangle( mark.RightMarkPoint );
			if ( boundingRect.Contains(e.X, e.Y))
			{
				Capture = true;
				_movingMark= ActiveMarkType.Left ;
				_moveMark = mark;
				_activeMarkType= ActiveMarkType.Left ;
				_activeMark = mark;
                Invalidate(true);
			}
			if (boundingRect2.Contains(e.X, e.Y))
			{
				Capture = true;
				_movingMark= ActiveMarkType.Right;
				_moveMark = mark;
				_activeMarkType= ActiveMarkType.Right;
				_activeMark = mark;
			    Invalidate(true);
			}
		}

        private void OnMouseMove(MouseEventArgs e, Mark mark)
		{
			if (!Enabled) return;
			RectangleF boundingRect = GetBoundingRectangle( mark.LeftMarkPoint );
			RectangleF boundingRect2 = GetBoundingRectangle( mark.RightMarkPoint );
			if (boundingRect.Contains(e.X, e.Y) || boundingRect2.Contains(e.X, e.Y))
				Cursor=_orientationBar ==  RangeBarOrientation.Horizontal ? Cursors.SizeWE : Cursors.SizeNS;
            // Only the mark picked on mouse down follows the pointer; its new value is snapped and
            // then passed through the cascade setters.
            if (_movingMark != ActiveMarkType.None && _moveMark == mark)
			{
                Cursor = _orientationBar == RangeBarOrientation.Horizontal ? Cursors.SizeWE : Cursors.SizeNS ;
			    int pixel = _orientationBar ==  RangeBarOrientation.Horizontal ? e.X : e.Y;
                if (_movingMark ==  ActiveMarkType.Left )
				{
                    SetRangeMinimumValue(mark, PixelToRange(pixel, mark.Interval ));
					_activeMarkType= ActiveMarkType.Left ;
					_activeMark = mark;
				}
				else if (_movingMark ==  ActiveMarkType.Right ) {
                    SetRangeMaximumValue(mark, PixelToRange(pixel, mark.Interval));
					_activeMarkType= ActiveMarkType.Right;
					_activeMark = mark;
				}
                Invalidate(true);
				OnRangeChanging(EventArgs.Empty);
			}
		}

        /// <summary>
        /// Inverse of RangeToPixel, snapped to multiples of the interval counted from zero rather
        /// than from Minimum, with ties rounding to the even step. With width 344 and range 0..10,
        /// pixel 180 gives 10 * 164 / 312 = 5.26. With interval 2 that is 2.63 steps, which rounds
        /// to 3, giving 6.
        /// </summary>
        private double PixelToRange(int pixel, double interval)
        {
            int length;
            if (_orientationBar == RangeBarOrientation.Horizontal)
            {
                length = Width;
            }
            else
            {
                length = Height;
            }
            int width = length - MarkWidth * 2 - sizeShadow * 2;
            double steps = (Minimum + (Maximum - Minimum) * (double)(pixel - RangeToPixel(Minimum)) / width) / interval;
            return Math.Round(steps, 0) * interval;
        }


        /// <summary>
        /// Maps a value to a pixel along the bar's length. Minimum lands at MarkWidth + sizeShadow
        /// = 16, and Maximum 16 pixels before the far end. With width 344 and range 0..10 there are
        /// 312 usable pixels, so 5 maps to 16 + 156 = 172.
        /// </summary>
        private int RangeToPixel(double range)
        {
            int length;
            if (_orientationBar == RangeBarOrientation.Horizontal)
            {
                length = Width;
            }
            else
            {
                length = Height;
            }
            int width = length - MarkWidth * 2 - sizeShadow * 2;
            double pixel = width * (range - Minimum) / (Maximum - Minimum);
            return MarkWidth + sizeShadow + (int)Math.Round(pixel, 0);
        }
		#endregion
	}
}
