/*
 * Wraps a SOAP workflow service in a callback-driven client. Session keeps the service URL,
 * credentials and the current SessionId, and hands itself to the Workflows, Tasks and
 * ProcessInstances helpers it creates. Each remote operation goes through Service.CallFunction,
 * which builds a fresh SOAP client for that one call, sends the function name, the wrapped
 * arguments and the current SessionId, closes the client when the reply arrives, and raises
 * BackendCallFinished. The caller's callback then runs HandleError, copies the caller's userdata
 * into its own event args and raises its own event. SessionId stays Guid.Empty until a login
 * callback succeeds, and Logout sets it back to Guid.Empty.
 */
namespace BELLAREN.Api {
    
    
    /// <summary>
    /// Owns the connection settings and the login state shared by every call made through it. Each
    /// public operation returns at once, and its result arrives later through the matching event,
    /// which is raised on success and on failure alike.
    /// </summary>
    public class Session {
        
        /// <summary>
        /// The %RootUrl% of the service as specified on the BELLAREN Server.
        /// </summary>
        public string ServicePath;
        
        private string username;
        
        /// <summary>
        /// Kept for the life of the object, because Login sends it with UserName on every call.
        /// </summary>
        private string Password;
        
        /// <summary>
        /// Backing delegates for the public events. Each one is read by the completion callbacks
        /// and changed only through the event accessors.
        /// </summary>
        private Session.LoginCompletedEvent loginCompleted;
        
        /// <summary>
        /// Helper objects built once in the constructor. Each holds a reference back to this
        /// session, so they see its current SessionId.
        /// </summary>
        private Workflows _workflows;
        
        private Session.GetProjectTasksFinishedEvent getProjectTasksFinished;
        
        private Session.CreateWorkflowFinishedEvent createWorkflowFinished;
        
        private ProcessInstances _processInstances;
        
        private Tasks _tasks;

        public string UserName {
            get {
                return this.username;
            }
            private set {
                this.username = value;
            }
        }

        /// <summary>
        /// Guid.Empty means not logged in. Only the login callbacks set a real value, and Logout
        /// resets it.
        /// </summary>
        public System.Guid SessionId {
            get {
                return this.sessionId;
            }
            private set {
                this.sessionId = value;
            }
        }
        
        /// <summary>
        /// SessionId to use with BELLAREN Web-Portal
        /// </summary>
        private System.Guid sessionId = System.Guid.Empty;
        
        public Session(string servicepath, string username, string password) {
            this.ServicePath = servicepath;
            // The check ignores case, so a caller may pass the full endpoint address instead of
            // the root.
            if (servicepath != null && servicepath.ToLower().EndsWith("bellaren.api.asmx")) {
                // Cuts exactly the length of "bellaren.api.asmx" (17 characters) and keeps the
                // preceding slash. For example, "…/portal/BELLAREN.Api.asmx" becomes "…/portal/",
                // so GetServiceUrl adds no second slash.
                this.ServicePath = servicepath.Substring(0, (servicepath.Length - 17));
            }
            this.UserName = username;
            this.Password = password;
            this._workflows = new Workflows(this);
            this._tasks = new Tasks(this);
            this._processInstances = new ProcessInstances(this);
        }
        
        /// <summary>
        /// Gets the web service url to call.
        /// </summary>
        /// <returns>
        /// Returns the url.
        /// </returns>
        public string GetServiceUrl() {
            // An empty path falls back to a fixed default server. A slash is added only when it is
            // missing, so "…/portal" and "…/portal/" both give "…/portal/BELLAREN.Api.asmx".
            string url = this.ServicePath;
            if (string.IsNullOrEmpty(url)) {
                url = "http://bpm-server.example/portal";
            }
            if ((url.EndsWith("/") != true)) {
                url = (url + '/');
            }
            url = (url + "BELLAREN.Api.asmx");
            return url;
        }
        
        /// <summary>
        /// Uses the same defaulting and slash rules as GetServiceUrl but names the NTLM endpoint.
        /// The NTLM sign-in request appends a further path segment to this address.
        /// </summary>
        public string GetNtlmServiceUrl() {
            string url = this.ServicePath;
            if (string.IsNullOrEmpty(url)) {
                url = "http://bpm-server.example/portal";
            }
            if ((url.EndsWith("/") != true)) {
                url = (url + '/');
            }
            url = (url + "BELLAREN.Api.Ntlm.asmx");
            return url;
        }
        
