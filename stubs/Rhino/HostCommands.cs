// Stand-in for Rhino's own commands that make input and show results: Plane, Box, MeshPlane, Move, Delete, List, Properties, Redraw, Save, Open, Exit.
using System.Globalization;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.PlugIns;
using Rhino.UI;

namespace RhinoStandIn
{
    internal static class HostCommands
    {
        internal static IEnumerable<Command> All() => new Command[]
        {
            new Plane(), new Box(), new MeshPlane(), new Move(), new Delete(), new List(),
            new Properties(), new Redraw(), new Save(), new Open(), new Exit(),
        };

        /// <summary>A point typed as x,y,z (or x,y in the plane z=0).</summary>
        static Result GetPoint(string prompt, out Point3d point)
        {
            point = Point3d.Origin;
            while (true)
            {
                string word = CommandLineIO.Ask(prompt);
                if (CommandLineIO.IsEscape(word) || CommandLineIO.IsEnter(word))
                    return Result.Cancel;
                // Only typed absolute coordinates are read here; Rhino's point prompts also take
                // picks in a view, relative @x,y,z input and polar distance<angle input.
                var parts = word.Split(',');
                var values = new double[3];
                if ((parts.Length == 2 || parts.Length == 3)
                    && parts.Select((p, i) => double.TryParse(p, NumberStyles.Float, CultureInfo.InvariantCulture, out values[i])).All(ok => ok))
                {
                    point = new Point3d(values[0], values[1], values[2]);
                    return Result.Success;
                }
                CommandLineIO.WriteLine("Point expected as x,y,z.");
            }
        }

        /// <summary>Asks for the new object's name, offering the first free one of prefix1, prefix2, ...</summary>
        static Result GetNewName(RhinoDoc doc, string prefix, out string name)
        {
            // Rhino's Plane, Box and MeshPlane do not ask for a name; here they do, offering
            // prefix plus the lowest n for which neither prefixn nor any name starting prefixn- is
            // taken, so with Box1-Top present the offer is Box2.
            var taken = doc.Objects.Select(o => o.Attributes.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);
            int n = 1;
            while (taken.Contains(prefix + n) || taken.Any(t => t.StartsWith(prefix + n + "-", StringComparison.OrdinalIgnoreCase)))
                n++;
            name = prefix + n;
            return RhinoGet.GetString($"Name of the new {prefix.ToLowerInvariant()}", false, ref name);
        }

        static Result GetObjects(string prompt, out ObjRef[] objects)
        {
            var go = new GetObject();
            go.SetCommandPrompt(prompt);
            go.GetMultiple(1, 0);
            objects = go.Objects();
            return go.CommandResult();
        }

        static Guid AddSurface(RhinoDoc doc, string name, Point3d a, Point3d b, Point3d c, Point3d d)
        {
            var brep = Brep.CreateFromCornerPoints(a, b, c, d, doc.ModelAbsoluteTolerance);
            if (brep == null)
            {
                CommandLineIO.WriteLine($"Unable to make the surface {name}: its corners are not a planar quadrilateral.");
                return Guid.Empty;
            }
            var attributes = doc.CreateDefaultAttributes();
            attributes.Name = name;
            return doc.Objects.AddBrep(brep, attributes);
        }

        internal static string Kind(RhinoObject obj)
        {
            switch (obj.Geometry)
            {
                case Brep brep:
                    return brep.Faces.Count == 1 ? "surface" : "polysurface";
                case Mesh:
                    return "mesh";
                case Curve:
                    return "curve";
                case TextDot:
                    return "text dot";
                default:
                    return obj.Geometry.GetType().Name;
            }
        }

        /// <summary>A flat parallelogram surface from three corners: the second and third end the two sides from the first.</summary>
        internal class Plane : Command
        {
            public override string EnglishName => "Plane";

            protected override Result RunCommand(RhinoDoc doc, RunMode mode)
            {
                if (GetNewName(doc, "Plane", out string name) != Result.Success
                    || GetPoint("First corner", out Point3d c0) != Result.Success
                    || GetPoint("Second corner (end of the first side)", out Point3d c1) != Result.Success
                    || GetPoint("Third corner (end of the second side)", out Point3d c2) != Result.Success)
                    return Result.Cancel;
                // Rhino's Plane makes rectangles; this one adds the fourth corner c1 + c2 - c0, so
                // any three points give a parallelogram, e.g. (0,0,0), (4,0,0), (1,3,0) give
                // (5,3,0).
                var c3 = new Point3d(c1.X + c2.X - c0.X, c1.Y + c2.Y - c0.Y, c1.Z + c2.Z - c0.Z);
                if (AddSurface(doc, name, c0, c1, c3, c2) == Guid.Empty)
                    return Result.Failure;
                CommandLineIO.WriteLine($"Added surface {name}.");
                return Result.Success;
            }
        }

