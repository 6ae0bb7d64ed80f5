/*
 * Rhino plug-in entry point that exposes itself through a static Instance and owns one PluginData
 * object. It adds a ZALVAREN page to object properties, saves Data into normal 3dm saves, and
 * loads it back when a file is read. OnLoad subscribes three RhinoDoc events and OnShutdown
 * removes them. The replace and group handlers only log warnings when objects carrying ZALVAREN
 * brep user data are touched, and nothing is changed. Closing a document calls Reset, which
 * disposes Data's conduits and starts with a fresh PluginData.
 */
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.PlugIns;
using Rhino.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVAREN;
using ZALVAREN.Extensions;
using ZALVAREN.Properties;

namespace ZALVARENPlugin
{
    public class ZALVARENPlugin : PlugIn
    {
        /// <summary>
        /// Assigned in the constructor so other code can reach the loaded plug-in without holding a
        /// reference.
        /// </summary>
        public static ZALVARENPlugin Instance { get; private set; }

        /// <summary>
        /// Replaced by Reset whenever a document closes, so read it through Instance.Data each time
        /// rather than caching it.
        /// </summary>
        public PluginData Data { get; private set; }

        public ZALVARENPlugin()
        {
            Instance = this;
            Data = new PluginData();
        }

        /// <summary>
        /// Gets called when opening a document properties dialog
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="propertyPages"></param>
        protected override void DocumentPropertiesDialogPages(RhinoDoc doc, List<OptionsDialogPage> propertyPages)
        {
        }

        /// <summary>
        /// Gets called when opening the properties panel for an object or a list of objects
        /// </summary>
        /// <param name="collection"></param>
        protected override void ObjectPropertiesPages(ObjectPropertiesPageCollection collection)
        {
            // The string is the resource name of the embedded icon shown for the page.
            collection.Add(new PropertiesPage("ZALVAREN.Resources.Icons.ZALVARENPropertiesPage.ico"));
        }

        /// <summary>
        /// Called before a document will be written to a file
        /// </summary>
        /// <param name="options"></param>
        /// <returns></returns>
        protected override bool ShouldCallWriteDocument(FileWriteOptions options)
        {
            // called when:
            //      Save normal 3dm file
            // not called when:
            //      Save a 3dm file as a template
            //      Save geometry only to 3dm file
            //      Save selected objects to 3dm file
            return !(options.WriteAsTemplate || options.WriteGeometryOnly || options.WriteSelectedObjectsOnly);
        }

        /// <summary>
        /// Write ZALVAREN data to a 3dm file
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="archive"></param>
        /// <param name="options"></param>
        protected override void WriteDocument(RhinoDoc doc, BinaryArchiveWriter archive, FileWriteOptions options)
        {
            Log.Debug($"Write ZALVAREN plugin document data to '{doc.Name}'");
            // Data writes its own record here; ReadDocument must read it back with Data.Read using
            // the same layout.
            Data.Write(archive);
        }

        /// <summary>
        /// Read ZALVAREN data from a 3dm file
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="archive"></param>
        /// <param name="options"></param>
        protected override void ReadDocument(RhinoDoc doc, BinaryArchiveReader archive, FileReadOptions options)
        {
            Log.Debug($"Read ZALVAREN plugin document data from '{doc.Name}'");
            var success = Data.Read(archive);
            // Both the archive flag and Data.Read's own result are checked; a failure is only
            // logged, and no exception reaches Rhino.
            if (archive.ReadErrorOccured || (!success))
            {
                Log.Error($"Loading ZALVAREN data from failed");
            }
        }

