/*
 * Samples points on every face of a brep and draws the surface normal at each one as a direction
 * arrow in the overlay pass. The constructor does all sampling once: a 5 by 5 grid over each
 * face's parameter domain, narrowed to the outer loop's extent, keeping only points inside the
 * trimmed face. DrawOverlay walks the stored points and normals in step, reverses each normal when
 * Flip is set, and checks every 100 arrows whether the redraw was interrupted.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.DocObjects;

using Rhino.Display;

namespace ZALVAREN.Conduits
{
  class TestNormalDirConduit : DisplayConduit
  {
    // Sampled points and normals on the brep faces, drawn as direction arrows.
    private readonly Brep m_brep;
    private readonly List<Point3d> m_points;
    private readonly List<Vector3d> m_normals;

    public TestNormalDirConduit(Brep brep)
    {
      m_brep = brep;
      Flip = false;

      // create interior "points" for m_brep.
      int region_count = m_brep.Faces.Count;
      const int dim = 5;
      // With dim 5 the step is 0.25, so t takes 0, 0.25, 0.5, 0.75 and 1, and the grid includes
      // both domain ends.
      const double dblStep = 1.00 / (dim - 1);
      // Capacity is an upper bound of 25 points per face; trimmed faces add fewer.
      int maxitems = region_count * dim * dim;
      m_points = new List<Point3d>(maxitems);
      m_normals = new List<Vector3d>(maxitems);
      for (int region_index = 0; region_index < region_count; region_index++)
      {
        var face = brep.Faces[region_index];
        var loop = face.OuterLoop;
        // A face without an outer loop contributes no points.
        if (loop == null)
          continue;

        // For an untrimmed face, every grid point is kept without testing trims.
        bool bIsSrf = face.IsSurface;

        Interval domain0 = face.Domain(0);
        Interval domain1 = face.Domain(1);
        if (loop != null)
        {

          // The box's X and Y ranges are used as u and v ranges; each one narrows the face domain
          // only when its intersection with the domain is an increasing interval.
          BoundingBox loop_tight_bbox = loop.GetBoundingBox(true);
          if (loop_tight_bbox.IsValid)
          {
            Interval loop_domain0 = new Interval(loop_tight_bbox.Min.X, loop_tight_bbox.Max.X);
            loop_domain0 = Interval.FromIntersection(loop_domain0, domain0);
            if (loop_domain0.IsIncreasing)
              domain0 = loop_domain0;

            Interval loop_domain1 = new Interval(loop_tight_bbox.Min.Y, loop_tight_bbox.Max.Y);
            loop_domain1 = Interval.FromIntersection(loop_domain1, domain1);
            if (loop_domain1.IsIncreasing)
              domain1 = loop_domain1;
          }
        }

        for (double u = 0.0; u < dim; u++)
        {
          double t = u * dblStep;
          double u_param = domain0.ParameterAt(t);
          // Intervals along the isocurve at this u where the trimmed face exists; v values are
          // tested against them below.
          Interval[] isodomain = face.TrimAwareIsoIntervals(1, u_param);
          // On a trimmed face, a u with no intervals skips the whole column of five points.
          if (!bIsSrf && 0 == isodomain!.Length)
            continue;

          for (double v = 0.0; v < dim; v++)
          {
            t = v * dblStep;
            double v_param = domain1.ParameterAt(t);

            // A trimmed face keeps the point only when v falls inside one of the intervals.
            bool bValidCrvParam = bIsSrf;
            for (int j = 0; !bValidCrvParam && j < isodomain!.Length; j++)
            {
              if (isodomain[j].IncludesParameter(v_param))
                bValidCrvParam = true;
            }
            if (!bValidCrvParam)
              continue;

            Point3d pt = face.PointAt(u_param, v_param);
            Vector3d normal = face.NormalAt(u_param, v_param);
            m_points.Add(item: pt);
            m_normals.Add(item: normal);
          }
        }
      }
    }

    public bool Flip { get; set; }
    public bool Inward { get; set; }
    public bool Outward { get; set; }

    protected override void DrawOverlay(DrawEventArgs e)
    {
      if (m_points.Count > 0)
      {
        const int increment = 100;
        // The arrow colour is read from the application's tracking colour on each redraw.
        Color color = Rhino.ApplicationSettings.AppearanceSettings.TrackingColor;
        for (int i = 0; i < m_points.Count; i++)
        {
          // Checks for an interrupt at i = 0, 100, 200 and so on; breaking leaves the remaining
          // arrows undrawn for that redraw.
          if ((i % increment) == 0 && e.Display.InterruptDrawing())
            break;

          Point3d pt = m_points[i];
          Vector3d normal = m_normals[i];
          // Vector3d is a struct, so reversing this local copy leaves the stored normal unchanged.
          if (Flip)
            normal.Reverse();

          e.Display.DrawDirectionArrow(pt, normal, color);

        }
      }
    }
  }
}
