/*
 * Keeps a set of time lines and draws them as a two-axis chart, answers hover queries with the
 * values near the cursor, and saves or loads itself as R script text. Points come in through
 * AddDataPoint, which updates the running data extremes. SetMax turns those extremes into axis
 * limits according to the auto modes. Paint lays out margins, sets up the pixel-to-data mapping in
 * the LastDrawedPointing, draws axes and ticks into an off-screen bitmap, and then draws the lines
 * onto it. Pointing relies on the mapping from the most recent Paint. The _fast flag ties these
 * together: setters that change the layout clear it, and a finished Paint sets it so the next
 * Paint reuses the cached bitmap.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Text;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using UnitConversion = Sumo.Support.Conversion.UnitConverter.Conversion;

namespace Sumo.GUI.Charts.Timecharts.CustomCharts
{
  internal class TimeChart
  {
    /// <summary>
    /// Public and mutable; the Legend reads this list each time it is queried, so lines added or
    /// removed later are reflected there.
    /// </summary>
    public List<TimeLine> TimeLines=new List<TimeLine>();
    private string _xAxle="t";
    private string _yAxle="Data";
    public int Tag;
    /// <summary>
    /// Paint writes Minimum and Maximum into both formatters only on a full redraw, so fast
    /// repaints keep the label ranges from the last full one.
    /// </summary>
    private readonly IntervalFormatter _yFormat = new IntervalFormatter();
    private readonly IntervalFormatter _xFormat = new IntervalFormatter();
    private float _width=200;
    private float _height=200;
    /// <summary>
    /// Current axis ranges in display units; the initial range of 0 to 5 on both axes holds until
    /// SetMax or the setters change it.
    /// </summary>
    private PointD _mins =new PointF(0,0);
    private PointD _maxs =new PointF(5,5);
    /// <summary>
    /// Running data extremes; SetMax and LoadFromStream reset them to zero rather than to these
    /// infinities, so after either call the range always includes zero.
    /// </summary>
    private PointD _biggest =new PointF(0,float.NegativeInfinity);
    private PointD _smallest=new PointF(0,float.PositiveInfinity);
    /// <summary>
    /// True once Paint has rendered the background into _bmp; while it stays true, Paint copies
    /// that bitmap instead of redrawing axes and grid.
    /// </summary>
    private bool _fast=false;
    private bool _autoscale=false;
    private Font _font=SystemFonts.DefaultFont;
    private Color _backColor=Color.White;
    private Color _foreColor=Color.Black;
    private Point _splitCount=new Point(10,10);
    /// <summary>
    /// Owned by Paint, which disposes the previous bitmap when it stores a new one.
    /// </summary>
    private Bitmap _bmp=null;
    private AlterFunction _alterfunction;
    /// <summary>
    /// Re-initialised by every Paint with the plot rectangle and ranges; Pointing converts cursor
    /// pixels back to data through it.
    /// </summary>
    private readonly LastDrawedPointing _ldp=new LastDrawedPointing();
    /// <summary>
    /// Width of the chart
    /// </summary>
    public float Width { get=>_width;
      // Non-positive and unchanged values are ignored, so assigning the same width does not force
      // a full redraw.
      set { if (value>0f && value!=_width) { _fast=false; _width=value; } }
    }
    /// <summary>
    /// Height of the chart.
    /// </summary>
    public float Height { get=>_height;
      set { if(value>0f && value != _height) { _fast =false; _height =value; } }
    }
    /// <summary>
    /// Use fast re-draw on next repaint
    /// <remarks>On next repaint the only points will be drawn, instead of
    /// all graphic content</remarks>
    /// </summary>
    public bool Fast { get=>_fast;
      set { _fast=value; }
    }
    /// <summary>
    /// Max value on x-axle
    /// </summary>
    public double MaxX { get=>_maxs.X;
      // SetMax assigns the limits through these setters, so any autoscale change also clears _fast
      // and forces a full redraw.
      set { _fast =false; _maxs.X =value; }
    }
    /// <summary>
    /// Max value of y-axle
    /// </summary>
    public double MaxY { get=>_maxs.Y;
      set { _fast =false; _maxs.Y =value; }
    }
    /// <summary>
    /// Min value od x-axle
    /// </summary>
    public double MinX { get=>_mins.X;
      set { _fast =false; _mins.X =value; }
    }
    /// <summary>
    /// Min value on y-axle
    /// </summary>
    public double MinY { get=>_mins.Y;
      set { _fast =false; _mins.Y =value; }
    }
    public Font Font { get=>_font;
      set { _fast=false; _font=value; }
    }
    public IFormatter XFormat => _xFormat;

    public IFormatter YFormat => _yFormat;

    public string XAxle { get=>_xAxle;
      set { _fast=false; _xAxle=value; }
    }
    public string YAxle { get=>_yAxle;
      set { _fast=false; _yAxle=value; }
    }
    public Color ForeColor { get=>_foreColor;
      set { _fast=false; _foreColor=value; }
    }
    public Color BackColor { get=>_backColor;
      set { _fast=false; _backColor=value; }
    }
    /// <summary>
    /// Number of spaces on x-axle
    /// </summary>
    public int SplitX { get=>_splitCount.X;
      set { _fast=false; _splitCount.X=value; }
    }
    /// <summary>
    /// Number of spaces on y-axle
    /// </summary>
    public int SplitY { get=>_splitCount.Y;
      set { _fast=false; _splitCount.Y=value; }
    }
    /// <summary>
    /// Corrects raw data right before drawing.
    /// </summary>
    public AlterFunction AlterFunction { get => _alterfunction;
      set { _fast = false;
        _alterfunction = value;}
    }
    /// <summary>
    /// Where the x axle started in last drawing
    /// </summary>
    public float XAxleY { get; private set; }
    /// <summary>
    /// Where the y axle started in last drawing.
    /// </summary>
    public float YAxleX { get; private set; }
    /// <summary>
    /// Where the x axle ended
    /// </summary>
    public float XAxleXMax { get; private set; }
    /// <summary>
    /// Where the y axle ended
    /// </summary>
    public float YAxleYMax { get; private set; }
    /// <summary>
    /// Determines, if the min (y-axle) value changes.
    /// </summary>
    public bool AutoYMin { get; set; }
    /// <summary>
    /// Determines, if the max (y-axle) value changes.
    /// </summary>
    public bool AutoYMax { get; set; }

    /// <summary>
    /// Determins, if the min (x-axle) vaule changes.
    /// </summary>
    public AutoMode AutoXMin { get; set; }
    /// <summary>
    /// DEPREDECATED
    /// </summary>
    public float AutoXWindow { get; set; }
    /// <summary>
    /// Determins, if the max (x-axle) vaule changes.
    /// </summary>
    public AutoMode AutoXMax { get; set; }
    /// <summary>
    /// Hack when time is sent instead of ticks on x-axle then fix the max to this.
    /// </summary>
    public double HackFixXMaxAuto { get; set; }
    /// <summary>
    /// Sets the parameter to start always from zero point
    /// </summary>
    public bool FirstPointMode { get; set; }
    /// <summary>
    /// Determines max. Overrides Min and Max
    /// </summary>
    public bool AutoScale {
      // Turning autoscale on resets only the auto-controlled limits, each min to 0 and each max to
      // negative infinity, so SetMax's "current max below data max" tests are sure to raise the
      // max to the data. Turning it off leaves the limits as they are.
      get => _autoscale;
      set { _autoscale=value;
        if (_autoscale) {
          if (AutoYMin) { _mins.Y =0; } 
          if (AutoYMax) { _maxs.Y =double.NegativeInfinity; }
          if (AutoXMin!=AutoMode.None) { _mins.X =0; }
          if (AutoXMax!=AutoMode.None) { _maxs.X =double.NegativeInfinity; }
          SetMax();
        }
      }
    }
    /// <summary>
    /// The biggest values in the chart.
    /// <remarks>These exists details after TimeChart.SetMax().</remarks>
    /// </summary>
    public PointF DataMaxs => _biggest;
    /// <summary>
    /// Whether the chart needs to be repainted.
    /// Repainting to True, repainting to False.
    /// </summary>
    public bool Changed { get; set; }    
    /// <summary>
    /// Locked timechart
    /// </summary>
    public bool Locked { get; set; }
    /// <summary>
    /// Simplified timechart (no scale, nor axles drawed)
    /// </summary>
    public bool Oversimplified { get; set; }

    /// <summary>
    /// When null, X values are used as stored; Pointing, SetMax and the axis title all test it
    /// before converting.
    /// </summary>
    public UnitConversion XAxleConversion {
      get; set;
    } = null;

    /// <summary>
    /// The current pointing. If something has changed.
    /// </summary>
    public LastDrawedPointing LastDrawedPointing => _ldp;

    /// <summary>
    /// The legend object for displaying timelines.
    /// </summary>
    public Legend Legend {
      get;
      private set;
    }
    private SizeF _lastlegendsize=SizeF.Empty;
    public TimeChart() {
      // X tick labels get one decimal by default; the Y formatter keeps its own default.
      _xFormat.Decimals=1;

      Oversimplified=false;
      // Defaults: both Y limits follow the data, and the X range is a sliding window that ends at
      // the newest X.
      AutoYMax=AutoYMin=true;
      AutoXMin=AutoXMax=AutoMode.Window;
      AutoXWindow=1; // as a chart read back from a project: a window of 0 shows no point
      // The List is mutable so it might change
      this.Legend=new Legend(() => {
        var result=new List<ILegendRow>(TimeLines.Count);
        for(int i=0;i<TimeLines.Count;i++)
          result.Add(TimeLines[i]);
        return result;
      });
    }
    /// <summary>
    /// Cloning this timechart.
    /// </summary>
    /// <returns>Deep cloned Timechart.</returns>
    public TimeChart Clone() {
      var tc=new TimeChart();
      CloneTo(tc);
      return tc;
    }
    /// <summary>
    /// Copies settings through the public setters, which also clears the target's _fast. Tag,
    /// Locked, FirstPointMode, Oversimplified, AutoXWindow and _smallest are not copied and keep
    /// the target's values.
    /// </summary>
    public TimeChart CloneTo(TimeChart result) {
      result.XAxle=XAxle;
      result.YAxle=YAxle;
      result.SplitX=SplitX;
      result.SplitY=SplitY;
      result.Width=Width;
      result.Height=Height;
      result.Font=Font;
      result.XFormat.Decimals=XFormat.Decimals;
      result.YFormat.Decimals=YFormat.Decimals;
      result.ForeColor=ForeColor;
      result.BackColor=BackColor;
      // Assigned to the field directly, because the AutoScale setter would reset limits and run
      // SetMax on a target whose lines are not copied yet.
      result._autoscale=_autoscale;
      result.AutoXMax=AutoXMax;
      result.AutoYMax=AutoYMax;
      result.AutoXMin=AutoXMin;
      result.AutoYMin=AutoYMin;
      // Limits are copied after the auto modes, so they are the source's values and not ones
      // derived by the target.
      result.MaxX=MaxX;
      result.MaxY=MaxY;
      result.MinX=MinX;
      result.MinY=MinY;
      result._biggest=_biggest;
      // A missing XAxleConversion stays missing in the clone.
      result.XAxleConversion=XAxleConversion?.Clone();
      result.TimeLines.Clear();
      result.HackFixXMaxAuto=HackFixXMaxAuto;
      // The delegate reference is shared with the source, not duplicated.
      result.AlterFunction=this.AlterFunction;
      // Each line is cloned with the new chart passed in, then added after the old list is
      // cleared.
      foreach(TimeLine tl in TimeLines) result.TimeLines.Add(tl.Clone(result));
      return result;
    }

    /// <summary>
    /// Empties every line but keeps the lines themselves. It resets the auto-controlled limits the
    /// same way the AutoScale setter does, but does not call SetMax and does not reset _biggest.
    /// </summary>
    public void Reset() {
      foreach(TimeLine tl in TimeLines) tl.Points.Clear();
      if (AutoYMin) { _mins.Y =0; }
      if (AutoYMax) { _maxs.Y =double.NegativeInfinity; }
      if (AutoXMin!=AutoMode.None) { _mins.X =0; }
      if (AutoXMax!=AutoMode.None) { _maxs.X =double.NegativeInfinity; }
      _fast=false;
    }

    //Put Max values acordingly
    public void SetMax() {
      // Extremes start at 0, not at the first point. For example, if every visible Y lies between
      // 5 and 10, _smallest.Y stays 0 and an auto Y min can fall to 0.
      _biggest.X=0; _biggest.Y=0;
      _smallest.X=0; _smallest.Y=0;
      foreach(TimeLine tl in TimeLines) {
        if(tl.Visible) {
          // Only visible lines count. X extremes go through XAxleConversion, while AddDataPoint
          // records raw X values.
          double mx=tl.MaxX(XAxleConversion);
          double my=tl.MaxY();
          if(mx>_biggest.X) _biggest.X=mx;
          if(my>_biggest.Y) _biggest.Y=my;
          my=tl.MinY(); mx=tl.MinX(XAxleConversion);
          if(my<_smallest.Y) _smallest.Y=my;
          if(mx<_smallest.X) _smallest.X=mx;
        }
      }
      //to prevent dividion by zero in SetMax
      if(_biggest.X==0) _biggest.X=1e-50;
      // Growing only raises MaxX once data passes it, so the axis never shrinks. Window sets MaxX
      // exactly to the largest X.
      if(AutoXMax==AutoMode.Growing) {
        // Hack
        if(HackFixXMaxAuto>0) {
          // A positive HackFixXMaxAuto pins MaxX to its converted value whatever the data is. The
          // inequality guard keeps _fast set when the value is unchanged.
          double xMax=XAxleConversion.ConvertFromNative(HackFixXMaxAuto);
          if(xMax!=MaxX) MaxX=xMax;
        } else if(_maxs.X<_biggest.X) //autoscaling
          MaxX=DConv.FirstBiggerRound(_biggest.X,1.2);
      } else if(AutoXMax==AutoMode.Window)
        MaxX=_biggest.X;
      // Y limits only widen: the max rises when data exceeds it, and the min drops when data goes
      // below it, each only if its auto flag is set.
      if(_maxs.Y<_biggest.Y && AutoYMax)
        MaxY=DConv.FirstBiggerRound(_biggest.Y,1.2);
      if(_mins.Y>_smallest.Y && AutoYMin)
        MinY=DConv.FirstSmallerRound(_smallest.Y,1.2);
      // In Window mode the min trails the max by AutoXWindow. For example, MaxX 12 with a window
      // of 1 gives MinX 11. In Growing mode with no smaller data, neither branch assigns.
      if(_mins.X>_smallest.X && AutoXMin==AutoMode.Growing)
        MinX=DConv.FirstSmallerRound(_smallest.X,1.2);
      else if(AutoXMin==AutoMode.Window)
        MinX=MaxX-AutoXWindow;
    }

    /// <summary>
    /// Scans every point for the one nearest the cursor by squared distance in display units, with
    /// X and Y unscaled against each other. It reports and highlights the line only if that point
    /// falls inside the box given by topleft and botright.
    /// </summary>
    private void PointingNonMonoton(StringBuilder er,TimeLine tl,PointF topleft,PointF botright,PointF p) {
      double dist=double.PositiveInfinity;
      // The caller passes only lines with at least one point, so the scan replaces this initial
      // value.
      PointD mp=new PointD(-999, -999);
      for(var node=tl.Points.start;node!=null;node=node.next) {
        // Both coordinates are converted so they are in the same units as p and the box, which
        // come from the display mapping.
        double Y=tl.UnitConversion==null ? node.value.Y : tl.UnitConversion.ConvertFromNative(node.value.Y);
        double X=XAxleConversion==null ? node.value.X : XAxleConversion.ConvertFromNative(node.value.X);
        double temDist=(X-p.X)*(X-p.X)+(Y-p.Y)*(Y-p.Y);
        if(temDist<dist) {
          dist=temDist;
          mp=new PointD(X,Y);
        }
      }
      // The test expects topleft.Y to be the larger data Y, because screen Y grows downward while
      // data Y grows upward.
      if(mp.X>=topleft.X && mp.X<=botright.X && mp.Y<=topleft.Y
                                           && mp.Y>=botright.Y) {
        // Appends one line of the form "name: (x unit; y unit)", where the units have unknown
        // markers removed.
        er.Append(tl.FormattedName);
        er.Append(": (");
        er.Append(_xFormat.Format(mp.X));
        if(XAxleConversion!=null) {
          er.Append(" ");
          er.Append(Constants.UnitConversion.RemoveUnknown(
            XAxleConversion.UnitName));
        }
        er.Append("; ");
        er.Append(_yFormat.Format(mp.Y));
        if(tl.UnitConversion!=null) {
          er.Append(" ");
          er.Append(Constants.UnitConversion.RemoveUnknown(
            tl.UnitConversion.UnitName));
        }
        er.Append(")\n");
        // Changed is set only when the highlight state flips, so an unchanged hover does not
        // trigger a repaint.
        if(!tl.HighLighted) {
          tl.HighLighted=true;
          Changed=true;
        }
      } else if(tl.HighLighted) {
        tl.HighLighted=false;
        Changed=true;
      }
    }
    /// <summary>
    /// For lines with growing X, walks to the first point right of the cursor and interpolates Y
    /// between it and the previous point. If that Y lies inside the box vertically, it picks
    /// whichever neighbour is nearer in X. For example, with previous (2,10), next (4,20) and p.X
    /// 2.5: b is 0.25, mY is 12.5, and 0.5 &lt; 1.5 selects (2,10).
    /// </summary>
    private void PointingMonoton(StringBuilder er,TimeLine tl,PointF topleft,PointF botright,PointF p) {
      PointD res=new PointD(-999,-999);
      var node=tl.Points.start;
      // The caller ensures start is not null, so the first point can seed the previous value.
      var last=node.value;
      for(;node!=null;node=node.next) {
        double Y=tl.UnitConversion==null ? node.value.Y : tl.UnitConversion.ConvertFromNative(node.value.Y);
        double X=XAxleConversion==null ? node.value.X : XAxleConversion.ConvertFromNative(node.value.X);
        if(X>p.X) {
          double b=(p.X-last.X)/(X-last.X);
          double mY=(1-b)*last.Y+b*Y;
          if(topleft.Y>=mY && botright.Y<=mY)
            if(p.X-last.X<X-p.X) {
              res.X=last.X;
              res.Y=last.Y;
            } else {
              res.X=X;
              res.Y=Y;
            }
          // The loop stops at the first point past the cursor whether or not the Y test passed. A
          // cursor beyond the last point leaves res at its initial value.
          break;
        }
        // last holds the converted coordinates of the previous node for the next interpolation
        // step.
        last.X=X;
        last.Y=Y;
      }
      if(res.X!=-999 || res.Y!=-999) {
        er.Append(tl.FormattedName);
        er.Append(": (");
        er.Append(_xFormat.Format(res.X));
        if(XAxleConversion!=null) {
          er.Append(" ");
          er.Append(Constants.UnitConversion.RemoveUnknown(
            XAxleConversion.UnitName));
        }
        er.Append("; ");
        er.Append(_yFormat.Format(res.Y));
        if(tl.UnitConversion!=null) {
          er.Append(" ");
          er.Append(Constants.UnitConversion.RemoveUnknown(
            tl.UnitConversion.UnitName));
        }
        er.Append(")");
        // Adds the line's overall max, average and min. The unit follows each value without a
        // separating space, unlike in the pair above.
        er.Append("\n  Max: ");
        er.Append(_yFormat.Format(tl.MaxY()));
        er.Append(tl.UnitConversion==null ? "" :
            Constants.UnitConversion.RemoveUnknown(tl.UnitConversion.UnitName));
        er.Append("\n  Avg: ");
        er.Append(_yFormat.Format(tl.Avg()));
        er.Append(tl.UnitConversion==null ? "" :
            Constants.UnitConversion.RemoveUnknown(tl.UnitConversion.UnitName));
        er.Append("\n  Min: ");
        er.Append(_yFormat.Format(tl.MinY()));
        er.Append(tl.UnitConversion==null ? "" :
            Constants.UnitConversion.RemoveUnknown(tl.UnitConversion.UnitName));
        er.Append("\n");
        if(!tl.HighLighted) {
          tl.HighLighted=true;
          Changed=true;
        }
      } else if(tl.HighLighted) {
        tl.HighLighted=false;
        Changed=true;
      }
    }
    /// <summary>
    /// Data under Point(x,y). Based on Legend, it highlights Timelines.
    /// Highlighting, not-highlighting.
    /// </summary>
    /// <param name="x">cursor x position</param>
    /// <param name="y">cursor y position</param>
    public string Pointing(float x,float y) {
      // An empty or inverted range returns immediately, and leaves Changed and all highlights as
      // they were.
      if(_mins.X>=_maxs.X || _mins.Y>=_maxs.Y) return string.Empty;
      PointF p=_ldp.Pointing(x,y);
      // The hit box is 6 pixels on each side of the cursor, converted into data coordinates.
      PointF topleft=_ldp.Pointing(x-6,y-6);
      PointF botright=_ldp.Pointing(x+6,y+6);
      Changed=false;
      StringBuilder er=new StringBuilder();
      foreach(TimeLine tl in TimeLines) {
        // Lines without points are skipped here; PointingMonoton reads the first node's value
        // without checking it.
        if(tl.Visible && tl.Points.start != null) {
          if(tl.Points.MonotonGrowing) {
            PointingMonoton(er,tl,topleft,botright,p);
          }else
            PointingNonMonoton(er,tl,topleft,botright,p);
        }
      }
      return er.ToString();
    }
    public void AddDataPoint(TimeLine tl,PointD p,bool measured=false) {
      // Locked blocks only points not flagged as measured.
      if(Locked && !measured) return;
      // In first-point mode the line is cleared and holds a single point at X=0 with the newest Y,
      // and a full redraw is forced.
      if(FirstPointMode && !measured) {
        tl.Points.Clear();
        tl.Points.FirstPointMode=true;
        tl.Points.Add(new PointD(0,p.Y));
        Fast=false;
      } else 
        tl.Points.Add(p);
      // Extremes are updated from p as given, even in first-point mode where the stored X is 0.
      if(p.X>_biggest.X) _biggest.X=p.X;
      if(p.Y>_biggest.Y) _biggest.Y=p.Y;
      if(p.X<_smallest.X) _smallest.X=p.X;
      if(p.Y<_smallest.Y) _smallest.Y=p.Y;
    }
    public void AddDataPoint(int tl,PointD p) {
      AddDataPoint(TimeLines[tl],p);
    }

    /// <summary>
    /// Static, so shared by every chart; Paint sets the colour and end cap before each use.
    /// </summary>
    private static SolidBrush _br=new SolidBrush(Color.White);
    private static Pen _pn=new Pen(Color.Black);

    /// <summary>
    /// Renders into a new bitmap one pixel larger than the chart, copies it to Gr at X0,Y0, and
    /// keeps it as the cache. Highlighted lines are then drawn straight onto Gr, so the cache never
    /// contains highlights.
    /// </summary>
    public void Paint(Graphics Gr,float X0,float Y0) {
      Bitmap bmp=new Bitmap(((int)_width)+1,((int)_height)+1);
      Graphics gr=Graphics.FromImage(bmp);
      gr.SmoothingMode=SmoothingMode.AntiAlias;
      // Line unit conversions are checked first, with true passed on a full redraw, so SetMax
      // below sees converted extremes.
      foreach(TimeLine tl in TimeLines) tl.CheckUnitConv(!_fast);
      if(_autoscale) SetMax();
      double maxY=MaxY;
      double minY=MinY;
      // Equal Y limits are pulled apart by 1e-50 so that the Y pixel scale sY is not a division by
      // zero.
      if(maxY==minY) maxY=minY+1e-50;
      // If no cached bitmap exists yet, the fast path falls back to a full redraw.
      if(_fast) {         
        if(_bmp==null) _fast=false;
        else gr.DrawImage(_bmp,0,0);
      } else {
        _yFormat.Minimum=minY;
        _yFormat.Maximum=maxY;
        _xFormat.Minimum=MinX;
        _xFormat.Maximum=MaxX;
      }
      // The left margin is the wider of the max and min Y labels, and the top margin is 1.5 label
      // heights.
      SizeF txtSize=gr.MeasureString(_yFormat.Format(maxY),_font);
      float fontSize=txtSize.Width;
      txtSize=gr.MeasureString(_yFormat.Format(minY),_font);
      if(fontSize<txtSize.Width) fontSize=txtSize.Width;
      PointF leftupper=new PointF(fontSize,txtSize.Height*1.5F);
      string xAxleTitle=
        (XAxleConversion==null || XAxleConversion.UnitName=="?")
        ? _xAxle
        : string.Format("{0} ({1})",_xAxle,XAxleConversion.UnitName);
      txtSize=gr.MeasureString(xAxleTitle,_font);
      // The right end leaves room for the X title plus one top-margin height; the bottom margin
      // equals the top margin.
      var rightlower=new PointF(_width-txtSize.Width-leftupper.Y,
                                _height-leftupper.Y);
      // The plot area handed to the mapping starts two top margins down. It uses the adjusted minY
      // and maxY but the stored X limits.
      _ldp.Init(X0+leftupper.X,Y0+2*leftupper.Y,
      rightlower.X-leftupper.X,rightlower.Y-2*leftupper.Y,
      _mins.X,minY,
      _maxs.X,maxY);
      if(!_fast) {
        PointF pSpc=_splitCount;
        float XStringHeight=0,XStringWidth=0;
        float axleY=_height-leftupper.Y;
        bool zeroCrossingYAxle=false;
        // Artistic freedom
        if(minY<0 && maxY>0) {
          //Crosses the zero
          PointF zeroVerticalImageAxle=_ldp.RealWorldCoord(0,0);
          axleY=zeroVerticalImageAxle.Y;
          zeroCrossingYAxle=true;
        }
        // Axis positions are published so code outside the chart can align with the last drawing.
        XAxleY=axleY;
        YAxleX=leftupper.X;
        YAxleYMax=leftupper.Y;
        XAxleXMax=_width-txtSize.Width;
        //master paint
        _br.Color=_backColor;
        gr.FillRectangle(_br,0,0,_width,_height);
        _pn.Color=_foreColor;
        //axles
        _pn.EndCap=LineCap.ArrowAnchor;
        // Axes are drawn with arrow caps and without antialiasing, then both settings are restored
        // for text.
        gr.SmoothingMode=SmoothingMode.None;
        gr.DrawLine(_pn,leftupper.X,_height-leftupper.Y,leftupper.X,leftupper.Y);
        gr.DrawLine(_pn,leftupper.X,axleY,_width-txtSize.Width,axleY);
        gr.SmoothingMode=SmoothingMode.AntiAlias;
        _pn.EndCap=LineCap.NoAnchor;
        _br.Color=_foreColor;
        if(!Oversimplified)
          gr.DrawString(xAxleTitle,_font,_br,
            _width-txtSize.Width,axleY-txtSize.Height/2);
        txtSize=gr.MeasureString(_yAxle,_font);
        if(!Oversimplified)
          gr.DrawString(_yAxle,_font,_br,leftupper.X,0);
        //measure strings max
        txtSize=gr.MeasureString(_xFormat.Format(_maxs.X),Font);
        XStringHeight=txtSize.Height+5;
        XStringWidth=txtSize.Width+5;
        //x)
        double scale=(rightlower.X-leftupper.X)/pSpc.X;
        if(scale<XStringWidth) {
          // find proper divider
          int i=(int)((rightlower.X-leftupper.X)/XStringWidth)-1;
          for(;i>=1;--i)if(pSpc.X%i==0) break;
          if(i<1) i=1;//too many points, one space only
          pSpc.X=i;
          scale=(rightlower.X-leftupper.X)/pSpc.X;
        }
        // Data units per tick, with labels counted up from MinX.
        double dt=(_maxs.X-_mins.X)/pSpc.X;
        for(int i=0;i<=pSpc.X;i++) {
          gr.SmoothingMode=SmoothingMode.None;
          gr.DrawLine(_pn,(float)(scale*i+leftupper.X),
                          axleY-leftupper.Y*0.25F,
                          (float)(scale*i+leftupper.X),
                          axleY+leftupper.Y*0.25F);
          string drawString=_xFormat.Format(dt*i+_mins.X);
          txtSize=gr.MeasureString(drawString,_font);                            
          gr.SmoothingMode=SmoothingMode.AntiAlias;
          if(!Oversimplified)
            gr.DrawString(drawString,_font,_br,
              (float)(scale*i+leftupper.X-txtSize.Width/2),
              axleY+txtSize.Height/2);
        }
        //y)
        scale=(rightlower.Y-leftupper.Y*2)/pSpc.Y;
        if(scale<XStringHeight) {
          // find proper divider
          int i=(int)((rightlower.Y-leftupper.Y*2)/XStringHeight)-1;
          for(;i>=1;--i)if(pSpc.Y%i==0) break;
          if(i<1) i=1;//too many points, one space only
          pSpc.Y=i;
          scale=(rightlower.Y-leftupper.Y*2)/pSpc.Y;
        }
        dt=(maxY-minY)/pSpc.Y;
        if(zeroCrossingYAxle) {
          // Grid lines sit on multiples of dt, so zero falls on one. For example, minY -3, maxY 7
          // and 5 splits give dt 2; (int)(-1.5) is -1, so lines are at -2, 0, 2, 4 and 6.
          double zeroPoint=dt*(int)(minY/dt);
          while(zeroPoint<=maxY) {
            gr.SmoothingMode=SmoothingMode.None;
            float vertical=_ldp.RealWorldCoord(0,(float)zeroPoint).Y;
            gr.DrawLine(_pn,leftupper.X-leftupper.Y*0.25F,vertical,
                            rightlower.X,vertical);
            string drawString=_yFormat.Format(zeroPoint);
            txtSize=gr.MeasureString(drawString,_font);
            gr.SmoothingMode=SmoothingMode.AntiAlias;
            if(!Oversimplified)
              gr.DrawString(drawString,_font,_br,
                leftupper.X-txtSize.Width,vertical-txtSize.Height/2);
            zeroPoint+=dt;
          }
        } else {
          // Without a zero crossing, lines are spaced evenly upward from minY at the bottom.
          for(int i=0;i<=pSpc.Y;i++) {
            gr.SmoothingMode=SmoothingMode.None;
            gr.DrawLine(_pn,leftupper.X-leftupper.Y*0.25F,
                        (float)(rightlower.Y-scale*i),
                        rightlower.X,
                        (float)(rightlower.Y-scale*i));
            string drawString=_yFormat.Format(dt*i+minY);
            txtSize=gr.MeasureString(drawString,_font);
            gr.SmoothingMode=SmoothingMode.AntiAlias;
            if(!Oversimplified)
              gr.DrawString(drawString,_font,_br,
                (float)(leftupper.X-txtSize.Width),
                (float)(rightlower.Y-scale*i-txtSize.Height/2));
          }
        }
      }
      
      // Pixels per data unit on each axis; the clip confines lines to the plot area right of the Y
      // axis and above the bottom margin.
      double sX=(rightlower.X-leftupper.X)/(_maxs.X-_mins.X);
      double sY=(rightlower.Y-2*leftupper.Y)/(maxY-minY);
      gr.SetClip(new RectangleF(
        leftupper.X,0,
        rightlower.X-leftupper.X,rightlower.Y));
      foreach(TimeLine tl in TimeLines) {
        if(tl.Visible)
          tl.Paint(gr,leftupper.X,rightlower.Y,
            sX,sY,_mins.X,
            minY,_fast,
            (int)_width,
            (int)_height,
            XAxleConversion);
      }
      // The previous cache is disposed and replaced. _fast is then set, so the next Paint reuses
      // this bitmap unless a setter clears the flag.
      gr.Dispose();
      if(_bmp!=null) _bmp.Dispose();
      _bmp=bmp;
      _fast=true;
      Gr.DrawImage(_bmp,X0,Y0);
      foreach(TimeLine tl in TimeLines) {
        if(tl.HighLighted && tl.Visible) {
          // DrawHL is switched on only around this call, with fast false, so the overlay is drawn
          // in full and the flag does not persist on the line.
          tl.DrawHL=true;
          tl.Paint(Gr,X0+leftupper.X,Y0+rightlower.Y,
          sX,sY,_mins.X,
          minY,false,
          (int)_width,
          (int)_height,
          XAxleConversion);
          tl.DrawHL=false;
        }
      }
    }

    //Persistence
    /// <summary>
    /// Save this TimeChart in R-code to a file.
    /// </summary>
    /// <param name="filename">filename</param>
    public void SaveToFile(string filename) {
      // Writes the RCode text to the file, which the writer creates or overwrites.
      StreamWriter sw=new StreamWriter(filename);
      sw.Write(RCode());
      sw.Close();
    }

    /// <summary>
    /// Parses text in the RCode layout line by line. Lines inside #Display sections and comment
    /// lines are skipped. Keys seen before the first #TimeLine set chart fields, and later keys go
    /// to the current line. The reader is closed at the end.
    /// </summary>
    public void LoadFromStream(StreamReader sr) {
      TimeLines.Clear();
      _biggest.X=0; _biggest.Y=0;
      bool display=false;
      TimeLine tl=null;
      string s;
      string buff="";
      bool joining=false;
      double[] x=null,y=null;
      while((s=sr.ReadLine())!=null) {
        s=s.Trim();
        // RCode breaks vectors every 50 values, so these lines are joined until one ends with ")".
        if(s.StartsWith("tl_x = ") || s.StartsWith("tl_y = "))
          joining=true;
        if(joining) {
          if(!s.EndsWith(")")) {
            buff+=s;
            continue;
          } else {
            s=buff+s;
            joining=false;
            buff="";
          }
        }
        if(s=="#Display") display=true;
        if(s=="#Data") display=false;
        if(s=="#TimeLine") {
          tl=new TimeLine();
          TimeLines.Add(tl);
        }
        if(!display && !s.StartsWith("#")) {
          if(tl==null) {
            if(s.StartsWith("xAxle = "))                          //X
              _xAxle=DConv.getDQuoteStr(s);
            else if(s.StartsWith("yAxle = "))
              _yAxle=DConv.getDQuoteStr(s);                       //Y
            else if(s.StartsWith("xMinMax = ")) {
              // The 10 skips the "xMinMax = " prefix. Both values pass through float and lose
              // double precision.
              double[] mxy=DConv.DVecFromR(s.Substring(10));
              _mins.X=(float)mxy[0];                              //MinMaxX
              _maxs.X=(float)mxy[1];
            } else if(s.StartsWith("yMinMax = ")) {
              double[] mxy=DConv.DVecFromR(s.Substring(10));
              _mins.Y=(float)mxy[0];                              //MinMaxY
              _maxs.Y=(float)mxy[1];
            } else if(s.StartsWith("autoScale = "))
              _autoscale=s=="autoScale = TRUE";                   //autoscale
          } else { //TimeLine loading
            if(s.StartsWith("tl_name = "))                        //name
              tl.Name=DConv.getDQuoteStr(s);
            else if(s.StartsWith("tl_col = "))
              tl.Color=DConv.ColFromR(s.Substring(9));            //color
            else if(s.StartsWith("tl_lwd = "))
              tl.Line=(float)DConv.StrToDouble(s.Substring(9));   //line wdh
            else if(s.StartsWith("tl_prad = "))
              tl.PRadius=(float)DConv.StrToDouble(s.Substring(10));//point r
            else if(s.StartsWith("tl_x = "))
              x=DConv.DVecFromR(s.Substring(7));                  //data
            else if(s.StartsWith("tl_y = ")) {
              // Points are added when tl_y is read, paired with the preceding tl_x, so x must come
              // first. AddDataPoint applies Locked and FirstPointMode and updates the extremes.
              y=DConv.DVecFromR(s.Substring(7));
              for(int j=0;j<y.Length;j++)
                AddDataPoint(tl,new PointD(x[j],y[j]));
              x=null; y=null;
            }
          }
        }
      }
      // The next Paint redraws everything.
      _fast=false;
      sr.Close();
    }

    /// <summary>
    /// Builds an R script. #Data sections assign variables, and #Display sections plot them;
    /// LoadFromStream reads back only the #Data parts. The upper bounds written are the data maxima
    /// in _biggest, not the axis maxima.
    /// </summary>
    public string RCode() {
      StringBuilder sb=new StringBuilder();
      sb.Append("#TimeChart\n#Generated by Sumo\n#Modify at your own risk\n");
      sb.Append("#Data\n");
      sb.Append("xAxle = \""+_xAxle+"\"");
      sb.Append("\n");
      sb.Append("yAxle = \""+_yAxle+"\"");
      sb.Append("\n");
      sb.Append("xMinMax = c("+DConv.DoubleToStr(_mins.X)+","+
        DConv.DoubleToStr(_biggest.X)+")\n");
      sb.Append("yMinMax = c("+DConv.DoubleToStr(_mins.Y)+","+
        DConv.DoubleToStr(_biggest.Y)+")\n");
      sb.Append("autoScale = "+_autoscale.ToString().ToUpperInvariant()+"\n");
      sb.Append("#Display\n");
      sb.Append("plot(xMinMax,yMinMax,type=\"n\",xlab=xAxle,ylab=yAxle)\n");
      string tlX,tlY,tlT;
      string extra="";
      foreach(TimeLine tl in TimeLines) {
        extra="";
        sb.Append("#TimeLine\n#Data\n");
        sb.Append("tl_name = \""+tl.Name+"\"\n");
        sb.Append("tl_col = "+DConv.ColToR(tl.Color)+"\n");
        // The plot type follows what the line shows: points and line give "o", points only "p",
        // line only "l", and neither "n".
        tlT="n";
        if(tl.PRadius>0) {
          extra+=",pch=46";
          tlT="p";
          if(tl.Line>0) {
            tlT="o";
            extra+=",lwd=tl_lwd";
          } else
            extra+=",lwd=tl_prad";
        } else if(tl.Line>0) {
          tlT="l";
          extra+=",lwd=tl_lwd";
        }
        sb.Append("tl_lwd = "+DConv.DoubleToStr(tl.Line)+"\n");
        sb.Append("tl_prad = "+DConv.DoubleToStr(tl.PRadius)+"\n");
        sb.Append("tl_type = \""+tlT+"\"\n");
        tlX="";
        tlY="";
        // A newline goes in after every 50 values to keep lines short; the loader joins them back.
        int s=0;
        for(var node=tl.Points.start;node!=null;node=node.next) {
          tlX+=","+DConv.DoubleToStr(node.value.X);
          tlY+=","+DConv.DoubleToStr(node.value.Y);
          s++;
          if(s%50==0) { tlX+="\n"; tlY+="\n"; }
        }
        // Substring(1) drops the leading comma added before the first value.
        sb.Append("tl_x = c("+(tlX.Length>0 ? tlX.Substring(1) : "")+")\n");
        sb.Append("tl_y = c("+(tlY.Length>0 ? tlY.Substring(1) : "")+")\n");
        sb.Append("#Display\n");
        sb.Append("par(col=tl_col)\n");
        sb.Append("lines(tl_x,tl_y,type=\""+tlT+"\""+extra+")\n");
      }
      return sb.ToString();
    }
    /// <summary>
    /// Returns the first line whose name matches exactly, or null if none does.
    /// </summary>
    public TimeLine FindTimelineByName(string name) {
      foreach(TimeLine tl in TimeLines)
        if(tl.Name==name) return tl;
      return null;
    }
  }
}
