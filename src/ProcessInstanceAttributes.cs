using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Collections.ObjectModel;

namespace BELLAREN.Api
{
    /// <summary>
    /// Serializes as a plain list of attributes; names are not unique by construction, but Get and
    /// SetValue only ever use the first match.
    /// </summary>
    [CollectionDataContract(Namespace = "")]
    [KnownType(typeof(ProcessInstanceAttribute))]
    public class ProcessInstanceAttributes : ObservableCollection<ProcessInstanceAttribute>
    {
        public ProcessInstanceAttributes()
        {

        }

        /// <summary>
        /// Returns the attribute with the given name, or null if no such attribute exist.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public ProcessInstanceAttribute Get(string name)
        {
            foreach (var item in this)
            {
                if (item.Name == name)
                    return item;
            }
            return null;
        }

        /// <summary>
        /// Shortcut to the value of an attribute. 
        /// Equal to Get(Name).Value, but null-save and returns null if the attribute doesn't exist.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public object GetValue(string name)
        {
            var att = Get(name);
            if (att == null)
                return null;
            return att.Value;
        }

        /// <summary>
        /// Sets the value for a given attribute name.
        /// Creates the attribute if it doesn't exist.
        /// </summary>
        /// <param name="name"></param>
        public void SetValue(string name, object value)
        {
            var att = Get(name);
            if (att == null)
            {
                // The name setter is internal, so outside code can only add named attributes
                // through this method.
                att = new ProcessInstanceAttribute() { Name = name };
                Add(att);
            }
            att.Value = value;
        }
    }

    /// <summary>
    /// Represents a value inside a process instance.
    /// </summary>
    [DataContract(Namespace = "")]
    public class ProcessInstanceAttribute
    {
        [DataMember]
        public string Name { 
            get { return name; }
            internal set { name = value; }
        }
        private string name;


        [DataMember]
        public object Value
        {
            get { return svalue; }
            set
            {
                svalue = value;
            }
        }
        private object svalue;


        /// <summary>
        /// Renders the value of these attributes to a string, where a list is rendered one item per line
        /// and dictionaries are rendered as one "key: value" per line
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return ObjectToString(Value);
        }

        /// <summary>
        /// Only List&lt;object&gt; and Dictionary&lt;string, object&gt; are expanded, recursively;
        /// other collection types fall back to their own ToString. A null item inside a list
        /// appends nothing, so the line stays empty.
        /// </summary>
        private string ObjectToString(object o)
        {
            if (o == null)
                return null;

            if (o is List<object>)
            {
                string res = "";
                int count = 0;
                foreach (var item in (o as List<object>))
                {
                    if (count > 0)
                        res += "\n";
                    res += ObjectToString(item);
                    count++;
                }
                return res;
            }
            if (o is Dictionary<string, object>)
            {
                string res = "";
                int count = 0;
                var dic = o as Dictionary<string, object>;
                // Entries appear in the dictionary's enumeration order.
                foreach (var key in dic.Keys)
                {
                    if (count > 0)
                        res += "\n";
                    res += key + ": " + ObjectToString(dic[key]);
                    count++;
                }
                return res;
            }

            return o.ToString();
        }
    }
}
