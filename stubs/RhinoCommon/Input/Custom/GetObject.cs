// Stand-in for RhinoCommon's Rhino.Input.Custom.GetObject: objects are picked by typing their names (wildcards * and ?, or All), ended by Enter.
using System.Text.RegularExpressions;
using Rhino.DocObjects;

namespace Rhino.Input.Custom
{
    public class GetObject : GetBaseClass
    {
        readonly List<ObjRef> picked_ = new List<ObjRef>();

        public ObjectType GeometryFilter { get; set; }

        /// <summary>
        /// Stored only: this stub never reads it, whereas RhinoCommon uses it to decide whether
        /// objects that are already selected may be picked.
        /// </summary>
        public bool AlreadySelectedObjectSelect { get; set; }

        /// <summary>
        /// Stored only: here a pick is always a whole named object, whereas RhinoCommon lets parts
        /// such as faces or edges be picked when this is true.
        /// </summary>
        public bool SubObjectSelect { get; set; } = true;

        public bool GroupSelect { get; set; }

        /// <summary>Reads names until Enter (or maximumNumber objects, 0 for no limit); fewer than minimumNumber cancels unless nothing is accepted.</summary>
        public GetResult GetMultiple(int minimumNumber, int maximumNumber)
        {
            BeginGet();
            picked_.Clear();
            var doc = RhinoDoc.ActiveDoc;
            while (true)
            {
                string word = CommandLineIO.Ask(PromptLine() + (picked_.Count > 0 ? $" [{picked_.Count} selected]" : ""));
                if (CommandLineIO.IsEscape(word))
                {
                    picked_.Clear();
                    return result_ = GetResult.Cancel;
                }
                if (CommandLineIO.IsEnter(word))
                {
                    if (picked_.Count > 0 && picked_.Count >= minimumNumber)
                        return result_ = GetResult.Object;
                    if (picked_.Count == 0 && acceptNothing_)
                        return result_ = GetResult.Nothing;
                    picked_.Clear();
                    return result_ = GetResult.Cancel;
                }
                var matches = Match(doc, word);
                if (matches.Count == 0)
                {
                    if (TryOption(word))
                        return result_;
                    CommandLineIO.WriteLine($"No object matches \"{word}\".");
                    continue;
                }
                foreach (var obj in matches)
                {
                    if (picked_.All(r => r.ObjectId != obj.Id))
                        picked_.Add(new ObjRef(obj));
                }
                if (maximumNumber > 0 && picked_.Count >= maximumNumber)
                {
                    picked_.RemoveRange(maximumNumber, picked_.Count - maximumNumber);
                    return result_ = GetResult.Object;
                }
            }
        }

        public ObjRef[] Objects() => picked_.ToArray();

        bool Accepts(RhinoObject obj)
        {
            if (obj.IsHidden || obj.IsLocked)
                return false;
            return GeometryFilter == ObjectType.None || (obj.ObjectType & GeometryFilter) != 0;
        }

        /// <summary>The objects a typed word names, with their groups when whole groups are picked.</summary>
        List<RhinoObject> Match(RhinoDoc doc, string word)
        {
            List<RhinoObject> found;
            if (string.Equals(word, "All", StringComparison.OrdinalIgnoreCase))
            {
                found = doc.Objects.Where(Accepts).ToList();
            }
            else
            {
                var pattern = new Regex("^" + Regex.Escape(word).Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.IgnoreCase);
                found = doc.Objects.Where(o => Accepts(o) && !string.IsNullOrEmpty(o.Attributes.Name) && pattern.IsMatch(o.Attributes.Name)).ToList();
            }
            if (GroupSelect)
            {
                var groups = found.SelectMany(o => o.Attributes.Groups).ToHashSet();
                found.AddRange(doc.Objects.Where(o => Accepts(o) && !found.Contains(o) && o.Attributes.Groups.Any(groups.Contains)));
            }
            return found;
        }
    }
}
