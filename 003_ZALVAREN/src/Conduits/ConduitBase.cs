/*
 * Base display conduit that holds a list of drawable items, each pairing display properties with
 * either a Rhino geometry or a line. It caches the union of their bounding boxes so the viewport
 * includes them when it computes the scene extents. Subclasses fill the list through Add or
 * AddRange, which recompute the cached box, and report their kind through Type. Properties carries
 * each item's index, colour, description, depth mode and thickness. Shared number formats and the
 * invariant culture are exposed for formatting result values.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;

using Rhino;
using Rhino.Geometry;
using Rhino.Display;

namespace ZALVAREN.Conduits
{
    public class ConduitBase : Rhino.Display.DisplayConduit
    {
        /// <summary>
        /// Class version.
        /// </summary>
          private static readonly Version  ClassVersion   = new Version(0x0, 0x1);

        /// <summary>
        /// Explicit values leave gaps between members: UNKNOWN is 0, COLORBAR 1, MESH 10 and
        /// ANALYSISMESH 50.
        /// </summary>
        public enum ConduitType
        {
            UNKNOWN,
            COLORBAR,
            MESH = 10,
            ANALYSISMESH = 50,
        }

        /// <summary>
        /// This class represents a conduit's properties, and defines the object properties that may be applied to rendered or highlighted objects.
        /// <para>Normally, objects do not require additional properties, since the display attributes are defined in the
        /// owner Rhino.Geometry.GeometryBase or primitive class.</para>
        /// </summary>
        public class Properties
        {
            /// <summary>
            /// Class version.
            /// </summary>
            private   static Version      ClassVersion { get { return new Version(0x1, 0x0); } }

            public   int             Index       { get; set; }
            public   Color           Color       { get; set; } = System.Drawing.Color.Black;
            public   string          Description { get; set; } = string.Empty;
            public   DepthMode       DepthMode   { get; set; }
            public   int             Thickness   { get; set; } = 1;

            /// <summary>
            /// Null, or any object that is not a Properties, compares unequal; otherwise the typed
            /// overload decides.
            /// </summary>
            public override bool Equals(object? obj)
            {
                if (obj == null)
                {
                    return false;
                }

                Properties? rhs = obj as Properties;
                if (rhs == null)
                {
                    return false;
                }

                return Equals(rhs);
            }

            /// <summary>
            /// Sums the hash codes of the four fields that Equals compares. Thickness is left out
            /// of both, so two items that differ only in thickness are equal and hash alike.
            /// </summary>
            public override int GetHashCode()
            {
                return Index.GetHashCode() + Color.GetHashCode() + Description.GetHashCode() + DepthMode.GetHashCode();
            }

            /// <summary>
            /// Compares Index, Color, Description (ordinal, through the static string.Equals) and
            /// DepthMode, and returns false at the first difference.
            /// </summary>
            public bool Equals(Properties? rhs)
            {
                if (rhs == null)
                {
                    return false;
                }

                if (rhs.Index != this.Index)
                {
                    return false;
                }

                if (rhs.Color != this.Color)
                {
                    return false;
                }

                if (!string.Equals(rhs.Description, this.Description))
                {
                    return false;
                }

                if (rhs.DepthMode != this.DepthMode)
                {
                    return false;
                }

                return true;
            }

            public override string ToString()
            {
                return $"{Description}: index={Index}, color={Color}, mode={DepthMode}";
            }
        }

        /// <summary>
        /// This class represents a conduit's object...
        /// and defines the object properties that may be applied to rendered or highlighted objects.
        /// <para>Normally, objects do not require additional properties, since the display attributes are defined in the owner Rhino.Geometry.GeometryBase or primitive class.</para>
        /// </summary>
        public class Object
        {
            /// <summary>
            /// The two item constructors set either the geometry or the line and leave the other
            /// null; the default constructor leaves both null.
            /// </summary>
            private        Properties?        properties_;
            private        GeometryBase?      geometry_;
            private        Line?              line_;

            /// <summary>
            /// Class version.
            /// </summary>
            private   static Version      ClassVersion { get { return new Version(0x0, 0x1); } }

            public Object()
            {
                Properties = new Properties();
                Geometry = null;
                Line = null;
            }

            public Object(Properties properties, GeometryBase geometry)
            {
                Properties = properties;
                Geometry = geometry;
                Line = null;
            }

            public Object(Properties properties, Line line)
            {
                Properties = properties;
                Geometry = null;
                Line = line;
            }

            public Properties Properties {
                get { return properties_; }
                private set { properties_ = value; }
            }

            /// <summary>
            /// A line, when one is set, takes precedence; otherwise the box comes from the geometry
            /// using the fast, non-tight estimate.
            /// </summary>
            public BoundingBox BoundingBox
            {
                get 
                {
                    if (Line != null)
                    {
                        return Line.Value.BoundingBox;
                    }

                    return Geometry.GetBoundingBox(false);
                }
            }

            public GeometryBase Geometry {
                get { return geometry_; }
                private set { geometry_ = value; }
            }

            public Line? Line {
                get { return line_; }
                private set { line_ = value; }
            }

            public override string ToString()
            {
                // Combines the properties' text with the default object text, which is the type
                // name.
                return $"{Properties} {base.ToString()}";
            }
        }

        public string Description
        {
            get { return description_; }
            set { description_ = value; }
        }

        public List<ConduitBase.Object> Objects
        {
            get { return objects_; }
            private set { objects_ = value; }
        }

        protected BoundingBox BoundingBox
        {
            get { return boundingBox_;}
            private set { boundingBox_ = value; }
        }

        /// <summary>
        /// Every insertion recomputes the box over the whole list, so adding n items one at a time
        /// does on the order of n squared unions; AddRange recomputes only once.
        /// </summary>
        protected void Add(Object obj)
        {
            Objects.Add(obj);
            UpdateBoundingBox();
        }

        protected void AddRange(IEnumerable<Object> objects)
        {
            Objects.AddRange(objects);
            UpdateBoundingBox();
        }

        protected virtual void UpdateBoundingBox()
        {
            // The first item's box replaces the cached one instead of being unioned into it, so
            // the cache starts from real geometry rather than from the empty default box. With an
            // empty list the previous box is kept.
            bool first = true;

            foreach(Object ro in Objects)
            {
                if(first)
                {
                    BoundingBox = ro.BoundingBox; first = false;
                }
                else
                    boundingBox_.Union(ro.BoundingBox);
            }
        }

        /// <summary>
        /// Adds the cached union to the extents Rhino gathers for the view, so the drawn items
        /// count when zooming and clipping.
        /// </summary>
        protected override void CalculateBoundingBox(CalculateBoundingBoxEventArgs e)
        {
            base.CalculateBoundingBox(e);
            e.IncludeBoundingBox(BoundingBox);
        }



        private        List<Object>        objects_;
        private        BoundingBox         boundingBox_;
        private        string              description_;
        /// <summary>
        /// Composite format strings for string.Format: the short one keeps up to two decimals
        /// (1234.5 gives 1.23E+03), the long one up to six.
        /// </summary>
        private static readonly string     formatShort_ = @"{0:0.##E+00}";
        private static readonly string     formatLong_  = @"{0:0.######E+00}";
        public  static          string     FormatShort { get { return formatShort_; } }
        public  static          string     FormatLong  { get { return formatLong_;  } }

        private static readonly CultureInfo   culture_ = CultureInfo.InvariantCulture;
        public  static          CultureInfo   Culture { get { return culture_; }  }

        /// <summary>
        /// A conduit created directly from ConduitBase throws here, such as the placeholder
        /// ConduitContainer returns for a missing label; each subclass overrides Type.
        /// </summary>
        public virtual ConduitType Type { get { throw new NotImplementedException("Conduit type identifyer not implemented '" + Description + "'"); } }

        public ConduitBase() : base()
        {
            // The list and Description exist before any subclass constructor runs, because those
            // constructors call Objects.Clear.
            Objects     = new List<Object>();
            BoundingBox = new BoundingBox();
            Description = string.Empty;
        }
    }
}
