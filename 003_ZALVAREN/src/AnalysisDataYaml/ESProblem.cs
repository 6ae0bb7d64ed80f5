/*
 * Holds an analysis problem's settings as a YAML-mapped object, and the constructor gives every
 * member a non-null default. Write and Read carry only the dielectric and electrode lists through
 * a binary archive, each as a count followed by its items, so both methods must keep the same
 * order.
 */
using Rhino.FileIO;
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVAREN.AnalysisDataYaml.Post;
using VYaml.Annotations;
using VYaml.Parser;
using VYaml.Serialization;
using static ZALVAREN.AnalysisDataYaml.Post.PostEval;

namespace ZALVAREN.AnalysisDataYaml
{
    [YamlObject]
    public partial class ESProblem
    {
        public List<Dielectric> dielectrics { get; set; }
        public List<Electrode> electrodes { get; set; }
        public List<Floating> floatings { get; set; }
        public int feOrder { get; set; }
        public int feQuadOrder { get; set; }
        public BEM bem { get; set; }
        public PostEval postEval { get; set; }
        public PostProc postProc { get; set; }
        public Solver systemSolver { get; set; }
        public Solver postSolver { get; set; }
        public bool nearfieldOnly { get; set; }
        public int numThreads { get; set; }
        public ESProblem()
        {
            dielectrics = new List<Dielectric>();
            electrodes = new List<Electrode>();
            floatings = new List<Floating>();
            feOrder = 1;
            feQuadOrder = 3;
            bem = new BEM();
            postEval = new PostEval();
            postProc = new PostProc();
            systemSolver = new Solver();
            postSolver = new Solver();
            nearfieldOnly = false;
            // Caps the thread count at 8, so 16 processors give 8 and 4 give 4.
            numThreads = System.Math.Min(Environment.ProcessorCount, 8);
        }

        public bool Write(BinaryArchiveWriter archive)
        {
            archive.WriteInt(dielectrics.Count);
            foreach (var d in dielectrics)
            {
                d.Write(archive);
            }
            archive.WriteInt(electrodes.Count);
            foreach(var e in electrodes)
            {
                e.Write(archive);
            }
            // Reports failure through the archive's error flag after all items are written, since
            // the loops do not stop early on an error.
            return !archive.WriteErrorOccured;
        }

        public bool Read(BinaryArchiveReader archive)
        {
            var count = archive.ReadInt();
            // Replaces the list instead of appending to it, so earlier contents are dropped, while
            // floatings and the other settings keep their current values.
            dielectrics = new List<Dielectric>();
            // A zero or negative count leaves the list empty.
            for(int i=0; i<count; i++)
            {
                var d = new Dielectric();
                d.Read(archive);
                dielectrics.Add(d);
            }

            count = archive.ReadInt();
            electrodes = new List<Electrode>();
            for (int i = 0; i < count; i++)
            {
                var e = new Electrode();
                e.Read(archive);
                electrodes.Add(e);
            }

            return !archive.ReadErrorOccured;
        }
    }
}