        /// <summary>
        /// Checks only the local state; no server call is made. A SessionId that the server no
        /// longer accepts still counts as logged in here.
        /// </summary>
        public bool IsLoggedIn() {
            if ((this.SessionId == System.Guid.Empty)) {
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// Lock-free subscribe: the new delegate list is built from a snapshot and stored only if
        /// the field still holds that snapshot. Otherwise the loop retries with the newer value, so
        /// two threads subscribing at once cannot lose a handler. The other event accessors in this
        /// document use the same pattern.
        /// </summary>
        public event Session.LoginCompletedEvent LoginCompleted {
            add {
                Session.LoginCompletedEvent handler2;
                Session.LoginCompletedEvent handler = this.loginCompleted;
                do {
                    handler2 = handler;
                    System.Delegate handler3 = System.Delegate.Combine(handler2, value);
                    handler = System.Threading.Interlocked.CompareExchange<Session.LoginCompletedEvent>(ref this.loginCompleted, ((Session.LoginCompletedEvent)(handler3)), handler2);
                }
                while ((handler != handler2));
            }
            remove {
                Session.LoginCompletedEvent handler2;
                Session.LoginCompletedEvent handler = this.loginCompleted;
                do {
                    handler2 = handler;
                    System.Delegate handler3 = System.Delegate.Remove(handler2, value);
                    handler = System.Threading.Interlocked.CompareExchange<Session.LoginCompletedEvent>(ref this.loginCompleted, ((Session.LoginCompletedEvent)(handler3)), handler2);
                }
                while ((handler != handler2));
            }
        }
        
        /// <summary>
        /// Sends UserName and Password to "SessionLogin". The server's return value becomes the
        /// SessionId only when HandleError finds no error. LoginCompleted fires either way, so
        /// handlers must check Error.
        /// </summary>
        public void Login(object userdata = null) {
            Service.CallFunction(this, "SessionLogin", new object[] {
                        this.UserName,
                        this.Password}, delegate(object s, BackendCallFinishedEventArgs e) {
                    Session.LoginCompletedEventEventArgs e1 = new Session.LoginCompletedEventEventArgs();
                    e1.Error = e.Error;
                    e1.UserData = userdata;
                    // HandleError returns true when there is an error. The cast of ReturnValue is
                    // therefore only reached after a reply without an error.
                    if ((BELLAREN.Api.Service.HandleError(e) != true)) {
                        this.SessionId = ((System.Guid)(e.Result.ReturnValue));
                    }
                    if ((this.loginCompleted != null)) {
                        this.loginCompleted(this, e1);
                    }
                });
        }
        
        /// <summary>
        /// Signs in with the current Windows credentials through a plain HTTP request instead of
        /// the SOAP client. The request runs synchronously, so the callback and LoginCompleted run
        /// before AutoLogin returns.
        /// </summary>
        public void AutoLogin(object userdata = null) {
            BELLAREN.Api.Service.GetSessionForNTMLUser(this, delegate(object s, BackendCallFinishedEventArgs e) {
                    Session.LoginCompletedEventEventArgs e1 = new Session.LoginCompletedEventEventArgs();
                    e1.Error = e.Error;
                    e1.UserData = userdata;
                    if ((BELLAREN.Api.Service.HandleError(e) != true)) {
                        this.SessionId = ((System.Guid)(e.Result.ReturnValue));
                    }
                    if ((this.loginCompleted != null)) {
                        this.loginCompleted(this, e1);
                    }
                }, null);
        }
        
        /// <summary>
        /// Adopts an existing session id only after the server confirms it through
        /// "IsSessionIdValid".
        /// </summary>
        public void Login(System.Guid sessionId, object userdata = null) {
            BELLAREN.Api.Service.CallFunction(this, "IsSessionIdValid", new object[] {
                        sessionId}, delegate(object s, BackendCallFinishedEventArgs e) {
                    Session.LoginCompletedEventEventArgs e1 = new Session.LoginCompletedEventEventArgs();
                    e1.Error = e.Error;
                    e1.UserData = userdata;
                    if ((BELLAREN.Api.Service.HandleError(e) != true)) {
                        bool validSession = ((bool)(e.Result.ReturnValue));
                        // When the server answers false, SessionId keeps its previous value and
                        // LoginCompleted still fires with no Error. Handlers should check
                        // IsLoggedIn rather than Error alone.
                        if (validSession) {
                            this.SessionId = sessionId;
                        }
                    }
                    if ((this.loginCompleted != null)) {
                        this.loginCompleted(this, e1);
                    }
                });
        }
        
        /// <summary>
        /// Clears only the local id; the server is not told.
        /// </summary>
        public void Logout() {
            this.SessionId = System.Guid.Empty;
        }

        public Workflows Workflows {
            get {
                return this._workflows;
            }
        }
        
        public event Session.GetProjectTasksFinishedEvent GetProjectTasksFinished {
            add {
                Session.GetProjectTasksFinishedEvent handler2;
                Session.GetProjectTasksFinishedEvent handler = this.getProjectTasksFinished;
                do {
                    handler2 = handler;
                    System.Delegate handler3 = System.Delegate.Combine(handler2, value);
                    handler = System.Threading.Interlocked.CompareExchange<Session.GetProjectTasksFinishedEvent>(ref this.getProjectTasksFinished, ((Session.GetProjectTasksFinishedEvent)(handler3)), handler2);
                }
                while ((handler != handler2));
            }
            remove {
                Session.GetProjectTasksFinishedEvent handler2;
                Session.GetProjectTasksFinishedEvent handler = this.getProjectTasksFinished;
                do {
                    handler2 = handler;
                    System.Delegate handler3 = System.Delegate.Remove(handler2, value);
                    handler = System.Threading.Interlocked.CompareExchange<Session.GetProjectTasksFinishedEvent>(ref this.getProjectTasksFinished, ((Session.GetProjectTasksFinishedEvent)(handler3)), handler2);
                }
                while ((handler != handler2));
            }
        }
        
        /// <summary>
        /// Fetches a flat task list for a workflow and nests it by diagram. Example: A(Diagram 0,
        /// ChildDiagram 5), B(Diagram 5, ChildDiagram 0) and C(Diagram 9, ChildDiagram 0). The
        /// buckets are 0 and 5. A goes to the root and gets bucket 5 as SubTasks, B goes into
        /// bucket 5, and C has no bucket 9, so it falls to the root. The result is root [A, C] with
        /// A.SubTasks = [B].
        /// </summary>
        public void GetProjectTasks(int wfid, object userdata = null) {
            BELLAREN.Api.Service.CallFunction(this, "GetProjectTasks", new object[] {
                        wfid}, delegate(object s, BackendCallFinishedEventArgs e) {
                    Session.GetProjectTasksFinishedEventArgs e1 = new Session.GetProjectTasksFinishedEventArgs();
                    e1.Error = e.Error;
                    e1.UserData = userdata;
                    if ((BELLAREN.Api.Service.HandleError(e) != true)) {
                        ProjectTasks pt = ((ProjectTasks)(e.Result.ReturnValue));
                        // Maps a diagram id to the tasks drawn in it. Key 0 is the root list that
                        // is returned.
                        System.Collections.Generic.Dictionary<int, ProjectTasks> kidTasks = new System.Collections.Generic.Dictionary<int, ProjectTasks>();
                        kidTasks[0] = new ProjectTasks();
                        // First pass: creates a bucket for every diagram that some task opens. The
                        // second pass can then place each child whatever order the tasks arrive
                        // in.
                        foreach (ProjectTask t in pt) {
                            if ((kidTasks.ContainsKey(t.ChildDiagram) != true)) {
                                kidTasks[t.ChildDiagram] = new ProjectTasks();
                            }
                        }
                        foreach (ProjectTask t in pt) {
                            if (kidTasks.ContainsKey(t.Diagram)) {
                                kidTasks[t.Diagram].Add(t);
                            }
                            else {
                                kidTasks[0].Add(t);
                            }
                            // SubTasks points at the same list instance that the loop keeps
                            // filling. A parent listed before its children therefore still ends up
                            // with all of them.
                            if (((t.ChildDiagram != 0) 
                                        && kidTasks.ContainsKey(t.ChildDiagram))) {
                                t.SubTasks = kidTasks[t.ChildDiagram];
                            }
                        }
                        // Data is set only on success. On error it stays null.
                        e1.Data = kidTasks[0];
                    }
                    if ((this.getProjectTasksFinished != null)) {
                        this.getProjectTasksFinished(this, e1);
                    }
                });
        }
        
        public event Session.CreateWorkflowFinishedEvent CreateWorkflowFinished {
            add {
                Session.CreateWorkflowFinishedEvent handler2;
                Session.CreateWorkflowFinishedEvent handler = this.createWorkflowFinished;
                do {
                    handler2 = handler;
                    System.Delegate handler3 = System.Delegate.Combine(handler2, value);
                    handler = System.Threading.Interlocked.CompareExchange<Session.CreateWorkflowFinishedEvent>(ref this.createWorkflowFinished, ((Session.CreateWorkflowFinishedEvent)(handler3)), handler2);
                }
                while ((handler != handler2));
            }
            remove {
                Session.CreateWorkflowFinishedEvent handler2;
                Session.CreateWorkflowFinishedEvent handler = this.createWorkflowFinished;
                do {
                    handler2 = handler;
                    System.Delegate handler3 = System.Delegate.Remove(handler2, value);
                    handler = System.Threading.Interlocked.CompareExchange<Session.CreateWorkflowFinishedEvent>(ref this.createWorkflowFinished, ((Session.CreateWorkflowFinishedEvent)(handler3)), handler2);
                }
                while ((handler != handler2));
            }
        }
        
        /// <summary>
        /// Sends the task tree and roles to "CreateWorkflow". The reply carries the new workflow
        /// and its tasks.
        /// </summary>
        public void CreateWorkflow(ProjectTasks tasks, Roles roles, object userdata = null) {
            BELLAREN.Api.Service.CallFunction(this, "CreateWorkflow", new object[] {
                        tasks,
                        roles}, delegate(object s, BackendCallFinishedEventArgs e) {
                    Session.CreateWorkflowFinishedEventArgs e1 = new Session.CreateWorkflowFinishedEventArgs();
                    e1.Error = e.Error;
                    e1.UserData = userdata;
                    if ((BELLAREN.Api.Service.HandleError(e) != true)) {
                        CreateWorkflowResult result = ((CreateWorkflowResult)(e.Result.ReturnValue));
                        // Attaches this session to the returned workflow object.
                        result.Workflow.Session = this;
                        e1.Workflow = result.Workflow;
                        e1.Tasks = result.Tasks;
                    }
                    if ((this.createWorkflowFinished != null)) {
                        this.createWorkflowFinished(this, e1);
                    }
                });
        }

        public ProcessInstances ProcessInstances {
            get {
                return this._processInstances;
            }
        }

        public Tasks Tasks {
            get {
                return this._tasks;
            }
        }
        
        /// <summary>
        /// Adds no members. Error and UserData come from BackendEventArgs.
        /// </summary>
        public class LoginCompletedEventEventArgs : BELLAREN.Api.BackendEventArgs {
        }
        
        public class GetProjectTasksFinishedEventArgs : BELLAREN.Api.BackendEventArgs {
            
            public ProjectTasks Data;
        }
        
        public class CreateWorkflowFinishedEventArgs : BELLAREN.Api.BackendEventArgs {
            
            public Workflow Workflow;
            
            public ProjectTasks Tasks;
        }

        public delegate void CreateWorkflowFinishedEvent(object sender, BELLAREN.Api.Session.CreateWorkflowFinishedEventArgs e);

        public delegate void GetProjectTasksFinishedEvent(object sender, BELLAREN.Api.Session.GetProjectTasksFinishedEventArgs e);

        public delegate void LoginCompletedEvent(object sender, BELLAREN.Api.Session.LoginCompletedEventEventArgs e);
    }
    
    /// <summary>
    /// Provides facilities to query for tasks.
    /// </summary>
    public class Tasks {
        
        private Session session;
        
        /// <summary>
        /// Holds TasksLoaded subscribers. The list below is filled only through the internal Add
        /// method, and Load does not touch it.
        /// </summary>
        private Tasks.TasksLoadedEvent tasksLoaded;

        private System.Collections.Generic.List<Task> tasks = new System.Collections.Generic.List<Task>();

        internal Tasks(Session s)  {
            this.session = s;
        }

        internal void Add(Task task)  {
            this.tasks.Add(task);
        }

        /// <summary>
        /// Occurs when the call to %Load% has finished and the tasks have been loaded.
        /// </summary>
        /// <remarks>
        /// Check if %BELLAREN.Api.BackendEventArgs.Error% is null to ensure a successful call.
        /// If so, you might access the returned task list with BELLAREN.Api.Tasks.TasksLoadedEventEventArgs.Data.
        /// </remarks>
        public event Tasks.TasksLoadedEvent TasksLoaded {
            add {
                Tasks.TasksLoadedEvent handler2;
                Tasks.TasksLoadedEvent handler = this.tasksLoaded;
                do {
                    handler2 = handler;
                    System.Delegate handler3 = System.Delegate.Combine(handler2, value);
                    handler = System.Threading.Interlocked.CompareExchange<Tasks.TasksLoadedEvent>(ref this.tasksLoaded, ((Tasks.TasksLoadedEvent)(handler3)), handler2);
                }
                while ((handler != handler2));
            }
            remove {
                Tasks.TasksLoadedEvent handler2;
                Tasks.TasksLoadedEvent handler = this.tasksLoaded;
                do {
                    handler2 = handler;
                    System.Delegate handler3 = System.Delegate.Remove(handler2, value);
                    handler = System.Threading.Interlocked.CompareExchange<Tasks.TasksLoadedEvent>(ref this.tasksLoaded, ((Tasks.TasksLoadedEvent)(handler3)), handler2);
                }
                while ((handler != handler2));
            }
        }

        /// <summary>
        /// Loads tasks from the BELLAREN server.
        /// </summary>
        /// <param name="startDate">
        /// Start of the minimum timespan for tasks to be returned.
        /// </param>
        /// <param name="attributes">
        /// A list of attributes that should be included in the result.
        /// </param>
        /// <param name="userdata">
        /// An opaque, user-defined type that can be used to identify two different calls of %Load()%
        /// </param>
        /// <remarks>
        /// The %BELLAREN.Api.Task%s instances returned by this call do not contain the whole data.
        /// Use another service-call to access all attributes (%BELLAREN.Api.Task.Load()%) or only those attributes that
        /// were not loaded before (%BELLAREN.Api.Task.Update()%).
        /// </remarks>
        public void Load(System.DateTime startDate, System.DateTime endDate, BELLAREN.Api.ActivityFilters activities, System.Collections.Generic.List<string> attributes, object userdata = null) {
            // Sends the date range, activity filter and attribute list, in that order, to
            // "LoadTasks". The caller's userdata is echoed back in the event args.
            BELLAREN.Api.Service.CallFunction(this.session, "LoadTasks", new object[] {
                        startDate,
                        endDate,
                        activities,
                        attributes}, delegate(object s, BackendCallFinishedEventArgs e) {
                    Tasks.TasksLoadedEventEventArgs e1 = new Tasks.TasksLoadedEventEventArgs();
                    e1.Error = e.Error;
                    e1.UserData = userdata;
                    if ((BELLAREN.Api.Service.HandleError(e) != true)) {
                        System.Collections.Generic.List<BELLAREN.Api.Task> tasks = ((System.Collections.Generic.List<BELLAREN.Api.Task>)(e.Result.ReturnValue));
                        // Attaches this session to each returned task before the list is handed to
                        // subscribers.
                        foreach (Task t in tasks) {
                            t.Session = this.session;
                        }
                        e1.Data = tasks;
                    }
                    if ((this.tasksLoaded != null)) {
                        this.tasksLoaded(this, e1);
                    }
                });
        }
        
        public class TasksLoadedEventEventArgs : BELLAREN.Api.BackendEventArgs {
            
            public System.Collections.Generic.List<Task> Data;
        }

        public delegate void TasksLoadedEvent(object sender, BELLAREN.Api.Tasks.TasksLoadedEventEventArgs e);
    }
    
    /// <summary>
    /// Observable list of activities for data-contract serialization. TailoredActivity has an
    /// internal constructor, so outside code creates entries through Add.
    /// </summary>
    [System.Runtime.Serialization.CollectionDataContractAttribute(Namespace="")]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(BELLAREN.Api.TailoredActivity))]
    public class TailoredActivities : System.Collections.ObjectModel.ObservableCollection<TailoredActivity> {
        
