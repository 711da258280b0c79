/*
 * Serializable project task carrying diagram, control and task ids, descriptive text, schedule and
 * progress values and an optional nested task list. Predecessors and ResourceNames are stored as
 * semicolon-separated strings. GetPredecessors and GetResources split them into internal lists,
 * and PredecessorList compares two such lists by their sorted numeric ids. IsSubTask returns true
 * when the task itself has child tasks.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace BELLAREN.Api
{
    [DataContract(Namespace = "")]
    public class ProjectTask
    {
        private int diagram;
        [DataMember]
        public int Diagram
        {
            get { return diagram; }
            set { if (diagram != value) { diagram = value; } }
        }

        private int ctrlid;
        [DataMember]
        public int CtrlId
        {
            get { return ctrlid; }
            set { if (ctrlid != value) { ctrlid = value; } }
        }

        private int taskid;
        [DataMember]
        public int TaskId
        {
            get { return taskid; }
            set { if (taskid != value) { taskid = value; } }
        }

        [DataMember]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        private string name = "";

        [DataMember]
        public string Description
        {
            get { return description; }
            set { description = value; }
        }
        private string description = "";

        [DataMember]
        public string Predecessors
        {
            get { return predecessors; }
            set { predecessors = value; }
        }
        /// <summary>
        /// Starts empty rather than null, so GetPredecessors can call Trim on a fresh instance.
        /// </summary>
        private string predecessors = "";

        [DataMember]
        public string ResourceNames
        {
            get { return resourceNames; }
            set { resourceNames = value; }
        }
        /// <summary>
        /// Starts empty, which GetResources treats as no resources.
        /// </summary>
        private string resourceNames = "";

        [DataMember]
        public bool Tailorable
        {
            get { return tailorable; }
            set { if (tailorable != value) { tailorable = value; } }
        }
        private bool tailorable;

        [DataMember]
        public int ChildDiagram
        {
            get { return childDiagram; }
            set { if (childDiagram != value) { childDiagram = value; } }
        }
        private int childDiagram;

        [DataMember]
        public DateTime? ActualStart
        {
            get { return actualStart; }
            set { actualStart = value; }
        }
        private DateTime? actualStart = null;

        [DataMember]
        public DateTime? ActualFinish
        {
            get { return actualFinish; }
            set { actualFinish = value; }
        }
        private DateTime? actualFinish = null;

        [DataMember]
        public int PercentComplete
        {
            get { return percentComplete; }
            set { percentComplete = value; }
        }
        private int percentComplete;

        [DataMember]
        public double Duration
        {
            get { return duration; }
            set { duration = value; }
        }
        private double duration;

        [DataMember]
        public ProjectTasks SubTasks
        {
            get { return subtasks; }
            set { subtasks = value; }
        }
        private ProjectTasks subtasks;


        internal class PredecessorList : List<Predecessor>
        {
            /// <summary>
            /// Returns the ids in ascending order, so the order of predecessors in the source
            /// string does not matter to Equals.
            /// </summary>
            public int[] ToIntArray()
            {
                List<int> tmp = new List<int>();
                foreach (Predecessor p in this) { tmp.Add(p.Id); }
                tmp.Sort();
                return tmp.ToArray();
            }

            /// <summary>
            /// Treats lists as equal when they hold the same ids in any order, counting duplicates;
            /// Time values are ignored. Example: "3;1" and "1;3" both give [1, 3] and compare
            /// equal.
            /// </summary>
            public bool Equals(PredecessorList reference)
            {
                // Checking the counts first also keeps the index loop below within both arrays.
                if (reference.Count != this.Count) { return false; }
                int[] t1 = reference.ToIntArray();
                int[] t2 = this.ToIntArray();
                for (int i = 0; i < t1.Length; i++)
                {
                    if (t1[i] != t2[i]) { return false; }
                }
                return true;
            }
        }

        internal class Predecessor
        {
            public int Id;
            public string Time;

            /// <summary>
            /// Reads the leading run of digits after trimming and ignores the rest. Example: " 12x"
            /// trims to "12x", collects "12" and sets Id to 12.
            /// </summary>
            public Predecessor(string rowid)
            {
                string rid = "";
                // sort of String.toInteger
                rowid = rowid.Trim();
                for (int i = 0; i < rowid.Length; i++)
                {
                    if (Char.IsNumber(rowid, i) == false) { break; }
                    rid += rowid[i];
                }
                // TryParse writes 0 on failure, so a value with no leading digit gives Id 0
                // instead of throwing.
                Int32.TryParse(rid, out this.Id);
            }
        }

        internal PredecessorList GetPredecessors()
        {
            // Blank or whitespace-only text yields an empty list instead of one entry with Id 0.
            if (String.IsNullOrEmpty(this.Predecessors.Trim())) { return new PredecessorList(); }
            // Every segment becomes an entry, including an empty one after a trailing ';', which
            // parses to Id 0.
            string[] rowids = this.Predecessors.Split(new char[] { ';' });
            PredecessorList ret = new PredecessorList();
            for (int i = 0; i < rowids.Length; i++)
            {
                Predecessor pred = new Predecessor(rowids[i]);
                ret.Add(pred);
            }
            return ret;
        }

        /// <summary>
        /// True only when SubTasks is non-null and non-empty, meaning this task has child tasks.
        /// </summary>
        public bool IsSubTask()
        {
            if (this.SubTasks != null && this.SubTasks.Count > 0) { return true; }
            return false;
        }

        internal class Ressource
        {
            public string Name;
        }

        internal class RessourceList : List<Ressource>
        {
        }

        internal RessourceList GetResources()
        {
            // Blank text yields an empty list, so no entry with an empty name is created.
            if (String.IsNullOrEmpty(this.ResourceNames.Trim())) { return new RessourceList(); }
            string[] names = this.ResourceNames.Split(new char[] { ';' });
            RessourceList ret = new RessourceList();
            for (int i = 0; i < names.Length; i++)
            {
                // Names are kept as split, without trimming, so "a; b" gives "a" and " b".
                Ressource res = new Ressource() { Name = names[i] };
                ret.Add(res);
            }
            return ret;
        }
    }
}
