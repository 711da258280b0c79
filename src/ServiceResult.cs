/*
 * Converts function results to and from a transport form. Wrapping leaves null and listed simple
 * values as they are, prefixes strings with "<string>", and turns other objects into "<TypeName>"
 * followed by DataContract XML. Unwrapping reverses this and accepts only type names that pass
 * IsTransportType. A ServiceError return value marks the result as failed on both sides, and wrap
 * or unwrap exceptions become ServiceError values instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.Serialization;
using System.IO;

namespace BELLAREN.Api
{
    public class ServiceResult
    {
        [DataMember]
        public bool Error;
        [DataMember]
        public string ErrorMessage = "";

		/// <summary>
        /// The return value of the called function.
        /// </summary>
        [DataMember]
        public Object ReturnValue;

        private ServiceResult()
        {
        }

        /// <summary>
        /// Constructor to use server side.
        /// </summary>
        /// <param name="o">The function return value</param>
        public ServiceResult(object o)
        {
            ReturnValue = o;
            if (o is ServiceError)
            {
                Error = true;
                ErrorMessage = (o as ServiceError).ErrorMessage;
            }
        }

        /// <summary>
        /// When Error is set, the return value is replaced by a ServiceError holding the message,
        /// so the receiver's FromTransport sees a failure.
        /// </summary>
        public object ToTransport()
        {
            if (this.Error)
            {
                this.ReturnValue = new ServiceError(this.ErrorMessage);
            }
            try
            {
                return WrapObject(this.ReturnValue);
            }
            catch (Exception e)
            {
                // A serialization failure is sent as a wrapped ServiceError, so the failure
                // travels as an error result instead of an exception.
                return WrapObject(new ServiceError("Unable to Wrap ServiceResult: " + e.Message));
            }
        }
        public static ServiceResult FromTransport(object o)
        {
            ServiceResult sr = new ServiceResult();
            sr.Error = false;
            sr.ReturnValue = null;
            // A null transport value is a success with a null return value.
            if (o == null) { return sr; }
            object rv = null;
            try
            {
                rv = UnwrapObject(o);
            } catch (Exception e) 
            {
                rv = new ServiceError("Unable to Unwrap ServiceResult: " + e.Message);
            }
            // Errors sent by the other side and local unwrap failures are handled alike: Error is
            // set and ReturnValue stays null.
            if (rv is ServiceError)
            {
                sr.Error = true;
                sr.ErrorMessage = (rv as ServiceError).ErrorMessage;
            }
            else
            {
                sr.ReturnValue = rv;
            }
            return sr;
        }

        /// <summary>
        /// Matched by exact runtime type; values of these types are sent without XML serialization,
        /// and only strings get a prefix.
        /// </summary>
        static List<Type> SimpleTypes = new List<Type>() 
        { 
            typeof(string), 
            typeof(bool), 
            typeof(int), 
            typeof(Int16), 
            typeof(Int32),
            typeof(Int64),
            typeof(Double),
            typeof(double), 
            typeof(float), 
            typeof(String),
            typeof(Boolean),
            typeof(Byte[]),
            typeof(Int32[]),
        };

        /// <summary>
        /// Passed as known types to every DataContractSerializer here, so these collection types
        /// can appear inside serialized objects.
        /// </summary>
        static List<Type> ExtraTypes = new List<Type>() {
            typeof(List<Object>),
            typeof(Dictionary<string,Object>),
            typeof(Dictionary<string,string>),
        };

        public static Object WrapObject(Object o)
        {
            Object ret = o;
            if (ret != null)
            {
                if (SimpleTypes.Contains(ret.GetType()) == false)
                {
                    // Example: a Workflow becomes "<BELLAREN.Api.Workflow>" followed by its XML,
                    // since Type.ToString gives the namespace-qualified name.
                    ret = "<" + ret.GetType().ToString() + ">" + WrapObject(ret, ret.GetType());
                }
                else
                {
                    if (ret is string)
                    {
                        ret = "<string>" + (ret as string);
                    }
                }
            }
            return ret;
        }

        public static string WrapObject(Object result, Type fromType)
        {
            string ret = null;
            if (result == null || fromType == null) { return null; }
            System.Runtime.Serialization.DataContractSerializer dcs1 = new System.Runtime.Serialization.DataContractSerializer(fromType, ExtraTypes);
            using (MemoryStream st = new MemoryStream())
            {
                dcs1.WriteObject(st, result);
                // GetBuffer returns the whole internal buffer, which can be longer than the data,
                // so only the bytes up to Position are decoded.
                ret = System.Text.Encoding.UTF8.GetString(st.GetBuffer(), 0, (int)st.Position);
            }
            return ret;
        }

        public static Object UnwrapObject(Object o)
        {
            Object ret = o;
            // Non-string values, such as byte or int arrays sent unwrapped, are returned
            // unchanged.
            if (ret is string)
            {
                string t = ret as string;
                // The type name is the text between the first character and the first '>'.
                // Example: "<string>abc" has '>' at 7, giving "string" and the remainder "abc". A
                // string without '>' makes Substring throw, which FromTransport turns into a
                // ServiceError.
                string typename = t.Substring(1, t.IndexOf('>')-1);
                ret = t.Substring(typename.Length + 2);
                if (typename != "string")
                {
                    Type type = GetType(typename);
                    // Unknown names and types outside the allowed set are rejected before any
                    // deserializer is built for them.
                    if (type == null || IsTransportType(type) == false) { throw new Exception("Parameter type error: " + typename); }
                    ret = UnwrapObject(ret as string, type);
                }
            }
            return ret;
        }

        /// <summary>
        /// Arrays are checked by element type, and generic types by definition and by every
        /// argument. A generic passes only if its definition is Nullable&lt;&gt;, comes from this
        /// assembly, or shares List&lt;&gt;'s assembly and namespace. Example: List&lt;Workflow&gt;
        /// passes.
        /// </summary>
        private static bool IsTransportType(Type type)
        {
            if (type.IsArray) { return IsTransportType(type.GetElementType()); }
            if (type.IsGenericType)
            {
                Type def = type.GetGenericTypeDefinition();
                bool knownDefinition = def == typeof(Nullable<>)
                    || def.Assembly == typeof(ServiceResult).Assembly
                    || (def.Assembly == typeof(List<>).Assembly && def.Namespace == typeof(List<>).Namespace);
                if (knownDefinition == false) { return false; }
                foreach (Type arg in type.GetGenericArguments())
                {
                    if (IsTransportType(arg) == false) { return false; }
                }
                return true;
            }
            if (type.Assembly == typeof(ServiceResult).Assembly) { return true; }
            if (SimpleTypes.Contains(type) || ExtraTypes.Contains(type)) { return true; }
            return type.IsPrimitive || type.IsEnum || type == typeof(object) || type == typeof(string)
                || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(DateTimeOffset)
                || type == typeof(TimeSpan) || type == typeof(Guid);
        }

        public static Object UnwrapObject(string wrapped, Type toType)
        {
            Object ret = null;
            if (wrapped == null || toType == null) { return null; }
            System.Runtime.Serialization.DataContractSerializer dcs1 = new System.Runtime.Serialization.DataContractSerializer(toType, ExtraTypes);
            using (MemoryStream st = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(wrapped)))
            {
                ret = dcs1.ReadObject(st);
            }
            return ret;
        }

        /// <summary>
        /// Tries Type.GetType first, then searches every assembly loaded in the current domain,
        /// returning the first match or null.
        /// </summary>
        public static Type GetType(string typename)
        {
            if (String.IsNullOrEmpty(typename)) { return null; }
            Type ret = Type.GetType(typename);
            if (ret != null) { return ret; }
            System.Reflection.Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach (System.Reflection.Assembly asm in assemblies)
            {
                ret = asm.GetType(typename);
                if (ret != null) { return ret; }
            }
            return null;
        }
    }
}
