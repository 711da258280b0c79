/*
 * Loads process instances for one session through asynchronous service calls and reports each
 * result through the ProcessInstanceLoaded event. Each successfully loaded instance is given the
 * session and kept in an internal list, so loading the same id twice adds two entries.
 */
using System;
using System.Collections.Generic;

namespace BELLAREN.Api
{
    public class ProcessInstances
    {
        public delegate void ProcessInstanceLoadedEvent(object sender, ProcessInstanceLoadedEventEventArgs e);

        public Session Session
        {
            get { return session; }
        }
        private Session session;
        List<ProcessInstance> pis = new List<ProcessInstance>();

        internal ProcessInstances(Session s)
        {
            session = s;
        }

        /// <summary>
        /// Loading was finished
        /// </summary>
        public event ProcessInstanceLoadedEvent ProcessInstanceLoaded;

        public class ProcessInstanceLoadedEventEventArgs : BackendEventArgs
        {
            public ProcessInstance Instance;
        }

        public void Load(Guid piid, object userdata = null)
        {
            Service.CallFunction(this.session, "LoadProcessInstance", new object[] { piid },
                     (s, e) =>
                     {
                         ProcessInstanceLoadedEventEventArgs piea = new ProcessInstanceLoadedEventEventArgs() { Error = e.Error, UserData = userdata };
                         // On failure Instance stays null, but the event below still fires, so
                         // handlers see Error and their UserData either way.
                         if (Service.HandleError(e) == false)
                         {
                             ProcessInstance pi = (ProcessInstance)e.Result.ReturnValue;
                             // Hands the instance this loader's session through SetSession before
                             // handlers see it.
                             pi.SetSession(this.session);
                             piea.Instance = pi;
                             pis.Add(pi);
                         }
                         if (ProcessInstanceLoaded != null) { ProcessInstanceLoaded(this, piea); }
                     });
        }
    }
}