        public TailoredActivities()  {
        }
        
        /// <summary>
        /// Builds the entry, appends it through the base collection so change notifications fire,
        /// and returns it so the caller can keep a reference.
        /// </summary>
        public BELLAREN.Api.TailoredActivity Add(int diagramid, int ctrlid) {
            TailoredActivity to = new TailoredActivity();
            to.DiagramId = diagramid;
            to.ControlId = ctrlid;
            base.Add(to);
            return to;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace="")]
    public class TailoredActivity {
        
        private int diagramId;
        
        private int controlId;
        
        /// <summary>
        /// The setters are internal: outside code can only read these values, while the serializer
        /// can still fill them when reading data.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int DiagramId {
            get {
                return this.diagramId;
            }
            internal set {
                this.diagramId = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int ControlId {
            get {
                return this.controlId;
            }
            internal set {
                this.controlId = value;
            }
        }
        
        [System.Runtime.Serialization.OnDeserialized()]
        public void SerializationInitializer(System.Runtime.Serialization.StreamingContext ctx) {
        }
        
        internal TailoredActivity() {
        }
    }
    
    /// <summary>
    /// Result stays null when the call failed before a reply could be read, so readers must check
    /// Error or null first.
    /// </summary>
    internal class BackendCallFinishedEventArgs : BELLAREN.Api.BackendEventArgs {
        
