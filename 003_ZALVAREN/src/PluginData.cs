using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ZALVAREN.AnalysisDataYaml;
using ZALVAREN.Conduits;

namespace ZALVAREN
{
  /// <summary>
  /// Contains all information needed for a ZALVAREN optimization
  /// </summary>
  public class PluginData
  {
    /// <summary>
    /// Written at the start of every archive and compared on read; it must change whenever the
    /// layout written by Write changes.
    /// </summary>
    private static Version ClassVersion { get { return new(1, 0); } }

    /// <summary>
    /// Data needed for the analysis part of ZALVAREN
    /// </summary>
    public AnalysisData AnalysisData { get; set; } = new();

    /// <summary>
    /// Data needed for the grid part of ZALVAREN
    /// </summary>
    public GridData GridData { get; set; } = new();

    /// <summary>
    /// Data needed for the glue line part of ZALVAREN
    /// </summary>
    public GlueLineData GlueLineData {  get; set; } = new();

    /// <summary>
    /// Data needed for the grid evaluation part of ZALVAREN
    /// </summary>
    public GridData EvalData { get; set; } = new();

    /// <summary>
    /// Data after the analysis was done, includes labels etc.
    /// </summary>
    public ResultData ResultData { get; set; } = new();

    /// <summary>
    /// Contains all datafor the cloud analysis
    /// </summary>
    public IndesTask AnalysisTask { get; set; } = new();

    /// <summary>
    /// Contains all conduits to redraw them
    /// </summary>
    public ConduitContainer Conduits { get; set; } = new();

    /// <summary>
    /// Contains data needed for the edge conformance function
    /// </summary>
    public EdgeConformance EdgeConformance { get; set; }

    /// <summary>
    /// List of all dielectrics
    /// </summary>
    public List<Dielectric> Dielectrics { get { return AnalysisData.esProblem.dielectrics; } }

    /// <summary>
    /// List of all electrodes
    /// </summary>
    public List<Electrode> Electrodes { get { return AnalysisData.esProblem.electrodes; } }

    /// <summary>
    /// List of all floating conductors
    /// </summary>
    public List<Floating> Floatings { get { return AnalysisData.esProblem.floatings; } }

    /// <summary>
    /// Settings used in the document
    /// </summary>
    public Settings Settings { get; private set; } = new();

    /// <summary>
    /// Creates plugin data with air as default dielectric and default conduits
    /// </summary>
    public PluginData()
    {
      // These assignments repeat the property initializers; Settings must be set before
      // SetUpConduitContainer_ runs, because the mesh conduit reads its display flag.
      AnalysisData = new AnalysisData();
      GridData = new GridData();
      GlueLineData = new GlueLineData();
      ResultData = new ResultData();
      Conduits = new ConduitContainer();
      // The default air dielectric takes ID 0, so IDs from NextID start at 1 and never collide
      // with it.
      Dielectrics.Add(Dielectric.Air("Air", 0));
      // EdgeConformance has no initializer, so this is the only place it is set; Write and Read
      // call it without a null check.
      EdgeConformance = new EdgeConformance();
      Settings = new Settings();
      SetUpConduitContainer_();
    }

    /// <summary>
    /// Checks whether an ID is already used in the current problem
    /// </summary>
    /// <param name="id"> ID to check as integer </param>
    /// <returns> True if not used (free) </returns>
    public bool UniqueID(int id)
    {
      // IDs share one space across dielectrics, electrodes and floatings, so an ID used by any of
      // the three counts as taken.
      return (!Dielectrics.Any(diel => diel.id == id) &&
          !Electrodes.Any(ele => ele.id == id) &&
          !Floatings.Any(fl => fl.id == id));
    }

    /// <summary>
    /// Checks whether a name of a dielectric, electrode or floating is already used in the current problem
    /// </summary>
    /// <param name="name"> Name to check as string </param>
    /// <returns> True if not used (free) </returns>
    public bool UniqueName(string name)
    {
      // Names also share one space across all three kinds of item.
      return (!Dielectrics.Any(diel => diel.name == name) &&
          !Electrodes.Any(ele => ele.name == name) &&
          !Floatings.Any(fl => fl.name == name));
    }

    /// <summary>
    /// Next free ID to use for dielectrics, electrodes and floatings
    /// </summary>
    /// <returns> The next free ID as int </returns>
    public int NextID()
    {
      // Returns one more than the highest ID in use across all three lists, or 1 when all are
      // empty. With dielectric IDs {0, 3} and electrode ID 5, the result is 6. Gaps left by
      // removed items are not reused.
      return Math.Max(Math.Max((Dielectrics.Count > 0) ? Dielectrics.Max(diel => diel.id) : 0,
          (Electrodes.Count > 0) ? Electrodes.Max(ele => ele.id) : 0),
          (Floatings.Count > 0) ? Floatings.Max(fl => fl.id) : 0) + 1;
    }

