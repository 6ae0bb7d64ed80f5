/*
 * Adds a ZALVAREN page to Rhino's object properties panel. ShouldDisplay shows the page when any
 * selected object carries ZALVAREN data. UpdatePage then walks the selection and builds a numbered
 * text block per object from its name, its Brep user data, its geometry's Brep details and its
 * ZALVAREN object data. It hands the plain text to the page control, which rebuilds its layout.
 */
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Runtime;
using Rhino.UI;
using System.Text;
using ZALVAREN.Extensions;
using ZALVAREN.UserData;
using ZALVARENPlugin;
using static ZALVAREN.UI.Tools;



namespace ZALVAREN.Properties;

class
    PropertiesPage : ObjectPropertiesPage
{
    PropertiesPageControl control_;
    string iconResource_;

    public override string EnglishPageTitle
    {
        get { return "ZALVAREN"; }
    }

    public PropertiesPage(string iconResourceString)
    {
        iconResource_ = iconResourceString;
    }

    public override object PageControl
    {
        // The control is created on first access and reused, so later updates write into the same
        // control.
        get { return control_ ?? (control_ = new PropertiesPageControl()); }
    }

    public override string PageIconEmbeddedResourceString
    {
        get { return iconResource_; }
    }

    /// <summary>
    /// Shows the page if at least one selected object carries ZALVAREN data on its geometry or on the
    /// object itself.
    /// </summary>
    public override bool ShouldDisplay(ObjectPropertiesPageEventArgs e)
    {
        bool show = false;
        // A null or empty selection hides the page.
        if (e.Objects == null || e.ObjectCount == 0)
        {
            return show;
        }
        // The loop checks every object without stopping early; one match is enough to show the
        // page.
        foreach (RhinoObject o in e.Objects)
        {
            if (o.Geometry.UserData.HasZALVARENBrep() || o.UserData.HasZALVARENObject())
            {
                show = true;
            }
        }
        return show;
    }

    public override void UpdatePage(ObjectPropertiesPageEventArgs e)
    {
        if (e.Objects == null || e.ObjectCount == 0)
        {
            return;
        }

        ZALVARENPlugin.ZALVARENPlugin p = ZALVARENPlugin.ZALVARENPlugin.Instance;
        // Without a plugin instance the page keeps its previous contents.
        if (p == null) return;

        // gather processed data
        StringBuilder rtf = new();
        StringBuilder plainText = new();
        rtf.Append("{\\rtf1\\ansi ");
        rtf.AppendLine("\\fs16 \\b\\ul ZALVAREN object properties \\ul0\\b0 \\par");

        // Objects are numbered from 1 in the order e.Objects yields them, e.g. the second object
        // is listed as Object #2.
        int i = 1;
        foreach (RhinoObject o in e.Objects)
        {
            rtf.AppendLine($"\\b Object #{i} \\b0:  \\par");
            plainText.AppendLine($"Object #{i}");

            //name
            string name = o.Attributes.Name;
            if (name != null && name.Length > 0)
            {
                rtf.AppendLine($"  Name: {name}\\par");
                plainText.AppendLine($"Name: {name}");
            }

            // general ZALVAREN UserData of the object
            BrepUserData sv = o.UserData.ZALVARENBrep();
            if (sv != null)
            {
                rtf.AppendLine($"General: {sv}\\par");
                plainText.AppendLine($"General: {sv}");
            }

            // specific settings
            if (o.Geometry is Brep && o.Geometry.UserData.ZALVARENBrep() is BrepUserData sv2)
            {
                rtf.Append($"  {sv2.Info("\\par", "\\tab ", p.Data)}\\par");
                plainText.Append($"{sv2.Info("\n", "", p.Data)}");
                plainText.Append("\n");
                plainText.Append("\n");
            }

            // ZALVAREN object data
            if (o.UserData.ZALVARENObject() is ZALVARENObject so)
            {
                rtf.AppendLine($"  Name: {so.Name}\\par");
                rtf.AppendLine($"  Type: {so.Type}\\par");
                plainText.AppendLine($"  Name: {so.Name}");
                plainText.AppendLine($"  Type: {so.Type}");

            }
            i++;
        }
        rtf.Append("}");

        control_.Text = plainText.ToString();
        control_.Update();
    }
}
