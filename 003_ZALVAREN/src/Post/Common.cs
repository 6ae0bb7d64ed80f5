/*
 * Shared post-processing helpers for result data stored as flat arrays, where each entity (a node
 * or an element) takes dofDim consecutive values. Range holds colour-scale bounds that SetRange
 * refreshes from data only while Auto is set, and it round-trips through a versioned Rhino
 * archive. ResultTypeTraits maps each ResultType to a display name, a component count and whether
 * its values sit on nodes or elements. Tools reads, adds and masks per-entity values and finds
 * extremes with their entity indices. It also turns values into colours through GetResultColor,
 * which ColorizeMeshFaces and ColorizeMeshVertices apply to a mesh.
 */
namespace ZALVAREN.Post;

using Extensions;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino;
using Rhino.FileIO;
using Rhino.Geometry;
using VYaml.Annotations;

[YamlObject]
public partial class Range
{
    /// <summary>
    /// Version written ahead of the fields by Write; Read throws unless the stored version equals
    /// it exactly.
    /// </summary>
    private static Version ClassVersion => new Version(1, 0);

    public double Min { get; set; }
    public double Max { get; set; }
    
    [YamlIgnore]
    public double Delta => Max - Min;
    
    /// <summary>
    /// Index 0 gives Min and every other index gives Max, so index 1 and index 5 both return Max.
    /// </summary>
    [YamlIgnore]
    public double this[int idx] => idx == 0 ? Min : Max;

    /// <summary>
    /// While true, SetRange replaces Min and Max from data; while false, bounds set by hand survive
    /// SetRange.
    /// </summary>
    public bool Auto { get; set; } = true;

    [YamlConstructor]
    public Range() { } // default constructor

    public Range(double min, double max, bool auto)
    {
        Min = min;
        Max = max;
        Auto = auto;
    }

    /// <summary>
    /// The entity count is values.Count() / valueDim by integer division, so an incomplete trailing
    /// entity is ignored; for vector data Min and Max are magnitudes, e.g. six values with valueDim
    /// 3 give two entities. A valueDim of 0 throws DivideByZeroException.
    /// </summary>
    public Range(IEnumerable<double> values, int valueDim, bool auto)
    {
        Tools.MinMax(values, values.Count() / valueDim, valueDim, out double min, out double max);
        Min = min;
        Max = max;
        Auto = auto;
    }

    /// <summary>
    /// Same computation as the data constructor, applied only while Auto is true; an empty sequence
    /// gives Min and Max of 0, because Tools.MinMax reads zeros for an out-of-range first entity.
    /// </summary>
    public void SetRange(IEnumerable<double> values, int valueDim)
    {
        Log.Trace($"Auto range: {Auto}");
        if (Auto)
        {
            Tools.MinMax(values, values.Count() / valueDim, valueDim, out double min, out double max);
            Min = min;
            Max = max;
            Log.Trace($"Min: {Min} Max: {Max}");
        }
    }

    public override string ToString() => $"Range auto={Auto}, min={Min}, max={Max}";

    public Range Clone() => new Range(Min, Max, Auto);

    /// <summary>
    /// The field order (version, Min, Max, Auto) must match Read exactly; failure is reported
    /// through the archive's error flag, not by throwing.
    /// </summary>
    public bool Write(BinaryArchiveWriter archive)
    {
        Extensions.Archive.WriteVersion(archive, ClassVersion);
        archive.WriteDouble(Min);
        archive.WriteDouble(Max);
        archive.WriteBool(Auto);
        return !archive.WriteErrorOccured;
    }

    public bool Read(BinaryArchiveReader archive)
    {
        // A mismatched version throws before any field is read, whereas the user-data classes only
        // log a mismatch and keep reading.
        Version v = Extensions.Archive.ReadVersion(archive);
        if (v != ClassVersion) 
            throw new Exception($"Archive version {v} for {ToString()} not compatible with plugin version {ClassVersion}");
        Min = archive.ReadDouble();
        Max = archive.ReadDouble();
        Auto = archive.ReadBool();
        return !archive.ReadErrorOccured;
    }
}

internal static class ResultTypeTraits
{
    /// <summary>
    /// A new list is built on each access, in the order VOLTAGE, CHARGEIN, CHARGEOUT,
    /// DOMAINVOLTAGE, ELECTRICFIELD, so changes a caller makes to it do not carry over.
    /// </summary>
    public static List<string> Names => new List<string>()
    {
        Name(ResultType.VOLTAGE),
        Name(ResultType.CHARGEIN),
        Name(ResultType.CHARGEOUT),
        Name(ResultType.DOMAINVOLTAGE),
        Name(ResultType.ELECTRICFIELD)
    };

