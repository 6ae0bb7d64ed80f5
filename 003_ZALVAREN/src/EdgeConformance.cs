/*
 * Finds the stretches where an edge curve and a nearby curve stay within a distance tolerance of
 * each other, and turns them into parameter intervals tagged with the brep they match. Samples are
 * pairs of a position along the first curve and an in-tolerance flag. ConformCurveIntervals seeds
 * them, Reflect moves out-of-tolerance samples by alternating closest-point projections, and
 * DetectJoiningSections and TestAndRepairDetectionResults refine the borders between in and out
 * runs. ExtractConformingIntervals converts the runs into curve-parameter intervals, and
 * CreateConformingEdges runs this per candidate curve before DetectOverlappingIntervals splits or
 * drops overlapping pieces. Every method reads the tolerance and level properties as shared state,
 * and Write and Read persist them in one fixed order.
 */
using Rhino;
using Rhino.FileIO;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVAREN.Extensions;

namespace ZALVAREN
{
    /// <summary>
    /// Sample lists passed between the methods hold (position, inTolerance) tuples; positions are
    /// kept in [0, 1] by the range filters in ConformCurveIntervals, and anything outside that
    /// range is dropped there.
    /// </summary>
    public class EdgeConformance
    {
        /// <summary>
        /// Limit on endpoint distances in DetectOverlappingIntervals, and the threshold for
        /// near-zero spans and seam matching in CheckSingularIntervalCurve.
        /// </summary>
        public double ModelTolerance { get; set; } = 1E-5;
        /// <summary>
        /// Distance between a point on curve1 and its closest point on curve2 up to which a sample
        /// counts as in tolerance; it is also the minimum length for an interval to count in
        /// CheckSingularIntervalCurve.
        /// </summary>
        public double MaxDistance { get; set; } = 1E-5;
        /// <summary>
        /// Upper bound on distVar / distance from Reflect for a reflected sample to be accepted in
        /// DetectJoiningSections.
        /// </summary>
        public double MaxReflectionRatio { get; set; } = 1.05;
        /// <summary>
        /// Number of interior samples placed first; the repair step uses twice this value for its
        /// tests and four times it for its refinements.
        /// </summary>
        public int InitBisectionLevel { get; set; } = 4;
        /// <summary>
        /// Number of new samples placed between each remaining sample and the target in each
        /// refinement round; a value of zero or less ends the refinement loops after one round.
        /// </summary>
        public int BisectionLevel { get; set; } = 1;
        /// <summary>
        /// Number of closest-point round trips Reflect makes between the two curves for each
        /// sample.
        /// </summary>
        public int ReflectionLimit { get; set; } = 1;
        public double VertexIntervalTolerance { get; set; } = 1E-8;
        /// <summary>
        /// True after either setter has run, or after Read restores a true value.
        /// </summary>
        private bool IsSet;

        /// <summary>
        /// Written first by Write; Read throws unless the stored version equals this one exactly.
        /// </summary>
        private static System.Version ClassVersion => new System.Version(1, 0);

        public EdgeConformance()
        {
        }

        /// <summary>
        /// With a model tolerance of 0.01, ModelTolerance and MaxDistance become 0.021 and
        /// VertexIntervalTolerance becomes 0.00001; the ratio, level and limit values keep their
        /// current settings.
        /// </summary>
        public void SetDefaultEdgeConformance(RhinoDoc doc)
        {
            ModelTolerance = doc.ModelAbsoluteTolerance * 2.1;
            MaxDistance = doc.ModelAbsoluteTolerance * 2.1;
            VertexIntervalTolerance = doc.ModelAbsoluteTolerance * 0.001;
            IsSet = true;
        }

        /// <summary>
        /// Copies every value as given without any range check, so zero or negative levels lead to
        /// empty bisection results in the methods below.
        /// </summary>
        public void SetEdgeConformance(double modelTolerance, double maxDistance, double maxReflectionRatio,
            int reflectionLimit, int bisectionLevel, int initBisectionLevel, double vertexIntervalTolerance)
        {
            ModelTolerance = modelTolerance;
            MaxDistance = maxDistance;
            MaxReflectionRatio = maxReflectionRatio;
            ReflectionLimit = reflectionLimit;
            BisectionLevel = bisectionLevel;
            InitBisectionLevel = initBisectionLevel;
            VertexIntervalTolerance = vertexIntervalTolerance;
            IsSet = true;
        }

        public bool ParametersSet()
        {
            return IsSet;
        }

        /// <summary>
        /// Places bisectionLevel evenly spaced interior points between a and b, in either argument
        /// order; for example a = 0, b = 1 and level 4 give 0.2, 0.4, 0.6, 0.8. A level of zero or
        /// less yields an empty list and false.
        /// </summary>
        public bool Bisect(double a, double b, int bisectionLevel, out List<double> bisections)
        {
            bisections = new List<double>();
            double len = bisectionLevel + 1;
            for (int i = 1; i < bisectionLevel + 1; i++)
            {
                bisections.Add(Math.Min(a, b) + Math.Abs(a - b) / len * i);
            }
            return bisections.Count > 0;
        }

        /// <summary>
        /// Same spacing as the double overload, but every new point is flagged out of tolerance;
        /// UpdateToleranceState must run before the flags mean anything.
        /// </summary>
        public bool Bisect((double, bool) a, (double, bool) b, int bisectionLevel, out List<(double, bool)> bisections)
        {
            bisections = new List<(double, bool)>();
            double len = bisectionLevel + 1;
            for (int i = 1; i < bisectionLevel + 1; i++)
            {
                bisections.Add((Math.Min(a.Item1, b.Item1) + Math.Abs(a.Item1 - b.Item1) / len * i, false));
            }
            return bisections.Count > 0;
        }

