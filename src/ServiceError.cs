/*
 * Serializable error message; ServiceResult treats a return value of this type as a failed call.
 */
using System.Runtime.Serialization;

namespace BELLAREN.Api
{
    [DataContract(Namespace = "")]
    public class ServiceError
    {
        [DataMember]
        public string ErrorMessage;

        public ServiceError(string message)
        {
            ErrorMessage = message;
        }

    }
}
