/*
 * Step groups to export that can be combined; for example, 3 means machine plus configuration.
 */
using System;

namespace WSUSDiagAgentLib
{
    [Flags]
    public enum ExportStepTypes
    {
        MachineStatus = 1,
        ConfigurationStatus = 2,
        ConectivityStatus = 4
    }
}
