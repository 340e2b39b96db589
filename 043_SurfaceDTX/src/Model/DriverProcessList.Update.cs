namespace SurfaceDTX.Model
{
    /// <summary>
    /// The rest of DriverProcessList: reading the list from the driver.
    /// </summary>
    internal partial class DriverProcessList
    {
        /// <summary>
        /// Replaces the process ids with the driver's list (at most 128); without a device the list is empty.
        /// </summary>
        private unsafe void UpdateProcessIds()
        {
            var ids = new System.Collections.Generic.List<uint>();
            if (IsDevicePresent)
            {
                ProcessListOutArgs output = m_sidUmDevice.OutputFunctionCall<ProcessListOutArgs>(g_processListIoctl);
                for (uint i = 0; i < output.NumberOfProcesses && i < 128; i++)
                {
                    ids.Add(output.ProcessIdList[i]);
                }
            }

            lock (m_processIds)
            {
                m_processIds.Clear();
                m_processIds.AddRange(ids);
            }
        }
    }
}
