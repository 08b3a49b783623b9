// Stand-in for the host's geometry libraries (TAKEngine.Core and atakmap.cpp_cli.feature):
// points, envelopes, line strings, polygons and an in-memory spatial calculator.
using System;
using System.Collections.Generic;
using System.Linq;

namespace TAKEngine.Core
{
    public class GeoPoint
    {
        public GeoPoint(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }
    }
}

namespace atakmap.cpp_cli.feature
{
    public class Envelope
    {
        private readonly double _minX, _minY, _maxX, _maxY;

        public Envelope(double minX, double minY, double maxX, double maxY)
        {
            _minX = minX;
            _minY = minY;
            _maxX = maxX;
            _maxY = maxY;
        }

        public double getMinX() => _minX;
        public double getMinY() => _minY;
        public double getMaxX() => _maxX;
        public double getMaxY() => _maxY;
    }

    public class Point
    {
        private readonly double _x, _y;

        public Point(double x, double y)
        {
            _x = x;
            _y = y;
        }

        public double getX() => _x;
        public double getY() => _y;
    }

    public abstract class Geometry
    {
        public enum Dimension { _2D }

        internal abstract IList<Point> Points { get; }
    }

    /// <summary>x is the longitude and y the latitude.</summary>
    public class LineString : Geometry
    {
        private readonly List<Point> _points = new List<Point>();

        public LineString(Dimension dimension)
        {
        }

        internal override IList<Point> Points => _points;

        public void addPoint(double x, double y) => _points.Add(new Point(x, y));

        public int getPointCount() => _points.Count;

        public Point getPoint(int index) => _points[index];

        public Envelope getEnvelope() => _points.Count == 0 ? null : new Envelope(
            _points.Min(p => p.getX()), _points.Min(p => p.getY()), _points.Max(p => p.getX()), _points.Max(p => p.getY()));
    }

    public class Polygon : Geometry
    {
        private readonly LineString _ring;

        public Polygon(LineString exteriorRing)
        {
            _ring = exteriorRing;
        }

        internal override IList<Point> Points => _ring.Points;
    }

    public interface SpatialDbInterface
    {
        long createGeometry(Geometry geometry);
        bool contains(long geometryId1, long geometryId2);
        bool intersects(long geometryId1, long geometryId2);
    }

    /// <summary>Keeps geometries in memory by id; contains(a, b) and intersects(a, b) test geometry b against the ring of geometry a.</summary>
    public class SpatialCalculator : SpatialDbInterface, IDisposable
    {
        private readonly Dictionary<long, Geometry> _geometries = new Dictionary<long, Geometry>();
        private long _nextId = 1;

        /// <summary>
        /// The inMemory flag is ignored here, and geometries always live in this dictionary. The
        /// host library keeps them in a spatial database.
        /// </summary>
        public SpatialCalculator(bool inMemory)
        {
        }

        public long createGeometry(Geometry geometry)
        {
            _geometries[_nextId] = geometry;
            return _nextId++;
        }

        /// <summary>
        /// Only the vertices of geometry b are tested against a's ring, so an edge of b that leaves
        /// the ring between two inside vertices still counts as contained. The library tests the
        /// whole geometry.
        /// </summary>
        public bool contains(long geometryId1, long geometryId2)
        {
            var ring = _geometries[geometryId1].Points;
            return _geometries[geometryId2].Points.All(p => Inside(ring, p.getX(), p.getY()));
        }

        public bool intersects(long geometryId1, long geometryId2)
        {
            var ring = _geometries[geometryId1].Points;
            var line = _geometries[geometryId2].Points;
            if (line.Any(p => Inside(ring, p.getX(), p.getY())))
                return true;
            for (int i = 0; i + 1 < line.Count; i++)
                for (int j = 0; j < ring.Count; j++)
                    if (Cross(line[i], line[i + 1], ring[j], ring[(j + 1) % ring.Count]))
                        return true;
            return false;
        }

        public void Dispose() => _geometries.Clear();

        /// <summary>Ray casting: true when (x, y) lies inside the closed ring.</summary>
        internal static bool Inside(IList<Point> ring, double x, double y)
        {
            bool inside = false;
            for (int i = 0, j = ring.Count - 1; i < ring.Count; j = i++)
            {
                double xi = ring[i].getX(), yi = ring[i].getY(), xj = ring[j].getX(), yj = ring[j].getY();
                if ((yi > y) != (yj > y) && x < (xj - xi) * (y - yi) / (yj - yi) + xi)
                    inside = !inside;
            }
            return inside;
        }

        private static bool Cross(Point a, Point b, Point c, Point d)
        {
            double Side(Point p, Point q, Point r) => Math.Sign((q.getX() - p.getX()) * (r.getY() - p.getY()) - (q.getY() - p.getY()) * (r.getX() - p.getX()));
            return Side(a, b, c) * Side(a, b, d) < 0 && Side(c, d, a) * Side(c, d, b) < 0;
        }
    }
}
