/*
 * Keeps one display conduit per label type and switches them on or off as a group. Set replaces
 * the conduit for a label and first disables the one it replaces, so the outgoing conduit stops
 * drawing. Reading an absent label logs an error and returns a new, empty ConduitBase instead of
 * throwing. Dispose disables every conduit and then drops the dictionary, after which the
 * container can no longer be used.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZALVAREN.Conduits
{
    public class ConduitContainer : IDisposable
    {
        private   static Version ClassVersion { get { return new Version(0x1, 0x0); } }

        /// <summary>
        /// Enable / Disable all conduits in this container.
        /// </summary>
        public bool Enabled { set {
            // Write-only: the value is applied to each conduit present at the time of the call.
            foreach (var item in data_.Values)
            {
                item.Enabled = value;
            }
        } }

        private Dictionary<LabelType, ConduitBase> data_;
        public ConduitBase this[LabelType type] {
            get {
                // The placeholder is not stored, so later lookups of the same label still miss and
                // log again.
                var t = new ConduitBase();
                if(data_.TryGetValue(type, out ConduitBase? conduit))
                {
                    t = conduit;
                }
                else {
                    Log.Error($"Conduit for {type} not found", "", Rhino.Commands.RunMode.Scripted);
                }
                return t;
            }
            set {
                data_[type] = value; 
            }
        }

        public Dictionary<LabelType, ConduitBase> All {
            get { return data_; }
        }

        public IEnumerable<ConduitBase> AllConduits {
            get { return data_.Values.AsEnumerable(); }
        }

        public IEnumerable<LabelType>   AllLabels {
            get { return data_.Keys.AsEnumerable(); }
        }

        public int  Count {
            get { return data_.Count; }
        }

        public ConduitContainer()
        {
            Initialize();
        }

        private void Initialize() {
            data_ = new Dictionary<LabelType, ConduitBase>();
        }

        public void Dispose()
        {
            Enabled = false;
            data_.Clear();
            data_ = null!;
        }

        public bool Has(LabelType label)
        {
            return data_.ContainsKey(label);
        }

        public void Set(LabelType label, ConduitBase conduit)
        {
            if (Has(label))
            {
                // Disabled before it is overwritten, because after that the container holds no
                // reference to it.
                this[label].Enabled = false;
            }

            this[label] = conduit;
        }
    }
}