        /// <summary>
        /// Bisects from every sample in a toward the single target b, so the output holds a.Count *
        /// bisectionLevel points. With level 1, samples 0.2 and 0.6 and target 0.4 give 0.3 and
        /// 0.5.
        /// </summary>
        public bool Bisect(List<(double, bool)> a, (double, bool) b, int bisectionLevel, out List<(double, bool)> bisections)
        {
            bisections = new List<(double, bool)>();
            double len = bisectionLevel + 1;
            foreach (var (item1, item2) in a)
            {
                for (int i = 1; i < bisectionLevel + 1; i++)
                {
                    bisections.Add((Math.Min(item1, b.Item1) + Math.Abs(item1 - b.Item1) / len * i, false));
                }
            }
            return bisections.Count > 0;
        }

        /// <summary>
        /// Converts the stored position to a curve1 parameter, projects that point onto curve2 and
        /// compares the gap with MaxDistance; the result does not depend on any stored flag.
        /// </summary>
        public bool InTol(Curve curve1, Curve curve2, double curve1Param)
        {
            curve1.NormalizedLengthParameter(curve1Param, out var param);
            curve2.ClosestPoint(curve1.PointAt(param), out var curve2Param);
            return curve2.PointAt(curve2Param).DistanceTo(curve1.PointAt(param)) <= MaxDistance;
        }

        /// <summary>
        /// Recomputes the flag of every sample in place and returns true if at least one flag
        /// changed.
        /// </summary>
        public bool UpdateToleranceState(Curve curve1, Curve curve2, List<(double, bool)> parameters)
        {
            var counter = 0;
            // Iterates over a copy because the loop body removes and appends entries of the list
            // itself.
            foreach (var (item1, item2) in parameters.ToList())
            {
                curve1.NormalizedLengthParameter(item1, out var param);
                curve2.ClosestPoint(curve1.PointAt(param), out var curve2Param);
                var state = curve2.PointAt(curve2Param).DistanceTo(curve1.PointAt(param)) <= MaxDistance;
                if (item2 != state)
                {
                    // A changed sample is removed and re-added at the end, so changed entries move
                    // behind the unchanged ones in their original relative order. Only the first
                    // of any duplicate tuples is removed.
                    parameters.Remove((item1, item2));
                    parameters.Add((item1, state));
                    counter++;
                }
            }
            return counter != 0;
        }

        /// <summary>
        /// For each out-of-tolerance sample, walks back and forth between the curves by
        /// closest-point projection and reports the final curve1 position with its new flag.
        /// relativeRatio records the index of the source sample in parameters, the distance from
        /// the final curve1 point to the previous curve2 foot point, and that distance divided by
        /// the final gap.
        /// </summary>
        public bool Reflect(Curve curve1, Curve curve2, List<(double, bool)> parameters, int reflectionLimit, out List<(double, bool)> reflections, out List<(int, double, double)> relativeRatio)
        {
            reflections = new List<(double, bool)>();
            relativeRatio = new List<(int, double, double)>();
            for (int i = 0; i < parameters.Count; i++)
            {
                // Samples already in tolerance produce no reflection, so reflections and
                // relativeRatio line up with the input only when every input is flagged out, as
                // Bisect output is.
                if (parameters[i].Item2 == false)
                {
                    curve1.NormalizedLengthParameter(parameters[i].Item1, out var _param);
                    var param = _param;
                    curve2.ClosestPoint(curve1.PointAt(param), out var curve2Param);
                    // Each round projects the current curve1 point onto curve2 and that foot point
                    // back onto curve1. With reflectionLimit 0 no round runs and the starting
                    // position is returned unchanged.
                    for (var ii = 0; ii < reflectionLimit; ii++)
                    {
                        curve2.ClosestPoint(curve1.PointAt(param), out curve2Param);
                        _param = param;
                        curve1.ClosestPoint(curve2.PointAt(curve2Param), out param);
                    }
                    // _param now keeps the curve2 foot point from before the last move along
                    // curve1, so the ratio below compares the old and new foot points.
                    _param = curve2Param;
                    curve2.ClosestPoint(curve1.PointAt(param), out curve2Param);
                    var distance = curve2.PointAt(curve2Param).DistanceTo(curve1.PointAt(param));
                    var state = (distance <= MaxDistance);
                    // The curve1 parameter is converted back with NormalizedLengthParameterAt so
                    // it can sit beside the other samples.
                    reflections.Add((curve1.NormalizedLengthParameterAt(param), state));
                    var distVar = curve1.PointAt(param).DistanceTo(curve2.PointAt(_param));
                    // distance is the gap to the new closest foot point, so the ratio is normally
                    // at least 1. For example, 0.0104 / 0.0100 = 1.04 passes the default limit of
                    // 1.05. A zero gap makes the ratio non-finite, which is why the caller also
                    // accepts a small distVar.
                    relativeRatio.Add((i, distVar, distVar / distance));
                }
            }
            return reflections.Count > 0;
        }

