// Stand-in for the BELLAREN workflow server: the functions that the library calls, over state
// kept in memory, with the plainest process engine that they need. It is not the real server.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using BELLAREN.Api;

namespace BellarenServer
{
    class StoredWorkflow
    {
        public Workflow Workflow;
        public List<string> Tags = new List<string>();
        public string StartForm = "";
        public ProjectTasks Activities = new ProjectTasks();
        public Roles Roles = new Roles();
    }

    /// <summary>
    /// One activity of an instance: waiting while Task is null, open while it is not Done, and
    /// Done once finished or skipped by tailoring.
    /// </summary>
    class Step
    {
        public ProjectTask Activity;
        public Task Task;
        public bool Done;
    }

    class StoredInstance
    {
        public ProcessInstance Instance;
        public StoredWorkflow Workflow;
        public List<Step> Steps = new List<Step>();
        public ProcessInstanceLog Log = new ProcessInstanceLog();
    }

    class Server
    {
        private string url;
        private Dictionary<string, string> users;
        private string windowsUser;
        private Dictionary<Guid, string> sessions = new Dictionary<Guid, string>();
        private List<StoredWorkflow> workflows = new List<StoredWorkflow>();
        private List<StoredInstance> instances = new List<StoredInstance>();

        public Server(string url, Dictionary<string, string> users, string windowsUser, string seedFile)
        {
            this.url = url;
            this.users = users;
            this.windowsUser = windowsUser;
            foreach (XElement w in XDocument.Load(seedFile).Root.Elements("Workflow"))
            {
                var wf = (Workflow)Activator.CreateInstance(typeof(Workflow), true);
                wf.Id = (int)w.Attribute("Id");
                wf.Name = (string)w.Attribute("Name");
                wf.PlainDescription = (string)w.Element("PlainDescription");
                var stored = new StoredWorkflow() { Workflow = wf, StartForm = (string)w.Element("StartForm") };
                stored.Tags.AddRange(w.Elements("Tag").Select(t => t.Value));
                foreach (XElement a in w.Elements("Activity"))
                {
                    stored.Activities.Add(new ProjectTask()
                    {
                        Diagram = (int)a.Attribute("Diagram"),
                        CtrlId = (int)a.Attribute("CtrlId"),
                        TaskId = (int)a.Attribute("TaskId"),
                        Name = (string)a.Attribute("Name"),
                        Duration = (double?)a.Attribute("Duration") ?? 0,
                        Predecessors = (string)a.Attribute("Predecessors") ?? "",
                        ResourceNames = (string)a.Attribute("ResourceNames") ?? "",
                        Tailorable = (bool?)a.Attribute("Tailorable") ?? false,
                        ChildDiagram = (int?)a.Attribute("ChildDiagram") ?? 0,
                    });
                }
                foreach (XElement r in w.Elements("Role"))
                {
                    foreach (XElement u in r.Elements("RoleUser")) { stored.Roles.AddUser((string)r.Attribute("Name"), (string)u.Attribute("Account")); }
                }
                workflows.Add(stored);
            }
        }

