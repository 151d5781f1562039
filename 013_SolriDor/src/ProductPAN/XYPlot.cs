using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace SolriDor.ProductPAN
{
	/// <summary>
	/// Panel that plots XY data with axes and tick marks.
	/// </summary>
	public class XYPlot : System.Windows.Forms.Panel
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components;
		/// <summary>
		/// Graph will be drawn using this data.
		/// </summary>
		private int[] plotdata;
		/// <summary>
		/// Plot points
		/// </summary>
		private Point[] PlotPoints;
		/// <summary>
		/// X aspect ratio
		/// </summary>
		private double AspectRatioX;
		/// <summary>
		/// Y Aspect Ratio
		/// </summary>
		private double AspectRatioY;
		/// <summary>
		/// Graph image
		/// </summary>
		private Bitmap GraphImage;
        /// <summary>
        /// Font to write text.
        /// </summary>
		private Font GraphFont = new Font("Arial", 8);
		/// <summary>
		/// Boarder values for the control
		/// </summary>
		public int boarderX = 30;
		public int boarderY = 20;
		
		public bool showimage;      
		/// <summary>
		/// Pick out the current value of value to be ploted.
		/// </summary>
		private double valueX;
		private double valueY;
		/// <summary>
		/// color to be used for axis
		/// </summary>
		public Color AxisColor = Color.LightBlue;
		/// <summary>
		/// Color to be used for graph display
		/// </summary>
		public	Color GraphColor = Color.LightGreen;
		private Matrix rotateMatrix = new Matrix();
		/// <summary>
		/// Color to be used to display selected value
		/// </summary>
		public Color ValueColor = Color.DarkGreen;
		public bool showvalue;

		/// <summary>
		/// Value to be ploted on x axis
		/// </summary>
		public double Xmin
		{
			get{ return xmin;}
			set
			{
				xmin = value;
				// A zero span would divide by zero, so the ratio falls back to 1.
				if (xmax-xmin != 0)
				{
					// Integer width minus border divided by the data span, e.g. width 330, border
					// 30, span 0..100 gives 3 pixels per unit. It is computed from the current
					// ClientRectangle, so a resize does not update it until the limits are set
					// again.
					AspectRatioX = ((ClientRectangle.Right - ClientRectangle.Left) - boarderX)/(xmax-xmin);
				}
				else
				{
					AspectRatioX = 1;
				}
			}
		}		
		/// <summary>
		/// Ending value for x axis value to be plotted.
		/// </summary>
		public double Xmax
		{
			get{return xmax;}
			set{ xmax = value;
				if (xmax-xmin != 0)
				{
					AspectRatioX = ((ClientRectangle.Right - ClientRectangle.Left) - boarderX)/(xmax-xmin);
				}
				else
				{
					AspectRatioX = 1;
				}}
		}
		/// <summary>
		/// Starting  value for the y axis value to be plotted..
		/// </summary>
		public double Ymin
		{
			get{return ymin;}
			set{ ymin = value;
				if (ymax-ymin != 0)
				{
					AspectRatioY = ((ClientRectangle.Bottom - ClientRectangle.Top)-boarderY)/(ymax-ymin);
				}
				else
				{
					AspectRatioY = 1;
				}}
		}
		/// <summary>
		/// Ending value for the y axis value to be plotted..
		/// </summary>
		public double Ymax
		{
			get{return ymax;}
			set{ymax = value;
				if (ymax-ymin != 0)
				{
					AspectRatioY = ((ClientRectangle.Bottom - ClientRectangle.Top)-boarderY)/(ymax-ymin);
				}
				else
				{
					AspectRatioY = 1;
				}}
		}
		/// <summary>
		/// Number of tic marks to be displayed to mark the scale of x axis data.
		/// </summary>
		public int NumTicsX
		{
			get{return numTicksX;}
			set
			{
				// Zero or negative tick counts are ignored, which keeps the divisions here safe.
				if (value > 0)
				{
					numTicksX = value;
					// Integer division: width 330, border 30, 4 ticks gives 75 pixels between
					// ticks. Xmin and Xmax must be set before this, because the factor is taken
					// from them at this moment.
					tickoffsetX =((ClientRectangle.Right - ClientRectangle.Left) - boarderX)/numTicksX;
					// Truncated to int: a span of 10 over 4 ticks gives 2, not 2.5. The X tick
					// labels use the unrounded step instead.
					tickfactorX = (int)((Xmax - Xmin)/numTicksX);
				}
				
			}

		}
		/// <summary>
		/// Number of tic marks to be displayed to mark the scale of y axis data.
		/// </summary>
		public int NumTicsY
		{
			get{return numTicksY;}
			set
			{
				if (value > 0)
				{
					numTicksY = value;
					tickoffsetY = ((ClientRectangle.Bottom - ClientRectangle.Top) - boarderY)/numTicksY;
					tickfactorY = (float)((Ymax - Ymin)/numTicksY);
				}

			}
		}

		/// <summary>
		/// Label for x axis to plot the graph
		/// </summary>
		public string LabelX
		{
			get{return labelX;}
			set{labelX = value;}
		}
		/// <summary>
		/// Label for y axis to plot the graph
		/// </summary>
		public string LabelY
		{
			get{return labelY;}
			set{labelY = value;}
		}

		/// <summary>
		/// Holds current location of x axis
		/// </summary>
		private double xmin;
		/// <summary>
		/// Holds end location of x axis
		/// </summary>
		private double xmax;
		/// <summary>
		/// Holds start location of y axis
		/// </summary>
		private double ymin;
		/// <summary>
		/// Holds end location of y axis
		/// </summary>
		private double ymax;
		/// <summary>
		/// Numbesr of tic marks for x axis 
		/// </summary>
		private int numTicksX;
		/// <summary>
		/// Offset for the tic marks.
		/// space between two tic marks.
		/// </summary>
		private int tickoffsetX;
		/// <summary>
		/// Tic mark factor.
		/// total number of data points between consecutive tic marks.
		/// </summary>
		private int tickfactorX;
		/// <summary>
		/// y axis tic marks.
		/// </summary>
		private int numTicksY;
		/// <summary>
		/// offset.
		/// </summary>
		private int tickoffsetY;
		/// <summary>
		/// factor to mark the location of the value to be plotted along y axis.
		/// </summary>
		private float tickfactorY;
		/// <summary>
		/// label to be displayed on x axis.
		/// </summary>
		private string labelX = "X";
		/// <summary>
		/// Label for the y axis.
		/// </summary>
		private string labelY = "Y";

		
		/// <summary>
		/// Performs default initialization.
		/// </summary>
		public XYPlot()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// Default values for the data limits

			Xmin = ClientRectangle.Left;
			// The constructor's one by one size gives limits of roughly 0..1, so callers must set
			// real limits after the control is sized.
			Xmax = ClientRectangle.Right;
			Ymin = ClientRectangle.Top;
			Ymax = ClientRectangle.Bottom;

		}

		/// <summary>
		/// Configures XYPlotter Control with specified colors for axes and data.
		/// </summary>
		/// <param name="GColor">Color of graph data.</param>
		/// <param name="PColor">Color of axes.</param>
		public XYPlot(Color GColor, Color PColor)
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		
			// Default values for the data limits

			Xmin = ClientRectangle.Left;
			Xmax = ClientRectangle.Right;
			Ymin = ClientRectangle.Top;
			Ymax = ClientRectangle.Bottom;

			GraphColor = GColor;
			AxisColor = PColor;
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
		
		/// <summary>
		/// gets current data being shown on the graph
		/// </summary>
		/// <returns></returns>
		public int[] GetCurrentPlotData()
		{
			return plotdata;
		}

		/// <summary>
		/// Stores new synchronous plot data. Plots will be drawn on next repaint.
		/// </summary>
		/// <param name="plotdata">Synchronous plot data.</param>
		public void AddGraph(int[] plotdata)
		{
			this.plotdata = new int[plotdata.Length];
			
			// If NumTicsX or NumTicsY was never set, the count is 0. The integer cast on the X
			// value then fails, and the Y value becomes infinity or NaN.
			tickfactorX = (int)((Xmax - Xmin)/numTicksX);
			tickfactorY = (float)((Ymax - Ymin)/numTicksY);
			// Unlike the property setters, this has no check for a zero span, so equal min and max
			// give infinite ratios.
			AspectRatioY = ((ClientRectangle.Bottom - ClientRectangle.Top)-boarderY)/(ymax-ymin);
			AspectRatioX = ((ClientRectangle.Right - ClientRectangle.Left) - boarderX)/(xmax-xmin);
			Array.Copy(plotdata, this.plotdata , plotdata.Length);
			// The input holds x,y pairs, so an odd trailing element is copied but never plotted.
			PlotPoints = new Point[plotdata.Length/2];
			
			for(int i=0; i < plotdata.Length/2; i++)
			{
				PlotPoints[i] =	new Point((int) ((plotdata[i*2] - xmin)*(AspectRatioX)+boarderX), 
					(int) (ClientRectangle.Bottom - ((plotdata[i*2+1] - ymin)*AspectRatioY)-boarderY));
			}
		}

		public void AddGraph(double [] plotdata)
		{
			// Stores index/value pairs, so for n samples the stored array has 2n entries and x is
			// the sample index.
			this.plotdata = new int[plotdata.Length*2];

			tickfactorX = (int)((Xmax - Xmin)/numTicksX);
			tickfactorY = (float)((Ymax - Ymin)/numTicksY);
			AspectRatioY = ((ClientRectangle.Bottom - ClientRectangle.Top)-boarderY)/(ymax-ymin);
			AspectRatioX = ((ClientRectangle.Right - ClientRectangle.Left) - boarderX)/(xmax-xmin);
			
			PlotPoints = new Point[plotdata.Length];

			for(int i=0, j =0; i < plotdata.Length; i++, j+=2)
			{
				// X comes from the sample index i, not from the data, so xmin must be on the index
				// scale.
				PlotPoints[i] =	new Point((int) ((i - xmin)*(AspectRatioX)+boarderX), 
										(int) (ClientRectangle.Bottom - ((plotdata[i] - ymin)*AspectRatioY)-boarderY));
				this.plotdata[j] = i;
				this.plotdata[j+1] = (int)plotdata[i];
			}
		}

		public void AddImage(Bitmap image , bool show)
		{
			if (image != null)
			{
				// The bitmap is copied, so the caller may dispose its own image. A null image
				// leaves the previous image and the show flag unchanged.
				GraphImage = new Bitmap(image);
                showimage = show;
			}
			//Repaint plots
			Invalidate();
		}


		/// <summary>
		/// Erases plot data. Plot will be erased on next repaint.
		/// </summary>
		public void RemoveGraph()
		{
			PlotPoints = null;
		}


		/// <summary>
		/// Overrides Control.OnPaint() function.
		/// </summary>
		/// <param name="pe">System.Windows.Forms.PaintEventArgs for this repaint event.</param>
		protected override void OnPaint(PaintEventArgs pe)
		{
			// Nothing is painted, not even the background or the axes, until plot data exists.
			// RemoveGraph clears only the points, so the axes are still drawn after it.
			if (plotdata == null)
			{
				//nothing to draw
				return;
			}
			
			
			//retrieve graphics object from paint event
			Graphics g = pe.Graphics;
			//create a pen object for drawing plot points.
			Pen Plotdata = new Pen(GraphColor,1);

			//rectangular space for the control
			Rectangle clientarea = ClientRectangle;

			//rectangular space for the image to be pasted on.
			Rectangle imagePlace = ClientRectangle;
			imagePlace.X += boarderX;
			// plotdata.Length/2 is the number of points, so the image width follows the point
			// count times the X ratio, not the axis span.
			imagePlace.Width = (int)((plotdata.Length/2)*AspectRatioX);
			imagePlace.Height -= boarderY;

			//create brush object to set the background to control.
			SolidBrush brush = new SolidBrush(BackColor);
			//fill the client area with color
			g.FillRectangle(brush , clientarea);

            
			//paste graph image if any
			if (showimage && GraphImage != null)
			{
				g.DrawImage(GraphImage , imagePlace);
			}
          
			//draw x axis
			DrawXAxis(g);
			//draw y axis
			DrawYAxis(g);

			//if tic marks are to be shown
			if (NumTicsX > 0)
			{
				DrawXScale(g);
			}
			
			//if tic marks are to be shown
			if (NumTicsY > 0)
			{
				DrawYScale(g);
			}

			// DrawLines needs at least two points, so a single point is not drawn.
			if (PlotPoints != null)
			{
				if (PlotPoints.Length > 1)
				{
       				g.DrawLines(Plotdata, PlotPoints);
				}
			}
            if (showvalue)
			{
				//draw values if required.
				DrawValues(g);
			}
			//dispose the pen object.
			Plotdata.Dispose();
		}


		/// <summary>
		/// Display currently selected values.
		/// </summary>
		/// <param name="g">Grahics object to be used.</param>
		private void DrawValues(Graphics g)
		{
			string x;
			string y;
			
			Font Rotfont = new Font("Arial", 6);
			SolidBrush brush = new SolidBrush(ValueColor);
		
			
			x = "X = " + valueX.ToString("F01");
			y = "Y = " + valueY.ToString("F01");
			g.DrawString(x, Rotfont, brush, new PointF((ClientRectangle.Right -60), (ClientRectangle.Top+10)), new StringFormat());
			g.DrawString(y, Rotfont, brush, new PointF((ClientRectangle.Right -60), (ClientRectangle.Top+30)), new StringFormat());
		
			Rotfont.Dispose();
			brush.Dispose();
		}
		/// <summary>
		/// Draw the x axis scale and tic marks.
		/// </summary>
		/// <param name="g">Grahics object to be used.</param>
		private void DrawXScale(Graphics g)
		{
			double modelvalue = Xmin;
			double stepX = (Xmax - Xmin)/NumTicsX;
			Pen line = new Pen(GraphColor,1);
			Font axisfont = new Font("Arial", 6);
			SolidBrush brush = new SolidBrush(AxisColor);
			
			// plot lines.
			for(int i=0; i < NumTicsX; i++)
			{
  		
				// Tick positions come from the pixel spacing, while the labels come from the
				// unrounded span per tick.
				float offset = (i*tickoffsetX)+boarderX;
				g.DrawLine(line, offset,(ClientRectangle.Bottom - boarderY-4),offset,(ClientRectangle.Bottom - boarderY+5));
				modelvalue = modelvalue +stepX;
				
				//draw the value below the tic mark.
				g.DrawString((modelvalue-stepX).ToString("F01"), axisfont, brush, new PointF(offset, (ClientRectangle.Bottom - (boarderY/2))), new StringFormat());
			}
			line.Dispose();
			axisfont.Dispose();
			brush.Dispose();
		}
		/// <summary>
		/// Draw the Y axis scale and the tic marks.
		/// </summary>
		/// <param name="g">Grahics object to be used.</param>
		private void DrawYScale(Graphics g)
		{
			double modelvalue;
			Pen line = new Pen(GraphColor,1);
			Font axisfont = new Font("Arial", 6);
			SolidBrush brush = new SolidBrush(AxisColor);
	
			modelvalue =Ymin;
			//plotting dashes
			for (int i = 0; i < NumTicsY; i++)
			{
				float tickoffset;
				// Y ticks are placed in data units times AspectRatioY, so they line up with the
				// data, unlike the X ticks.
				tickoffset = (float)(ClientRectangle.Bottom -((i*tickfactorY)*AspectRatioY)-boarderY);
			
				g.DrawLine(line, (ClientRectangle.Left+boarderX-4),tickoffset, (ClientRectangle.Left+boarderX+5),tickoffset);
				modelvalue = modelvalue +tickfactorY;
				g.DrawString((modelvalue-tickfactorY).ToString("F01"), axisfont, brush, new PointF(ClientRectangle.Left, (tickoffset-5)), new StringFormat());
			}
			line.Dispose();
			axisfont.Dispose();
			brush.Dispose();
		}
		/// <summary>
		/// Draw the x axis
		/// </summary>
		/// <param name="g">Grahics object to be used.</param>
		private void DrawXAxis(Graphics g)
		{
			Pen Xaxesline = new Pen(AxisColor, 1);
			Pen Yaxesline = new Pen(AxisColor, 1);
			Font axisfont = new Font("Arial", 6);
			SolidBrush brush = new SolidBrush(AxisColor);
	
			g.DrawLine(Xaxesline, (ClientRectangle.Left +boarderX),(ClientRectangle.Bottom - boarderY),ClientRectangle.Right, (ClientRectangle.Bottom - boarderY));
			// Right-aligns the label by an estimate of 6 pixels per character.
			g.DrawString(LabelX, axisfont, brush, new PointF((ClientRectangle.Right - 6*LabelX.Length), (ClientRectangle.Bottom - (boarderY/2))), new StringFormat());
			Xaxesline.Dispose();
			Yaxesline.Dispose();
			brush.Dispose();
			axisfont.Dispose();
		}

		/// <summary>
		/// Draw the Y axis.
		/// Text is written vertically.
		/// </summary>
		/// <param name="g">Grahics object to be used.</param>
		private void DrawYAxis(Graphics g)
		{
			SolidBrush brush = new SolidBrush(AxisColor);
			Pen Xaxesline = new Pen(AxisColor, 1);
			Pen Yaxesline = new Pen(AxisColor, 1);
			Font axisfont = new Font("Arial", 6);
		
			
			g.DrawLine(Xaxesline,(ClientRectangle.Left + boarderX),ClientRectangle.Top, (ClientRectangle.Left + boarderX),(ClientRectangle.Bottom - boarderY));
			StringFormat format = new StringFormat(StringFormatFlags.DirectionVertical);
			g.DrawString(LabelY, axisfont, brush, new PointF(ClientRectangle.Left, ClientRectangle.Top), format);
			Xaxesline.Dispose();
			Yaxesline.Dispose();
			axisfont.Dispose();
			brush.Dispose();
		}

		#region Event Handling Code

		private void InitializeComponent()
		{
			this.SuspendLayout();
			this.Size = new System.Drawing.Size(1, 1);
			this.MouseMove += new System.Windows.Forms.MouseEventHandler(OnMouseMove);
			this.ResumeLayout(false);
		}

		private void OnMouseMove(object sender, MouseEventArgs e)
		{
			Rectangle rect;

			Rectangle clientRectangle = ClientRectangle;
			// This rectangle covers the area DrawValues writes to, so only that area is repainted
			// as the mouse moves.
			rect = new Rectangle(clientRectangle.Right - 60, ClientRectangle.Top + 10 , 60 , 40);
			//cordinates for the valuesX and values.
			valueX = Xmin +( e.X - boarderX)/AspectRatioX;
			// Y is measured from the top, so the value is counted down from Ymax, offset by the
			// border.
			valueY = Ymax - (boarderY/AspectRatioY) -((e.Y - boarderY)/AspectRatioY);
			Invalidate(rect);
		}
		#endregion
	}
}