        /// <summary>
        /// Refines the border between a and b by sampling toward x and appends accepted samples to
        /// outParameters. The list is not sorted here; callers sort it afterwards.
        /// </summary>
        public bool DetectJoiningSections(Curve curve1, Curve curve2, (double, bool) a, (double, bool) b, (double, bool) x, int initBisectionLevel, List<(double, bool)> outParameters)
        {
            var oldCount = outParameters.Count;

            // The flag of x is recomputed, and the computed value decides the branch even when it
            // disagrees with the stored one.
            bool xState = InTol(curve1, curve2, x.Item1);
            if (xState != x.Item2)
            {
                Log.Warning($"Warning: A convergance target (x = {x.Item1}) in DetectJoiningSections() has inTol set to:{x.Item2} should be {xState}");
            }

            Bisect(a, b, initBisectionLevel, out var bisections);
            // bisections stays a snapshot of the list passed to Reflect, so the indices from
            // Reflect can be mapped back to tuples after midParameters has shrunk.
            var midParameters = bisections.ToList();

            // Converging branch: each round keeps the reflections that landed in tolerance with an
            // acceptable ratio and halves the distance to x for the rest when BisectionLevel is 1.
            if (xState == true)
            {
                while (midParameters.Count != 0)
                {
                    Reflect(curve1, curve2, midParameters, ReflectionLimit, out var reflections, out var relativeRatio);
                    for (int i = 0; i < reflections.Count; i++)
                    {
                        if (reflections[i].Item2 == true)
                        {
                            if (relativeRatio[i].Item3 <= MaxReflectionRatio || relativeRatio[i].Item2 <= MaxDistance)
                            {
                                outParameters.Add(reflections[i]);
                                // Removal is by value through the snapshot, because earlier
                                // removals shift the positions in midParameters.
                                midParameters.Remove(bisections[i]);
                            }
                        }
                    }
                    if (midParameters.Count != 0)
                    {
                        // Each remaining sample is replaced by BisectionLevel new points between
                        // it and x, all flagged out, so the next Reflect call processes them all
                        // again.
                        Bisect(midParameters, x, BisectionLevel, out midParameters);
                        bisections = midParameters.ToList();
                    }
                }
            }
            else
            {
                // Sampling branch: the reflections in tolerance are kept, samples found out of
                // tolerance are kept and dropped from the work list, and samples found in
                // tolerance are moved further toward x.
                Log.Warning("Warning: the sampling approach is used towards an outTol target, instead of the converging appraoch towards an inTol target");
                while (midParameters.Count != 0)
                {
                    Reflect(curve1, curve2, midParameters, ReflectionLimit, out var reflections, out var relativeRatio);
                    outParameters.AddRange(reflections.FindAll(r => r.Item2));
                    UpdateToleranceState(curve1, curve2, midParameters);
                    for (int i = 0; i < midParameters.Count; i++)
                    {
                        if (!midParameters[i].Item2)
                        {
                            outParameters.Add(midParameters[i]);
                            // The index is stepped back after RemoveAt so the element that shifted
                            // into slot i is not skipped.
                            midParameters.RemoveAt(i--);
                        }
                    }
                    if (midParameters.Count != 0)
                    {
                        Bisect(midParameters, x, BisectionLevel, out midParameters);
                        bisections = midParameters.ToList();
                    }
                }
            }
            
            // True only if at least one sample was appended.
            return oldCount < outParameters.Count;
        }

        /// <summary>
        /// Expects samples sorted by position. Every adjacent pair with different flags becomes one
        /// entry whose third item is the in-tolerance member of the pair; for example (0.3, false),
        /// (0.4, true) gives target (0.4, true).
        /// </summary>
        public bool ExtractInOutIntervals(List<(double, bool)> parameters, out List<((double, bool), (double, bool), (double, bool))> inOutIntervals)
        {
            inOutIntervals = new List<((double, bool), (double, bool), (double, bool))>();

            for (int i = 0; i < parameters.Count - 1; i++)
            {
                var pItm = parameters[i];
                var nItm = parameters[i + 1];
                var steeredConvergence = pItm;
                if (pItm.Item2 != nItm.Item2)
                {
                    if (!pItm.Item2)
                    {
                        steeredConvergence = nItm;
                    }
                    inOutIntervals.Add((pItm, nItm, steeredConvergence));
                }
            }
            return inOutIntervals.Count!=0;
        }

        /// <summary>
        /// Samples bisectionlevel points between a and b and returns true only if all of them are
        /// in tolerance; an empty sample set also returns true. Since UpdateToleranceState moves
        /// flipped entries to the end, both output lists stay in ascending order, which the caller
        /// relies on when it uses First and Last.
        /// </summary>
        public bool TestInTol(Curve curve1, Curve curve2, (double, bool) a, (double, bool) b, int bisectionlevel, out List<(double, bool)> outParam, out List<(double, bool)> inParam)
        {
            Bisect(a, b, bisectionlevel, out var bisections);
            UpdateToleranceState(curve1, curve2, bisections);
            outParam = bisections.FindAll(r => r.Item2 == false);
            inParam = bisections.FindAll(r => r.Item2 == true);
            return bisections.All(r => r.Item2 == true);
        }

        /// <summary>
        /// Note the output order differs from TestInTol: in-tolerance samples come first here. It
        /// returns true only if every sample is out of tolerance.
        /// </summary>
        public bool TestOutTol(Curve curve1, Curve curve2, (double, bool) a, (double, bool) b, int bisectionlevel, out List<(double, bool)> inParam, out List<(double, bool)> outParam)
        {
            Bisect(a, b, bisectionlevel, out var bisections);
            UpdateToleranceState(curve1, curve2, bisections);
            inParam = bisections.FindAll(r => r.Item2 == true);
            outParam = bisections.FindAll(r => r.Item2 == false);
            return bisections.All(r => r.Item2 == false);
        }