        /// <summary>An axis-aligned box as six separate surfaces named name-Bottom, -Top, -Front, -Back, -Left and -Right, normals outward.</summary>
        internal class Box : Command
        {
            public override string EnglishName => "Box";

            protected override Result RunCommand(RhinoDoc doc, RunMode mode)
            {
                if (GetNewName(doc, "Box", out string name) != Result.Success
                    || GetPoint("First corner", out Point3d p) != Result.Success
                    || GetPoint("Opposite corner", out Point3d q) != Result.Success)
                    return Result.Cancel;
                double x0 = Math.Min(p.X, q.X), x1 = Math.Max(p.X, q.X);
                double y0 = Math.Min(p.Y, q.Y), y1 = Math.Max(p.Y, q.Y);
                double z0 = Math.Min(p.Z, q.Z), z1 = Math.Max(p.Z, q.Z);
                if (x1 - x0 <= doc.ModelAbsoluteTolerance || y1 - y0 <= doc.ModelAbsoluteTolerance || z1 - z0 <= doc.ModelAbsoluteTolerance)
                {
                    CommandLineIO.WriteLine("A box needs a length, width and height.");
                    return Result.Failure;
                }
                Point3d P(double x, double y, double z) => new Point3d(x, y, z);
                var faces = new (string Side, Point3d A, Point3d B, Point3d C, Point3d D)[]
                {
                    ("Bottom", P(x0, y0, z0), P(x0, y1, z0), P(x1, y1, z0), P(x1, y0, z0)),
                    ("Top", P(x0, y0, z1), P(x1, y0, z1), P(x1, y1, z1), P(x0, y1, z1)),
                    ("Front", P(x0, y0, z0), P(x1, y0, z0), P(x1, y0, z1), P(x0, y0, z1)),
                    ("Back", P(x0, y1, z0), P(x0, y1, z1), P(x1, y1, z1), P(x1, y1, z0)),
                    ("Left", P(x0, y0, z0), P(x0, y0, z1), P(x0, y1, z1), P(x0, y1, z0)),
                    ("Right", P(x1, y0, z0), P(x1, y1, z0), P(x1, y1, z1), P(x1, y0, z1)),
                };
                // Rhino's Box makes one closed polysurface; here each face becomes its own named
                // surface, so List reports six surfaces.
                foreach (var face in faces)
                    AddSurface(doc, $"{name}-{face.Side}", face.A, face.B, face.C, face.D);
                CommandLineIO.WriteLine($"Added box {name} as 6 surfaces.");
                return Result.Success;
            }
        }

        /// <summary>A flat mesh of quads over the parallelogram of three corners.</summary>
        internal class MeshPlane : Command
        {
            public override string EnglishName => "MeshPlane";

            protected override Result RunCommand(RhinoDoc doc, RunMode mode)
            {
                // Rhino's MeshPlane takes two opposite corners of a rectangle, with the face
                // counts set as options; here three corners span a parallelogram, and both counts,
                // 10 by default, are asked for in turn.
                int n1 = 10, n2 = 10;
                if (GetNewName(doc, "Mesh", out string name) != Result.Success
                    || GetPoint("First corner", out Point3d c0) != Result.Success
                    || GetPoint("Second corner (end of the first side)", out Point3d c1) != Result.Success
                    || GetPoint("Third corner (end of the second side)", out Point3d c2) != Result.Success
                    || RhinoGet.GetInteger("Number of faces along the first side", true, ref n1) != Result.Success
                    || RhinoGet.GetInteger("Number of faces along the second side", true, ref n2) != Result.Success)
                    return Result.Cancel;
                if (n1 < 1 || n2 < 1)
                {
                    CommandLineIO.WriteLine("A mesh needs at least one face along each side.");
                    return Result.Failure;
                }
                var mesh = new Mesh();
                for (int j = 0; j <= n2; j++)
                {
                    for (int i = 0; i <= n1; i++)
                    {
                        double s = (double)i / n1, t = (double)j / n2;
                        mesh.Vertices.Add(new Point3d(
                            c0.X + s * (c1.X - c0.X) + t * (c2.X - c0.X),
                            c0.Y + s * (c1.Y - c0.Y) + t * (c2.Y - c0.Y),
                            c0.Z + s * (c1.Z - c0.Z) + t * (c2.Z - c0.Z)));
                    }
                }
                for (int j = 0; j < n2; j++)
                {
                    for (int i = 0; i < n1; i++)
                    {
                        int a = j * (n1 + 1) + i;
                        mesh.Faces.AddFace(a, a + 1, a + n1 + 2, a + n1 + 1);
                    }
                }
                var attributes = doc.CreateDefaultAttributes();
                attributes.Name = name;
                doc.Objects.AddMesh(mesh, attributes);
                CommandLineIO.WriteLine($"Added mesh {name} with {mesh.Vertices.Count} vertices and {mesh.Faces.Count} faces.");
                return Result.Success;
            }
        }

