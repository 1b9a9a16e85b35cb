using System;
using System.ComponentModel;
using System.Drawing;
using DataNetBase.Devices;
using DataNetBase.Sensors;

namespace DataNetBase
{
    /// <summary>
    /// The stored settings of one plot of a graph (GraphInformation keeps these).
    /// </summary>
    [Serializable]
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public class BasePlotInformation
    {
        public uint SerialNumber { get; set; }
        public SensorInformation PlotSensorInfo { get; set; }
        public float ScaleMinimum { get; set; }
        public float ScaleMaximum { get; set; }
        public float MinimumSample { get; set; }
        public float MaximumSample { get; set; }
        public bool Autoscale { get; set; } = true;
        public Color PlotColor { get; set; } = Color.Blue;
        public int PlotWidth { get; set; } = 1;
        public double MinimumRangeToDisplay { get; set; }
    }

    /// <summary>
    /// A plot of one sensor of one logger, numbered by its place in the graph.
    /// </summary>
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public class PlotInformation : BasePlotInformation
    {
        public int PlotIndex { get; set; }

        private GenericLogger _LoggerInfo;
        public GenericLogger LoggerInfo
        {
            get { return _LoggerInfo; }
            set
            {
                _LoggerInfo = value;
                if (value != null)
                    SerialNumber = value.SerialNumber;
            }
        }

        public SensorInformation SensorInfo
        {
            get { return PlotSensorInfo; }
            set
            {
                PlotSensorInfo = value;
                if (value != null)
                {
                    ScaleMinimum = value.SensorMinimum;
                    ScaleMaximum = value.SensorMaximum;
                }
            }
        }

        public PlotInformation(int PlotIndex)
        {
            this.PlotIndex = PlotIndex;
        }
    }
}
