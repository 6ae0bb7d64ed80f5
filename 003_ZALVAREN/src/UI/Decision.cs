/*
 * Runs the command-line prompts that let the user remove edges or breps and pick intervals.
 * Markers and letters placed in the document show what each option refers to. Every prompt goes
 * through CommandLine.Option, which gives the index of the chosen option or -1 when the prompt
 * does not succeed. Each public method maps that index to a Result or to a change in its lists.
 * Temporary brep labels are deleted by GetUserFeedback itself, while the "a"/"b" and letter
 * Markers are tagged LABEL and are cleared through Label.Tools.GetAllLabels at the end of each
 * public method. The zoom-toggle loops keep the option lists and the brep lists aligned by index.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using ZALVAREN.Label;
using ZALVAREN.UserData;

namespace ZALVAREN.UI;
using Guid = System.Guid;

public static class Decision
{
  /// <summary>
  /// The values match option indexes for Yes/No/All, and Cancel matches the -1 that marks a prompt
  /// that failed.
  /// </summary>
  public enum Result : int
  {
    None = -2,
    Cancel = -1,
    No = 0,
    Yes = 1,
    All = 2,
  }

  /// <summary>
  /// Highlights and labels the breps, asks the user, and then removes the highlight and the labels.
  /// It returns the chosen option's index, or -1 if the prompt fails. When bZoomSelected is false,
  /// the current view is left unchanged.
  /// </summary>
  private static int GetUserFeedback(List<Guid> brepIds, List<string> brepLabels,
      string message, List<string> options, RhinoDoc doc,
      bool bZoomSelected = true)
  {
    doc.Objects.UnselectAll();
    // Ids that are not found or are not breps get no label. brepLabels is used in the order in
    // which breps are found, so it needs one entry for each brep found.
    List<RhinoObject> objs = brepIds.Select(i => doc.Objects.FindId(i)).ToList();
    int labelCount = 0;
    List<Guid> labels = new List<Guid>();

    foreach (RhinoObject obj in objs)
    {
      if (obj is not null && obj is BrepObject)
      {
        obj.Highlight(true);
        Brep brep = (Brep)obj.Geometry;
        labels.Add(Utilities.AddBrepLabel(brepLabels[labelCount], brep, doc));

        labelCount++;
      }
    }

    doc.Views.Redraw();
    if (bZoomSelected)
    {
      doc.Views.ActiveView.ActiveViewport.ZoomExtentsSelected();
    }

    int selected;
    // Option gets 0 as its default index and writes the chosen index into selected.
    if (CommandLine.Option(message, options.ToArray(), null, 0, out selected) != Rhino.Commands.Result.Success)
    {
      selected = -1;
    }

    objs.ForEach(i => i.Highlight(false));
    // Only the brep labels made here are deleted; the "a"/"b" markers stay until the caller
    // removes them.
    doc.Objects.Delete(labels, true);
    doc.Views.Redraw();

    return selected;
  }

  // overload
  private static int GetUserFeedback(Point3d sharedEdgeStart, Point3d sharedEdgeEnd,
    List<Guid> brepIds, List<string> brepLabels, string message, List<string> options, RhinoDoc doc)
  {
    List<Guid> markers = Marker.Add(doc, sharedEdgeStart, System.Drawing.Color.Blue, "a");
    markers.AddRange(Marker.Add(doc, sharedEdgeEnd, System.Drawing.Color.BlueViolet, "b"));

    int result = GetUserFeedback(brepIds, brepLabels, message, options, doc);

    doc.Objects.Delete(markers, true);
    doc.Views.Redraw();

    return result;
  }

  /// <summary>
  /// Gives one letter per index, with 'A' for 0, and wraps after 'Z' because of the modulo, so
  /// index 27 gives "B" again and letters repeat past 26 breps.
  /// </summary>
  private static List<string> GetBrepLabels(int n)
  {
    List<string> brepLabels = new List<string>();

    for (int i = 0; i < n; ++i)
    {
      char cLabel = (char)('A' + i % 26);
      brepLabels.Add(cLabel.ToString());
    }

    return brepLabels;
  }

  public static Result RemoveEdge(Curve curve, EInterval eInterval, RhinoDoc doc)
  {
    Point3d st = curve.PointAt(eInterval.I.Min);
    Point3d ed = curve.PointAt(eInterval.I.Max);

    BoundingBox bb = new BoundingBox(st, ed);
    if (!bb.IsValid)
    {
      bb.MakeValid();
    }
    // The box is enlarged by 15% of its size on each axis, on each side. For a segment from
    // (0,0,0) to (10,0,0), X runs from -1.5 to 11.5, while Y and Z add 0 because they have no
    // extent.
    double inflateX = (bb.Max.X - bb.Min.X) * 0.15;
    double inflateY = (bb.Max.Y - bb.Min.Y) * 0.15;
    double inflateZ = (bb.Max.Z - bb.Min.Z) * 0.15;
    // avoid planar boundingbox.
    bb.Inflate(inflateX, inflateY, inflateZ);

    // These markers stay in place during the whole loop and are removed by the GetAllLabels
    // cleanup at the end.
    Marker.Add(doc, st, System.Drawing.Color.Blue, "a");
    Marker.Add(doc, ed, System.Drawing.Color.BlueViolet, "b");
    List<Guid> brepIds = new List<Guid>();
    brepIds.AddRange(eInterval.TargetBrepObjectIds);
    List<string> brepLabels = GetBrepLabels(brepIds.Count);

    List<string> options = new List<string>() { "Yes", "No", "Zoom to segment" };
    // Starting at options.Count + 1 (4) makes the loop run at least once. It ends on 0 (Yes), 1
    // (No) or -1 (failed prompt), and 2 (zoom) asks again.
    int nEvent = options.Count + 1;
    Boolean bZoomSelected = true;
    while (nEvent > 1)
    {
      string message = "Remove this segment?";
      nEvent = GetUserFeedback(brepIds, brepLabels, message, options, doc, bZoomSelected);
      // Switches between zooming to the segment box and zooming to the selected surfaces. The
      // option text changes to name the view the next choice will give.
      if (nEvent == 2)
      {
        //else if 'zoom to segment': display only 3d segment
        if (bZoomSelected)
        {
          doc.Views.ActiveView.ActiveViewport.ZoomBoundingBox(bb);
          bZoomSelected = false;
          options = new List<string>() { "Yes", "No", "Zoom to surfaces" };
        }
        else
        {
          bZoomSelected = true;
          options = new List<string>() { "Yes", "No", "Zoom to segment" };
        }

      }
    }

    // Any index outside -1 to 1 maps to No.
    Result result = Result.No;
    switch (nEvent)
    {
      case -1: // cancel requested.
        result = Result.Cancel;
        break;
      case 0:
        result = Result.Yes;
        break;
      case 1:
        result = Result.No;
        break;
      default:
        result = Result.No;
        break;
    }

    // Deletes every LABEL object in the document, including the "a"/"b" markers placed above and
    // any other markers still present.
    List<Guid> allLabels = ZALVAREN.Label.Tools.GetAllLabels(doc);
    doc.Objects.Delete(allLabels, true);
    doc.Views.Redraw();

    return result;
  }


  public static List<Guid> RemoveWhichBrep(Curve curve, EInterval eInterval, Guid eBrepId, RhinoDoc doc)
  {
    Point3d st = curve.PointAt(eInterval.I.Min);
    Point3d ed = curve.PointAt(eInterval.I.Max);
    // The interval's target breps and eBrepId are merged into one candidate list.
    List<Guid> brepIds = eInterval.TargetBrepObjectIds.ToList();
    brepIds.Add(eBrepId);

    return RemoveWhichBrep(st, ed, brepIds, doc);
  }
  /// <summary>
  /// Lets the user remove candidate breps one at a time until two are left, and returns the breps
  /// that remain. If the prompt fails, the loop stops early and more than two may be returned.
  /// </summary>
  public static List<Guid> RemoveWhichBrep(Point3d st, Point3d ed, List<Guid> eBrepIds, RhinoDoc doc)
  {
    string message = "There are more than two surfaces at edge a-b. Which surface shall be removed?";
    List<Guid> brepIds = eBrepIds.ToList();
    List<string> brepLabels = GetBrepLabels(brepIds.Count);

    // for easier comparison of brep IDs and corresponding labels, mark each brep with its label:
    for (int i = 0; i < brepLabels.Count; ++i)
    {
      Brep brep = Utilities.GetBrep(doc, brepIds[i]);
      // Each letter is placed at the point where the middle of the first face's u and v domains
      // lies.
      Point3d pt = brep.Faces[0].PointAt(brep.Faces[0].Domain(0).Mid, brep.Faces[0].Domain(1).Mid);
      Marker.Add(doc, pt, System.Drawing.Color.Black, brepLabels[i]);
    }
    doc.Views.Redraw();

    Marker.Add(doc, st, System.Drawing.Color.Blue, "a");
    Marker.Add(doc, ed, System.Drawing.Color.BlueViolet, "b");

    // inflate boundingbox by 15% on each side
    BoundingBox bb = new BoundingBox(st, ed);
    if (!bb.IsValid)
    {
      bb.MakeValid();
    }
    double inflateX = (bb.Max.X - bb.Min.X) * 0.15;
    double inflateY = (bb.Max.Y - bb.Min.Y) * 0.15;
    double inflateZ = (bb.Max.Z - bb.Min.Z) * 0.15;
    // avoid planar boundingbox.
    bb.Inflate(inflateX, inflateY, inflateZ);

    // The options are the brep letters followed by a zoom option, so each index below the last one
    // is also the index of a brep.
    List<string> options = new List<string>(brepLabels);
    options.Add("Zoom to segment");
    Boolean bZoomSelected = true;
    while (brepIds.Count > 2)
    {
      int chosen = GetUserFeedback(brepIds, brepLabels, message, options, doc, bZoomSelected);
      if (chosen == -1)
      { // cancel requested.
        break;
      }
      else if (chosen == options.Count() - 1)
      { //else if 'zoom to segment': display only 3d segment
        if (bZoomSelected)
        {
          doc.Views.ActiveView.ActiveViewport.ZoomBoundingBox(bb);
          bZoomSelected = false;
          options[chosen] = "Zoom to surfaces";
        }
        else
        {
          bZoomSelected = true;
          options[chosen] = "Zoom to segment";
        }

      }
      else
      {
        // Removing the same index from all three lists keeps them aligned. With A,B,C,D, choosing
        // B leaves A,C,D, and the letters still match their markers.
        brepIds.RemoveAt(chosen);
        brepLabels.RemoveAt(chosen);
        options.RemoveAt(chosen);
      }
    }

    List<Guid> allLabels = ZALVAREN.Label.Tools.GetAllLabels(doc);
    doc.Objects.Delete(allLabels, true);
    doc.Views.Redraw();

    return brepIds;
  }

  /// <summary>
  /// Asks about a single brep labelled "A". Index 2 maps to All, and any other index not listed
  /// maps to No.
  /// </summary>
  public static Result RemoveBrep(Guid brepId, string message, RhinoDoc doc)
  {
    List<Guid> brepIds = new List<Guid>();
    brepIds.Add(brepId);
    List<string> brepLabels = GetBrepLabels(1);
    List<string> options = new List<string>() { "Yes", "No", "All" };
    int chosen = GetUserFeedback(brepIds, brepLabels, message, options, doc);

    Result result = Result.No;
    switch (chosen)
    {
      case -1: // cancel requested.
        result = Result.Cancel;
        break;
      case 0:
        result = Result.Yes;
        break;
      case 1:
        result = Result.No;
        break;
      case 2:
        result = Result.All;
        break;
      default:
        result = Result.No;
        break;
    }

    return result;
  }

  /// <summary>
  /// Finds breps whose intervals are all naked, asks whether to remove each one, and withdraws
  /// those accepted. Returns true only if anything was withdrawn.
  /// </summary>
  public static Boolean RemoveIsolatedEBreps(List<EBrep> enhancedBreps, RhinoDoc doc)
  {
    List<EBrep> removeEBreps = new List<EBrep>();

    Result allResult = Result.No;
    foreach (EBrep eBrep in enhancedBreps)
    {
      if (eBrep.EIntervalNum() == eBrep.NakedEIntervalNum())
      {
        string message = "This brep is not connected to any other breb. Shall it be removed from the domain?";
        // Once All is chosen, no more prompts are shown and every later isolated brep is removed.
        // Cancel or No skips only the current brep.
        if (allResult != Result.All)
        {
          allResult = RemoveBrep(eBrep.BrepObjectId, message, doc);
        }

        if (allResult == Result.Yes || allResult == Result.All)
        {
          removeEBreps.Add(eBrep);
        }
      }
    }

    Boolean ret = false;
    if (removeEBreps.Count > 0)
    {
      Utilities.WithdrawBrepsFromEBreps(enhancedBreps, removeEBreps);
      ret = true;
    }

    return ret;
  }

  public static Boolean InspectEIntervals(ConformEdges conformEdges, List<ConformEdges.ComparativeEInterval> cIntervalData,
    List<EBrep> enhancedBreps, EIntervalType type, RhinoDoc doc)
  {
    // Each interval gets "a" and "b" at its ends and a letter at its midpoint.
    List<string> labels = GetBrepLabels(cIntervalData.Count);
    for (int i = 0; i < cIntervalData.Count; ++i)
    {
      Marker.Add(doc, cIntervalData[i].st, System.Drawing.Color.Blue, "a");
      Marker.Add(doc, cIntervalData[i].ed, System.Drawing.Color.BlueViolet, "b");
      Marker.Add(doc, cIntervalData[i].mid, System.Drawing.Color.BlueViolet, labels[i]);
    }
    doc.Views.Redraw();
    doc.Views.ActiveView.ActiveViewport.ZoomExtentsSelected();

    string message = "Intervals of type " + type.ToString() + ". Select wrong interval or cancel inspection:";
    string message_ = "Which surface shall be removed?";
    int intervalIndex = 0;
    // Prompts repeatedly for an interval, and only a failed prompt ends the loop.
    while (intervalIndex != -1)
    {
      if (CommandLine.Option(message, labels.ToArray(), null, 0, out intervalIndex) != Rhino.Commands.Result.Success)
      {
        intervalIndex = -1;
        break;
      }
      else
      {
        ConformEdges.ComparativeEInterval compEInterval = cIntervalData[intervalIndex];
        List<Guid> brepIds = compEInterval.allEBrepIds.ToList();
        // Letters for this interval's breps are made again for each interval chosen, and the same
        // list is both the labels and the options, so the chosen index is also the index in
        // brepIds.
        List<string> currLabels = GetBrepLabels(brepIds.Count);

        // keep removing one brep, until there are no more candidates, or 'cancel dialog' requested
        int removeIndex = 0;
        while (removeIndex != -1 && brepIds.Count > 0)
        {
          // The inner prompt deletes only its own markers, so the interval markers placed above
          // stay for the next interval prompt.
          removeIndex = GetUserFeedback(compEInterval.st, compEInterval.ed, brepIds, currLabels, message_, currLabels, doc);
          if (removeIndex == -1)
          {
            // cancel inspection for this interval!
            break;
          }

          brepIds.RemoveAt(removeIndex);
          currLabels.RemoveAt(removeIndex);
        }

        //  reassign adjacent, joined ids to EInterval. 
        if (brepIds.Count < compEInterval.allEBrepIds.Count)
        {
          conformEdges.UpdateAdjacentEIntervals(compEInterval, enhancedBreps, brepIds, doc);
        }
      }

    }

    List<Guid> allLabels = ZALVAREN.Label.Tools.GetAllLabels(doc);
    doc.Objects.Delete(allLabels, true);
    doc.Views.Redraw();

    // Returns false in every case.
    return false;
  }

  /// <summary>
  /// Lets the user pick intervals one at a time until they decide to exit, and returns the picked
  /// intervals in the order they were chosen.
  /// </summary>
  public static List<ConformEdges.ComparativeEInterval> SelectEIntervals(ConformEdges conformEdges,
    List<EBrep> enhancedBreps, RhinoDoc doc)
  {
    List<ConformEdges.ComparativeEInterval> cIntervalData = conformEdges.GetComparativeEInterval(doc, enhancedBreps);
    List<string> labels = GetBrepLabels(cIntervalData.Count);
    List<List<Guid>> labelIds = new List<List<Guid>>(cIntervalData.Count);
    for (int i = 0; i < cIntervalData.Count; ++i)
    {
      labelIds.Add(Marker.Add(doc, cIntervalData[i].mid, System.Drawing.Color.Black, labels[i]));

    }
    doc.Views.Redraw();
    doc.Views.ActiveView.ActiveViewport.ZoomExtentsSelected();

    string message = "Select intervals for joining (press Enter when done):";
    int intervalIndex = 0;
    List<ConformEdges.ComparativeEInterval> selectedEIntervals = new List<ConformEdges.ComparativeEInterval>();
    List<string> selectedLabels = new List<string>();
    while (intervalIndex != -1)
    {
      // The default index of -1 is passed here, and a successful return of -1 also ends the loop.
      if (CommandLine.Option(message, labels.ToArray(), null, -1, out intervalIndex) != Rhino.Commands.Result.Success)
      {
        // Set to 0 so the loop continues if the user chooses not to exit.
        intervalIndex = 0;
        if (CommandLine.DialogYesNo("Do you want to exit?", false))
        {
          intervalIndex = -1;
          break;
        }
        else
        {
          continue;
        }
      } //cancel requested

      if (intervalIndex > -1)
      {
        // The chosen entry is removed at the same index from cIntervalData, labelIds and labels,
        // so the three lists stay aligned and each remaining letter still matches its marker.
        selectedLabels.Add(labels[intervalIndex]);
        selectedEIntervals.Add(cIntervalData[intervalIndex]);
        cIntervalData.RemoveAt(intervalIndex);
        doc.Objects.Delete(labelIds[intervalIndex], true);
        labelIds.RemoveAt(intervalIndex);
        labels.RemoveAt(intervalIndex);
        doc.Views.Redraw();
      }
    }

    List<Guid> allLabels = ZALVAREN.Label.Tools.GetAllLabels(doc);
    doc.Objects.Delete(allLabels, true);
    doc.Views.Redraw();

    // Records the picked letters in the order they were chosen, for example "A, C".
    Log.Info("Selected intervals for joining: " + string.Join(", ", selectedLabels), "", RunMode.Scripted);
    return selectedEIntervals;
  }
}