        /// <summary>Moves objects by replacing their geometry with a moved copy, as editing geometry does.</summary>
        internal class Move : Command
        {
            public override string EnglishName => "Move";

            protected override Result RunCommand(RhinoDoc doc, RunMode mode)
            {
                if (GetObjects("Select objects to move", out ObjRef[] objects) != Result.Success
                    || GetPoint("Point to move from", out Point3d from) != Result.Success
                    || GetPoint("Point to move to", out Point3d to) != Result.Success)
                    return Result.Cancel;
                int moved = 0;
                foreach (var objRef in objects)
                {
                    var geometry = objRef.Geometry().Duplicate();
                    if (geometry.Translate(to.X - from.X, to.Y - from.Y, to.Z - from.Z) && doc.Objects.Replace(objRef.ObjectId, geometry))
                        moved++;
                }
                CommandLineIO.WriteLine($"Moved {moved} of {objects.Length} objects.");
                return moved == objects.Length ? Result.Success : Result.Failure;
            }
        }

        internal class Delete : Command
        {
            public override string EnglishName => "Delete";

            protected override Result RunCommand(RhinoDoc doc, RunMode mode)
            {
                if (GetObjects("Select objects to delete", out ObjRef[] objects) != Result.Success)
                    return Result.Cancel;
                int deleted = doc.Objects.Delete(objects.Select(o => o.ObjectId), false);
                CommandLineIO.WriteLine($"Deleted {deleted} objects.");
                return Result.Success;
            }
        }

        /// <summary>Lists every object: name, kind, layer, groups, user text and the user data on its geometry and attributes.</summary>
        internal class List : Command
        {
            public override string EnglishName => "List";

            protected override Result RunCommand(RhinoDoc doc, RunMode mode)
            {
                // Rhino's List asks for objects and prints their geometry details; this one takes
                // no selection and prints a summary for every object in the document.
                var objects = doc.Objects.ToList();
                CommandLineIO.WriteLine($"{objects.Count} objects in {(string.IsNullOrEmpty(doc.Name) ? "the untitled document" : doc.Name)}:");
                foreach (var obj in objects)
                {
                    string line = $"  {obj.Attributes.Name} ({Kind(obj)}) layer '{doc.Layers.FindIndex(obj.Attributes.LayerIndex)?.Name}'";
                    var groups = obj.Attributes.GetGroupList();
                    if (groups != null)
                        line += " groups " + string.Join(", ", groups.Select(g => $"'{doc.Groups.GroupName(g)}'"));
                    if (obj.IsHidden)
                        line += " hidden";
                    CommandLineIO.WriteLine(line);
                    foreach (var pair in obj.Attributes.UserStrings)
                        CommandLineIO.WriteLine($"    user text {pair.Key} = {pair.Value}");
                    foreach (var data in obj.Geometry.UserData)
                        CommandLineIO.WriteLine($"    geometry user data {data.GetType().Name}");
                    foreach (var data in obj.Attributes.UserData)
                        CommandLineIO.WriteLine($"    object user data {data.GetType().Name}");
                }
                return Result.Success;
            }
        }

        /// <summary>Shows the properties of the picked objects: Rhino's own fields, then every plug-in page that wants to be shown.</summary>
        internal class Properties : Command
        {
            List<ObjectPropertiesPage> pages_;

            public override string EnglishName => "Properties";