        public ServiceResult Result;
    }

    /// <summary>
    /// Performs a single call to the SOAP web service and reports its result through %BackendCallFinished%.
    /// </summary>
    internal class Service {
        
        /// <summary>
        /// One Service instance serves exactly one call. The session, the userdata and the client
        /// belong to that call only.
        /// </summary>
        private BELLAREN.Api.Session TheSession;
        
        private object UserData;
        
        private BELLAREN.Api.BELLARENApiService.WSSoapClient Client;
        
        private BELLAREN.Api.ServiceFinishedEvent backendCallFinished;

        public event BELLAREN.Api.ServiceFinishedEvent BackendCallFinished {
            add {
                BELLAREN.Api.ServiceFinishedEvent handler2;
                BELLAREN.Api.ServiceFinishedEvent handler = this.backendCallFinished;
                do {
                    handler2 = handler;
                    System.Delegate handler3 = System.Delegate.Combine(handler2, value);
                    handler = System.Threading.Interlocked.CompareExchange<BELLAREN.Api.ServiceFinishedEvent>(ref this.backendCallFinished, ((BELLAREN.Api.ServiceFinishedEvent)(handler3)), handler2);
                }
                while ((handler != handler2));
            }
            remove {
                BELLAREN.Api.ServiceFinishedEvent handler2;
                BELLAREN.Api.ServiceFinishedEvent handler = this.backendCallFinished;
                do {
                    handler2 = handler;
                    System.Delegate handler3 = System.Delegate.Remove(handler2, value);
                    handler = System.Threading.Interlocked.CompareExchange<BELLAREN.Api.ServiceFinishedEvent>(ref this.backendCallFinished, ((BELLAREN.Api.ServiceFinishedEvent)(handler3)), handler2);
                }
                while ((handler != handler2));
            }
        }

