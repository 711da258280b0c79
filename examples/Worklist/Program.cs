/*
 * Runs one pass through a BELLAREN workflow server from the command line. It signs in, loads the
 * workflows with a tag, starts an instance of the first one, lists the user's open tasks, finishes
 * the first task and prints the instance's log. Each step hooks a completion event, starts the
 * call and blocks until the event fires. One shared error variable carries the outcome of each
 * step, and a failure at any step ends the run with exit code 1.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using BELLAREN.Api;

namespace Worklist
{
    /// <summary>
    /// Signs in, starts a process instance of a workflow, lists the user's tasks, finishes the
    /// first one and prints the instance's log. Every call is asynchronous, so each one waits for
    /// its event.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            // SERVICE-URL, USER and PASSWORD are required. TAG is optional and picks which
            // workflows to load. A short command line exits with code 2, which the run otherwise
            // never returns.
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: Worklist SERVICE-URL USER PASSWORD [TAG]");
                return 2;
            }
            string tag = args.Length > 3 ? args[3] : "purchasing";
            // One AutoResetEvent serves every step. Each Set releases a single WaitOne and resets
            // itself, so the steps run strictly one after another. Every handler is attached
            // before its call starts, so a call that completes quickly is not missed.
            var done = new AutoResetEvent(false);
            var session = new Session(args[0], args[1], args[2]);

            // Every handler overwrites this variable, so it holds only the result of the latest
            // call and must be checked right after each wait.
            Exception error = null;
            session.LoginCompleted += (s, e) => { error = e.Error; done.Set(); };
            session.Login();
            done.WaitOne();
            // Both checks are needed. A login can report no error and still leave the session
            // signed out.
            if (error != null || session.IsLoggedIn() == false)
            {
                Console.Error.WriteLine("Sign-in failed: " + (error != null ? error.Message : "no session"));
                return 1;
            }
            Console.WriteLine("Signed in as " + session.UserName);

            List<Workflow> workflows = null;
            session.Workflows.WorkflowsLoaded += (s, e) => { error = e.Error; workflows = e.Workflows; done.Set(); };
            session.Workflows.Load(tag);
            done.WaitOne();
            if (Failed(error)) { return 1; }
            if (workflows.Count == 0)
            {
                Console.Error.WriteLine("No workflow has the tag " + tag);
                return 1;
            }
            foreach (Workflow w in workflows) { Console.WriteLine("Workflow " + w.Id + ": " + w.Name); }

            // The first workflow in the returned list is the one that gets started, so which one
            // runs depends on the server's list order.
            ProcessInstance pi = workflows[0].CreateProcessInstance();
            pi.Attributes.SetValue("Requested by", session.UserName);
            pi.ProcessStarted += (s, e) => { error = e.Error; done.Set(); };
            pi.Run();
            done.WaitOne();
            if (Failed(error)) { return 1; }
            Console.WriteLine("Started a process instance of " + workflows[0].Name);

            List<Task> tasks = null;
            session.Tasks.TasksLoaded += (s, e) => { error = e.Error; tasks = e.Data; done.Set(); };
            // The window runs from one day before now to one day after. It uses no activity filter
            // and asks for no attributes.
            session.Tasks.Load(DateTime.UtcNow.AddDays(-1), DateTime.UtcNow.AddDays(1), null, new List<string>());
            done.WaitOne();
            if (Failed(error)) { return 1; }
            foreach (Task t in tasks) { Console.WriteLine("Task: " + t.PiName + " - " + t.Name); }

            // tasks[0] is the first of all the user's tasks in the window, which need not belong
            // to the instance started above.
            if (tasks.Count > 0)
            {
                tasks[0].ProcessContinued += (s, e) => { error = e.Error; done.Set(); };
                // Run(true) finishes the task. Run(false) would only send its data and leave it
                // open.
                tasks[0].Run(true);
                done.WaitOne();
                if (Failed(error)) { return 1; }
                Console.WriteLine("Finished task " + tasks[0].Name);
            }

            ProcessInstanceLog log = null;
            pi.ReadLogCompleted += (s, e) => { error = e.Error; log = e.Log; done.Set(); };
            // true asks for the deep log, which also holds the task entries, not only those of the
            // instance.
            pi.ReadLog(true);
            done.WaitOne();
            if (Failed(error)) { return 1; }
            // The "u" format prints the time as universal sortable, for example 2024-05-01
            // 09:30:00Z.
            foreach (ProcessInstanceLogEntry entry in log) { Console.WriteLine("Log: " + entry.TimeStamp.ToString("u") + " " + entry.Message); }
            return 0;
        }

        /// <summary>
        /// Prints the error, if any, and reports whether there was one, so a step can end Main with
        /// a single check.
        /// </summary>
        static bool Failed(Exception error)
        {
            if (error != null) { Console.Error.WriteLine("Error: " + error.Message); }
            return error != null;
        }
    }
}