        /// <summary>
        /// Checks each neighbouring pair of samples for sign changes that the earlier sampling
        /// missed, and appends new samples plus refined borders to outParameters. The pairs come
        /// from a snapshot, so the samples appended here are not checked again in the same call.
        /// </summary>
        public bool TestAndRepairDetectionResults(Curve curve1, Curve curve2, List<(double, bool)> outParameters)
        {
            var oldoutParameters = outParameters.ToList();

            for (var i = 0; i < oldoutParameters.Count - 1; i++)
            {
                var PrevItem = oldoutParameters[i];
                var NextItem = oldoutParameters[i + 1];
                // Between two in-tolerance samples, 2 * InitBisectionLevel test points (8 by
                // default) look for a hidden out-of-tolerance gap. A false result guarantees at
                // least one out sample, so First and Last are safe.
                if (PrevItem.Item2 && NextItem.Item2)
                {
                    //Test if region between the outParameter detections is within tolerance
                    if (!TestInTol(curve1, curve2, PrevItem, NextItem, InitBisectionLevel * 2, out var outtol, out var intol))
                    {
                        outParameters.AddRange(outtol);
                        //Detect the first region that lies out of tolerance
                        var firstOut = outtol.First();
                        // The out samples are ascending, so firstOut and lastOut are the outermost
                        // ones. Each side is refined toward its neighbouring in sample at four
                        // times the initial level.
                        var lastOut = outtol.Last();
                        // Repair first region
                        DetectJoiningSections(curve1, curve2, firstOut, PrevItem, PrevItem, InitBisectionLevel * 4, outParameters);
                        // Repair last region 
                        DetectJoiningSections(curve1, curve2, lastOut, NextItem, NextItem, InitBisectionLevel * 4, outParameters);
                        // Elements lie within a convergence area 
                        if (intol.Any(p => p.Item1 > firstOut.Item1 && p.Item1 < lastOut.Item1))
                        {
                            // In samples strictly between the outermost out samples mean the gap
                            // holds an in-tolerance island, whose two borders are refined as well.
                            var intolWithin = intol.FindAll(p => p.Item1 > firstOut.Item1 && p.Item1 < lastOut.Item1);
                            var firstIn = intolWithin.First();
                            var lastIn = intolWithin.Last();
                            //Repair out1in1
                            DetectJoiningSections(curve1, curve2, firstOut, lastIn, lastIn, InitBisectionLevel * 4, outParameters);
                            //Repair out2in2
                            DetectJoiningSections(curve1, curve2, lastOut, firstIn, firstIn, InitBisectionLevel * 4, outParameters);
                        }
                    }
                }
                else
                {
                    // When at least one sample of the pair is out, this looks for an in-tolerance
                    // island inside. A false result means at least one in sample exists, so
                    // intol.First() cannot fail.
                    if (!TestOutTol(curve1, curve2, PrevItem, NextItem, InitBisectionLevel * 2, out var intol, out var outtol))
                    {
                        outParameters.AddRange(outtol);
                        // Derive joining sections
                        // Repair first region
                        DetectJoiningSections(curve1, curve2, PrevItem, intol.First(), intol.First(), InitBisectionLevel * 4, outParameters);
                        // Repair last region 
                        DetectJoiningSections(curve1, curve2, NextItem, intol.Last(), intol.Last(), InitBisectionLevel * 4, outParameters);
                        // Elements lie between convergence area
                        if (intol.Count > 1)
                        {
                            // Repair in1out1
                            DetectJoiningSections(curve1, curve2, intol.First(), intol.Last(), intol.Last(), InitBisectionLevel * 4, outParameters);
                            // Repair in2out2
                            DetectJoiningSections(curve1, curve2, intol.Last(), intol.First(), intol.First(), InitBisectionLevel * 4, outParameters);

                        }
                    }
                }

            }
            // True only if the repair appended samples.
            return oldoutParameters.Count < outParameters.Count;
        }

