using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Concept.Utils;

namespace Concept.Model.Wpf
{
    /// <summary>
    /// Type of a Windows share (the STYPE_* values of the network management API).
    /// </summary>
    [Flags]
    public enum ShareType : uint
    {
        Disk = 0,
        Printer = 1,
        Device = 2,
        IPC = 3,
        Temporary = 0x40000000,
        Special = 0x80000000
    }

    /// <summary>
    /// A share of a computer.
    /// </summary>
    public class Share
    {
        public Share(string server, string netName, ShareType shareType)
        {
            Server = server;
            NetName = netName;
            ShareType = shareType;
        }

        public string Server { get; private set; }

        public string NetName { get; private set; }

        public ShareType ShareType { get; private set; }

        /// <summary>
        /// The UNC path of the share, e.g. "\\srv\docs".
        /// </summary>
        public override string ToString()
        {
            return @"\\" + Server.TrimStart('\\') + @"\" + NetName;
        }
    }

    /// <summary>
    /// The shares of a computer, listed through the Windows network management API (NetShareEnum).
    /// </summary>
    public class ShareCollection : List<Share>
    {
        private const int MaxPreferredLength = -1;
        private const int NerrSuccess = 0;
        private const int ErrorMoreData = 234;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct ShareInfo1
        {
            [MarshalAs(UnmanagedType.LPWStr)]
            public string NetName;
            public uint Type;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string Remark;
        }

        [DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int NetShareEnum(string serverName, int level, out IntPtr buffer, int preferredMaximumLength, out int entriesRead, out int totalEntries, ref int resumeHandle);

        [DllImport("netapi32.dll")]
        private static extern int NetApiBufferFree(IntPtr buffer);

        /// <summary>
        /// Lists the shares of the given computer (a name such as "srv" or "\\srv"). When the
        /// computer cannot be asked, the failure is written as a diagnostic and the list is empty.
        /// </summary>
        public static ShareCollection GetShares(string server)
        {
            ShareCollection shares = new ShareCollection();
            int resumeHandle = 0;
            int result;
            do
            {
                IntPtr buffer;
                int entriesRead, totalEntries;
                result = NetShareEnum(server, 1, out buffer, MaxPreferredLength, out entriesRead, out totalEntries, ref resumeHandle);
                try
                {
                    if (result == NerrSuccess || result == ErrorMoreData)
                    {
                        int size = Marshal.SizeOf(typeof(ShareInfo1));
                        for (int index = 0; index < entriesRead; index++)
                        {
                            ShareInfo1 info = (ShareInfo1)Marshal.PtrToStructure(new IntPtr(buffer.ToInt64() + index * size), typeof(ShareInfo1));
                            shares.Add(new Share(server, info.NetName, (ShareType)info.Type));
                        }
                    }
                    else
                    {
                        ConceptUtilsUtils.WriteDiagnostic(string.Format("Shares of '{0}' could not be listed: {1}", server, new Win32Exception(result).Message));
                    }
                }
                finally
                {
                    if (buffer != IntPtr.Zero)
                        NetApiBufferFree(buffer);
                }
            }
            while (result == ErrorMoreData);
            return shares;
        }
    }
}
