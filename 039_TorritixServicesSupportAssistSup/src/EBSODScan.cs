/*
 * Three entries, JobID, DateTime and BSODs, with explicit values zero to two.
 */
using System;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    public enum EBSODScan
    {
        JobID = 0,
        DateTime = 1,
        BSODs = 2
    }

}
