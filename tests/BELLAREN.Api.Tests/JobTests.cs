using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Xml.Linq;
using Xunit;
using static BELLAREN.Api.Tests.ServerFixture;

namespace BELLAREN.Api.Tests
{
    /// <summary>
    /// One test a job, then the rules that need a server, through the library's public API
    /// against the stand-in server.
    /// </summary>
    [Collection("server")]
    public class JobTests
    {
        private readonly string url;

        public JobTests(ServerFixture server)
        {
            url = server.Url;
        }

        /// <summary>
        /// Every account is expected to have the password "secret"; alice is the default. Only the
        /// error is checked here, and IsLoggedIn is left to the tests.
        /// </summary>
        private Session SignIn(string user = "alice")
        {
            var s = new Session(url, user, "secret");
            var e = Wait<Session.LoginCompletedEventEventArgs>(done => { s.LoginCompleted += (o, a) => done(a); s.Login(); });
            Assert.Null(e.Error);
            return s;
        }

        private static Workflow LoadWorkflow(Session s, int id)
        {
            var e = Wait<Workflows.WorkflowLoadedEventEventArgs>(done => { s.Workflows.WorkflowLoaded += (o, a) => done(a); s.Workflows.Load(id); });
            Assert.Null(e.Error);
            return e.Workflow;
        }

        /// <summary>
        /// Amount and Item are set before prepare runs, so prepare can still add roles, tailoring
        /// or files before Run sends the instance. Later assertions rely on Amount being 250 and
        /// Item being "Chair".
        /// </summary>
        private static ProcessInstance Start(Workflow w, Action<ProcessInstance> prepare = null)
        {
            ProcessInstance pi = w.CreateProcessInstance();
            pi.Attributes.SetValue("Amount", 250);
            pi.Attributes.SetValue("Item", "Chair");
            if (prepare != null) { prepare(pi); }
            var e = Wait<ProcessInstance.ProcessStartedEventArgs>(done => { pi.ProcessStarted += (o, a) => done(a); pi.Run(); });
            Assert.Null(e.Error);
            return pi;
        }

        private static ProcessInstance LoadInstance(Session s, Guid id)
        {
            var e = Wait<ProcessInstances.ProcessInstanceLoadedEventEventArgs>(done => { s.ProcessInstances.ProcessInstanceLoaded += (o, a) => done(a); s.ProcessInstances.Load(id); });
            Assert.Null(e.Error);
            return e.Instance;
        }

        /// <summary>
        /// The window of one hour either side of now catches tasks opened during the test. With pi
        /// null every task of the user is kept; otherwise only the tasks of pi are kept.
        /// </summary>
        private static List<Task> LoadTasks(Session s, ProcessInstance pi, ActivityFilters filters = null, List<string> attributes = null)
        {
            var e = Wait<Tasks.TasksLoadedEventEventArgs>(done => { s.Tasks.TasksLoaded += (o, a) => done(a); s.Tasks.Load(DateTime.UtcNow.AddHours(-1), DateTime.UtcNow.AddHours(1), filters, attributes); });
            Assert.Null(e.Error);
            return e.Data.Where(t => pi == null || t.PiGuId == pi.GuId).ToList();
        }

        /// <summary>
        /// Returns the call's error and nothing else, so a test can assert either null for success
        /// or the message of a failure.
        /// </summary>
        private static Exception RunTask(Task t, bool finished)
        {
            return Wait<Task.ProcessContinuedEventArgs>(done => { t.ProcessContinued += (o, a) => done(a); t.Run(finished); }).Error;
        }

        private static string GetDownloadUrl(ProcessInstanceFile file, out Exception error)
        {
            var e = Wait<ProcessInstanceFile.GetDownloadUrlCompletedEventEventArgs>(done => { file.GetDownloadUrlCompleted += (o, a) => done(a); file.GetDownloadUrl(); });
            error = e.Error;
            return e.Url;
        }

        /// <summary>
        /// Counts established TCP connections of the whole machine whose remote port is the
        /// server's port, so connections from other processes count as well.
        /// </summary>
        private int OpenConnections()
        {
            int port = new Uri(url).Port;
            return IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpConnections().Count(c => c.RemoteEndPoint.Port == port && c.State == TcpState.Established);
        }