            protected override Result RunCommand(RhinoDoc doc, RunMode mode)
            {
                if (GetObjects("Select objects for properties", out ObjRef[] picked) != Result.Success)
                    return Result.Cancel;
                var objects = picked.Select(r => r.Object()).ToArray();
                foreach (var obj in objects)
                {
                    CommandLineIO.WriteLine($"Object {obj.Attributes.Name}: {Kind(obj)} on layer '{doc.Layers.FindIndex(obj.Attributes.LayerIndex)?.Name}'");
                    foreach (var pair in obj.Attributes.UserStrings)
                        CommandLineIO.WriteLine($"  {pair.Key} = {pair.Value}");
                }
                if (pages_ == null)
                {
                    var collection = new ObjectPropertiesPageCollection();
                    foreach (var plugIn in PlugIn.Loaded)
                        plugIn.CallObjectPropertiesPages(collection);
                    pages_ = collection.Pages.ToList();
                }
                var e = new ObjectPropertiesPageEventArgs(objects);
                foreach (var page in pages_)
                {
                    if (!page.ShouldDisplay(e))
                    {
                        CommandLineIO.WriteLine($"Page {page.EnglishPageTitle}: not shown for these objects");
                        continue;
                    }
                    object control = page.PageControl;
                    page.UpdatePage(e);
                    CommandLineIO.WriteLine($"Page {page.EnglishPageTitle}:");
                    if (control is Eto.Forms.Control etoControl)
                    {
                        foreach (string line in EtoPlatform.Describe(etoControl, "  "))
                            CommandLineIO.WriteLine(line);
                    }
                }
                return Result.Success;
            }
        }

        /// <summary>Redraws the views and prints what the display conduits drew.</summary>
        internal class Redraw : Command
        {
            public override string EnglishName => "Redraw";

            protected override Result RunCommand(RhinoDoc doc, RunMode mode)
            {
                doc.Views.Redraw();
                var frame = doc.Views.LastFrame;
                if (frame.Count == 0)
                    CommandLineIO.WriteLine("No display conduit is enabled.");
                foreach (string line in frame)
                    CommandLineIO.WriteLine(line);
                return Result.Success;
            }
        }

        /// <summary>Saves the document as a .3dm; GeometryOnly, Template and SelectedOnly leave out what such saves leave out.</summary>
        internal class Save : Command
        {
            public override string EnglishName => "Save";

            protected override Result RunCommand(RhinoDoc doc, RunMode mode)
            {
                var gs = new GetString();
                gs.SetCommandPrompt("Name of the file to save");
                // Unlike Rhino's Save, which writes to the document's path without a prompt once
                // it has one, this always asks for a file name and offers the current path.
                if (!string.IsNullOrEmpty(doc.Path))
                    gs.SetDefaultString(doc.Path);
                var geometryOnly = new OptionToggle(false, "No", "Yes");
                var template = new OptionToggle(false, "No", "Yes");
                var selectedOnly = new OptionToggle(false, "No", "Yes");
                gs.AddOptionToggle("GeometryOnly", ref geometryOnly);
                gs.AddOptionToggle("Template", ref template);
                gs.AddOptionToggle("SelectedOnly", ref selectedOnly);
                GetResult got;
                while ((got = gs.GetLiteralString()) == GetResult.Option)
                {
                }
                if (got != GetResult.String)
                    return Result.Cancel;
                string path = gs.StringResult();
                if (string.IsNullOrEmpty(System.IO.Path.GetExtension(path)))
                    path += ".3dm";
                var options = new FileWriteOptions
                {
                    WriteGeometryOnly = geometryOnly.CurrentValue,
                    WriteAsTemplate = template.CurrentValue,
                    WriteSelectedObjectsOnly = selectedOnly.CurrentValue,
                };
                if (options.WriteSelectedObjectsOnly)
                {
                    if (GetObjects("Select objects to save", out ObjRef[] objects) != Result.Success)
                        return Result.Cancel;
                    doc.Objects.UnselectAll();
                    doc.Objects.Select(objects);
                }
                bool written = doc.WriteFile(path, options);
                if (options.WriteSelectedObjectsOnly)
                    doc.Objects.UnselectAll();
                CommandLineIO.WriteLine(written ? $"Saved {path}" : $"Unable to save {path}");
                return written ? Result.Success : Result.Failure;
            }
        }

        /// <summary>Closes the document and opens a .3dm saved by Save in its place.</summary>
        internal class Open : Command
        {
            public override string EnglishName => "Open";

            protected override Result RunCommand(RhinoDoc doc, RunMode mode)
            {
                var dialog = new OpenFileDialog { Title = "File to open", DefaultExt = ".3dm" };
                if (!dialog.ShowOpenDialog())
                    return Result.Cancel;
                // Rhino's Open offers to save changes to the current document first; here the
                // document is replaced without asking.
                var opened = RhinoDoc.OpenActive(dialog.FileName);
                CommandLineIO.WriteLine($"Opened {opened.Name} with {opened.Objects.Count()} objects.");
                return Result.Success;
            }
        }

        /// <summary>Ends the session; the host stops reading commands.</summary>
        internal class Exit : Command
        {
            public override string EnglishName => "Exit";

            protected override Result RunCommand(RhinoDoc doc, RunMode mode) => Result.Success;
        }
    }
}