        /// <summary>
        /// Needs at least two closest points: closestPoints[0] on curve1 and closestPoints[1] on
        /// curve2. Samples on curve1 are seeded at the start, at the midpoint to the closest point,
        /// at the closest point, at the midpoint to the end and at the end, each paired with the
        /// projection of the matching curve2 point. The samples are then reflected, refined and
        /// repaired, with deduplication and sorting after each stage.
        /// </summary>
        public bool ConformCurveIntervals(Curve curve1, Curve curve2, Point3d[] closestPoints, out List<List<(double, bool)>> edgeCurveParameterRegions)
        {
            var parameters = new List<(double, bool)>();
            var before_after = new List<(double, bool)>();
            //Initialize adaptive sampling 
            //Re-Parameterization of the points between 0 and 100 --> arc-length parameterization between 0 and 1
            var normPointStart = curve1.NormalizedLengthParameterAtPoint(closestPoints[0]);
            // normPointEnd is a position along curve2 and is only used to pick curve2 points,
            // which are then projected onto curve1.
            var normPointEnd = curve2.NormalizedLengthParameterAtPoint(closestPoints[1]);
            // All flags except the closest-point pair start as false; UpdateToleranceState sets
            // the real values before any flag is used.
            parameters.Add((0.0, false));
            curve1.ClosestPoint(curve2.PointAtStart, out var arcParameter);
            parameters.Add((curve1.NormalizedLengthParameterAt(arcParameter), false));
            // before_after gets every seed except the closest-point pair, so these samples can be
            // reflected again and replaced at the end.
            before_after.Add((0.0, false));
            before_after.Add((curve1.NormalizedLengthParameterAt(arcParameter), false));
            parameters.Add((normPointStart/2, false));
            curve1.ClosestPoint(curve2.PointAt(curve2.NormalizedLengthParameter(normPointEnd/2)), out arcParameter);
            parameters.Add((curve1.NormalizedLengthParameterAt(arcParameter), false));
            before_after.Add((normPointStart / 2, false));
            before_after.Add((curve1.NormalizedLengthParameterAt(arcParameter), false));
            // The two closest points are flagged true on the assumption that they match; this flag
            // is recomputed below.
            parameters.Add((normPointStart, true));
            curve1.ClosestPoint(curve2.PointAt(curve2.NormalizedLengthParameter(normPointEnd)), out arcParameter);
            parameters.Add((curve1.NormalizedLengthParameterAt(arcParameter), true));
            parameters.Add(((1 + normPointStart) / 2, false));
            curve1.ClosestPoint(curve2.PointAt(curve2.NormalizedLengthParameter((1 + normPointEnd) / 2)), out arcParameter);
            parameters.Add((curve1.NormalizedLengthParameterAt(arcParameter), false));
            before_after.Add(((1 + normPointStart) / 2, false));
            before_after.Add((curve1.NormalizedLengthParameterAt(arcParameter), false));
            parameters.Add((1.0, false));
            curve1.ClosestPoint(curve2.PointAtEnd, out arcParameter);
            parameters.Add((curve1.NormalizedLengthParameterAt(arcParameter), false));
            before_after.Add((1.0, false));
            before_after.Add((curve1.NormalizedLengthParameterAt(arcParameter), false));

            // continue parameter sampling
            UpdateToleranceState(curve1, curve2, parameters);

            // Only the seeds still out of tolerance are reflected, and their landing positions
            // join the sample set.
            Reflect(curve1, curve2, parameters, ReflectionLimit, out var reflections, out var relativeRatio);
            parameters.AddRange(reflections);
            // Distinct removes only identical tuples, so one position carrying both flags survives
            // as two entries; the range filter drops reflections outside [0, 1].
            parameters = parameters.Distinct().Where(x => (x.Item1 <= 1) && x.Item1 >= 0).ToList();
            parameters.Sort((a, b) => a.Item1.CompareTo(b.Item1));

            // Each in/out border found in the sorted samples is refined toward its in-tolerance
            // end.
            ExtractInOutIntervals(parameters, out var inOutIntervals);
            foreach (var inOutInterval in inOutIntervals)
            {
                DetectJoiningSections(curve1, curve2, inOutInterval.Item1, inOutInterval.Item2, inOutInterval.Item3, InitBisectionLevel, parameters);
            }
            parameters = parameters.Distinct().Where(x => (x.Item1 <= 1) && x.Item1 >= 0).ToList();
            parameters.Sort((a, b) => a.Item1.CompareTo(b.Item1));

            // The repair step only appends samples, so the list has to be deduplicated and sorted
            // again.
            TestAndRepairDetectionResults(curve1, curve2, parameters);
            parameters = parameters.Distinct().Where(x => x.Item1 <= 1 && x.Item1 >= 0).ToList();
            parameters.Sort((a, b) => a.Item1.CompareTo(b.Item1));

            // A ReflectionLimit of 1 or less is treated as 0 here, which makes the reflections
            // below the unmoved seeds with freshly computed flags.
            var reflection_limit = 0;
            if (ReflectionLimit > 1)
            {
                reflection_limit = ReflectionLimit;
            }
            
            // Every entry of before_after is still flagged false at this point, so Reflect returns
            // one reflection per entry (eight in total); reflections.Last() therefore comes from
            // the projection of curve2's end point.
            Reflect(curve1, curve2, before_after, reflection_limit, out reflections, out relativeRatio);
            UpdateToleranceState(curve1, curve2, before_after);
            
            foreach (var item in before_after)
                parameters.Remove((item.Item1, true));
            // Before the reflected seeds are added, the in-tolerance entries at the seed positions
            // are removed, at most one per seed position.
            parameters.AddRange(reflections);
            parameters = parameters.Distinct().Where(x => x.Item1 <= 1 && x.Item1 >= 0).ToList();
            parameters.Sort((a, b) => a.Item1.CompareTo(b.Item1));

            edgeCurveParameterRegions = new List<List<(double, bool)>>();

            // On a closed curve2 the sample list is split where the projection of curve2's end
            // point (its seam) lands on curve1, found by exact value match.
            if (curve2.IsClosed)
            {
                var indexSplit = parameters.FindIndex(x => x.Item1.Equals(reflections.Last().Item1));
                if (indexSplit > 0 && indexSplit < parameters.Count())
                {
                    int startIndex = 0;
                    // The two regions share the entry at indexSplit, so their counts add up to
                    // Count + 1. A split index of 0 or a missing match leaves a single region.
                    var firstRegion = parameters.GetRange(0, indexSplit + 1);
                    edgeCurveParameterRegions.Add(firstRegion);
                    int nextStartIndex = startIndex + firstRegion.Count();
                    var secondRegion = parameters.GetRange(indexSplit, parameters.Count() - indexSplit);
                    edgeCurveParameterRegions.Add(secondRegion);
                    int nextEndIndex = nextStartIndex + secondRegion.Count();
                    if (nextEndIndex != parameters.Count() + 1)
                    {
                        Log.Warning("Warning: Parameter subdivision did not work as expected.");
                    }
                    return nextEndIndex != 0;
                }
            }
            // Open curves, and closed ones without a usable split, return the whole list as one
            // region.
            edgeCurveParameterRegions.Add(parameters);
            return edgeCurveParameterRegions[0].Count() != 0;
        }

        /// <summary>
        /// Converts positions into curve parameters with the one-argument NormalizedLengthParameter
        /// extension used in ConformCurveIntervals, keeping the flags.
        /// </summary>
        public bool DenormalizeArc(Curve curve, List<(double, bool)> parameters, out List<(double, bool)> denParameters)
        {
            denParameters = parameters.Select(p => (curve.NormalizedLengthParameter(p.Item1), p.Item2)).ToList();
            return denParameters.Count != 0;
        }

        /// <summary>
        /// Uses domain-linear normalization, not arc length, so it is the inverse of DenormalizeArc
        /// only where parameter and length grow in proportion.
        /// </summary>
        public bool Normalize(Curve curve, List<(double, bool)> parameters, out List<(double, bool)> nParameters)
        {
            nParameters = parameters.Select(p => (curve.Domain.NormalizedParameterAt(p.Item1), p.Item2)).ToList();
            return nParameters.Count != 0;
        }

