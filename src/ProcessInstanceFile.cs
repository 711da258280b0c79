/*
 * Describes files attached to a process instance and requests download URLs for them from the
 * backend. A file created from a path loads its bytes into Content and gets an internal name made
 * of a braced GUID, a hyphen and the display name. The Task and ProcessInstance constructors split
 * such a name at the first "}-" to recover the display name, and they store the session and
 * instance GUID that GetDownloadUrl sends. A file created from a path keeps a null session and
 * Guid.Empty.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.ObjectModel;
using System.IO;

namespace BELLAREN.Api
{
    [CollectionDataContract(Namespace = "")]
    [KnownType(typeof(ProcessInstanceFile))]
    public class ProcessInstanceFiles : ObservableCollection<ProcessInstanceFile>
    {
        public ProcessInstanceFiles()
        {

        }
    }

    [DataContract(Namespace = "")]
    public class ProcessInstanceFile
    {
        private Session session;
        private Guid processInstance = Guid.Empty;

        [DataMember]
        public string Name
        {
            get { return name; }
            internal set { name = value; }
        }
        private string name;

        [DataMember]
        public string InternalName
        {
            get { return internalName; }
            internal set { internalName = value; }
        }
        private string internalName;


        /// <summary>
        /// For local only, for Upload
        /// </summary>
        [DataMember]
        internal byte[] Content;


        public ProcessInstanceFile(Task task, string name)
        {
            this.processInstance = task.PiGuId;
            this.session = task.Session;
            // Only the first "}-" splits, so a display name that itself contains "}-" is kept whole.
            var n = name.Split(new string[] { "}-" }, 2, StringSplitOptions.None);
            // A name without "}-" gives a one-element array, so n[1] throws
            // IndexOutOfRangeException.
            this.Name = n[1];
            this.InternalName = name;
        }

        public ProcessInstanceFile(ProcessInstance pi, string name)
        {
            this.processInstance = pi.GuId;
            this.session = pi.session;
            var n = name.Split(new string[] { "}-" }, 2, StringSplitOptions.None);
            this.Name = n[1];
            this.InternalName = name;
        }

        /// <summary>
        /// Provided for local use only, for creating a new file.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="path"></param>
        public ProcessInstanceFile(string name, string path)
        {
            this.Name = name;
            // For example, "report.pdf" becomes "{<new guid>}-report.pdf", which the other
            // constructors split back into "report.pdf".
            this.InternalName = Guid.NewGuid().ToString("B") + "-" + this.Name;
            Content = File.ReadAllBytes(path);
        }

        public delegate void GetDownloadUrlCompletedEvent(object sender, GetDownloadUrlCompletedEventEventArgs e);
        public event GetDownloadUrlCompletedEvent GetDownloadUrlCompleted;
        public class GetDownloadUrlCompletedEventEventArgs : BackendEventArgs
        {
            public string Url;
        }
        public void GetDownloadUrl(object userdata = null)
        {
            Service.CallFunction(
                session,
                "GetDownloadUrl",
                new object[] { processInstance, InternalName },
                (sender, e) =>
                {
                    var pe = new GetDownloadUrlCompletedEventEventArgs();
                    pe.Error = e.Error; pe.UserData = userdata;
                    if (!Service.HandleError(e))
                    {

                        // The cast throws if the return value is not a string; a null return gives
                        // a null Url.
                        pe.Url = (string)e.Result.ReturnValue;
                    }
                    if (GetDownloadUrlCompleted != null)
                        GetDownloadUrlCompleted(this, pe);
                }
            );
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
