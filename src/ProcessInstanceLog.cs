/*
 * Holds the log entries that ReadLog returns, as an observable collection serialized by data
 * contract. Each entry records a timestamp, an integer LogType, a message, the TokenId, CtrlId,
 * DgrmId and TaskId it refers to, the task owner and finisher, and whether the task is active.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.ObjectModel;

namespace BELLAREN.Api
{
    [CollectionDataContract(Namespace = "")]
    [KnownType(typeof(ProcessInstanceLogEntry))]
    public class ProcessInstanceLog : ObservableCollection<ProcessInstanceLogEntry>
    {
        public ProcessInstanceLog() { }

        /// <summary>
        /// Appends the entries of another log in their order. It goes through base.Add, so each
        /// append raises CollectionChanged. An empty log adds nothing, and a null log throws when
        /// enumerated.
        /// </summary>
        public void Add(ProcessInstanceLog sub)
        {
            foreach (var item in sub)
            {
                base.Add(item);
            }
        }
    }

    [DataContract(Namespace = "")]
    public class ProcessInstanceLogEntry
    {
        /// <summary>
        /// Set only by the constructor and not a data member, so a deserialized entry keeps
        /// Guid.Empty here.
        /// </summary>
        private Guid processInstance = Guid.Empty;

        [DataMember]
        public DateTime TimeStamp
        {
            get { return timeStamp; }
            internal set { timeStamp = value; }
        }
        private DateTime timeStamp;

        [DataMember]
        public int LogType
        {
            get { return logType; }
            internal set { logType = value; }
        }
        private int logType;

        [DataMember]
        public string Message
        {
            get { return message; }
            internal set { message = value; }
        }
        private string message;

        [DataMember]
        public Guid TokenId
        {
            get { return tokenId; }
            internal set { tokenId = value; }
        }
        private Guid tokenId;

        [DataMember]
        public int CtrlId
        {
            get { return ctrlId; }
            internal set { ctrlId = value; }
        }
        private int ctrlId;

        [DataMember]
        public int DgrmId
        {
            get { return dgrmId; }
            internal set { dgrmId = value; }
        }
        private int dgrmId;

        [DataMember]
        public Guid TaskId
        {
            get { return taskId; }
            internal set { taskId = value; }
        }
        private Guid taskId;

        [DataMember]
        public string TaskOwner
        {
            get { return taskowner; }
            set { taskowner = value; }
        }
        private string taskowner = "";

        [DataMember]
        public string TaskFinishedBy
        {
            get { return taskFinishedBy; }
            set { taskFinishedBy = value; }
        }
        private string taskFinishedBy = "";

        [DataMember]
        public bool TaskActive
        {
            get { return taskActive; }
            set { taskActive = value; }
        }
        private bool taskActive;


        /// <summary>
        /// The only constructor requires an instance id, but the serializer does not call it when
        /// it creates entries.
        /// </summary>
        public ProcessInstanceLogEntry(Guid processInstanceId)
        {
            this.processInstance = processInstanceId;
        }
    }
}
