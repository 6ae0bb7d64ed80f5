/*
 * Reads the next line that is neither blank nor starting with the comment character, and returns
 * null at the end of input.
 */
using Rhino.DocObjects.Custom;
using System.IO;

namespace ZALVAREN.Extensions
{
    public static class SR
    {
        public static string ReadNonEmptyLine(this StringReader reader, char comment = '#')
        {
            string line = reader.ReadLine();
            // A null line passes the whitespace test, which keeps StartsWith from running on it,
            // and then ends the loop.
            while ((string.IsNullOrWhiteSpace(line) || line.StartsWith(comment.ToString())) && line != null)
            {
                line = reader.ReadLine();
            }
            return line;
        }
    }
}
