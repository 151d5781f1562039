/*
 * Adds FillPolygon as an ImageSharp processing step. The extension queues a Processor holding the
 * colour and points; ImageSharp asks it for a pixel-specific processor, which converts the colour
 * once to the image's pixel type. Its Execute then writes that pixel to every pixel in the
 * polygon's clamped bounding box whose centre Contains accepts.
 */
using System;
using System.Linq;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;
using SixLabors.ImageSharp.Processing.Processors;

namespace Acquisition_Agent.Wrappers
{
    /// <summary>
    /// Fills a polygon with a solid colour in plain ImageSharp, for the sensor masks' cut corners:
    /// each pixel whose centre lies inside the polygon (even-odd rule) takes the colour.
    /// </summary>
    public static class PolygonFill
    {
        public static IImageProcessingContext FillPolygon(this IImageProcessingContext context, Color color, params PointF[] points)
        {
            return context.ApplyProcessor(new Processor(color, points));
        }

        private sealed class Processor : IImageProcessor
        {
            private readonly Color _color;
            private readonly PointF[] _points;

            public Processor(Color color, PointF[] points)
            {
                _color = color;
                _points = points;
            }

            public IImageProcessor<TPixel> CreatePixelSpecificProcessor<TPixel>(Configuration configuration, Image<TPixel> source, Rectangle sourceRectangle)
                where TPixel : unmanaged, IPixel<TPixel>
            {
                return new Processor<TPixel>(_color.ToPixel<TPixel>(), _points, source);
            }
        }

        private sealed class Processor<TPixel> : IImageProcessor<TPixel> where TPixel : unmanaged, IPixel<TPixel>
        {
            private readonly TPixel _pixel;
            private readonly PointF[] _points;
            private readonly Image<TPixel> _image;

            public Processor(TPixel pixel, PointF[] points, Image<TPixel> image)
            {
                _pixel = pixel;
                _points = points;
                _image = image;
            }

            public void Execute()
            {
                // Fewer than three points enclose no area, so the image is left unchanged.
                if (_points.Length < 3)
                {
                    return;
                }

                // Floor and ceiling widen the box to whole pixels and the clamps keep it on the
                // image; a polygon wholly off the image gives an empty range, so no loop runs.
                int left = Math.Max(0, (int)Math.Floor(_points.Min(p => p.X)));
                int right = Math.Min(_image.Width - 1, (int)Math.Ceiling(_points.Max(p => p.X)));
                int top = Math.Max(0, (int)Math.Floor(_points.Min(p => p.Y)));
                int bottom = Math.Min(_image.Height - 1, (int)Math.Ceiling(_points.Max(p => p.Y)));

                for (int y = top; y <= bottom; y++)
                {
                    for (int x = left; x <= right; x++)
                    {
                        // Testing the pixel centre: for the triangle (0,0),(4,0),(0,4), pixel
                        // (1,1) tests (1.5,1.5) and is filled, while pixel (3,3) tests (3.5,3.5),
                        // past the edge x+y=4, and is not.
                        if (Contains(x + 0.5f, y + 0.5f))
                        {
                            _image[x, y] = _pixel;
                        }
                    }
                }
            }

            private bool Contains(float x, float y)
            {
                bool inside = false;
                // j trails i by one and starts at the last point, so the edge from the last point
                // to the first closes the polygon.
                for (int i = 0, j = _points.Length - 1; i < _points.Length; j = i++)
                {
                    // Only edges that straddle the horizontal line through y count, which also
                    // skips horizontal edges and so avoids a zero divisor; x left of the crossing
                    // point means a ray to the right crosses that edge.
                    if ((_points[i].Y > y) != (_points[j].Y > y) &&
                        x < (_points[j].X - _points[i].X) * (y - _points[i].Y) / (_points[j].Y - _points[i].Y) + _points[i].X)
                    {
                        inside = !inside;
                    }
                }

                return inside;
            }

            /// <summary>
            /// Holds no resources, so there is nothing to release.
            /// </summary>
            public void Dispose()
            {
            }
        }
    }
}