    /// <summary>
    /// Adds a new dielectric
    /// </summary>
    /// <param name="name"> Name of the dielectric </param>
    /// <param name="id"> ID of the dielectric; has to be unique </param>
    /// <param name="epsR"> Relative permittivity of the dielectric </param>
    /// <returns> True if successful, false if ID is already used </returns>
    public bool AddDielectric(string name, int id, double epsR)
    {
      Dielectric diel = new() { name = name, id = id, epsR = epsR };
      return AddDielectric(diel);
    }

    /// <summary>
    /// Adds the specified dielectric
    /// </summary>
    /// <param name="dielectric"> Dielectric to add to the current project </param>
    /// <returns> True if successful, false if ID is already used </returns>
    public bool AddDielectric(Dielectric dielectric)
    {
      // Only the ID is checked for uniqueness; a duplicate name is still accepted.
      bool unique = UniqueID(dielectric.id);
      if (unique)
      {
        Dielectrics.Add(dielectric);
      }

      return unique;
    }

    /// <summary>
    /// Set the region IDs and their orientations for the dielectric
    /// </summary>
    /// <param name="id"> ID of the dielectric </param>
    /// <param name="regionIds"> List of region IDs </param>
    /// <param name="orientations"> Orientation of each region (-1, 1 or 0) </param>
    /// <returns> True if successful, false if ID not found or orientations are invalid </returns>
    public bool SetDielectricRegions(int id, List<int> regionIds, List<int> orientations)
    {
      Dielectric diel = Dielectrics.FirstOrDefault(diel => diel.id == id);
      if (diel == null)
      {
        Log.Error($"Could not find dielectric with id {id}");
        return false;
      }

      // The two lists are parallel, one orientation per region, so unequal lengths are rejected
      // before anything is assigned.
      if (regionIds.Count() != orientations.Count())
      {
        Log.Error("Number of orientations do not match the number of surface IDs");
        return false;
      }

      if (!orientations.All(orient => orient == 1 ||
          orient == -1 ||
          orient == 0))
      {
        Log.Error("Orientations can only be -1, 1 or 0 (" +
            string.Join(", ", orientations) + ")");
        return false;
      }

      // The caller's lists are stored by reference, not copied, so later changes to them by the
      // caller show up in the dielectric.
      diel.regionIds = regionIds;
      diel.orientations = orientations;
      return true;
    }

    /// <summary>
    /// Removes the specified dielectric
    /// </summary>
    /// <param name="id"> ID of the dielectric to remove </param>
    /// <returns> True if successful (i.e. an element was removed) </returns>
    public bool RemoveDielectric(int id)
    {
      var countPre = Dielectrics.Count;
      // The list is replaced by a filtered copy rather than edited in place, so any caller still
      // holding the old list from the Dielectrics property keeps the removed item. The property
      // reads through AnalysisData each time, so the count below sees the new list.
      AnalysisData.esProblem.dielectrics =
          Dielectrics.Where(diel => diel.id != id).ToList();
      // Every dielectric with this ID is removed, so if duplicates were ever added directly to the
      // list, all of them go and the return is still true.
      return (countPre != Dielectrics.Count);
    }

    /// <summary>
    /// Adds a new electrode
    /// </summary>
    /// <param name="name"> Name of the electrode </param>
    /// <param name="id"> ID of the electrode; has to be unique </param>
    /// <param name="voltage"> Voltage of the electrode </param>
    /// <returns> True if successful, false if ID is already used </returns>
    public bool AddElectrode(string name, int id, double voltage)
    {
      Electrode ele = new() { name = name, id = id, voltage = voltage };
      return AddElectrode(ele);
    }

    /// <summary>
    /// Adds the specified electrode
    /// </summary>
    /// <param name="electrode"> Electrode to add </param>
    /// <returns> True if successful, false if ID is already used </returns>
    public bool AddElectrode(Electrode electrode)
    {
      bool unique = UniqueID(electrode.id);
      if (unique)
      {
        Electrodes.Add(electrode);
      }

      return unique;
    }

