/*
 * Callback signature for a finished backend call and its result.
 */
namespace BELLAREN.Api
{
    internal delegate void ServiceFinishedEvent(object sender, BackendCallFinishedEventArgs e);
}
