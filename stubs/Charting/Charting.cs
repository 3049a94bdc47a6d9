// Stand-in for the WPF Toolkit charting controls (a renderer that no package registry serves): the
// chart, pie series, stacked column series and series definitions hold the data they are given
// and draw nothing. A series added to a chart is its logical child, so it is found by name in it.
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Markup;

namespace System.Windows.Controls.DataVisualization.Charting
{
    [ContentProperty("Series")]
    public class Chart : Control
    {
        public object Title { get; set; }

        public object LegendTitle { get; set; }

        public ObservableCollection<Series> Series { get; } = new ObservableCollection<Series>();

        public Chart()
        {
            Series.CollectionChanged += (sender, e) =>
            {
                foreach (var series in e.OldItems ?? new object[0])
                    RemoveLogicalChild(series);
                foreach (var series in e.NewItems ?? new object[0])
                    AddLogicalChild(series);
            };
        }

        protected override IEnumerator LogicalChildren => Series.GetEnumerator();
    }

    public abstract class Series : Control
    {
    }

    public class PieSeries : Series
    {
        public IEnumerable ItemsSource { get; set; }

        public string IndependentValuePath { get; set; }

        public string DependentValuePath { get; set; }
    }

    [ContentProperty("SeriesDefinitions")]
    public class StackedColumnSeries : Series
    {
        public Collection<SeriesDefinition> SeriesDefinitions { get; } = new Collection<SeriesDefinition>();
    }

    public class SeriesDefinition
    {
        public object Title { get; set; }

        public IEnumerable ItemsSource { get; set; }

        public string IndependentValuePath { get; set; }

        public string DependentValuePath { get; set; }
    }
}
