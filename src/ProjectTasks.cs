/*
 * Observable, serializable collection of project tasks, with helpers to append another collection
 * and to flatten a task tree into its leaf tasks. Also defines an enumerator over a task list that
 * follows the IEnumerator position rules.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Collections;

namespace BELLAREN.Api
{
    [CollectionDataContract(Namespace = "")]
    [KnownType(typeof(ProjectTask))]
    public class ProjectTasks : ObservableCollection<ProjectTask>
    {
        /// <summary>
        /// Appends items one at a time through the collection's Add, so each raises its own change
        /// notification.
        /// </summary>
        public void Add(ProjectTasks tasks)
        {
            foreach (ProjectTask t in tasks)
            {
                this.Add(t);
            }
        }

        /// <summary>
        /// Recursively keeps only tasks without subtasks, in depth-first order, and drops the
        /// parents. Example: A with children B and C, where C has child D, flattens to B, D.
        /// </summary>
        public ProjectTasks Flatenize()
        {
            ProjectTasks ret = new ProjectTasks();
            foreach (ProjectTask t in this)
            {
                if (t.SubTasks != null && t.SubTasks.Count > 0)
                {
                    ret.Add(t.SubTasks.Flatenize());
                }
                else
                {
                    ret.Add(t);
                }
            }
            return ret;
        }
    }
    public class ProjectTasksEnum : IEnumerator
    {
        private List<ProjectTask> tasks;
        /// <summary>
        /// Starts before the first element, so MoveNext must be called before Current.
        /// </summary>
        int position = -1;

        public ProjectTasksEnum(List<ProjectTask> list)
        {
            tasks = list;
        }

        public bool MoveNext()
        {
            position++;
            return (position < tasks.Count);
        }

        public void Reset()
        {
            position = -1;
        }

        object IEnumerator.Current
        {
            get { return Current; }
        }

        public ProjectTask Current
        {
            get
            {
                // An index before the start or past the end is reported as
                // InvalidOperationException, as IEnumerator expects.
                try
                {
                    return tasks[position];
                }
                catch (ArgumentOutOfRangeException)
                {
                    throw new InvalidOperationException();
                }
            }
        }
    }
}
