// A stand-in for System.Windows.Forms.DataVisualization's chart, whose Mono copy is unimplemented.
// It holds only the members that Expense.cs calls, keeps the points it is given and draws them
// plainly: a column a point, labelled by its X value, with each series' name as its legend.
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;

namespace System.Windows.Forms.DataVisualization.Charting
{
    public class Chart : Control, ISupportInitialize
    {
        public Chart()
        {
            Series = new SeriesCollection(this);
            BackColor = Color.White;
            DoubleBuffered = true;
        }

        /// <summary>
        /// The stub's painting never reads ChartAreas or Legends, nor each series' ChartArea and
        /// Legend names, unlike the library's chart, which lays out its areas and legends from
        /// them.
        /// </summary>
        public Collection<ChartArea> ChartAreas { get; } = new Collection<ChartArea>();

        public Collection<Legend> Legends { get; } = new Collection<Legend>();

        public SeriesCollection Series { get; }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Color[] colors = { Color.SteelBlue, Color.IndianRed, Color.SeaGreen };
            float top = 4;
            for (int i = 0; i < Series.Count; i++)
            {
                using (Brush brush = new SolidBrush(colors[i % colors.Length]))
                {
                    e.Graphics.FillRectangle(brush, 4, top + 2, 10, 10);
                }
                e.Graphics.DrawString(Series[i].Name, Font, Brushes.Black, 18, top);
                top += Font.Height + 2;
            }

            var columns = Series.SelectMany((s, i) => s.Points.Select(p => new { Color = colors[i % colors.Length], Point = p })).ToList();
            double max = columns.Select(c => c.Point.YValues[0]).DefaultIfEmpty(0).Max();
            // When no point has a positive Y value, nothing is drawn past the series names,
            // whereas the library's chart still draws its area and axes.
            if (max <= 0)
            {
                return;
            }
            float bottom = Height - Font.Height - 6;
            float width = (Width - 8f) / columns.Count;
            for (int k = 0; k < columns.Count; k++)
            {
                float x = 4 + k * width;
                float height = (float)(Math.Max(columns[k].Point.YValues[0], 0) / max * (bottom - top));
                using (Brush brush = new SolidBrush(columns[k].Color))
                {
                    e.Graphics.FillRectangle(brush, x + width * 0.1f, bottom - height, width * 0.8f, height);
                }
                e.Graphics.DrawString(columns[k].Point.XValue.ToString(), Font, Brushes.Black, x + width * 0.1f, bottom + 2);
            }
            e.Graphics.DrawLine(Pens.Black, 4, bottom, Width - 4, bottom);
        }
    }

    public class ChartArea
    {
        public string Name { get; set; }
    }

    public class Legend
    {
        public string Name { get; set; }
    }

    public class Series
    {
        public Series()
        {
            Points = new DataPointCollection(this);
        }

        public string Name { get; set; }

        public string ChartArea { get; set; }

        public string Legend { get; set; }

        public DataPointCollection Points { get; }

        internal Chart Chart { get; set; }
    }

    public class SeriesCollection : Collection<Series>
    {
        private readonly Chart chart;

        internal SeriesCollection(Chart chart)
        {
            this.chart = chart;
        }

        public Series Add(string name)
        {
            Series series = new Series { Name = name };
            Add(series);
            return series;
        }

        protected override void InsertItem(int index, Series item)
        {
            item.Chart = chart;
            base.InsertItem(index, item);
            chart.Invalidate();
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            chart.Invalidate();
        }
    }

    public class DataPoint
    {
        public double XValue { get; set; }

        public double[] YValues { get; set; }
    }

    public class DataPointCollection : Collection<DataPoint>
    {
        private readonly Series series;

        internal DataPointCollection(Series series)
        {
            this.series = series;
        }

        /// <summary>
        /// Unlike the library's AddXY, which returns the new point's index, this one returns
        /// nothing.
        /// </summary>
        public void AddXY(object xValue, params object[] yValue)
        {
            Add(new DataPoint { XValue = Convert.ToDouble(xValue), YValues = yValue.Select(y => Convert.ToDouble(y)).ToArray() });
        }

        protected override void InsertItem(int index, DataPoint item)
        {
            base.InsertItem(index, item);
            series.Chart?.Invalidate();
        }
    }
}
