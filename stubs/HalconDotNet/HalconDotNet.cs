// Stand-in: a working replacement of the few members of MVTec HALCON's .NET interface (HalconDotNet)
// that the line-line step calls, which no registry here serves. Results follow HALCON's reference.
using System;
using System.Collections.Generic;
using System.Linq;

namespace HalconDotNet
{
    /// <summary>A tuple of numbers.</summary>
    [Serializable]
    public class HTuple
    {
        public readonly double[] Values;

        public HTuple(params double[] values) { Values = values; }

        public HTuple TupleConcat(HTuple tuple) => new HTuple(Values.Concat(tuple.Values).ToArray());

        public static implicit operator HTuple(double value) => new HTuple(value);

        /// <summary>Reads the tuple as one number, which fails unless it holds exactly one value.</summary>
        public static implicit operator double(HTuple tuple) =>
            tuple.Values.Length == 1 ? tuple.Values[0] : throw new InvalidCastException($"HTuple holds {tuple.Values.Length} values, not one");
    }

    /// <summary>An iconic object: an image or XLD.</summary>
    [Serializable]
    public class HObject { }

    /// <summary>XLD contours, each kept as its rows and columns.</summary>
    [Serializable]
    public class HXLD : HObject
    {
        public readonly List<HTuple> Rows = new List<HTuple>(), Columns = new List<HTuple>();

        public HXLD() { }

        public HXLD(HObject obj)
        {
            if (obj is HXLD xld)
            {
                Rows.AddRange(xld.Rows);
                Columns.AddRange(xld.Columns);
            }
        }
    }

    [Serializable]
    public class HXLDCont : HXLD
    {
        /// <summary>gen_contour_polygon_xld: one contour through the given points.</summary>
        public void GenContourPolygonXld(HTuple row, HTuple column)
        {
            Rows.Add(row);
            Columns.Add(column);
        }

        /// <summary>gen_cross_contour_xld: one cross at each point, arms of the given size, turned by the given angle.</summary>
        public void GenCrossContourXld(HTuple row, HTuple col, HTuple size, HTuple angle)
        {
            double half = size / 2.0, dr = -Math.Sin(angle) * half, dc = Math.Cos(angle) * half;
            for (int i = 0; i < row.Values.Length; i++)
            {
                double r = row.Values[i], c = col.Values[i];
                // One arm through the point, back to it, then the arm across it.
                GenContourPolygonXld(new HTuple(r - dr, r + dr, r, r - dc, r + dc), new HTuple(c - dc, c + dc, c, c + dr, c - dr));
            }
        }
    }

    public static class HOperatorSet
    {
        /// <summary>
        /// intersection_lines: the point where the infinite lines A and B meet. Parallel or identical
        /// lines give empty Row and Column; IsOverlapping is 1 only for identical lines.
        /// </summary>
        public static void IntersectionLines(HTuple rowA1, HTuple columnA1, HTuple rowA2, HTuple columnA2, HTuple rowB1, HTuple columnB1,
            HTuple rowB2, HTuple columnB2, out HTuple row, out HTuple column, out HTuple isOverlapping)
        {
            double ra = rowA2 - rowA1, ca = columnA2 - columnA1, rb = rowB2 - rowB1, cb = columnB2 - columnB1;
            double dr = rowB1 - rowA1, dc = columnB1 - columnA1;
            double cross = ra * cb - ca * rb;
            if (cross == 0)
            {
                row = new HTuple();
                column = new HTuple();
                isOverlapping = dr * ca - dc * ra == 0 ? 1 : 0;
                return;
            }

            double t = (dr * cb - dc * rb) / cross;
            row = rowA1 + t * ra;
            column = columnA1 + t * ca;
            isOverlapping = 0;
        }

        /// <summary>
        /// angle_ll: the angle from −π to π by which vector A is turned counterclockwise onto vector B.
        /// Rows grow downwards, so a vector's direction is atan2(−ΔRow, ΔColumn).
        /// </summary>
        public static void AngleLl(HTuple rowA1, HTuple columnA1, HTuple rowA2, HTuple columnA2, HTuple rowB1, HTuple columnB1,
            HTuple rowB2, HTuple columnB2, out HTuple angle)
        {
            double a = Math.Atan2(rowA1 - rowA2, columnA2 - columnA1), b = Math.Atan2(rowB1 - rowB2, columnB2 - columnB1);
            angle = Math.IEEERemainder(b - a, 2 * Math.PI);
        }
    }
}
