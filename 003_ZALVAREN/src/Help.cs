/*
 * Finds the directory the plugin assembly was loaded from and builds a file URI into its bundled
 * HTML help page, pointing at a section named after the lowercased topic.
 */
using Eto.Drawing;
using Eto.Forms;

using VYaml.Annotations;
using Rhino;

namespace ZALVAREN
{
    public static class Help
    {
        public static string PluginRoot()
        {
            string? localAssemblyLocation = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            if (localAssemblyLocation == null)
            {
                return "";
            }
            return localAssemblyLocation;
        }

        /// <summary>
        /// For example, the name "EMesh" yields ".../Help/ZALVAREN.html#emesh"; an empty string
        /// comes back when the plugin directory is unknown.
        /// </summary>
        public static string LocalHTML(string name)
        {
            string path = PluginRoot();
            if (path == "")
            {
                return "";
            }
            var url = new Uri($"{path}{System.IO.Path.DirectorySeparatorChar}Help{System.IO.Path.DirectorySeparatorChar}").AbsoluteUri;
            string section = "#" + name.ToLower();
            return url + "ZALVAREN.html" + section;
            
        }
    }    
}