        /// <summary>
        /// Expects samples sorted by position. Consecutive runs with the same flag, grouped by
        /// ChunkBy together with their original index, become intervals in curve1 parameters.
        /// </summary>
        public bool ExtractConformingIntervals(Curve curve, List<(double, bool)> parameters, out List<Interval> inIntervals, out List<Interval> outIntervals)
        {
            inIntervals = new List<Interval>();
            outIntervals = new List<Interval>();
            //transform parameters
            DenormalizeArc(curve, parameters, out var denParameters);

            // Each chunk element is ((parameter, flag), index), which is why the code below reads
            // .Item1.Item1 for the parameter and .Item2 for the index.
            var chunks = denParameters.Select((s, i) => (s, i)).ChunkBy(it => it.s.Item2).ToList();
            //Points consist of two or more segments, out points at the end and at the beginning may result in merged segments.
            for (int i = 0; i < chunks.Count; i++)
            {
                var item = chunks[i];
                // A single out run covering every sample gives one out interval from the first to
                // the last parameter, and the loop ends.
                if (item.ToList().Count == denParameters.Count && item.Key == false)
                {
                    // Everything is outside
                    outIntervals.Add(new Interval(item.First().Item1.Item1, item.Last().Item1.Item1));
                    break;
                }
                else if (item.Key == false) // if out points lie between 
                {
                    // An out run that contains the first sample extends to the first parameter of
                    // the next run. For example, flags F F T T F at 0, 0.2, 0.4, 0.6, 1 give out
                    // [0, 0.4], in [0.4, 0.6] and out [0.6, 1].
                    if (item.Any(a => a.Item2 == 0))
                    {
                        outIntervals.Add(new Interval(item.First().Item1.Item1, chunks[i + 1].First().Item1.Item1));

                    }
                    else if (item.Any(a => a.Item2 == denParameters.Count - 1))
                    {
                        // An out run that contains the last sample starts at the last parameter of
                        // the previous run.
                        outIntervals.Add(new Interval(chunks[i - 1].Last().Item1.Item1, item.Last().Item1.Item1));
                    }
                    else
                    {
                        // An inner out run spans from the last in sample before it to the first in
                        // sample after it, so out intervals overlap their neighbouring in
                        // intervals at the shared ends.
                        outIntervals.Add(new Interval(chunks[i - 1].Last().Item1.Item1, chunks[i + 1].First().Item1.Item1));
                    }
                }
                else
                {
                    // In intervals cover only the sampled in-tolerance positions, from the first
                    // to the last sample of the run.
                    inIntervals.Add(new Interval(item.First().Item1.Item1, item.Last().Item1.Item1));

                }
            }
            outIntervals.ForEach(i => i.MakeIncreasing());
            return ((inIntervals.Count != 0) || (outIntervals.Count != 0));
        }

        /// <summary>
        /// Takes raw curve1 parameters, not normalized positions, and returns the gap to the
        /// closest curve2 point for each of them, in the same order.
        /// </summary>
        public bool GetDistances(Curve curve1, Curve curve2, List<double> parameters, out List<double> distances)
        {
            distances = new List<double>();
            foreach (var param in parameters.ToList())
            {
                curve2.ClosestPoint(curve1.PointAt(param), out var curve2Param);
                distances.Add(curve2.PointAt(curve2Param).DistanceTo(curve1.PointAt(param)));
            }
            return distances.Count != 0;
        }

        /// <summary>
        /// Returns true when the match is degenerate: no curve2 span qualifies, or every in
        /// interval on curve1 is shorter than MaxDistance. CreateConformingEdges keeps the
        /// intervals only when this returns false.
        /// </summary>
        public bool CheckSingularIntervalCurve(Curve curve1, Curve curve2, List<Interval> inIntervals)
        {
            var singularIntervals = new List<Interval>();

            foreach (var inInterval in inIntervals)
            {
                var curve1Start = inInterval.Min;
                var curve1End = inInterval.Max;
                curve2.ClosestPoint(curve1.PointAt(curve1Start), out var curve2Start);
                curve2.ClosestPoint(curve1.PointAt(curve1End), out var curve2End);
                var curve2Interval = new Interval(curve2Start, curve2End);
                var length2 = Math.Abs(curve2.GetLength(curve2Interval));
                // The curve1 interval ends are projected onto curve2; a projected span at least
                // MaxDistance long counts as a real match.
                if (length2 >= MaxDistance)
                {
                    singularIntervals.Add(curve2Interval);
                }
                else if (curve2.IsClosed && length2 < ModelTolerance)
                {//detect open cut -> state, that end parameter is 0 but parameter lies within the interval
                    // On a closed curve2, a near-zero span whose two ends sit at the domain ends
                    // matches two of the four comparisons; that case is the seam wrapping around,
                    // and the whole curve2 domain is counted.
                    var params1 = new[] { curve2.Domain.Min, curve2.Domain.Max };
                    var params2 = new[] { curve2Start, curve2End };
                    var counter = 0;
                    foreach (var item1 in params1)
                    {
                        foreach (var item2 in params2)
                        {
                            if (Math.Abs(item2 - item1) < ModelTolerance)
                            {
                                counter++;
                            }
                        }
                    }
                    if (counter == 2)
                    {
                        singularIntervals.Add(curve2.Domain);
                    }
                    else
                    {
                        Log.Error("CheckSingularIntervalCurve: This should not happen; check closed curves.");
                    }
                }
            }
            // Both conditions must fail, so a long curve1 interval alone is not enough without a
            // qualifying curve2 span.
            return ((singularIntervals.Count == 0) || !(inIntervals.Any(x => Math.Abs(curve1.GetLength(x)) >= MaxDistance)));
        }