    /// <summary>
    /// Types not listed map to the label unknown rather than throwing.
    /// </summary>
    public static string Name(ResultType type)
    {
        string name = "";
        switch (type)
        {
            case ResultType.VOLTAGE: name = "Voltage"; break;
            case ResultType.CHARGEIN: name = "Charge (in)"; break;
            case ResultType.CHARGEOUT: name = "Charge (out)"; break;
            case ResultType.DOMAINVOLTAGE: name = "Domain voltage"; break;
            case ResultType.ELECTRICFIELD: name = "Electric field"; break;
            default: name = "unknown"; break;
        }
        return name;
    }

    /// <summary>
    /// Plain cast with no range check, so an id outside the enum still yields a ResultType value;
    /// Tag is its inverse.
    /// </summary>
    public static ResultType Type(int id) => (ResultType)id;

    public static int Tag(ResultType type) => (int)type;

    /// <summary>
    /// Values per entity in the flat arrays: 3 for the electric field vector, 1 for the scalar
    /// types and for any unlisted type.
    /// </summary>
    public static int Dim(ResultType rt)
    {
        int dim = 1;
        switch (rt)
        {
            case ResultType.VOLTAGE: dim = 1; break;
            case ResultType.CHARGEIN: dim = 1; break;
            case ResultType.CHARGEOUT: dim = 1; break;
            case ResultType.DOMAINVOLTAGE: dim = 1; break;
            case ResultType.ELECTRICFIELD: dim = 3; break;
            default: dim = 1; break;
        }
        return dim;
    }

    /// <summary>
    /// Voltage and both charges are per element, domain voltage and electric field are per node,
    /// and unlisted types fall back to element.
    /// </summary>
    public static ResultEntity Entity(ResultType type)
    {
        ResultEntity entity = ResultEntity.NODE;
        switch (type)
        {
            case ResultType.VOLTAGE:
            case ResultType.CHARGEIN:
            case ResultType.CHARGEOUT: { entity = ResultEntity.ELEMENT; break; }
            case ResultType.ELECTRICFIELD:
            case ResultType.DOMAINVOLTAGE: { entity = ResultEntity.NODE; break; }
            default: { entity = ResultEntity.ELEMENT; break; }
        }
        return entity;
    }
}

public static class Tools
{
    /// <summary>
    /// Euclidean length; an empty array gives 0.
    /// </summary>
    public static double Magnitude(double[] vector)
    {
        int dim = vector.Length;
        double mag = 0;
        for (int i = 0; i < dim; i++) mag += vector[i] * vector[i];
        return Math.Sqrt(mag);
    }

    public static void Scale(double[] vector, double factor)
    {
        int dim = vector.Length;
        for (int i = 0; i < dim; i++) vector[i] *= factor;
    }

    public static void SetZero(double[] vector)
    {
        Array.Clear(vector, 0, vector.Length);
    }

    /// <summary>
    /// Zeroes the components whose filter entry is true and leaves the others as they are.
    /// </summary>
    public static void SetZero(double[] vector, bool[] filter)
    {
        if (vector.Length != filter.Length) throw new ArgumentException("Array sizes do not match", nameof(filter));
        for (int i = 0; i < vector.Length; ++i)
        {
            if (filter[i]) vector[i] = 0;
        }
    }

    /// <summary>
    /// Returns a copy that keeps the selected components and holds 0 elsewhere; it also zeroes the
    /// unselected components in the passed array itself.
    /// </summary>
    private static double[] FilterValues(double[] vector, bool[] filter)
    {
        if (vector.Length != filter.Length) throw new ArgumentException("Array sizes do not match", nameof(filter));
        double[] result = new double[vector.Length];
        for (int i = 0; i < vector.Length; ++i)
        {
            if (filter[i]) result[i] = vector[i];
            else vector[i] = 0;
        }
        return result;
    }

    /// <summary>
    /// Min and max over the selected components only; an empty vector throws, and if no filter
    /// entry is true both outputs stay 0. Example: {4, -1, 7} with filter {true, true, false} gives
    /// min -1 and max 4.
    /// </summary>
    private static void MinMaxValue(double[] vector, bool[] filter, out double min, out double max)
    {
        if (vector.Length != filter.Length || vector.Length == 0)
            throw new ArgumentException("Array sizes do not match", nameof(filter));
        bool first = true;
        min = 0;
        max = 0;
        for (int j = 0; j < vector.Length; ++j)
        {
            if (filter[j])
            {
                if (first)
                {
                    min = vector[j];
                    max = min;
                    first = false;
                }
                else 
                {
                    min = Math.Min(min, vector[j]);
                    max = Math.Max(max, vector[j]);
                }
            }
        }
    }