        /// <summary>
        /// Builds the SOAP client for a single call and wires both completion handlers to it.
        /// </summary>
        public Service(BELLAREN.Api.Session session, System.TimeSpan timeout, object userdata) {
            this.TheSession = session;
            this.UserData = userdata;
            if (string.IsNullOrEmpty(this.TheSession.GetServiceUrl())) {
                throw new System.Exception("The Service Url may not be empty");
            }
            System.ServiceModel.BasicHttpBinding binding;
            // Only addresses starting with "http:" get an unsecured binding. Any other scheme gets
            // transport security.
            if (this.TheSession.GetServiceUrl().ToLower().StartsWith("http:")) {
                binding = new System.ServiceModel.BasicHttpBinding();
            }
            else {
                binding = new System.ServiceModel.BasicHttpBinding(System.ServiceModel.BasicHttpSecurityMode.Transport);
            }
            // Lifts the message size limits so large replies are not rejected.
            binding.MaxBufferSize = int.MaxValue;
            binding.MaxReceivedMessageSize = int.MaxValue;
            System.ServiceModel.EndpointAddress endpoint = new System.ServiceModel.EndpointAddress(this.TheSession.GetServiceUrl());
            BELLAREN.Api.BELLARENApiService.WSSoapClient client = new BELLAREN.Api.BELLARENApiService.WSSoapClient(binding, endpoint);
            // If the new channel already reports Faulted, it is aborted, disposed and replaced
            // once.
            if ((client.InnerChannel.State == System.ServiceModel.CommunicationState.Faulted)) {
                System.Diagnostics.Debugger.Log(2, "WSCL", (System.DateTime.Now.ToString("HH:mm:ss,fff") + " Frontend - ERROR Inner Channel Faulted - Resetting\n"));
                client.Abort();
                ((System.IDisposable)(client)).Dispose();
                client = new BELLAREN.Api.BELLARENApiService.WSSoapClient(binding, endpoint);
            }
            // TimeSpan.Zero means no timeout was given and becomes 10 minutes. Any other value is
            // used as is.
            if ((timeout == System.TimeSpan.Zero)) {
                timeout = new System.TimeSpan(0, 10, 0);
            }
            client.InnerChannel.OperationTimeout = timeout;
            client.GenericExecuteCompleted += new System.EventHandler<BELLAREN.Api.BELLARENApiService.GenericExecuteCompletedEventArgs>(this.OnGenericExecuteCompleted);
            client.GetSessionForNTMLUserCompleted += new System.EventHandler<BELLAREN.Api.BELLARENApiService.GetSessionForNTMLUserCompletedEventArgs>(this.OnGetSessionForNTMLUserCompleted);
            this.Client = client;
        }
        
