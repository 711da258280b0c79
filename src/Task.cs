/*
 * Represents a workflow task that travels to and from the backend by data contract serialization,
 * with identifiers, process instance name and details, timestamps, attributes and attached files.
 * LoadAttributes and Run each send the task through Service.CallFunction using the Session field.
 * A callback then checks the reply with Service.HandleError and raises this task's completion
 * event. Timestamps use DateTime.MinValue to mean not set.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using BELLAREN.Api.BELLARENApiService;


namespace BELLAREN.Api
{
    [DataContract(Namespace = "")]
    public class Task
    {
        /// <summary>
        /// This field has no DataMember, so it does not survive serialization and must be set
        /// before LoadAttributes or Run. Run reads UserName from it when finishing a task.
        /// </summary>
        internal Session Session;
        private Guid guId;
        private Guid piGuId;
        private string piName = "";
        private string piDetails = "";
        private int wfid;
        private string name = "";
        /// <summary>
        /// MinValue marks a date as not set; Run relies on this for FinishedAt.
        /// </summary>
        private DateTime createdAt = DateTime.MinValue;
        private DateTime plannedAt = DateTime.MinValue;
        private DateTime finishedAt = DateTime.MinValue;
        private string finishedBy = "";
        private ProcessInstanceAttributes attributes = new ProcessInstanceAttributes();


        /// <summary>
        /// The constructor is private, so other types cannot construct a Task directly.
        /// </summary>
        private Task(){    }

        [DataMember]
        public Guid GuId
        {
            get { return guId; }
            set
            {
                if (guId == value) return;
                guId = value;
            }
        }

        [DataMember]
        public Guid PiGuId
        {
            get { return piGuId; }
            set
            {
                if (piGuId == value) return;
                piGuId = value;
            }
        }


        [DataMember]
        public string PiName
        {
            get { return piName; }
            internal set { piName = value; }
        }

        [DataMember]
        public string PiDetails
        {
            get { return piDetails; }
            internal set { piDetails = value; }
        }


        [DataMember]
        public int WfId
        {
            get { return wfid; }
            internal set { wfid = value; }
        }

        [DataMember]
        public string Name
        {
            get { return name; }
            internal set { name = value; }
        }


        [DataMember]
        public DateTime CreatedAt
        {
            get { return createdAt; }
            internal set { createdAt = value; }
        }

        [DataMember]
        public DateTime PlannedAt
        {
            get { return plannedAt; }
            internal set { plannedAt = value; }
        }

        [DataMember]
        public DateTime FinishedAt
        {
            get { return finishedAt; }
            internal set { finishedAt = value; }
        }

        [DataMember]
        public string FinishedBy
        {
            get { return finishedBy; }
            internal set { finishedBy = value; }
        }


        [DataMember]
        public ProcessInstanceAttributes Attributes
        {
            get { return attributes; }
            internal set { attributes = value; }
        }

        /// <summary>
        /// The field is internal but marked DataMember, so the file list is still serialized, while
        /// outside code changes it only through AddFile and RemoveFile.
        /// </summary>
        [DataMember]
        internal ProcessInstanceFiles Files = new ProcessInstanceFiles();

        public ProcessInstanceFile AddFile(string name, string path)
        {
            var instFile = new ProcessInstanceFile(name, path);
            Files.Add(instFile);
            return instFile;
        }

        public void RemoveFile(string internalname)
        {
            // Counting down keeps RemoveAt from shifting unvisited items into the current index,
            // so every file with a matching internal name is removed. If nothing matches, nothing
            // changes.
            for (var i = Files.Count - 1; i >= 0; i--)
            {
                if (Files[i].InternalName == internalname)
                    Files.RemoveAt(i);
            }
        }

        public class LoadAttributesCompletedEventArgs : BackendEventArgs
        {
        }
        
        public delegate void LoadAttributesCompletedEvent(object sender, LoadAttributesCompletedEventArgs e);

        public event LoadAttributesCompletedEvent LoadAttributesCompleted;

        public void LoadAttributes(List<string> attributes, object userdata = null)
        {
            // The task itself and the requested attribute names are the call arguments, and the
            // lambda runs when the backend replies.
            Service.CallFunction(Session, "LoadTaskAttributes",
                                 new object[] {this, attributes},
                                 (s, e) =>
                                     {
                                         // The args are built before error handling, so the event
                                         // always reports the reply's Error together with the
                                         // caller's userdata.
                                         var loadAttributesCompletedEventArgs = new LoadAttributesCompletedEventArgs
                                             {Error = e.Error, UserData = userdata};
                                         if (!Service.HandleError(e))
                                         {
                                             // Values are merged one by one into the existing
                                             // Attributes, so attributes missing from the reply
                                             // keep their values. A return value of another type
                                             // is ignored.
                                             var piat = e.Result.ReturnValue as ProcessInstanceAttributes;
                                             if (piat != null)
                                             {
                                                 foreach (var attr in piat)
                                                 {
                                                     Attributes.SetValue(attr.Name, attr.Value);
                                                 }
                                             }
                                         }
                                         // The event is raised whether or not the call failed, so
                                         // listeners must check Error.
                                         if (LoadAttributesCompleted != null)
                                             LoadAttributesCompleted(this, loadAttributesCompletedEventArgs);
                                     });

        }

        public class ProcessContinuedEventArgs : BackendEventArgs
        {
        }

        public delegate void ProcessContinuedEvent(object sender, ProcessContinuedEventArgs e);

        public event ProcessContinuedEvent ProcessContinued;

        public void Run(bool finished, object userdata = null)
        {
            // Completion is stamped only once. For example, calling Run(true) twice keeps the
            // first UTC time and user.
            if (finished && FinishedAt == DateTime.MinValue)
            {
                FinishedAt = DateTime.UtcNow;
                FinishedBy = Session.UserName;
            }
            Service.CallFunction(Session, "RunTask",
                                 new object[] { this },
                                 (s, e) =>
                                 {
                                     var processContinuedEventArgs = new ProcessContinuedEventArgs
                                         { Error = e.Error, UserData = userdata };
                                     // The result is ignored here, unlike in LoadAttributes, and
                                     // ProcessContinued fires either way.
                                     Service.HandleError(e);
                                     if (ProcessContinued != null)
                                         ProcessContinued(this, processContinuedEventArgs);
                                 });

        }
    }
}