        /// <summary>
        /// GetTempFileName creates the file empty; the content is written afterwards so that
        /// AddFile has a real path to read.
        /// </summary>
        private static string TempFile(string content)
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, content);
            return path;
        }

        [Fact]
        public void LoginWithPasswordSignsInAndAWrongPasswordGivesTheServersError()
        {
            Assert.True(SignIn().IsLoggedIn());
            var s = new Session(url, "alice", "wrong");
            var e = Wait<Session.LoginCompletedEventEventArgs>(done => { s.LoginCompleted += (o, a) => done(a); s.Login(); });
            Assert.Contains("wrong password", e.Error.Message);
            Assert.False(s.IsLoggedIn());
        }

        [Fact]
        public void LoginWithSessionIdTakesOnlyALiveId()
        {
            Guid live = SignIn().SessionId;
            var s = new Session(url, null, null);
            // A random Guid is not a live session. The login reports no error but leaves the
            // session signed out, which is why callers must also check IsLoggedIn.
            var e = Wait<Session.LoginCompletedEventEventArgs>(done => { s.LoginCompleted += (o, a) => done(a); s.Login(Guid.NewGuid()); });
            Assert.Null(e.Error);
            Assert.False(s.IsLoggedIn());
            // A live session id is taken over as it is, so this session shares the session that
            // SignIn created.
            e = Wait<Session.LoginCompletedEventEventArgs>(done => { s.LoginCompleted += (o, a) => done(a); s.Login(live); });
            Assert.Equal(live, s.SessionId);
        }

        [Fact]
        public void AutoLoginSignsInThroughTheWindowsEndpoint()
        {
            var s = new Session(url, null, null);
            var e = Wait<Session.LoginCompletedEventEventArgs>(done => { s.LoginCompleted += (o, a) => done(a); s.AutoLogin(); });
            Assert.Null(e.Error);
            Assert.True(s.IsLoggedIn());
            Assert.Equal(1, LoadWorkflow(s, 1).Id);
        }

        [Fact]
        public void LogoutSignsOut()
        {
            Session s = SignIn();
            s.Logout();
            Assert.False(s.IsLoggedIn());
        }

        [Fact]
        public void LoadWorkflowById()
        {
            Session s = SignIn();
            int open = OpenConnections();
            Assert.Equal("Purchase request", LoadWorkflow(s, 1).Name);
            // Each call's client is closed once the call has finished, and holds no connection.
            Assert.True(OpenConnections() <= open);
            var e = Wait<Workflows.WorkflowLoadedEventEventArgs>(done => { s.Workflows.WorkflowLoaded += (o, a) => done(a); s.Workflows.Load(999); });
            Assert.Contains("999", e.Error.Message);
            Assert.Null(e.Workflow);
        }

        [Fact]
        public void LoadWorkflowsByTag()
        {
            Session s = SignIn();
            var e = Wait<Workflows.WorkflowsLoadedEventEventArgs>(done => { s.Workflows.WorkflowsLoaded += (o, a) => done(a); s.Workflows.Load("purchasing"); });
            Assert.Null(e.Error);
            // The ids are sorted before comparing, so the order in which the server lists the
            // workflows does not matter.
            Assert.Equal(new[] { 1, 2 }, e.Workflows.Select(w => w.Id).OrderBy(i => i));
            Assert.Equal(2, Start(e.Workflows.First(w => w.Id == 2)).WorkflowId);
        }

        [Fact]
        public void LoadStartForm()
        {
            Session s = SignIn();
            var e = Wait<Workflows.WorkflowFormLoadedEventEventArgs>(done => { s.Workflows.WorkflowFormLoaded += (o, a) => done(a); s.Workflows.LoadStartForm(1); });
            Assert.Null(e.Error);
            // The start form comes back as an XML string, and its root element is expected to be
            // named form.
            Assert.Equal("form", XElement.Parse(e.FormXml).Name.LocalName);
        }

        [Fact]
        public void ProjectTasksComeBackAsATree()
        {
            Session s = SignIn();
            var e = Wait<Session.GetProjectTasksFinishedEventArgs>(done => { s.GetProjectTasksFinished += (o, a) => done(a); s.GetProjectTasks(2); });
            Assert.Null(e.Error);
            Assert.Equal(new[] { "Collect documents", "Review supplier", "Sign contract" }, e.Data.Select(t => t.Name));
            Assert.Equal(new[] { "Check references", "Check certificates" }, e.Data[1].SubTasks.Select(t => t.Name));
            // The expected flat list leaves out "Review supplier", the task with subtasks, and
            // puts its two children where it stood. Flatenize is therefore expected to yield only
            // tasks without subtasks, in tree order.
            Assert.Equal(new[] { "Collect documents", "Check references", "Check certificates", "Sign contract" }, e.Data.Flatenize().Select(t => t.Name));
        }

        [Fact]
        public void CreateWorkflowFromATreeAndStartIt()
        {
            Session s = SignIn();
            // TaskIds 1 to 4 form a chain through the Predecessors strings: Pick waits on 1, Pack
            // on 2, and Ship on 3. Only the two subtasks need the Packer role.
            var order = new ProjectTask() { Name = "Order goods", Description = "Pick, pack and ship.", TaskId = 1, SubTasks = new ProjectTasks() };
            order.SubTasks.Add(new ProjectTask() { Name = "Pick goods", TaskId = 2, Predecessors = "1", ResourceNames = "Packer" });
            order.SubTasks.Add(new ProjectTask() { Name = "Pack goods", TaskId = 3, Predecessors = "2", ResourceNames = "Packer" });
            var tasks = new ProjectTasks() { order, new ProjectTask() { Name = "Ship goods", TaskId = 4, Predecessors = "3" } };
            var roles = new Roles();
            roles.AddUser("Packer", "alice");
            var e = Wait<Session.CreateWorkflowFinishedEventArgs>(done => { s.CreateWorkflowFinished += (o, a) => done(a); s.CreateWorkflow(tasks, roles); });
            Assert.Null(e.Error);
            Assert.Equal("Order goods", e.Workflow.Name);
            Assert.Equal(4, e.Tasks.Count);
            Assert.NotEqual(0, e.Tasks[0].ChildDiagram);
            Assert.Equal(e.Tasks[0].ChildDiagram, e.Tasks.Single(t => t.Name == "Pick goods").Diagram);

            ProcessInstance pi = Start(e.Workflow);
            Assert.Equal("Order goods", LoadInstance(s, pi.GuId).WorkflowName);
            Assert.Equal(new[] { "Order goods" }, LoadTasks(s, pi).Select(t => t.Name));
        }

        [Fact]
        public void StartProcessInstanceWithAttributesRolesTailoringAndFile()
        {
            Session s = SignIn();
            ProcessInstanceFile file = null;
            ProcessInstance pi = Start(LoadWorkflow(s, 1), p =>
            {
                p.Roles.AddUser("Manager", "alice");
                p.Tailor.Add(100, 2);
                file = p.AddFile("quote.txt", TempFile("quote"));
            });
            Assert.Equal(ProcessInstanceState.Running, pi.State);
            ProcessInstance kept = LoadInstance(s, pi.GuId);
            Assert.Equal("alice", kept.CreatedBy);
            Assert.Equal(250, kept.Attributes.GetValue("Amount"));
            Exception error;
            // The file is addressed only through the loaded instance and the InternalName that
            // AddFile gave. A URL coming back shows that the server stored the file under that
            // name.
            Assert.NotNull(GetDownloadUrl(new ProcessInstanceFile(kept, file.InternalName), out error));

            // "Check budget" is tailored away, and the instance's Manager role gives alice the approval.
            Assert.Null(RunTask(LoadTasks(s, pi).Single(), true));
            Assert.Equal("Approve request", LoadTasks(s, pi).Single().Name);
        }

        [Fact]
        public void ListProcessInstancesByNameDatesStateAndAttributes()
        {
            Session s = SignIn();
            Workflow w = LoadWorkflow(s, 1);
            ProcessInstance pi = Start(w);
            var e = Wait<Workflow.ProcessInstanceListLoadedEventEventArgs>(done =>
            {
                w.ProcessInstanceListLoaded += (o, a) => done(a);
                // The list is filtered by workflow name, by creation time within an hour of now
                // and by the Running state, and only the Amount attribute is asked for.
                w.GetProcessInstances(new List<string>() { "Purchase request" }, DateTime.UtcNow.AddHours(-1), DateTime.UtcNow.AddHours(1), ProcessInstanceState.Running, new List<string>() { "Amount" });
            });
            Assert.Null(e.Error);
            Assert.All(e.Data, p => Assert.Equal("Purchase request", p.WorkflowName));
            // Other tests start instances of the same workflow, so the instance is picked by its
            // GuId rather than by position.
            ProcessInstance listed = e.Data.Single(p => p.GuId == pi.GuId);
            // The instance holds both Amount and Item, but the listing carries only the attribute
            // that was asked for.
            Assert.Equal(new[] { "Amount" }, listed.Attributes.Select(a => a.Name));
        }

        [Fact]
        public void LoadProcessInstanceById()
        {
            Session s = SignIn();
            ProcessInstance pi = Start(LoadWorkflow(s, 1));
            ProcessInstance loaded = LoadInstance(s, pi.GuId);
            Assert.Equal(ProcessInstanceState.Running, loaded.State);
            Assert.Equal("Purchase request", loaded.WorkflowName);
            Assert.Equal("Chair", loaded.Attributes.GetValue("Item"));
        }

        [Fact]
        public void LoadAttributesMergesThemIntoAttributes()
        {
            Session s = SignIn();
            Workflow w = LoadWorkflow(s, 1);
            Guid id = Start(w).GuId;
            ProcessInstance pi = Wait<Workflow.ProcessInstanceListLoadedEventEventArgs>(done =>
            {
                w.ProcessInstanceListLoaded += (o, a) => done(a);
                w.GetProcessInstances(null, DateTime.MinValue, DateTime.MaxValue, ProcessInstanceState.All, null);
            }).Data.Single(p => p.GuId == id);
            pi.Attributes.SetValue("Note", "local");
            var e = Wait<ProcessInstance.LoadAttributesCompletedEventArgs>(done => { pi.LoadAttributesCompleted += (o, a) => done(a); pi.LoadAttributes(new List<string>() { "Amount" }); });
            Assert.Null(e.Error);
            // Amount is added after the local Note, and Note is not dropped: the loaded attributes
            // are merged, not swapped in.
            Assert.Equal(new[] { "Note", "Amount" }, pi.Attributes.Select(a => a.Name));
            Assert.Equal(250, pi.Attributes.GetValue("Amount"));
        }

        [Fact]
        public void ReadLogShallowAndDeep()
        {
            Session s = SignIn();
            ProcessInstance pi = Start(LoadWorkflow(s, 1));
            var shallow = Wait<ProcessInstance.ReadLogCompletedEventArgs>(done => { pi.ReadLogCompleted += (o, a) => done(a); pi.ReadLog(false); });
            Assert.Null(shallow.Error);
            // The shallow log holds a single entry, "Process instance started", which belongs to
            // the instance and has no task id.
            Assert.Equal(Guid.Empty, Assert.Single(shallow.Log).TaskId);
            var deep = Wait<ProcessInstance.ReadLogCompletedEventArgs>(done => { pi.ReadLogCompleted += (o, a) => done(a); pi.ReadLog(true); });
            ProcessInstanceLogEntry opened = deep.Log.Single(l => l.TaskId != Guid.Empty);
            // The deep log adds the entry for the first opened task. It sits at diagram 100,
            // control 1, and is still active because nothing has finished it yet.
            Assert.Equal(100, opened.DgrmId);
            Assert.Equal(1, opened.CtrlId);
            Assert.True(opened.TaskActive);
        }

        [Fact]
        public async System.Threading.Tasks.Task DownloadAFileThroughItsUrl()
        {
            Session s = SignIn();
            ProcessInstanceFile file = null;
            // A file name containing a brace must come back unchanged when it is derived from the
            // InternalName.
            ProcessInstance pi = Start(LoadWorkflow(s, 1), p => file = p.AddFile("a}-b.txt", TempFile("offer")));
            var named = new ProcessInstanceFile(pi, file.InternalName);
            Assert.Equal("a}-b.txt", named.Name);
            // The same name must come back when the file is built on one of the instance's tasks
            // instead of the instance.
            Assert.Equal("a}-b.txt", new ProcessInstanceFile(LoadTasks(s, pi).Single(), file.InternalName).Name);
            Exception error;
            string download = GetDownloadUrl(named, out error);
            Assert.Null(error);
            using (var http = new HttpClient())
            {
                Assert.Equal("offer", await http.GetStringAsync(download));
            }
        }

        [Fact]
        public void LoadTaskListWithFilterAndAttributesGivesOnlyTheUsersTasks()
        {
            Session alice = SignIn();
            ProcessInstance purchase = Start(LoadWorkflow(alice, 1));
            Start(LoadWorkflow(alice, 2));
            // Only activity 1 of diagram 100 passes the filter, so Assert.All also shows that the
            // tasks of the workflow 2 instance were left out.
            var filters = new ActivityFilters() { new ActivityFilter() { DiagramId = 100, Activities = new ActivityIds() { 1 } } };
            List<Task> tasks = LoadTasks(alice, null, filters, new List<string>() { "Amount" });
            Assert.All(tasks, t => Assert.Equal("Enter request", t.Name));
            Task task = tasks.Single(t => t.PiGuId == purchase.GuId);
            Assert.Equal(new[] { "Amount" }, task.Attributes.Select(a => a.Name));
            // PlannedAt is CreatedAt plus the activity's Duration in days, so the seed's Enter
            // request is expected to have a Duration of 1.
            Assert.Equal(task.CreatedAt.AddDays(1), task.PlannedAt);
            Assert.Empty(LoadTasks(SignIn("bob"), purchase));
        }

        [Fact]
        public void LoadTaskAttributes()
        {
            Session s = SignIn();
            // Tasks loaded with a null attribute list carry no attributes, so Amount can only
            // arrive through LoadAttributes.
            Task task = LoadTasks(s, Start(LoadWorkflow(s, 1))).Single();
            var e = Wait<Task.LoadAttributesCompletedEventArgs>(done => { task.LoadAttributesCompleted += (o, a) => done(a); task.LoadAttributes(new List<string>() { "Amount" }); });
            Assert.Null(e.Error);
            Assert.Equal(250, task.Attributes.GetValue("Amount"));
        }

        [Fact]
        public void ContinueThenFinishTasksUntilTheInstanceIsFinished()
        {
            Session alice = SignIn();
            Session bob = SignIn("bob");
            ProcessInstance pi = Start(LoadWorkflow(alice, 3));
            Task request = LoadTasks(alice, pi).Single();
            request.Attributes.SetValue("From", "2027-01-04");
            // Run(false) copies the task's attributes into the instance but keeps the task open.
            // The same GuId is therefore listed again right after.
            Assert.Null(RunTask(request, false));
            Assert.Equal("2027-01-04", LoadInstance(alice, pi.GuId).Attributes.GetValue("From"));
            Assert.Equal(request.GuId, LoadTasks(alice, pi).Single().GuId);
            Assert.Null(RunTask(request, true));
            Assert.Contains("not open", RunTask(request, true).Message);
            // Finishing the request opens the approval, which is expected to be visible to bob.
            Task approve = LoadTasks(bob, pi).Single();
            Assert.Equal("Approve vacation", approve.Name);
            Assert.Null(RunTask(approve, true));
            ProcessInstance finished = LoadInstance(alice, pi.GuId);
            Assert.Equal(ProcessInstanceState.Finished, finished.State);
        }

        [Fact]
        public void GetProjectTasksRebuildsTheTreeWhenAChildIsListedBeforeItsParent()
        {
            Session s = SignIn();
            // The child comes first in the list. It is tied to its parent only by sharing diagram
            // 901, which is the parent's ChildDiagram.
            var tasks = new ProjectTasks()
            {
                new ProjectTask() { Name = "Child", Diagram = 901, TaskId = 2 },
                new ProjectTask() { Name = "Parent", Diagram = 900, ChildDiagram = 901, TaskId = 1 },
            };
            var created = Wait<Session.CreateWorkflowFinishedEventArgs>(done => { s.CreateWorkflowFinished += (o, a) => done(a); s.CreateWorkflow(tasks, new Roles()); });
            Assert.Null(created.Error);
            var e = Wait<Session.GetProjectTasksFinishedEventArgs>(done => { s.GetProjectTasksFinished += (o, a) => done(a); s.GetProjectTasks(created.Workflow.Id); });
            // A single top-level task means that the child was nested under its parent even though
            // it was listed first.
            ProjectTask parent = Assert.Single(e.Data);
            Assert.Equal("Parent", parent.Name);
            Assert.Equal("Child", Assert.Single(parent.SubTasks).Name);
        }

        [Fact]
        public void RemoveFileRemovesTheFileBeforeTheInstanceRuns()
        {
            Session s = SignIn();
            ProcessInstanceFile removed = null;
            ProcessInstanceFile kept = null;
            ProcessInstance pi = Start(LoadWorkflow(s, 1), p =>
            {
                removed = p.AddFile("draft.txt", TempFile("draft"));
                kept = p.AddFile("final.txt", TempFile("final"));
                // The file is removed before Run, so it never reaches the server with the
                // instance.
                p.RemoveFile(removed.InternalName);
            });
            Exception error;
            GetDownloadUrl(new ProcessInstanceFile(pi, removed.InternalName), out error);
            Assert.NotNull(error);
            GetDownloadUrl(new ProcessInstanceFile(pi, kept.InternalName), out error);
            Assert.Null(error);
        }

        [Fact]
        public void CallWithoutSigningInReportsTheServersError()
        {
            // Login is never called, so the calls run without a live session.
            var s = new Session(url, "alice", "secret");
            var e = Wait<Workflows.WorkflowLoadedEventEventArgs>(done => { s.Workflows.WorkflowLoaded += (o, a) => done(a); s.Workflows.Load(1); });
            Assert.Contains("session is not valid", e.Error.Message);
        }
    }
}
