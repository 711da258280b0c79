/*
 * Serializable workflow description that can create process instances and ask the server for
 * existing ones. GetProcessInstances sends its filter arguments through the service and reports
 * the result via ProcessInstanceListLoaded, binding each returned instance to the workflow's
 * Session first.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace BELLAREN.Api
{
    [DataContract(Namespace = "")]
    public class Workflow
    {
        /// <summary>
        /// Not a data member, so it is null after deserialization until the loading code sets it;
        /// GetProcessInstances passes it to the service call.
        /// </summary>
        internal Session Session;
        private int id;

        [DataMember]
        public int Id
        {
            get { return id; }
            internal set { id = value; }
        }

        [DataMember]
        public string Name
        {
            get { return name; }
            internal set { name = value; }
        }
        private string name = "";

        [DataMember]
        public string PlainDescription
        {
            get { return plainDescription; }
            internal set { plainDescription = value; }
        }
        private string plainDescription = "";

        /// <summary>
        /// Private, so outside code cannot construct a workflow; instances come from
        /// deserialization.
        /// </summary>
        private Workflow() { }

        public ProcessInstance CreateProcessInstance()
        {
            return new ProcessInstance(this);
        }
        public delegate void ProcessInstanceListLoadedEvent(object sender, ProcessInstanceListLoadedEventEventArgs e);
        public event ProcessInstanceListLoadedEvent ProcessInstanceListLoaded;

        public class ProcessInstanceListLoadedEventEventArgs : BackendEventArgs
        {
            public List<ProcessInstance> Data;
        }

        public void GetProcessInstances(List<string> names, DateTime startDate, DateTime endDate, ProcessInstanceState states, List<string> attributes, object userdata = null)
        {

            // Session is set by Workflows.Load and Session.CreateWorkflow on the workflows they hand out.
            Service.CallFunction(Session, "GetProcessInstances",
                new object[] { names, startDate, endDate, states, attributes},
                (s, e) =>
                {
                    ProcessInstanceListLoadedEventEventArgs pilea = new ProcessInstanceListLoadedEventEventArgs() { Error = e.Error, UserData = userdata };
                    // On failure Data stays null, but the event below still fires with Error and
                    // UserData set.
                    if (Service.HandleError(e) == false)
                    {
                        List<ProcessInstance> pis = (List<ProcessInstance>)e.Result.ReturnValue;
                        foreach (ProcessInstance p in pis)
                        {
                            // Each instance gets this workflow's session before handlers receive
                            // the list.
                            p.SetSession(this.Session);
                        }
                        pilea.Data = pis;
                    }
                    if (ProcessInstanceListLoaded != null) { ProcessInstanceListLoaded(this, pilea); }
                });
        }
    }
}
