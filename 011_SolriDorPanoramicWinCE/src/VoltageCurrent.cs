/*
 * Draws its Text followed by TextSuffix, centred, over its own background fill, with an optional
 * one-pixel border. The text colour shows state. A left press uses PressedColor until the mouse is
 * released. When Text differs from TextDefault, it uses ChangedColor. Otherwise it uses ForeColor.
 * Resizing and text changes both go through UpdateControl, which can shrink or grow the control to
 * the measured text when AutoSize is on.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SolriDor.Panoramic.WinCE {
	public class VoltageCurrent : System.Windows.Forms.Control
	{
		/// <summary>
		/// AutoSize and BorderStyle already hold these values here, so their setters return without
		/// side effects.
		/// </summary>
		public VoltageCurrent()
		{
			AutoSize = false;
			BorderStyle = BorderStyle.None;
			Font = null;
			Size = new Size(104, 20);
			Tag = null;
		}

		public bool Reflection
		{
			get
			{
				return reflection;
			}
			set
			{
				reflection = value;
			}
		}

		public bool IsPressed
		{
			get
			{
				return isPressed;
			}
			set
			{
				isPressed = value;
			}
		}

		public string TextSuffix
		{
			get { return textSuffix; }
			set { textSuffix = value; }
		}

		/// <summary>
		/// Exact, case-sensitive comparison. With both Text and TextDefault empty, the control
		/// counts as unchanged.
		/// </summary>
		public bool IsChanged
		{
			get { return !Text.Equals(TextDefault); }
		}

		public string TextDefault
		{
			get { return textDefault; }
			set { textDefault = value; }
		}


		public int Index
		{
			get { return index; }
			set { index = value; }
		}

		public bool AutoSize
		{
			get { return autoSizeValue; }

			// Setting the same value is ignored, so AutoSizeChanged only fires on a real change.
			set
			{
				if (autoSizeValue != value)
				{
					autoSizeValue = value;
					AutoSizeControl();
					OnAutoSizeChanged(System.EventArgs.Empty);
				}
			}
		}

		public Color BorderColor
		{
			get { return borderColor; }
			set { borderColor = value; }
		}

		public Color ChangedColor
		{
			get { return changedColor; }
			set { changedColor = value; }
		}

		public Color PressedColor
		{
			get { return clickColor; }
			set { clickColor = value; }
		}

		public BorderStyle BorderStyle
		{
			get
			{
				return borderStyleValue;
			}
			// Values outside the enum throw. A valid new value is only stored; it takes effect the
			// next time OnPaint runs.
			set
			{
				if (System.Enum.IsDefined(typeof(BorderStyle), value) == true)
				{
					if (borderStyleValue != value)
					{
						borderStyleValue = value;
						int t = Handle.ToInt32();
						switch (borderStyleValue)
						{
							case BorderStyle.None:
							case BorderStyle.FixedSingle:
							case BorderStyle.Fixed3D:
								break;
							default:
								return;
						}
					}
				}
				else
				{
					throw new System.ArgumentException("The BorderStyle property must be one of the System.Windows.Forms.BorderStyle values.");
				}
			}
		}

		// Declare Private Variables
		private bool autosizing;
		private bool autoSizeValue;
		private bool reflection;
		public bool isPressed;
		public string textSuffix = "";
		public string textDefault = "";
		public int index;
		private BorderStyle borderStyleValue;
		private Color borderColor = System.Drawing.Color.DarkGreen;
		private Color changedColor = System.Drawing.Color.Yellow;
		private Color clickColor = System.Drawing.Color.White;
		// Declare Defaults
		private static readonly Font DefaultFontValue = new System.Drawing.Font("Tahoma",
			20, System.Drawing.FontStyle.Regular);
		private static readonly System.Drawing.Size Padding = new System.Drawing.Size
			(0, 0);
		/// <summary>
		/// Setting ClientSize raises OnResize, which calls back into this method; the autosizing
		/// flag stops that nested call. Only Text is measured, not TextSuffix. For example, a
		/// measured 37.2 x 19.4 becomes a client size of 38 x 20 with zero padding.
		/// </summary>
		private void AutoSizeControl()
		{
			if (AutoSize && !autosizing)
			{
				autosizing = true;
				System.Drawing.Graphics g = CreateGraphics();
				System.Drawing.SizeF size = g.MeasureString(Text, Font);
				g.Dispose();
				ClientSize = new System.Drawing.Size((int)System.Math.Ceiling(size.Width) +
				                                     Padding.Width * 2, (int)System.Math.Ceiling(size.Height) +
				                                                        Padding.Height * 2);
				autosizing = false;
			}
		}

		private void UpdateControl()
		{
			AutoSizeControl();
			Invalidate();
		}

		public event System.EventHandler AutoSizeChanged;
		protected virtual void OnAutoSizeChanged(System.EventArgs e)
		{
			if (AutoSizeChanged != null)
			{
				AutoSizeChanged(this, e);
			}
		}

		/// <summary>
		/// The text colour depends on Enabled, so the control must repaint.
		/// </summary>
		protected override void OnEnabledChanged(System.EventArgs e)
		{
			Invalidate();
			base.OnEnabledChanged(e);
		}

		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			using (System.Drawing.SolidBrush b = new System.Drawing.SolidBrush(BackColor))
			{
				e.Graphics.FillRectangle(b, ClientRectangle);
			}
			Color x = System.Drawing.SystemColors.GrayText;
			// Pressed wins over changed, which wins over ForeColor. When disabled, ForeColor is
			// always used.
			x = (Enabled && IsChanged) ? ChangedColor : ForeColor;
			x = (Enabled && IsPressed) ? PressedColor : x;
			using (System.Drawing.SolidBrush b = new System.Drawing.SolidBrush(x))
			{
				Rectangle r = ClientRectangle;
				r.Inflate(-Padding.Width, -Padding.Height);
				System.Drawing.StringFormat format = new System.Drawing.StringFormat();
				format.Alignment = StringAlignment.Center;
				format.LineAlignment = StringAlignment.Center;
				e.Graphics.DrawString(Text + TextSuffix, Font, b, r, format);
			}
			// Shrinking by one pixel keeps the right and bottom edges of the 1-pixel pen inside
			// the client area. At 104 x 20 the border spans 0..103 by 0..19.
			Rectangle rect = ClientRectangle;
			rect = new Rectangle(rect.X, ClientRectangle.Y, ClientRectangle.Width - 1,
			                     ClientRectangle.Height - 1);
			// FixedSingle and Fixed3D both draw the same plain rectangle in BorderColor.
			if (!BorderStyle.Equals(BorderStyle.None))
			{
				using (System.Drawing.Pen p = new System.Drawing.Pen(BorderColor, 1))
				{
					e.Graphics.DrawRectangle(p, rect);
				}
			}
			base.OnPaint(e);
		}

		/// <summary>
		/// Left empty because OnPaint fills the whole client rectangle itself.
		/// </summary>
		protected override void OnPaintBackground(System.Windows.Forms.PaintEventArgs e)
		{
		}

		protected override void OnResize(System.EventArgs e)
		{
			UpdateControl();
			base.OnResize(e);
		}

		protected override void OnTextChanged(System.EventArgs e)
		{
			UpdateControl();
			base.OnTextChanged(e);
		}

		private void InitializeComponent()
		{
			this.SuspendLayout();
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Only the left button presses the control; it also takes focus.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				IsPressed = true;
				Invalidate();
				Focus();
			}
			
			base.OnMouseDown(e);
		}

		/// <summary>
		/// Any button release clears the pressed state, including buttons that never set it.
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			IsPressed = false;
			Invalidate();
			base.OnMouseUp(e);
		}

	}
}