        /// <summary>
        /// Runs one function with the arguments as they came over the wire. Every failure is
        /// answered as a ServiceError.
        /// </summary>
        public object Call(Guid sessionId, string fn, object[] wrappedArgs)
        {
            try
            {
                object[] a = wrappedArgs.Select(ServiceResult.UnwrapObject).ToArray();
                if (fn == "SessionLogin") { return Login((string)a[0], (string)a[1]); }
                if (fn == "IsSessionIdValid") { return sessions.ContainsKey((Guid)a[0]); }
                string user;
                if (sessions.TryGetValue(sessionId, out user) == false) { return new ServiceError("The session is not valid: " + sessionId); }
                switch (fn)
                {
                    case "LoadWorkflow":
                        if (a[0] is string) { return workflows.Where(w => w.Tags.Contains((string)a[0])).Select(w => w.Workflow).ToList(); }
                        return FindWorkflow((int)a[0]).Workflow;
                    case "LoadWorkflowStartForm": return FindWorkflow((int)a[0]).StartForm;
                    case "GetProjectTasks": return FindWorkflow((int)a[0]).Activities;
                    case "CreateWorkflow": return CreateWorkflow((ProjectTasks)a[0], (Roles)a[1]);
                    case "RunProcessInstance": RunProcessInstance((ProcessInstance)a[0], user); return null;
                    case "GetProcessInstances": return GetProcessInstances((List<string>)a[0], (DateTime)a[1], (DateTime)a[2], (ProcessInstanceState)a[3], (List<string>)a[4]);
                    case "LoadProcessInstance": return FindInstance((Guid)a[0]).Instance;
                    case "LoadAttributes": return Pick(FindInstance(((ProcessInstance)a[0]).GuId).Instance.Attributes, (List<string>)a[1], true);
                    case "ReadLog": return ReadLog(FindInstance((Guid)a[0]), (bool)a[1]);
                    case "GetDownloadUrl": return GetDownloadUrl((Guid)a[0], (string)a[1]);
                    case "LoadTasks": return LoadTasks((DateTime)a[0], (DateTime)a[1], (ActivityFilters)a[2], (List<string>)a[3], user);
                    case "LoadTaskAttributes": return Pick(FindInstance(((Task)a[0]).PiGuId).Instance.Attributes, (List<string>)a[1], true);
                    case "RunTask": RunTask((Task)a[0]); return null;
                }
                return new ServiceError("Unknown function: " + fn);
            }
            catch (Exception e)
            {
                return new ServiceError(e.Message);
            }
        }

        private Guid Login(string user, string password)
        {
            string known;
            if (user == null || users.TryGetValue(user, out known) == false || known != password) { throw new Exception("Unknown user or wrong password."); }
            Guid id = Guid.NewGuid();
            sessions[id] = user;
            return id;
        }

        /// <summary>
        /// The Windows sign-in: the given session when it is live, else a new one of the
        /// Windows account; null when no Windows account was configured.
        /// </summary>
        public Guid? WindowsLogin(string sessionId)
        {
            if (windowsUser == null) { return null; }
            Guid id;
            if (Guid.TryParse(sessionId, out id) && sessions.ContainsKey(id)) { return id; }
            id = Guid.NewGuid();
            sessions[id] = windowsUser;
            return id;
        }

        public byte[] FileContent(Guid pi, string internalName)
        {
            ProcessInstanceFile file = instances.Where(i => i.Instance.GuId == pi).SelectMany(i => i.Instance.Files).FirstOrDefault(f => f.InternalName == internalName);
            return file == null ? null : file.Content;
        }

        private StoredWorkflow FindWorkflow(int id)
        {
            StoredWorkflow w = workflows.FirstOrDefault(x => x.Workflow.Id == id);
            if (w == null) { throw new Exception("No workflow with id " + id); }
            return w;
        }

        private StoredInstance FindInstance(Guid id)
        {
            StoredInstance si = instances.FirstOrDefault(i => i.Instance.GuId == id);
            if (si == null) { throw new Exception("No process instance with id " + id); }
            return si;
        }

        /// <summary>
        /// Keeps the given tasks as the activities of a new workflow, in one flat list: subtasks
        /// get a fresh diagram id, which their parent gets as ChildDiagram; ids the caller set stay.
        /// </summary>
        private CreateWorkflowResult CreateWorkflow(ProjectTasks tasks, Roles roles)
        {
            var flat = new ProjectTasks();
            int nextDiagram = workflows.SelectMany(w => w.Activities).Concat(All(tasks)).Select(t => Math.Max(t.Diagram, t.ChildDiagram)).DefaultIfEmpty(0).Max() + 1;
            int nextCtrl = All(tasks).Select(t => t.CtrlId).DefaultIfEmpty(0).Max() + 1;
            Action<ProjectTasks, int> flatten = null;
            flatten = (level, diagram) =>
            {
                foreach (ProjectTask t in level)
                {
                    if (t.Diagram == 0) { t.Diagram = diagram; }
                    if (t.CtrlId == 0) { t.CtrlId = nextCtrl++; }
                    ProjectTasks subTasks = t.SubTasks;
                    t.SubTasks = null;
                    flat.Add(t);
                    if (subTasks != null && subTasks.Count > 0)
                    {
                        if (t.ChildDiagram == 0) { t.ChildDiagram = nextDiagram++; }
                        flatten(subTasks, t.ChildDiagram);
                    }
                }
            };
            flatten(tasks, nextDiagram++);
            var wf = (Workflow)Activator.CreateInstance(typeof(Workflow), true);
            wf.Id = workflows.Select(w => w.Workflow.Id).DefaultIfEmpty(0).Max() + 1;
            if (flat.Count > 0)
            {
                wf.Name = flat[0].Name;
                wf.PlainDescription = flat[0].Description;
            }
            workflows.Add(new StoredWorkflow() { Workflow = wf, Activities = flat, Roles = roles ?? new Roles() });
            return new CreateWorkflowResult() { Workflow = wf, Tasks = flat };
        }

