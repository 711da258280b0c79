/*
 * Data contracts for a serializable list of activity filters, each pairing one diagram id with a
 * list of integer activity ids; the empty Namespace values keep the serialized XML elements free
 * of a contract namespace.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace BELLAREN.Api
{
    [KnownType(typeof(ActivityFilter))]
    [CollectionDataContract(Namespace = "")]
    public class ActivityFilters : ObservableCollection<ActivityFilter>
    {
    }

    [DataContract(Namespace = "")]
    [KnownType(typeof(int[]))]
    public class ActivityFilter
    {
        private int diagramId;

        [DataMember]
        public int DiagramId
        {
            get { return diagramId; }
            set { if (diagramId != value) { diagramId = value; } }
        }

        [DataMember]
        public ActivityIds Activities
        {
            get { return activities; }
            set { if (activities != value) { activities = value; } }
        }
        /// <summary>
        /// Starts as an empty list, so a new filter has no activities rather than null.
        /// </summary>
        private ActivityIds activities = new ActivityIds();
    }

    [CollectionDataContract(ItemName = "ActivityIds", Namespace = "")]
    public class ActivityIds : List<int>
    {
    }


}