        /// <summary>
        /// Gets called when the plugin is being loaded
        /// </summary>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        protected override LoadReturnCode OnLoad(ref string errorMessage)
        {
            // The base result is returned unchanged at the end, so the logging and subscriptions
            // below never change whether loading succeeds.
            var returnCode = base.OnLoad(ref errorMessage);

            Log.Info(Info(sep:"\n"));
            Log.Info("");
            Log.Info("Type 'ZALVARENHelp' for assistance");

            // get version
            try
            {
                // Any exception from the Indes calls is caught and only logged at debug level, so
                // the plug-in still loads when they fail.
                Indes.indes_info();
                var info = string.Empty;
                // The out text is only logged; its content is not checked here.
                Indes.IndesAvailable(out info);
                Log.Debug(info);
            }
            catch (Exception ex)
            {
                Log.Debug(ex.Message);
            }

            // subscribe RhinoDocument events
            Log.Debug("Subscribe ZALVAREN events");
            // Each subscription here has a matching removal in OnShutdown; keep the two lists
            // paired when adding events.
            RhinoDoc.ReplaceRhinoObject += OnReplaceRhinoObject;
            RhinoDoc.CloseDocument += OnCloseDocument;
            RhinoDoc.GroupTableEvent += OnGroupTableEvent;
            return returnCode;
        }

        protected override void OnShutdown()
        {
            Log.Debug($"Unload {Name} v{Version}");

            // unsubscribe RhinoDocument events
            RhinoDoc.ReplaceRhinoObject -= OnReplaceRhinoObject;
            RhinoDoc.CloseDocument -= OnCloseDocument;
            RhinoDoc.GroupTableEvent -= OnGroupTableEvent;
            // Called after the handlers are removed, so none of them can fire during base
            // shutdown.
            base.OnShutdown();
            
        }

        /// <summary>
        /// Gets called when a group is modified; warns for every member carrying ZALVAREN brep data.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public static void OnGroupTableEvent(object sender, GroupTableEventArgs e)
        {
            RhinoDoc doc = e.Document;
            string groupName = doc.Groups.GroupName(e.GroupIndex);
            // Every member of the changed group is checked, not only the objects the change
            // touched directly.
            var groupObjectList = doc.Groups.GroupMembers(e.GroupIndex);
            foreach (var item in groupObjectList)
            {
                // Objects without ZALVAREN brep data yield null and are skipped without a warning.
                var zalvarenData = item.Geometry.UserData.ZALVARENBrep();
                if (zalvarenData != null)
                {
                    // This user string may be absent; it only feeds the warning text.
                    var zalvarenGroup = item.Attributes.GetUserString("ZALVAREN-Group");
                    Log.Warning($"ZALVAREN region {zalvarenData.EBrep.RegionId} affected by group change of {zalvarenGroup}");
                }
            }
            // Logged once per group event, whether or not any member carried ZALVAREN data.
            Log.Info($"Group '{groupName}' has been modified");
        }

        private void OnReplaceRhinoObject(object sender, RhinoReplaceObjectEventArgs e)
        {
            // Checks the object being replaced; the handler only warns and does not update the
            // stored region data.
            var zalvarenData = e.OldRhinoObject.Geometry.UserData.ZALVARENBrep();
            if (zalvarenData != null)
            {
                Log.Warning($"ZALVAREN region {zalvarenData.EBrep.RegionId} affected by geometry modification. ZALVAREN data may have become obsolete.");
            }
        }

        private void OnCloseDocument(object sender, DocumentEventArgs e)
        {
            Log.Debug($"Document '{e.Document.Name}' has been closed");
            // Every document close discards all plug-in data, not only the data of the closed
            // document.
            Reset();
        }

        /// <summary>
        /// Reset ZALVAREN Plugin data and conduits
        /// </summary>
        public void Reset()
        {
            // Disposes the old instance's conduits before replacing Data, since nothing else holds
            // the old PluginData afterwards.
            Data.Conduits.Dispose();
            Data = new PluginData();
        }

        /// <summary>
        /// Prefixes each line with pre and joins them with sep; for example sep ", " and pre ""
        /// give one comma-separated line, while OnLoad uses newlines to log one entry per line.
        /// </summary>
        public string Info(string sep = "\n", string pre = "")
        {
            // The blank entries become empty lines that split the version line from the blocks
            // below it.
            var infoLines = new List<string>
            {
                $"ZALVAREN v{this.Version}",
                "",
                $"Example Engineering GmbH",
                $"Sample Street 1, 1000 Sampletown, Austria",
                $"https://www.vendor.example",
                "",
                $"Example Research University",
                $"Sample Avenue 2, 1000 Sampletown, Austria",
                $"https://www.university.example",
            };
            return string.Join(sep, infoLines.Select(line => pre + line));
        }
    }
}