        public bool GetSessionForNTMLUser() {
            // This sign-in does not use the SOAP client, so it is closed first.
            this.CloseClient();
            try {
                // Builds the NTLM endpoint address plus the function segment and the current
                // SessionId as a query value. DefaultCredentials sends the process user's Windows
                // identity.
                System.Net.HttpWebRequest req = ((System.Net.HttpWebRequest)(System.Net.WebRequest.Create((this.TheSession.GetNtlmServiceUrl() + ("/GetSessionForNTMLUser?ssessionid=" + TheSession.SessionId.ToString())))));
                req.Credentials = System.Net.CredentialCache.DefaultCredentials;
                using (System.Net.HttpWebResponse response = ((System.Net.HttpWebResponse)(req.GetResponse()))) {
                    System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                    // With no resolver, loading the reply does not fetch external DTDs or
                    // entities.
                    doc.XmlResolver = null;
                    doc.Load(response.GetResponseStream());
                    System.Xml.XmlElement docElement = doc.DocumentElement;
                    // The reply's root element is expected to hold the id as its first child text.
                    // If the root is empty, node is null, the dereference throws and the catch
                    // reports the error.
                    System.Xml.XmlNode node = docElement.ChildNodes[0];
                    string val = node.Value;
                    System.Guid sessionId;
                    // The parse result is ignored. Text that is not a GUID leaves sessionId as
                    // Guid.Empty.
                    System.Guid.TryParse(val, out sessionId);
                    BELLAREN.Api.ServiceResult result = new ServiceResult(sessionId);
                    BELLAREN.Api.BackendCallFinishedEventArgs e = new BackendCallFinishedEventArgs();
                    e.Result = result;
                    e.UserData = this.UserData;
                    e.Error = null;
                    if ((this.backendCallFinished != null)) {
                        this.backendCallFinished(this, e);
                    }
                }
            }
            catch (System.Exception ex) {
                // Any failure, from the request, the XML or parsing, is delivered through the same
                // event with Error set and Result null.
                BELLAREN.Api.BackendCallFinishedEventArgs e = new BackendCallFinishedEventArgs();
                e.UserData = this.UserData;
                e.Error = ex;
                if ((this.backendCallFinished != null)) {
                    this.backendCallFinished(this, e);
                }
            }
            // Always returns true; the outcome is reported only through the event.
            return true;
        }
        