    /// <summary>
    /// Sets regions for an existing electrode
    /// Resets other regions if still set
    /// </summary>
    /// <param name="id"> ID of the electrode </param>
    /// <param name="regionIds"> List of region IDs </param>
    /// <returns> False if ID was not found, True otherwise </returns>
    public bool SetElectrodeRegions(int id, List<int> regionIds)
    {
      Electrode ele = Electrodes.FirstOrDefault(ele => ele.id == id);
      if (ele == null)
      {
        Log.Error($"Could not find electrode with id {id}");
        return false;
      }

      // The caller's list is stored by reference and replaces any regions set before.
      ele.regionIds = regionIds;

      return true;
    }

    /// <summary>
    /// Sets regions for an existing floating conductor
    /// Resets other regions if still set
    /// </summary>
    /// <param name="id"> ID of the floating </param>
    /// <param name="regionIds"> List of region IDs </param>
    /// <returns> False if ID was not found, True otherwise </returns>
    public bool SetFloatingRegions(int id, List<int> regionIds)
    {
      Floating fl = Floatings.FirstOrDefault(fl => fl.id == id);
      if (fl == null)
      {
        Log.Error($"Could not find floating with id {id}");
        return false;
      }

      // The caller's list is stored by reference and replaces any regions set before.
      fl.regionIds = regionIds;

      return true;
    }

    /// <summary>
    /// Removes the specified electrode
    /// </summary>
    /// <param name="id"> ID of the electrode to remove </param>
    /// <returns> True if successful (i.e. an element was removed) </returns>
    public bool RemoveElectrode(int id)
    {
      var countPre = Electrodes.Count;
      // As with dielectrics, this swaps in a new list; earlier references taken from Electrodes
      // stay on the old one.
      AnalysisData.esProblem.electrodes =
          Electrodes.Where(ele => ele.id != id).ToList();
      return (countPre != Electrodes.Count);
    }

    /// <summary>
    /// Adds a new floating conductor
    /// </summary>
    /// <param name="name"> Name of the floating </param>
    /// <param name="id"> ID of the floating; has to be unique </param>
    /// <param name="charge"> Charge of the floating </param>
    /// <returns> True if successful, false if ID is already used </returns>
    public bool AddFloating(string name, int id, double charge = 0)
    {
      Floating flo = new() { name = name, id = id, charge = charge };
      return AddFloating(flo);
    }

    /// <summary>
    /// Adds the specified floating
    /// </summary>
    /// <param name="floating"> Floating to add </param>
    /// <returns> True if successful, false if ID is already used </returns>
    public bool AddFloating(Floating floating)
    {
      bool unique = UniqueID(floating.id);
      if (unique)
      {
        Floatings.Add(floating);
      }

      return unique;
    }

    /// <summary>
    /// Adds the regions assigned to the floating to an already existing dielectric
    /// </summary>
    /// <param name="idFloating"> ID of the floating that is to be added </param>
    /// <param name="idDielectric"> ID of the dielectric to which the regions of the floating will be added </param>
    /// <returns> False if either floating or dielectric are not found, True otherwise </returns>
    public bool AddFloatingToDielectric(int idFloating, int idDielectric)
    {
      var success = false;

      var flo = Floatings.Find(fl => fl.id == idFloating);
      var diel = Dielectrics.Find(diel => diel.id == idDielectric);

      if (flo != null && diel != null)
      {
        success = true;
        // The set is a snapshot taken before the loop, so duplicate IDs within the floating's own
        // regions are each appended, not deduplicated against one another.
        System.Collections.Generic.HashSet<int> regionIdsDiel = new(diel.regionIds);
        foreach (int reg in flo.regionIds)
        {
          if (!regionIdsDiel.Contains(reg))
          {
            diel.regionIds.Add(reg);
            // Orientation 0 is added next to each new region so that regionIds and orientations
            // keep equal length, which SetDielectricRegions also requires.
            diel.orientations.Add(0);
          }
        }
      }

      return success;
    }

    /// <summary>
    /// Adds the regions assigned to the electrode to an already existing dielectric
    /// </summary>
    /// <param name="idElectrode"> ID of the electrode that is to be added </param>
    /// <param name="idDielectric"> ID of the dielectric to which the regions of the electrode will be added </param>
    /// <returns> False if either electrode or dielectric are not found, True otherwise </returns>
    public bool AddElectrodeToDielectric(int idElectrode, int idDielectric)
    {
      var success = false;

      var electrode = Electrodes.Find(ele => ele.id == idElectrode);
      var diel = Dielectrics.Find(diel => diel.id == idDielectric);

      if (electrode != null && diel != null)
      {
        success = true;
        // The set is a snapshot taken before the loop, so duplicates inside the electrode's own
        // region list are each appended.
        System.Collections.Generic.HashSet<int> regionIdsDiel = new(diel.regionIds);
        foreach (int reg in electrode.regionIds)
        {
          if (!regionIdsDiel.Contains(reg))
          {
            diel.regionIds.Add(reg);
            // Each appended region gets orientation 0 to keep the two parallel lists aligned.
            diel.orientations.Add(0);
          }
        }
      }

      return success;
    }

