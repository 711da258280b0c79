/*
 * Flags values for process instance states; All (0xFF) covers every defined bit.
 */
using System;

namespace BELLAREN.Api
{
    [Flags]
    public enum ProcessInstanceState
    {
        Created = 0x01,
        Running = 0x02,
        Finished = 0x04,
        Error = 0x08,
        Delayed = 0x10,
        All = 0xFF,
    }
}