        /// <summary>
        /// Starts the call and returns at once. The reply arrives later in
        /// OnGenericExecuteCompleted.
        /// </summary>
        public bool GenericCall(string fn, object[] args) {
            object[] objlist = null;
            if ((args != null)) {
                objlist = new object[args.Length];
                for (int i = 0; (i < args.Length); i = (i + 1)) {
                    // Each argument is converted by ServiceResult.WrapObject before sending. A
                    // null args array is passed on as null.
                    objlist[i] = BELLAREN.Api.ServiceResult.WrapObject(args[i]);
                }
            }
            try {
                this.Client.GenericExecuteAsync(TheSession.SessionId, fn, objlist);
            }
            catch (System.Exception ex) {
                // If the async call cannot even start, the client is closed and the error is
                // raised synchronously. The callback then runs before GenericCall returns.
                BELLAREN.Api.BackendCallFinishedEventArgs e = new BackendCallFinishedEventArgs();
                e.UserData = this.UserData;
                e.Error = ex;
                this.CloseClient();
                if ((this.backendCallFinished != null)) {
                    this.backendCallFinished(this, e);
                }
            }
            return true;
        }
        
        private void OnGenericExecuteCompleted(object sender, BELLAREN.Api.BELLARENApiService.GenericExecuteCompletedEventArgs e) {
            BELLAREN.Api.BackendCallFinishedEventArgs backendEvent;
            try {
                // Reading e.Result throws when the call failed. The catch then takes the transport
                // error from InnerException.
                BELLAREN.Api.ServiceResult result = BELLAREN.Api.ServiceResult.FromTransport(e.Result);
                backendEvent = new BackendCallFinishedEventArgs();
                backendEvent.Result = result;
                backendEvent.UserData = this.UserData;
                backendEvent.Error = e.Error;
                // Errors are applied in order: the transport error first, then cancellation
                // wrapping it. A server-reported error is used only when there was no transport
                // error.
                if (e.Cancelled) {
                    backendEvent.Error = new System.Exception("Operation cancelled", e.Error);
                }
                if (((e.Error == null) 
                            && result.Error)) {
                    backendEvent.Error = new System.Exception(result.ErrorMessage);
                }
            }
            catch (System.Exception ex) {
                System.Exception tmpex = ex;
                if ((ex.InnerException != null)) {
                    tmpex = ex.InnerException;
                }
                backendEvent = new BackendCallFinishedEventArgs();
                backendEvent.UserData = this.UserData;
                backendEvent.Error = tmpex;
            }
            // Closes the client before notifying, so it is released even if a handler throws.
            this.CloseClient();
            if ((this.backendCallFinished != null)) {
                this.backendCallFinished(this, backendEvent);
            }
        }
        