    /// <summary>
    /// Assigns regions with their IDs to an already existing electrode
    /// </summary>
    /// <param name="idElectrode"> ID of the electrode </param>
    /// <param name="regionIds"> Region IDs that are to be added </param>
    /// <returns> False if electrode is not found, True otherwise </returns>
    public bool AssignRegionsToElectrode(int idElectrode, List<int> regionIds)
    {
      var success = false;

      var ele = Electrodes.Find(ele => ele.id == idElectrode);

      if (ele != null)
      {
        success = true;
        foreach (int reg in regionIds)
        {
          if (!ele.regionIds.Contains(reg))
          {
            ele.regionIds.Add(reg);
          }
        }
      }

      return success;
    }

    /// <summary>
    /// Assigns regions with their IDs to an already existing dielectric
    /// </summary>
    /// <param name="idDielectric"> ID of the dielectric </param>
    /// <param name="regionIds"> Region IDs that are to be added </param>
    /// <param name="orientations"> Orientation of each region </param>
    /// <returns> False if dielectric is not found, True otherwise </returns>
    public bool AssignRegionsToDielectric(int idDielectric, List<int> regionIds, List<EBrepOrientation> orientations)
    {
      var success = false;

      var diel = Dielectrics.Find(diel => diel.id == idDielectric);

      if (diel != null)
      {
        success = true;
        int i = 0;
        foreach (int regionId in regionIds)
        {
          // Orientations are matched to region IDs by position, so orientations must have at least
          // as many entries as regionIds, or the indexer throws.
          var orient = orientations[i];
          // The lambda parameter shadows the loop counter only inside the lambda; the outer
          // counter still indexes orientations.
          var idx = diel.regionIds.FindIndex((i) => (i == regionId));
          if (idx < 0)
          {
            diel.regionIds.Add(regionId);
            diel.orientations.Add((int)orient);
          }
          else
          {
            // A region already on the dielectric keeps its position and only has its orientation
            // replaced, so regionIds and orientations stay the same length.
            diel.orientations[idx] = (int)orient;
          }

          ++i;
        }
      }

      return success;
    }

    /// <summary>
    /// Assigns regions with their IDs to an already existing floating
    /// </summary>
    /// <param name="idFloating"> ID of the floating </param>
    /// <param name="regionIds"> Region IDs that are to be added </param>
    /// <returns> False if floating is not found, True otherwise </returns>
    public bool AssignRegionsToFloating(int idFloating, List<int> regionIds)
    {
      var success = false;

      var flo = Floatings.Find(fl => fl.id == idFloating);

      if (flo != null)
      {
        success = true;
        foreach (int reg in regionIds)
        {
          if (!flo.regionIds.Contains(reg))
          {
            flo.regionIds.Add(reg);
          }
        }
      }

      return success;
    }

    /// <summary>
    /// Removes the specified floating
    /// </summary>
    /// <param name="id"> ID of the floating to remove </param>
    /// <returns> True if successful (i.e. an element was removed) </returns>
    public bool RemoveFloating(int id)
    {
      var countPre = Floatings.Count;
      // As with dielectrics, this swaps in a new list; earlier references taken from Floatings
      // stay on the old one.
      AnalysisData.esProblem.floatings =
          Floatings.Where(fl => fl.id != id).ToList();
      return (countPre != Floatings.Count);
    }

    /// <summary>
    /// Lists all electrodes, dielectrics and floating conductors
    /// </summary>
    /// <returns> Multi-line description of the problem </returns>
    public override string ToString()
    {
      StringBuilder s = new();
      if (Electrodes.Count > 0)
      {
        s.AppendLine("  Electrodes:");
        foreach (var ele in Electrodes)
        {
          s.AppendLine($"    - {ele.ToString()}");
        }
      }
      else
      {
        s.AppendLine("  Electrodes: none");
      }

      if (Dielectrics.Count > 0)
      {
        s.AppendLine("  Dielectric material:");
        foreach (var diel in Dielectrics)
        {
          s.AppendLine($"    - {diel.ToString()}");
        }
      }
      else
      {
        s.AppendLine("  Dielectric material: none");
      }

      if (Floatings.Count > 0)
      {
        s.AppendLine("  Floating conductors:");
        foreach (var flo in Floatings)
        {
          s.AppendLine($"    - {flo.ToString()}");
        }
      }
      else
      {
        s.AppendLine("  Floating conductors: none");
      }

      return s.ToString();
    }

