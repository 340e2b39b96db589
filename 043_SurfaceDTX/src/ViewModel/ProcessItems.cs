/*
 * Holds process list items in an ObservableCollection and adds a ToString that renders all of them
 * on one line of text. Non-owned items list each of their pids, named when the process can still
 * be found; other items show their process name and id, the id alone, or NA.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Text;

namespace SurfaceDTX.ViewModel
{
    public class ProcessItems: ObservableCollection<ProcessItemViewModelBase>
    {
        public ProcessItems() : base()
        {
        }

        public ProcessItems(IEnumerable<ProcessItemViewModelBase> collection): base(collection)
        {
        }

        public ProcessItems(List<ProcessItemViewModelBase> list) : base(list)
        {
        }
        /// <summary>
        /// Example: an owned item for process 4 named app and an elevated item with pids 7 and 9,
        /// where only 7 still runs as svc, give {app(4), elv(2){svc(7), 9}}.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder("{");
            for (int i = 0; i < Count; i++)
            {
                if (i > 0)
                {
                    sb.Append(", ");
                }
                // This check also matches the elevated subclass, which is tagged elv; plain
                // non-owned items are tagged non.
                if (Items[i] is NonOwnedProcessItemViewModel)
                {
                    List<Int32> pids = ((NonOwnedProcessItemViewModel) Items[i]).Pids;
                    sb.Append((Items[i] is ElevatedProcessItemViewModel) ? "elv" : "non");
                    sb.Append("(");
                    sb.Append(pids.Count);
                    sb.Append(")");
                    sb.Append("{");
                    for (int j = 0; j < pids.Count; j++)
                    {
                        if (j > 0)
                        {
                            sb.Append(", ");
                        }
                        // GetProcessById throws ArgumentException when no process has the id; the
                        // exception is caught so that the bare pid is printed instead.
                        Process proc = null;
                        try
                        {
                            proc = Process.GetProcessById(pids[j]);
                        }
                        catch (ArgumentException)
                        {
                        }
                        if (proc != null)
                        {
                            sb.Append(proc.ProcessName);
                            sb.Append('(');
                            sb.Append(pids[j]);
                            sb.Append(')');
                        }
                        else
                        {
                            sb.Append(pids[j]);
                        }
                    }
                    sb.Append("}");
                }
                else if (Items[i].ProcessInfo == null)
                {
                    sb.Append("NA");
                }
                else if (Items[i].ProcessInfo.Process != null)
                {
                    sb.Append(Items[i].ProcessInfo.Process.ProcessName);
                    sb.Append('(');
                    sb.Append(Items[i].ProcessInfo.Id);
                    sb.Append(')');
                }
                else
                {
                    // Falls back to the bare id when the ProcessInfo holds no Process object.
                    sb.Append(Items[i].ProcessInfo.Id);
                }
            }

            sb.Append("}");
            return sb.ToString();
        }

    }
}