        private void OnGetSessionForNTMLUserCompleted(object sender, BELLAREN.Api.BELLARENApiService.GetSessionForNTMLUserCompletedEventArgs e) {
            BELLAREN.Api.BackendCallFinishedEventArgs backendEvent;
            try {
                BELLAREN.Api.ServiceResult result = BELLAREN.Api.ServiceResult.FromTransport(e.Result);
                backendEvent = new BackendCallFinishedEventArgs();
                backendEvent.Result = result;
                backendEvent.UserData = this.UserData;
                backendEvent.Error = e.Error;
                if (e.Cancelled) {
                    backendEvent.Error = new System.Exception("Operation cancelled", e.Error);
                }
            }
            catch (System.Exception ex) {
                // Unlike the generic handler, this one reports the caught exception without
                // unwrapping it.
                backendEvent = new BackendCallFinishedEventArgs();
                backendEvent.UserData = this.UserData;
                backendEvent.Error = ex;
            }
            this.CloseClient();
            if ((this.backendCallFinished != null)) {
                this.backendCallFinished(this, backendEvent);
            }
        }
        
        /// <summary>
        /// Closes the SOAP client once its call has finished, so its channel and connections are
        /// released. A client that cannot be closed, a faulted one among them, is aborted instead.
        /// </summary>
        private void CloseClient() {
            try {
                this.Client.Close();
            }
            catch (System.Exception) {
                this.Client.Abort();
            }
        }
        
        /// <summary>
        /// Returns true when the call failed. Callers go on to read Result only when this is false.
        /// </summary>
        public static bool HandleError(BELLAREN.Api.BackendCallFinishedEventArgs wse) {
            return BELLAREN.Api.Service.HandleError(wse, false);
        }
        
        public static bool HandleError(BELLAREN.Api.BackendCallFinishedEventArgs wse, bool throwexception) {
            string error = null;
            if ((wse.Error != null)) {
                error = wse.Error.Message;
            }
            // A server-reported error overrides the transport message when both are present.
            if (((wse.Result != null) 
                        && wse.Result.Error)) {
                error = wse.Result.ErrorMessage;
            }
            // With throwexception set, the message is raised as a new Exception instead of
            // returning true.
            if ((error != null)) {
                if (throwexception) {
                    throw new System.Exception(error);
                }
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// These overloads fill in null userdata and TimeSpan.Zero, and the constructor turns a
        /// zero timeout into 10 minutes.
        /// </summary>
        public static bool CallFunction(BELLAREN.Api.Session session, string function, object[] fnargs, BELLAREN.Api.ServiceFinishedEvent callback) {
            return BELLAREN.Api.Service.CallFunction(session, function, fnargs, callback, null);
        }
        
        public static bool CallFunction(BELLAREN.Api.Session session, string function, object[] fnargs, BELLAREN.Api.ServiceFinishedEvent callback, object userdata) {
            return BELLAREN.Api.Service.CallFunction(session, function, fnargs, callback, userdata, System.TimeSpan.Zero);
        }
        
        public static bool CallFunction(BELLAREN.Api.Session session, string function, object[] fnargs, BELLAREN.Api.ServiceFinishedEvent callback, object userdata, System.TimeSpan timeout) {
            BELLAREN.Api.Service service = new Service(session, timeout, userdata);
            if ((callback != null)) {
                // The callback is subscribed before the call starts, so it also sees an error
                // raised synchronously by GenericCall.
                service.BackendCallFinished += callback;
            }
            if ((service.GenericCall(function, fnargs) != true)) {
                return false;
            }
            return true;
        }
        
        public static bool GetSessionForNTMLUser(BELLAREN.Api.Session session, BELLAREN.Api.ServiceFinishedEvent callback, object userdata = null) {
            return BELLAREN.Api.Service.GetSessionForNTMLUser(session, callback, userdata, System.TimeSpan.Zero);
        }
        
        /// <summary>
        /// Creates a per-call Service as CallFunction does, but runs the NTLM sign-in, which
        /// finishes before this method returns.
        /// </summary>
        public static bool GetSessionForNTMLUser(BELLAREN.Api.Session session, BELLAREN.Api.ServiceFinishedEvent callback, object userdata, System.TimeSpan timeout) {
            BELLAREN.Api.Service service = new Service(session, timeout, userdata);
            if ((callback != null)) {
                service.BackendCallFinished += callback;
            }
            if ((service.GetSessionForNTMLUser() != true)) {
                return false;
            }
            return true;
        }
    }
}