    /// <summary>
    /// Copies entity resultIndex, that is values[resultIndex*dofDim] onward for dofDim values; a
    /// too-short array gives zeros instead of an exception. Example: six values, dofDim 3, index 1
    /// copies values 3 to 5, while index 2 needs nine values and so returns {0, 0, 0}.
    /// </summary>
    public static double[] GetResultAtIndex(double[] values, int dofDim, int resultIndex)
    {
        double[] result = new double[dofDim];
        for (int i = 0; i < dofDim; ++i) result[i] = 0;
        if (values.Length < (resultIndex + 1) * dofDim) return result;
        Array.Copy(values, resultIndex * dofDim, result, 0, dofDim);
        return result;
    }

    /// <summary>
    /// Reads the entity (zeros if out of range), adds toAdd component by component and writes the
    /// sum back. Zip stops at the shorter array, so toAdd needs at least dofDim entries or the copy
    /// throws, and an index past the end throws on the write.
    /// </summary>
    public static void AddResultAtIndex(double[] values, int dofDim, int resultIndex, double[] toAdd)
    {
        double[] current = GetResultAtIndex(values, dofDim, resultIndex);
        Array.Copy(
            current.Zip(toAdd, (x, y) => x + y).ToArray(), 
            0, 
            values, 
            resultIndex * dofDim, 
            dofDim);
    }

    public static void SetResultAtIndex(double[] values, int dofDim, int resultIndex, double[] toSet)
    {
        Array.Copy(toSet, 0, values, resultIndex * dofDim, dofDim);
    }

    /// <summary>
    /// Unlike the array overload, List.GetRange throws when the entity lies outside the list.
    /// </summary>
    public static double[] GetResultAtIndex(List<double> values, int dofDim, int resultIndex)
    {
        return values.GetRange(resultIndex * dofDim, dofDim).ToArray();
    }

    public static void AddResultAtIndex(List<double> values, int dofDim, int resultIndex, double[] toAdd)
    {
        for (int i = 0; i < dofDim; ++i) values[resultIndex * dofDim + i] += toAdd[i];
    }

    public static void SetResultAtIndex(List<double> values, int dofDim, int resultIndex, double[] toSet)
    {
        for (int i = 0; i < dofDim; ++i) values[resultIndex * dofDim + i] = toSet[i];
    }

    public static IndexPair MinMax(IEnumerable<double> values, int numEntities, int dofDim, out double min, out double max)
    {
        double[] values_ = values.ToArray();
        double[] v = GetResultAtIndex(values_, dofDim, 0);
        min = dofDim == 1 ? v[0] : Magnitude(v);
        max = min;
        var idx = new IndexPair(0, 0);
        for (int i = 1; i < numEntities; ++i)
        {
            v = GetResultAtIndex(values_, dofDim, i);
            double d = dofDim == 1 ? v[0] : Magnitude(v);
            // else-if is enough because min never exceeds max, so a value above max cannot also be
            // below min.
            if (d > max)
            {
                max = d;
                idx.J = i;
            }
            else if (d < min)
            {
                min = d;
                idx.I = i;
            }
        }
        return idx;
    }

    /// <summary>
    /// Like MinMax, but it always uses magnitudes, even for dofDim 1, and takes the entity count
    /// from the array length. Example: dofDim 1, values {-5, 2} give magnitudes 5 and 2, so min 2
    /// with I 1 and max 5 with J 0.
    /// </summary>
    public static IndexPair MinMaxMagnitude(IEnumerable<double> values, int dofDim, out double min, out double max)
    {
        double[] values_ = values.ToArray();
        double[] v = GetResultAtIndex(values_, dofDim, 0);
        min = Magnitude(v);
        max = min;
        int numEntities = values_.Length / dofDim;
        var idx = new IndexPair(0, 0);
        for (int i = 1; i < numEntities; ++i)
        {
            v = GetResultAtIndex(values_, dofDim, i);
            double d = Magnitude(v);
            if (d > max)
            {
                max = d;
                idx.J = i;
            }
            else if (d < min)
            {
                min = d;
                idx.I = i;
            }
        }
        return idx;
    }

    public static IndexPair MinMax(List<double> values, int dofDim, bool[] filter, out double min, out double max)
    {
        if (dofDim != filter.Length) throw new ArgumentException("Coordinate filter has wrong size", nameof(filter));

        MinMaxValue(FilterValues(GetResultAtIndex(values, dofDim, 0), filter), filter, out min, out max);

        var idx = new IndexPair(0, 0);
        // Integer division drops any incomplete trailing entity.
        int numEntities = values.Count / dofDim;
        for (int i = 1; i < numEntities; ++i)
        {
            MinMaxValue(FilterValues(GetResultAtIndex(values, dofDim, i), filter), filter, out double d_min, out double d_max);
            if (d_min < min)
            {
                idx.I = i;
                min = d_min;
            }
            if (d_max > max)
            {
                idx.J = i;
                max = d_max;
            }
        }

        return idx;
    }