        private static IEnumerable<ProjectTask> All(ProjectTasks tasks)
        {
            return tasks.SelectMany(t => new[] { t }.Concat(t.SubTasks == null ? new ProjectTask[0] : All(t.SubTasks)));
        }

        private void RunProcessInstance(ProcessInstance pi, string user)
        {
            StoredWorkflow wf = FindWorkflow(pi.WorkflowId);
            pi.State = ProcessInstanceState.Running;
            pi.CreatedBy = user;
            pi.CreatedAt = DateTime.UtcNow;
            pi.WorkflowName = wf.Workflow.Name;
            pi.Name = wf.Workflow.Name + " #" + (instances.Count + 1);
            var si = new StoredInstance() { Instance = pi, Workflow = wf };
            foreach (ProjectTask t in wf.Activities) { si.Steps.Add(new Step() { Activity = t }); }
            instances.Add(si);
            Log(si, null, "Process instance started");
            Advance(si);
        }

        /// <summary>
        /// Opens every waiting step whose predecessors are all done, skipping the tailored ones,
        /// until nothing changes; with no step left, the instance is finished.
        /// </summary>
        private void Advance(StoredInstance si)
        {
            bool changed = true;
            while (changed)
            {
                changed = false;
                foreach (Step s in si.Steps.Where(x => x.Task == null && x.Done == false))
                {
                    if (s.Activity.GetPredecessors().Any(p => si.Steps.Any(o => o.Activity.TaskId == p.Id && o.Done == false))) { continue; }
                    if (s.Activity.Tailorable && si.Instance.Tailor.Any(t => t.DiagramId == s.Activity.Diagram && t.ControlId == s.Activity.CtrlId))
                    {
                        s.Done = true;
                    }
                    else
                    {
                        var task = (Task)Activator.CreateInstance(typeof(Task), true);
                        task.GuId = Guid.NewGuid();
                        task.PiGuId = si.Instance.GuId;
                        task.PiName = si.Instance.Name;
                        task.PiDetails = si.Workflow.Workflow.PlainDescription;
                        task.WfId = si.Workflow.Workflow.Id;
                        task.Name = s.Activity.Name;
                        task.CreatedAt = DateTime.UtcNow;
                        task.PlannedAt = task.CreatedAt.AddDays(s.Activity.Duration);
                        s.Task = task;
                        Log(si, s, "Task opened");
                    }
                    changed = true;
                }
            }
            if (si.Instance.State == ProcessInstanceState.Running && si.Steps.All(s => s.Done))
            {
                si.Instance.State = ProcessInstanceState.Finished;
                si.Instance.FinishedAt = DateTime.UtcNow;
                Log(si, null, "Process instance finished");
            }
        }

        private static void Log(StoredInstance si, Step step, string message)
        {
            var entry = new ProcessInstanceLogEntry(si.Instance.GuId) { TimeStamp = DateTime.UtcNow, Message = message };
            if (step != null)
            {
                entry.TaskId = step.Task.GuId;
                entry.CtrlId = step.Activity.CtrlId;
                entry.DgrmId = step.Activity.Diagram;
                entry.TaskOwner = step.Activity.ResourceNames;
                entry.TaskFinishedBy = step.Task.FinishedBy;
                entry.TaskActive = step.Done == false;
            }
            si.Log.Add(entry);
        }

        private static ProcessInstanceLog ReadLog(StoredInstance si, bool deep)
        {
            var log = new ProcessInstanceLog();
            foreach (ProcessInstanceLogEntry e in si.Log.Where(x => deep || x.TaskId == Guid.Empty)) { log.Add(e); }
            return log;
        }

