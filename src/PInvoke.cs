/*
 * Lists the machine's COM port names by asking the Windows print spooler to enumerate its ports
 * and keeping only those whose names start with COM.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace BCReaderLib
{
    /// <summary>
    /// A level 1 port record, which holds only the port name, marshalled as a native string.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    struct PORT_INFO_1
    {
        [MarshalAs(UnmanagedType.LPTStr)]
        public string pName;
    }

    public static class PInvoke
    {
        [DllImport("winspool.drv", CharSet = CharSet.Auto)]
        static extern bool EnumPorts(string pName, int level, IntPtr bufptr, int cbBuf, out int pcbNeeded,
        out int pcReturned);

        public static IList<string> LoadPorts() 
        {
            IList<string> comPorts = new List<string>();
            Int32 pcReturned = 0;
            Int32 pcbNeeded = 0;

            IntPtr ptr = IntPtr.Zero;
            // This first call passes no buffer and only reports in pcbNeeded how many bytes the
            // records need. The second call fills a buffer of that size.
            EnumPorts(null, 1, ptr, 0, out pcbNeeded, out pcReturned);

            ptr = Marshal.AllocHGlobal(pcbNeeded + 1);

            EnumPorts(null, 1, ptr, pcbNeeded, out pcbNeeded, out pcReturned);

            PORT_INFO_1[] ports = new PORT_INFO_1[pcReturned];

            IntPtr currentPort = ptr;
            for (int i = 0; i < pcReturned; i++)
            {
                ports[i] = (PORT_INFO_1)Marshal.PtrToStructure(
                   currentPort, typeof(PORT_INFO_1)
                );
                // The records lie back to back, so each step advances by the size of one record.
                currentPort = (IntPtr)(
                   (long)currentPort + Marshal.SizeOf(typeof(PORT_INFO_1))
                );

                // Names are matched ignoring case and keep the spooler's order. A trailing colon
                // is removed, so "COM3:" becomes "COM3", and names such as "LPT1:" are skipped.
                if (ports[i].pName.StartsWith("COM", StringComparison.InvariantCultureIgnoreCase))
                {
                    comPorts.Add(ports[i].pName.TrimEnd(':'));
                }
            }

            // Marshalling already copied each name into a managed string, so the buffer can be
            // freed here.
            Marshal.FreeHGlobal(ptr);

            return comPorts;
        }
    }
}
