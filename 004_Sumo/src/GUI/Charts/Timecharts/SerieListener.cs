/*
 * Feeds engine values for one variable into a single TimeLine of a TimeChart. In "dynamic" running
 * mode each value is added at its simulation time, and a repeat of the last stored time is
 * skipped. In any other mode, first-point mode is switched on and every value is added at x = 0.
 * Empty waits for any pending invoke on the chart and then clears the points and resets the stored
 * time.
 */
#region Using directives

using Sumo.Engine;
using Sumo.Engine.Interfaces;
using Sumo.GUI.Charts.Timecharts.CustomCharts;
using Sumo.Support;
using Sumo.Support.DataManipulation;
using System;
using System.Windows.Forms;

#endregion

namespace Sumo.GUI.Charts.Timecharts
{
    internal class SerieListener : IVariablesListener
    {
        ProtoEngine _engine;
        TimeChart chart;
        TimeLine serie;
        public TimeLine Serie { get { return serie; } }
        /// <summary>
        /// Last time a point was added; -1 means none since construction or Empty.
        /// </summary>
        double time = -1;
        private IAsyncResult _endinvoke;

        public SerieListener(TimeChart chart, TimeLine tl,ProtoEngine engine)
        {
            serie = tl;
            this.chart = chart;
            _engine = engine;
        }

        public void LoadSystemStateValue(double value)
        {


        }

        public void Empty()
        {
            if (_endinvoke != null)
            {
                chart.EndInvoke(_endinvoke);
                _endinvoke = null;
            }
            doEmpty();
        }

        public void SetVariable(double time, double value)
        {
            if (_engine.RunningMode == "dynamic") 
            {
                serie.Parent.FirstPointMode = false;
                // Calls at t=2.5 and then t=2.5 again add only the first point.
                if (time != this.time)
                {
                    serie.Parent.AddDataPoint(serie, new PointD(time, value), false);
                    this.time = time;
                }
            }
            else
            {
                serie.Parent.FirstPointMode = true;

                // Outside dynamic mode the x value is fixed at 0, so every sample lands on the
                // same x.
                serie.Parent.AddDataPoint(serie, new PointD(0, value), false);
                        
            }
            
        }
        public void SetVariable(double time, String value) { }
        /// <summary>
        /// Resetting time to -1 lets the next sample be stored, unless that sample's time is
        /// exactly -1.
        /// </summary>
        void doEmpty() { serie.Points.Clear(); chart.Chart.Fast = false; time = -1; }

        public void DrawAllowedNow()
        {
            chart.Redraw = true;            
        }


        public Boolean GetAlways()
        {
            return true;           
        }
    }
}