    /// <summary>
    /// Write as binary
    /// </summary>
    /// <param name="archive"> BinaryArchiveWriter object </param>
    /// <returns> True if no error occured </returns>
    public bool Write(Rhino.FileIO.BinaryArchiveWriter archive)
    {
      try
      {
        Log.Trace($"Write plugin data v{ClassVersion}");
        Extensions.Archive.WriteVersion(archive, ClassVersion);
        // The order of these writes defines the file layout and must stay in step with Read;
        // adding a section means adding it at the same position in both methods and changing the
        // class version.
        AnalysisData.Write(archive);
        GridData.Write(archive);
        GlueLineData.Write(archive);
        EvalData.Write(archive);
        ResultData.Write(archive);
        EdgeConformance.Write(archive);
        Settings.Write(archive);
      }
      catch (Rhino.FileIO.BinaryArchiveException e)
      {
        // Exceptions are caught so that a failure in one section does not propagate into the host
        // while saving; the error flag on the archive is what the return value reports.
        archive.WriteErrorOccured = true;
        Log.Error("Error reading ZALVAREN " + GetType().Name + " from document: " + e.Message);
      }
      catch (Exception e)
      {
        archive.WriteErrorOccured = true;
        Log.Error("Error reading ZALVAREN " + GetType().Name + " from document: " + e.Message);
      }

      return (!archive.WriteErrorOccured);
    }

    /// <summary>
    /// Read as binary
    /// </summary>
    /// <param name="archive"> BinaryArchiveReader object </param>
    /// <returns> True if no error occured </returns>
    public bool Read(Rhino.FileIO.BinaryArchiveReader archive)
    {
      try
      {
        Version archiveVersion = Extensions.Archive.ReadVersion(archive);
        // Any version other than exactly the current class version is rejected, so a file written
        // by an older or newer format is not read at all rather than read in part.
        if (archiveVersion != ClassVersion)
        {
          throw new Rhino.FileIO.BinaryArchiveException($"ZALVAREN " +
              $"{GetType().Name} archive format v{archiveVersion} not " +
              $"compatible with v{ClassVersion}");
        }
        
        Log.Trace($"Read plugin data v{archiveVersion}");
        // Sections must be read in the same order as Write emits them (analysis, grid, glue line,
        // evaluation, result, edge conformance, settings), since the archive carries no section
        // markers here and a change in either method shifts every later section.
        AnalysisData.Read(archive);
        GridData.Read(archive);
        GlueLineData.Read(archive);
        EvalData.Read(archive);
        ResultData.Read(archive);
        EdgeConformance.Read(archive);
        Settings.Read(archive);
      }
      catch (Rhino.FileIO.BinaryArchiveException e)
      {
        archive.ReadErrorOccured = true;
        Log.Error("Error reading ZALVAREN " + GetType().Name + " from document: " + e.Message);
      }
      catch (Exception e)
      {
        archive.ReadErrorOccured = true;
        Log.Error("Error reading ZALVAREN " + GetType().Name + " from document: " + e.Message);
      }

      return (!archive.ReadErrorOccured);
    }

    /// <summary>
    /// Sets up the conduit container at program start
    /// </summary>
    private void SetUpConduitContainer_()
    {
      // The mesh overlay's initial visibility comes from the settings at construction time;
      // settings read later from a file do not update it here.
      ZALVAREN.Conduits.Mesh cond = new ZALVAREN.Conduits.Mesh
      {
        Enabled = Settings.display.showMesh
      };

      Conduits.Set(LabelType.MESH, cond);
      // One overlay is registered per result label type, so each can be looked up and redrawn by
      // its label.
      Conduits.Set(LabelType.VOLTAGE, new AnalysisMesh
        {Description = "Voltage"});
      Conduits.Set(LabelType.CHARGEIN, new AnalysisMesh
        {Description = "Charge (in)"});
      Conduits.Set(LabelType.CHARGEOUT, new AnalysisMesh
        {Description = "Charge (out)"});
      Conduits.Set(LabelType.DOMAINVOLTAGE, new AnalysisMesh
        {Description = "Domain voltage"});
      Conduits.Set(LabelType.ELECTRICFIELD, new AnalysisMesh
        {Description = "Electric field"});
      Conduits.Set(LabelType.COLORBAR, new ColorBar());
    }
  }
}