        private List<ProcessInstance> GetProcessInstances(List<string> names, DateTime start, DateTime end, ProcessInstanceState states, List<string> attributes)
        {
            var ret = new List<ProcessInstance>();
            foreach (ProcessInstance pi in instances.Select(i => i.Instance))
            {
                if (names != null && names.Count > 0 && names.Contains(pi.WorkflowName) == false) { continue; }
                if (pi.CreatedAt < start.ToUniversalTime() || pi.CreatedAt > end.ToUniversalTime() || (pi.State & states) == 0) { continue; }
                ProcessInstance copy = Clone(pi);
                copy.Attributes = Pick(pi.Attributes, attributes, false);
                ret.Add(copy);
            }
            return ret;
        }

        /// <summary>
        /// The attributes named; all of them when allWhenNone and no name is given.
        /// </summary>
        private static ProcessInstanceAttributes Pick(ProcessInstanceAttributes attributes, List<string> names, bool allWhenNone)
        {
            bool all = allWhenNone && (names == null || names.Count == 0);
            var ret = new ProcessInstanceAttributes();
            foreach (ProcessInstanceAttribute a in attributes.Where(x => all || (names != null && names.Contains(x.Name)))) { ret.SetValue(a.Name, a.Value); }
            return ret;
        }

        private string GetDownloadUrl(Guid pi, string internalName)
        {
            if (FindInstance(pi).Instance.Files.Any(f => f.InternalName == internalName) == false) { throw new Exception("No file " + internalName + " in process instance " + pi); }
            return url + "files/" + pi + "/" + Uri.EscapeDataString(internalName);
        }

        private List<Task> LoadTasks(DateTime start, DateTime end, ActivityFilters filters, List<string> attributes, string user)
        {
            var ret = new List<Task>();
            foreach (StoredInstance si in instances)
            {
                foreach (Step s in si.Steps.Where(x => x.Task != null && x.Done == false))
                {
                    if (s.Task.CreatedAt < start.ToUniversalTime() || s.Task.CreatedAt > end.ToUniversalTime() || MayDo(si, s.Activity, user) == false) { continue; }
                    if (filters != null && filters.Count > 0 && filters.Any(f => f.DiagramId == s.Activity.Diagram && f.Activities.Contains(s.Activity.CtrlId)) == false) { continue; }
                    Task task = Clone(s.Task);
                    task.Attributes = Pick(si.Instance.Attributes, attributes, false);
                    ret.Add(task);
                }
            }
            return ret;
        }

        /// <summary>
        /// An activity without resources is anybody's; else the user must be a RoleUser of one of
        /// its roles, looked up in the instance's roles and then in the workflow's.
        /// </summary>
        private static bool MayDo(StoredInstance si, ProjectTask activity, string user)
        {
            ProjectTask.RessourceList resources = activity.GetResources();
            if (resources.Count == 0) { return true; }
            foreach (ProjectTask.Ressource r in resources)
            {
                Role role = si.Instance.Roles.GetRole(r.Name.Trim()) ?? si.Workflow.Roles.GetRole(r.Name.Trim());
                if (role != null && role.Members.OfType<RoleUser>().Any(u => u.Account == user)) { return true; }
            }
            return false;
        }

        private void RunTask(Task task)
        {
            StoredInstance si = FindInstance(task.PiGuId);
            Step step = si.Steps.FirstOrDefault(s => s.Task != null && s.Task.GuId == task.GuId && s.Done == false);
            if (step == null) { throw new Exception("The task is not open: " + task.GuId); }
            foreach (ProcessInstanceAttribute a in task.Attributes) { si.Instance.Attributes.SetValue(a.Name, a.Value); }
            foreach (ProcessInstanceFile f in task.Files) { si.Instance.Files.Add(f); }
            if (task.FinishedAt != DateTime.MinValue)
            {
                step.Task.FinishedAt = task.FinishedAt;
                step.Task.FinishedBy = task.FinishedBy;
                step.Done = true;
                Log(si, step, "Task finished");
                Advance(si);
            }
        }

        private static T Clone<T>(T o)
        {
            return (T)ServiceResult.UnwrapObject(ServiceResult.WrapObject(o, typeof(T)), typeof(T));
        }
    }
}
