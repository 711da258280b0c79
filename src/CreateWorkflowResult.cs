/*
 * Serializable result pairing a workflow with its project tasks; the setters are internal, so code
 * outside this assembly only reads values filled in by deserialization or assembly code.
 */
using System.Runtime.Serialization;

namespace BELLAREN.Api
{
    [DataContract(Namespace = "")]
    public class CreateWorkflowResult
    {
        private Workflow workflow;
        [DataMember]
        public Workflow Workflow
        {
            get { return workflow; }
            internal set { workflow = value; }
        }
        private ProjectTasks tasks;
        [DataMember]
        public ProjectTasks Tasks
        {
            get { return tasks; }
            internal set { tasks = value; }
        }
        public CreateWorkflowResult()
        {
        }
    }
}