        /// <summary>
        /// Sorts the intervals by start, then walks adjacent pairs. Pairs whose ends do not meet
        /// within a small parameter margin are either split into non-overlapping pieces, when both
        /// edges lie close at all four ends, or offered to the user for removal.
        /// </summary>
        public void DetectOverlappingIntervals(Guid iBrepId, Curve curve, List<(EInterval, BrepEdge)> brepCurveConformingIntervals, RhinoDoc doc)
        {
            brepCurveConformingIntervals.Sort((a, b) => a.Item1.I.Min.CompareTo(b.Item1.I.Min));

            for (int i = 1; i < brepCurveConformingIntervals.Count; i++)
            {
                var a = brepCurveConformingIntervals[i - 1];
                var b = brepCurveConformingIntervals[i];
                // The margin is the smaller of the values Tolerance.IntervalParameter returns for
                // the two intervals; pieces and gaps within it count as touching.
                var delta_a = Tolerance.IntervalParameter(a.Item1.I, 0.01);
                var delta_b = Tolerance.IntervalParameter(b.Item1.I, 0.01);

                var minDelta = Math.Min(delta_a, delta_b);

                if (Math.Abs(a.Item1.I.Max - b.Item1.I.Min) > minDelta)
                {
                    Log.Trace("Check for overalpping intervals:");
                    // Distances are measured at both ends of each interval, from this curve to the
                    // edge that produced the interval.
                    GetDistances(curve, a.Item2, new List<double> { a.Item1.I.Min, a.Item1.I.Max }, out var distancesA);
                    GetDistances(curve, b.Item2, new List<double> { b.Item1.I.Min, b.Item1.I.Max }, out var distancesB);
                    var maxDistanceB = distancesB.Max();
                    var maxDistanceA = distancesA.Max();
                    if (maxDistanceB < ModelTolerance && maxDistanceA < ModelTolerance)
                    {
                        // The four ends are labelled previous start, current start, previous end
                        // and current end, then swept in ascending order.
                        var elms = new List<(double, string)> { (a.Item1.I.Min, "PS"), (b.Item1.I.Min, "CS"), (a.Item1.I.Max, "PE"), (b.Item1.I.Max, "CE") };
                        elms.Sort((a, b) => a.Item1.CompareTo(b.Item1));
                        Log.Trace("\t Split: " + string.Join(" ", elms.Select(x => x.Item1)));
                        List<(EInterval, BrepEdge)> sIntervals = new List<(EInterval, BrepEdge)>();
                        List<Guid> searchSet = new List<Guid>();
                        List<BrepEdge> curSearchSet = new List<BrepEdge>();

                        // At a start the edge and its brep ids become active; each gap longer than
                        // the margin with an active edge becomes a piece owned by all active brep
                        // ids and the first active edge; at an end they are removed again. For
                        // example, a = [0, 4] and b = [2, 6] give [0, 2] for a, [2, 4] for both
                        // with a's edge, and [4, 6] for b. A gap between disjoint intervals gets
                        // no piece.
                        for (int j = 1; j < elms.Count; j++)
                        {
                            if (elms[j - 1].Item2 == "PS")
                            {
                                searchSet.AddRange(a.Item1.TargetBrepObjectIds.ToList());
                                curSearchSet.Add(a.Item2);
                            }
                            else if (elms[j - 1].Item2 == "CS")
                            {
                                searchSet.AddRange(b.Item1.TargetBrepObjectIds.ToList());
                                curSearchSet.Add(b.Item2);
                            }
                            var min = elms[j - 1].Item1;
                            var max = elms[j].Item1;
                            if (Math.Abs(min - max) > minDelta && curSearchSet.Count != 0)
                            {
                                var ni = new Interval(min, max);
                                var be = new EInterval(ni, searchSet.ToList());
                                sIntervals.Add((be, curSearchSet.First()));
                            }
                            if (elms[j].Item2 == "PE")
                            {
                                curSearchSet.Remove(a.Item2);
                                foreach (var item in a.Item1.TargetBrepObjectIds)
                                {
                                    searchSet.Remove(item);
                                }
                            }
                            else if (elms[j].Item2 == "CE")
                            {
                                curSearchSet.Remove(b.Item2);
                                foreach (var item in b.Item1.TargetBrepObjectIds)
                                {
                                    searchSet.Remove(item);
                                }

                            }
                        }
                        // The first piece replaces a and the second replaces b; with only one
                        // piece, b is removed.
                        brepCurveConformingIntervals[i - 1] = sIntervals[0];
                        if (sIntervals.Count > 1)
                        {
                            brepCurveConformingIntervals[i] = sIntervals[1];
                        }
                        else
                        {
                            brepCurveConformingIntervals.RemoveAt(i);
                        }
                        if (sIntervals.Count>2)
                        {
                            // Extra pieces are inserted before position i, which can leave the
                            // list out of order; the check below catches that.
                            brepCurveConformingIntervals.InsertRange(i, sIntervals.Skip(2));
                        }
                        var sorted = true;
                        for (int j = i; j < brepCurveConformingIntervals.Count; j++)
                        {
                            if (brepCurveConformingIntervals[j].Item1.I.Min < brepCurveConformingIntervals[j - 1].Item1.I.Min)
                            {
                                sorted = false;
                                break;
                            }
                        }
                        if (sorted)
                        {
                            // When the order holds, i skips past the inserted pieces so the next
                            // pair starts after them.
                            i += sIntervals.Count - 2;
                        }
                        else
                        {
                            // Otherwise the whole list is re-sorted and i steps back so the
                            // current position is checked again.
                            brepCurveConformingIntervals.Sort((a, b) => a.Item1.I.Min.CompareTo(b.Item1.I.Min));
                            i--;
                        }
                    }
                    else
                    {
                        // Problem to less tolerant edge 
                        var distVals = new List<double> { maxDistanceB, maxDistanceA }; // Check if convergance condition is met. 
                        // distVals[0] belongs to b at index i and distVals[1] to a at index i - 1,
                        // so a removed b does not shift a's index.
                        var delCounter = 0;
                        var decision = ZALVAREN.UI.Decision.Result.None;
                        for (int j = 0; j < 2; j++)
                        {
                            if (distVals[j] > ModelTolerance)
                            {
                                Log.Warning($"Edge segment 'a-b' is too far from the highlighted surface(s): measured distance {distVals[j]:G4} exceeds tolerance {ModelTolerance:G4}. Approve removing this segment if it is not part of the surface(s).");
                                // The user's answer decides: Cancel stops asking for this pair,
                                // Yes removes the interval, and any other answer keeps it.
                                decision = UI.Decision.RemoveEdge(curve, brepCurveConformingIntervals[i - j].Item1, doc);
                                if (decision == UI.Decision.Result.Cancel)
                                {
                                    break;
                                }
                                else if (decision == UI.Decision.Result.Yes)
                                {
                                    brepCurveConformingIntervals.RemoveAt(i - j);
                                    delCounter++;
                                }
                            }
                        }
                        // i moves back by the number of removals, but not below 0, so the loop's
                        // increment goes back to the first pair that is still affected.
                        i = i - delCounter;
                        i = Math.Max(0, i);
                    }
                }
            }
        }
        /// <summary>
        /// For every candidate edge curve of every brep key, the edge curve's in-tolerance
        /// intervals are computed, filtered and tagged with that brep's object id; all results are
        /// then reconciled against each other. The keys of closestEdgeCurves serve as indices into
        /// enhancedBreps, and closestPoints must hold the same keys with one point pair per
        /// candidate curve.
        /// </summary>
        public void CreateConformingEdges((int, BrepEdge) edgeCurve, Dictionary<int, List<BrepEdge>> closestEdgeCurves, Dictionary<int, List<Point3d[]>> closestPoints, List<EBrep> enhancedBreps, RhinoDoc doc, out List<(EInterval, BrepEdge)> brepCurveConformingIntervals)
        {
            brepCurveConformingIntervals = new List<(EInterval, BrepEdge)>();

            foreach (var clBrep in closestEdgeCurves)
            {
                var i = 0;
                while (i < clBrep.Value.Count)
                {
                    ConformCurveIntervals(edgeCurve.Item2.EdgeCurve, clBrep.Value[i], closestPoints[clBrep.Key][i], out List<List<(double, bool)>> edgeCurveParameterRegions);
                    var conformingIntervals = new List<Interval>();
                    foreach (var erParameter in edgeCurveParameterRegions)
                    {
                        ExtractConformingIntervals(edgeCurve.Item2.EdgeCurve, erParameter, out var inIntervals, out var outIntervals);
                        // Intervals from a region are kept only when the curve2 match is not
                        // degenerate.
                        if (!CheckSingularIntervalCurve(edgeCurve.Item2.EdgeCurve, clBrep.Value[i], inIntervals))
                        {
                            conformingIntervals.AddRange(inIntervals);
                        }
                    }

                    var clBrepId = enhancedBreps[clBrep.Key].BrepObjectId;
                    brepCurveConformingIntervals.AddRange(conformingIntervals.Select(it => (new EInterval(it, clBrepId), clBrep.Value[i])));
                    i++;
                }
            }
            var intBrepId = enhancedBreps[edgeCurve.Item1].BrepObjectId;

            // The BrepEdge itself is passed as the curve, so distances are measured from it at the
            // interval parameters.
            DetectOverlappingIntervals(intBrepId, edgeCurve.Item2, brepCurveConformingIntervals, doc);

        }

