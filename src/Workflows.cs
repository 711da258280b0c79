/*
 * Loads workflows and workflow start forms for one session through asynchronous service calls,
 * each reporting completion through its own event. A numeric id loads one workflow and raises
 * WorkflowLoaded, while a tag loads a list and raises WorkflowsLoaded. Both go through the
 * "LoadWorkflow" function with different argument types. Loaded workflows get this session and are
 * appended to an internal list, so loading the same workflow twice keeps two entries.
 */
using System.Collections.Generic;

namespace BELLAREN.Api
{
    public class Workflows
    {
        public delegate void WorkflowLoadedEvent(object sender, WorkflowLoadedEventEventArgs e);
        public delegate void WorkflowsLoadedEvent(object sender, WorkflowsLoadedEventEventArgs e);
        public delegate void WorkflowFormLoadedEvent(object sender, WorkflowFormLoadedEventEventArgs e);

        public Session Session
        {
            get { return session; }
        }
        private Session session;
        /// <summary>
        /// Grows with every successful load; nothing here removes entries.
        /// </summary>
        List<Workflow> workflows = new List<Workflow>();

        internal Workflows(Session s)
        {
            session = s;
        }

        /// <summary>
        /// Loading was finished
        /// </summary>
        public event WorkflowLoadedEvent WorkflowLoaded;
        public event WorkflowsLoadedEvent WorkflowsLoaded;

        public class WorkflowLoadedEventEventArgs : BackendEventArgs
        {
            public Workflow Workflow;
        }

        public class WorkflowsLoadedEventEventArgs : BackendEventArgs
        {
            /// <summary>
            /// Initialized to an empty list, so handlers of a failed tag load see an empty list
            /// rather than null.
            /// </summary>
            public List<Workflow> Workflows = new List<Workflow>();
        }


        public void Load(int wfid, object userdata = null)
        {
            Service.CallFunction(this.session, "LoadWorkflow", new object[] { wfid },
                      (s, e) =>
                      {
                          // The event args carry the call's error and the caller's userdata
                          // whether or not the call succeeded.
                          WorkflowLoadedEventEventArgs wlea = new WorkflowLoadedEventEventArgs() { Error = e.Error, UserData = userdata };
                          if (Service.HandleError(e) == false)
                          {
                              Workflow wf = (Workflow)e.Result.ReturnValue;
                              // Sets the session that Workflow.GetProcessInstances later uses for
                              // its service call.
                              wf.Session = this.session;
                              wlea.Workflow = wf;
                              workflows.Add(wf);
                          }
                          // Raised on failure too, with Workflow left null.
                          if (WorkflowLoaded != null) { WorkflowLoaded(this, wlea); }
                      });
        }

        public void Load(string tag, object userdata = null)
        {
            Service.CallFunction(this.session, "LoadWorkflow", new object[] { tag },
                      (s, e) =>
                      {
                          WorkflowsLoadedEventEventArgs wea = new WorkflowsLoadedEventEventArgs() { Error = e.Error, UserData = userdata };
                          if (Service.HandleError(e) == false)
                          {
                              // The return value is cast to List<Workflow> and, on success,
                              // replaces the default empty list in the args.
                              List<Workflow> wfs = (List<Workflow>)e.Result.ReturnValue;
                              foreach (Workflow w in wfs)
                              {
                                  w.Session = this.session;
                                  workflows.Add(w);
                              }
                              wea.Workflows = wfs;
                          }
                          if (WorkflowsLoaded != null) { WorkflowsLoaded(this, wea); }
                      });
        }

        /// <summary>
        /// Loading form was finished
        /// </summary>
        public event WorkflowFormLoadedEvent WorkflowFormLoaded;

        public class WorkflowFormLoadedEventEventArgs : BackendEventArgs
        {
            public string FormXml;
        }

        /// <summary>
        /// Fetches the start form of a workflow by id as a string and raises WorkflowFormLoaded;
        /// FormXml stays null when the call fails.
        /// </summary>
        public void LoadStartForm(int wfid, object userdata = null)
        {
            Service.CallFunction(this.session, "LoadWorkflowStartForm", new object[] { wfid },
                (s, e) =>
                {
                    WorkflowFormLoadedEventEventArgs wfea = new WorkflowFormLoadedEventEventArgs() { Error = e.Error, UserData = userdata };
                    if (Service.HandleError(e) == false)
                    {
                        wfea.FormXml = (string)e.Result.ReturnValue;
                    }
                    if (WorkflowFormLoaded != null) { WorkflowFormLoaded(this, wfea); }
                });
        }
    }
}
