// Stand-in for Microsoft.Research.DynamicDataDisplay.DataSources (D3 charting): point sources a ChartPlotter draws.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace Microsoft.Research.DynamicDataDisplay.DataSources
{
    public interface IPointDataSource
    {
        IEnumerable<Point> GetPoints();
        event EventHandler DataChanged;
    }

    /// <summary>Points from a growing collection, mapped to chart points by SetXYMapping.</summary>
    public class ObservableDataSource<T> : IPointDataSource
    {
        Func<T, Point> mapping;
        public ObservableCollection<T> Collection { get; } = new ObservableCollection<T>();
        public event EventHandler DataChanged;

        public ObservableDataSource() { Collection.CollectionChanged += (s, e) => DataChanged?.Invoke(this, EventArgs.Empty); }
        public void SetXYMapping(Func<T, Point> mapping) { this.mapping = mapping; }
        /// <summary>
        /// Each item added here raises DataChanged once through the collection handler, so
        /// appending n items raises it n times; the library's AppendMany adds them all first and
        /// raises DataChanged once.
        /// </summary>
        public void AppendMany(IEnumerable<T> items) { foreach (T item in items) Collection.Add(item); }
        public IEnumerable<Point> GetPoints() => mapping == null ? Enumerable.Empty<Point>() : Collection.Select(mapping).ToList();
    }

    /// <summary>One coordinate per item: SetXMapping gives X, SetYMapping gives Y (the other stays 0).</summary>
    public class EnumerableDataSource<T> : IPointDataSource
    {
        readonly IEnumerable<T> data;
        internal Func<T, double> xMapping, yMapping;
        public event EventHandler DataChanged;

        public EnumerableDataSource(IEnumerable<T> data) { this.data = data; }
        public void SetXMapping(Func<T, double> mapping) { xMapping = mapping; DataChanged?.Invoke(this, EventArgs.Empty); }
        public void SetYMapping(Func<T, double> mapping) { yMapping = mapping; DataChanged?.Invoke(this, EventArgs.Empty); }
        internal bool HasX => xMapping != null;
        internal bool HasY => yMapping != null;
        public IEnumerable<Point> GetPoints() =>
            data.Select(d => new Point(xMapping == null ? 0 : xMapping(d), yMapping == null ? 0 : yMapping(d))).ToList();
    }

    /// <summary>Joins sources point by point: X from the source that maps X, Y from the one that maps Y.</summary>
    public class CompositeDataSource : IPointDataSource
    {
        readonly IPointDataSource[] sources;
        public event EventHandler DataChanged;

        public CompositeDataSource(params IPointDataSource[] sources)
        {
            this.sources = sources;
            foreach (var s in sources) s.DataChanged += (o, e) => DataChanged?.Invoke(this, EventArgs.Empty);
        }

        public IEnumerable<Point> GetPoints()
        {
            var xs = (sources.FirstOrDefault(s => !(s is EnumerableDataSource<double> e) || e.HasX) ?? sources[0]).GetPoints().ToList();
            var ys = (sources.LastOrDefault(s => !(s is EnumerableDataSource<double> e) || e.HasY) ?? sources[0]).GetPoints().ToList();
            for (int i = 0; i < Math.Min(xs.Count, ys.Count); i++)
                yield return new Point(xs[i].X, ys[i].Y);
        }
    }
}
