/*
 * Finds the dominant colors of a base64 image and parses color strings into Rgb24. ExtractColors
 * decodes the image, skips near-white and near-black pixels, groups the rest into colorCount
 * clusters with k-means and ranks the clusters by size. KMeansCluster seeds each centroid with a
 * random kept pixel. It then repeats two steps, assigning every pixel to its nearest centroid and
 * moving each centroid to its cluster's mean, until a pass changes no centroid.
 */
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace DalleRio.Application.Utilities
{
    public static class ColorExtractor
    {
        public static (Rgb24 baseColor, List<Rgb24> secondaryColors) ExtractColors(string? base64Image, int colorCount = 6)
        {
            using Image<Rgb24> image = LoadImageFromBase64(base64Image);
            List<Rgb24> colors = new();

            for (int y = 0; y < image.Height; y++)
            {
                for (int x = 0; x < image.Width; x++)
                {
                    var pixelColor = image[x, y];

                    if (!IsColorToFilter(pixelColor))
                    {
                        colors.Add(pixelColor);
                    }
                }
            }

            // Largest cluster first, so the base color is the centroid shared by the most pixels.
            var clusters = KMeansCluster(colors, colorCount).OrderByDescending(i => i.Points.Count).ToList();

            // colorCount must be at least 1; with no clusters First throws
            // InvalidOperationException.
            var baseColor = clusters.First().Centroid;
            // The list holds every centroid, with the base color as its first item.
            var secondaryColors = clusters.Select(i => i.Centroid).ToList();

            return (baseColor, secondaryColors);
        }

        /// <summary>
        /// Accepts rgb(r, g, b) or rgba(...), #RRGGBB or #RRGGBBAA, or a bare r,g,b[,a] list; any
        /// alpha part is skipped.
        /// </summary>
        public static Rgb24 ConvertToRgb24(string colorString)
        {
            byte r, g, b;

            if (colorString.StartsWith("rgb"))
            {
                // Match both rgb (3 values) and rgba (4 values)
                var match = Regex.Match(colorString, @"rgba?\((\d+),\s*(\d+),\s*(\d+)(?:,\s*\d*\.?\d+)?\)");
                // The regex is not anchored and allows numbers above 255, so rgb(300,0,0) matches
                // and then fails in byte.Parse with OverflowException.
                if (!match.Success)
                {
                    throw new FormatException("Invalid rgb or rgba color format");
                }
                r = byte.Parse(match.Groups[1].Value);
                g = byte.Parse(match.Groups[2].Value);
                b = byte.Parse(match.Groups[3].Value);
            }
            else if (colorString.StartsWith("#"))
            {
                colorString = colorString.TrimStart('#');

                // Three-digit shorthand such as #fff is rejected, and in the eight-digit form the
                // last pair is never read.
                if (colorString.Length != 6 && colorString.Length != 8)
                {
                    throw new FormatException("Invalid color format");
                }

                r = Convert.ToByte(colorString[..2], 16);
                g = Convert.ToByte(colorString.Substring(2, 2), 16);
                b = Convert.ToByte(colorString.Substring(4, 2), 16);
            }
            else
            {
                var parts = colorString.Split(',');
                if (parts.Length < 3 || parts.Length > 4)
                {
                    throw new FormatException("Invalid color format");
                }
                r = byte.Parse(parts[0].Trim());
                g = byte.Parse(parts[1].Trim());
                b = byte.Parse(parts[2].Trim());
            }

            return new Rgb24(r, g, b);
        }

        private static Image<Rgb24> LoadImageFromBase64(string? base64Image)
        {
            // Only text after the first comma is decoded, which strips a data URL prefix; with no
            // comma IndexOf gives -1, so the start index is 0 and the whole string is used.
            string content = base64Image[(base64Image.IndexOf(',') + 1)..];
            var imageBytes = Convert.FromBase64String(content);
            using var ms = new MemoryStream(imageBytes);
            return Image.Load<Rgb24>(ms);
        }

        // Filter out too bright and too dark colors
        private static bool IsColorToFilter(Rgb24 color)
        {
            // A pixel is dropped only when all three channels pass the limit, so (250, 250, 100)
            // is kept.
            return (color.R > 240 && color.G > 240 && color.B > 240) || (color.R < 15 && color.G < 15 && color.B < 15);
        }

        private static List<Cluster> KMeansCluster(List<Rgb24> colors, int k)
        {
            // The generator is unseeded, so the same image can yield different clusters on each
            // call.
            System.Random random = new();
            List<Cluster> clusters = new();

            for (int i = 0; i < k; i++)
            {
                // With every pixel filtered out, the centroids stay black, as GetCentroid gives
                // for an empty cluster.
                clusters.Add(new Cluster { Centroid = colors.ElementAtOrDefault(random.Next(colors.Count)) });
            }

            bool changed;

            do
            {
                // Clear old assignments
                foreach (var cluster in clusters)
                {
                    cluster.Points.Clear();
                }

                // Assign points to the nearest centroid
                foreach (var color in colors)
                {
                    Cluster? nearestCluster = null;
                    double minDistance = double.MaxValue;

                    foreach (var cluster in clusters)
                    {
                        var distance = GetColorDistance(color, cluster.Centroid);
                        // Strict less-than keeps the earlier cluster on ties, so when two clusters
                        // are seeded with the same pixel the later one gets no points and its
                        // centroid turns black.
                        if (distance < minDistance)
                        {
                            minDistance = distance;
                            nearestCluster = cluster;
                        }
                    }
                    // nearestCluster stays null only when there are no clusters.
                    nearestCluster?.Points.Add(color);
                }

                // Update centroids
                changed = false;
                foreach (var cluster in clusters)
                {
                    var newCentroid = GetCentroid(cluster.Points);
                    // Rgb24 compares by channel values, so the loop ends on the first pass in
                    // which no centroid moves.
                    if (!newCentroid.Equals(cluster.Centroid))
                    {
                        cluster.Centroid = newCentroid;
                        changed = true;
                    }
                }

            } while (changed);

            return clusters;
        }

        private static Rgb24 GetCentroid(List<Rgb24> colors)
        {
            if (colors == null || colors.Count == 0)
            {
                return new Rgb24(0, 0, 0); // Return black as default color
            }

            // The byte cast truncates each average: channel values 10 and 11 average 10.5 and give
            // 10.
            byte r = (byte)colors.Average(c => c.R);
            byte g = (byte)colors.Average(c => c.G);
            byte b = (byte)colors.Average(c => c.B);
            return new Rgb24(r, g, b);
        }


        // Euclidean distance between two colors
        private static double GetColorDistance(Rgb24 c1, Rgb24 c2)
        {
            // Distances in RGB space run from 0 to about 441.7, the distance from black to white.
            return Math.Sqrt(Math.Pow(c1.R - c2.R, 2) + Math.Pow(c1.G - c2.G, 2) + Math.Pow(c1.B - c2.B, 2));

        }

        private class Cluster
        {
            public Rgb24 Centroid { get; set; }
            public List<Rgb24> Points { get; set; } = new List<Rgb24>();
        }
    }
}