    /// <summary>
    /// Builds a new list and leaves the input as it was. Example: dofDim 3, mask {true, false,
    /// true} turns entity {1, 2, 3} into {1, 0, 3}; an incomplete trailing entity does not appear
    /// in the result.
    /// </summary>
    public static List<double> MaskVectorComponents(List<double> values, int dofDim, bool[] mask)
    {
        int numValues = values.Count / dofDim;
        if (dofDim != mask.Length) throw new ArgumentException("Coordinate filter has wrong size", nameof(mask));

        var result = Enumerable.Repeat(0.0, numValues * dofDim).ToList();
        for (int i = 0; i < numValues; ++i)
        {
            double[] current = GetResultAtIndex(values, dofDim, i);
            for (int j = 0; j < mask.Length; ++j)
            {
                if (!mask[j]) current[j] = 0;
            }
            SetResultAtIndex(result, dofDim, i, current);
        }
        return result;
    }

    /// <summary>
    /// Normalises to arg = (value - minVal) / range, with a range below 1e-10 replaced by 1 so
    /// equal bounds do not divide by zero. When arg lies within threshold of [0, 1], ClosestTo maps
    /// it onto colorSteps and it is interpolated across colors; further out it takes the first
    /// colour if arg &lt; 0.5 and the last otherwise. Example: min 0, max 10, five steps give
    /// threshold 10/60 ≈ 0.167, so value 11 (arg 1.1) is interpolated and value 15 (arg 1.5) gets
    /// the last colour.
    /// </summary>
    public static Color GetResultColor(double minVal, double maxVal, List<Color> colors, List<double> colorSteps, double value)
    {
        Color color = Color.White;
        double range = maxVal - minVal;
        if (Math.Abs(range) < 1e-10) range = 1;
        double nColors = colorSteps.Count + 1;
        double threshold = maxVal / (nColors * range);
        double arg = (value - minVal) / range;
        if (arg <= 1 + threshold && arg >= 0 - threshold)
        {
            arg = Extensions.Comparer.ClosestTo(colorSteps, arg);
            color = ZALVAREN.UI.Color.Interpolate(arg, colors.ToArray());
        }
        else
        {
            if (arg < 0.5)
                color = colors[0];
            else
                color = colors[colors.Count - 1];
        }
        return color;
    }

    /// <summary>
    /// Face i takes entity i of elementValues in the order the face collection enumerates, so there
    /// must be an entity for every face or GetRange throws; vector results are coloured by their
    /// magnitude.
    /// </summary>
    public static void ColorizeMeshFaces(double minVal, double maxVal, Color minColor, Color maxColor, int numColors, List<double> elementValues, int dofDim, ref Mesh mesh)
    {
        // One step for each of the numColors + 1 colours, from 0 to 1; with numColors 4 they are
        // 0, 0.25, 0.5, 0.75 and 1.
        var steps = Enumerable.Range(0, numColors + 1).Select(i => (double)i / numColors).ToList();
        var colors = ZALVAREN.UI.Color.Steps(minColor, maxColor, numColors).ToList();

        int counter = 0;
        foreach (global::Rhino.Geometry.MeshFace face in mesh.Faces)
        {
            var values = GetResultAtIndex(elementValues, dofDim, counter);
            double value = 0;
            if (dofDim > 1) value = Magnitude(values);
            else value = values[0];
            Color color = GetResultColor(minVal, maxVal, colors, steps, value);
            face.SetColor(mesh, color);
            counter++;
        }
    }

    /// <summary>
    /// Same mapping as ColorizeMeshFaces but per vertex; the colours are collected in vertex order
    /// and assigned in one call.
    /// </summary>
    public static void ColorizeMeshVertices(double minVal, double maxVal, Color minColor, Color maxColor, int numColors, List<double> vertexValues, int dofDim, ref Mesh mesh)
    {
        var steps = Enumerable.Range(0, numColors + 1).Select(i => (double)i / numColors).ToList();
        var colors = ZALVAREN.UI.Color.Steps(minColor, maxColor, numColors).ToList();
        List<Color> result = new List<Color>(mesh.Vertices.Count);
        for (int i = 0; i < mesh.Vertices.Count; ++i)
        {
            var values = GetResultAtIndex(vertexValues, dofDim, i);
            double value = 0;
            if (dofDim > 1) value = Magnitude(values);
            else value = values[0];
            Color color = GetResultColor(minVal, maxVal, colors, steps, value);
            result.Add(color);
        }
        mesh.VertexColors.SetColors(result.ToArray());
    }
}
