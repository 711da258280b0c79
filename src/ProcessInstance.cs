/*
 * Client-side model of one run of a workflow, serialized as a data contract and passed to the
 * backend through Service.CallFunction. The internal constructor takes the session and workflow id
 * from a Workflow, and SetSession can replace the session later. Run, LoadAttributes and ReadLog
 * each send one named backend function. Their callbacks copy the error and the caller's userdata
 * into event args, pass the error to Service.HandleError, and raise the matching event. Files
 * added with AddFile, including their bytes, are serialized with the instance.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace BELLAREN.Api
{
    [DataContract(Namespace = "")]
    public class ProcessInstance
    {

        /// <summary>
        /// Used by every backend call of this instance. It is not a data member, so a deserialized
        /// instance has no session until SetSession is called.
        /// </summary>
        internal Session session;

        [DataMember]
        public Guid GuId
        {
            get
            {
                return guId;
            }
            internal set
            {
                guId = value;
            }
        }
        /// <summary>
        /// A fresh random GUID per new instance; ReadLog identifies the instance to the backend
        /// only by this value.
        /// </summary>
        private Guid guId = Guid.NewGuid();

        [DataMember]
        public int WorkflowId
        {
            get
            {
                return workflowId;
            }
            internal set
            {
                workflowId = value;
            }
        }
        private int workflowId;

        [DataMember]
        public string WorkflowName
        {
            get
            {
                return workflowName;
            }
            internal set
            {
                workflowName = value;
            }
        }
        private string workflowName = "";

        [DataMember]
        public ProcessInstanceState State
        {
            get
            {
                return state;
            }
            internal set
            {
                state = value;
            }
        }
        /// <summary>
        /// Starts as Created, and Run sets it to Running. ProcessInstanceState is a flags enum, but
        /// this class only assigns single values.
        /// </summary>
        private ProcessInstanceState state = ProcessInstanceState.Created;

        [DataMember]
        public string Name
        {
            get
            {
                return name;
            }
            internal set
            {
                name = value;
            }
        }
        private string name = "";

        [DataMember]
        public string CreatedBy
        {
            get
            {
                return createdby;
            }
            internal set
            {
                createdby = value;
            }
        }
        private string createdby = "";

        [DataMember]
        public DateTime CreatedAt
        {
            get
            {
                return createdat;
            }
            internal set
            {
                createdat = value;
            }
        }
        private DateTime createdat;

        [DataMember]
        public DateTime FinishedAt
        {
            get
            {
                return finishedAt;
            }
            internal set
            {
                finishedAt = value;
            }
        }
        private DateTime finishedAt;

        [DataMember]
        public ProcessInstanceAttributes Attributes
        {
            get
            {
                return attributes;
            }
            internal set
            {
                attributes = value;
            }
        }
        /// <summary>
        /// DataContractSerializer does not run field initializers, so after deserialization this
        /// and the other collections hold only what was in the data and may be null if absent.
        /// </summary>
        private ProcessInstanceAttributes attributes = new ProcessInstanceAttributes();

        [DataMember]
        public TailoredActivities Tailor
        {
            get
            {
                return tailor;
            }
            internal set
            {
                tailor = value;
            }
        }
        private TailoredActivities tailor = new TailoredActivities();

        [DataMember]
        public Roles Roles
        {
            get
            {
                return roles;
            }
            internal set
            {
                roles = value;
            }
        }
        private Roles roles = new Roles();

        /// <summary>
        /// Internal, but still a data member, so it is sent whenever the instance is serialized.
        /// </summary>
        [DataMember]
        internal ProcessInstanceFiles Files = new ProcessInstanceFiles();

        /// <summary>
        /// internal creation only
        /// </summary>
        /// <param name="w"></param>
        internal ProcessInstance(Workflow w)
        {
            session = w.Session;
            workflowId = w.Id;
            State = ProcessInstanceState.Created;
        }

        internal void SetSession(Session s)
        {
            session = s;
        }

        /// <summary>
        /// Adds a new file to the process instance.
        /// </summary>
        /// <param name="name">name to use in the process instance</param>
        /// <param name="path">pathe to the file to add</param>
        /// <returns></returns>
        public ProcessInstanceFile AddFile(string name, string path)
        {
            // The constructor reads the whole file at path, so a missing or unreadable path throws
            // here and nothing is added.
            ProcessInstanceFile file = new ProcessInstanceFile(name, path);
            Files.Add(file);
            return file;
        }

        /// <summary>
        /// Removes a file from the process instance with the given internal name.
        /// </summary>
        /// <param name="internalname"></param>
        public void RemoveFile(string internalname)
        {
            // Walks backwards so RemoveAt does not shift items not yet checked; every file with a
            // matching internal name is removed, and no match changes nothing.
            for (int n = Files.Count - 1; n >= 0; n--)
            {
                if (Files[n].InternalName == internalname)
                {
                    Files.RemoveAt(n);
                }
            }
        }
        public delegate void ProcessStartedEvent(object sender, ProcessStartedEventArgs e);
        public event ProcessStartedEvent ProcessStarted;
        public class ProcessStartedEventArgs : BackendEventArgs
        {
            public Workflow Workflow;
        }
        public void Run(object userdata = null)
        {
            // The whole instance is the argument. The callback raises ProcessStarted whether or
            // not HandleError reports an error, so handlers must check Error.
            Service.CallFunction(
                session,
                "RunProcessInstance",
                new object[] { this },
                (sender, e) =>
                {
                    var pe = new ProcessStartedEventArgs();
                    pe.Error = e.Error; pe.UserData = userdata;
                    Service.HandleError(e);
                    if (ProcessStarted != null)
                        ProcessStarted(this, pe);
                }
            );

            // Set as soon as CallFunction returns, regardless of the callback's outcome; nothing
            // here resets it when the backend reports an error.
            State = ProcessInstanceState.Running;
        }

        public delegate void LoadAttributesCompletedEvent(object sender, LoadAttributesCompletedEventArgs e);
        public event LoadAttributesCompletedEvent LoadAttributesCompleted;
        public class LoadAttributesCompletedEventArgs : BackendEventArgs { }
        /// <summary>
        /// On success, each returned attribute is merged by name through SetValue: existing ones
        /// are updated, new ones are added, and attributes that were not returned are kept.
        /// </summary>
        public void LoadAttributes(List<string> attributes, object userdata = null)
        {
            Service.CallFunction(
                session,
                "LoadAttributes",
                new object[] { this, attributes },
                (sender, e) =>
                {
                    var pe = new LoadAttributesCompletedEventArgs();
                    pe.Error = e.Error; pe.UserData = userdata;
                    if (!Service.HandleError(e))
                    {
                        // A return value that is not a ProcessInstanceAttributes becomes null and
                        // is ignored, but the event is still raised.
                        ProcessInstanceAttributes loaded = e.Result.ReturnValue as ProcessInstanceAttributes;
                        if (loaded != null)
                        {
                            foreach (ProcessInstanceAttribute item in loaded)
                            {
                                this.Attributes.SetValue(item.Name, item.Value);
                            }
                        }
                    }
                    if (LoadAttributesCompleted != null)
                        LoadAttributesCompleted(this, pe);
                }
            );
        }

        public delegate void ReadLogCompletedEvent(object sender, ReadLogCompletedEventArgs e);
        public event ReadLogCompletedEvent ReadLogCompleted;
        public class ReadLogCompletedEventArgs : BackendEventArgs
        {
            public ProcessInstanceLog Log;
        }
        public void ReadLog(bool deep = false, object userdata = null)
        {
            // Sends only the GUID and the deep flag. On error, Log stays null in the event args.
            Service.CallFunction(
                session,
                "ReadLog",
                new object[] { this.GuId, deep},
                (sender, e) =>
                {
                    var pe = new ReadLogCompletedEventArgs();
                    pe.Error = e.Error; pe.UserData = userdata;
                    if (!Service.HandleError(e))
                    {
                        pe.Log = e.Result.ReturnValue as ProcessInstanceLog;
                    }
                    if (ReadLogCompleted != null)
                        ReadLogCompleted(this, pe);
                }
            );
        }

        /// <summary>
        /// Runs after deserialization; its body is empty, so session stays unset here.
        /// </summary>
        [OnDeserialized]
        public void SerializationInitializer(StreamingContext ctx)
        {
        }
    }
}