        /// <summary>
        /// Lists only four of the settings; the bisection level, reflection limit and vertex
        /// tolerance are not shown.
        /// </summary>
        public override string ToString()
        {
            return $"Model tolerance: {ModelTolerance}, max. distance: {MaxDistance}, max. refl. ratio: {MaxReflectionRatio}, " +
                $"init. bisec. level: {InitBisectionLevel} ";
        }

        /// <summary>
        /// The field order here is the archive format; Read must match it, and any change needs a
        /// new ClassVersion.
        /// </summary>
        public bool Write(BinaryArchiveWriter archive)
        {
            archive.WriteVersion(ClassVersion);
            archive.WriteDouble(ModelTolerance);
            archive.WriteDouble(MaxDistance);
            archive.WriteDouble(MaxReflectionRatio);
            archive.WriteInt(InitBisectionLevel);
            archive.WriteInt(BisectionLevel);
            archive.WriteInt(ReflectionLimit);
            archive.WriteDouble(VertexIntervalTolerance);
            archive.WriteBool(IsSet);
            return !archive.WriteErrorOccured;
        }

        public bool Read(BinaryArchiveReader archive)
        {
            var cv = archive.ReadVersion();
            // Any stored version other than ClassVersion, older or newer, throws before any field
            // is read.
            if (cv != ClassVersion)
                throw new BinaryArchiveException($"ZALVAREN {GetType().Name} archive format v{cv} not compatible with v{ClassVersion}");
            ModelTolerance = archive.ReadDouble();
            MaxDistance = archive.ReadDouble();
            MaxReflectionRatio = archive.ReadDouble();
            InitBisectionLevel=archive.ReadInt();
            BisectionLevel = archive.ReadInt();
            ReflectionLimit = archive.ReadInt();
            VertexIntervalTolerance = archive.ReadDouble();
            IsSet = archive.ReadBool();
            return !archive.ReadErrorOccured;
        }
    }
}
