// Stand-in for the maker's utility library Helpers: opening a new e-mail with attachments in the
// user's default mail program through the Windows Simple MAPI function MAPISendMail.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace Helpers
{
    /// <summary>
    /// Collects attachments and opens the default mail program's window for a new mail with them.
    /// </summary>
    public class MAPI32Wrapper
    {
        #region Native
        private const int MAPI_LOGON_UI = 0x00000001;
        private const int MAPI_DIALOG = 0x00000008;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private class MapiMessage
        {
            public int reserved;
            public string subject;
            public string noteText;
            public string messageType;
            public string dateReceived;
            public string conversationID;
            public int flags;
            public IntPtr originator;
            public int recipCount;
            public IntPtr recips;
            public int fileCount;
            public IntPtr files;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private class MapiFileDesc
        {
            public int reserved;
            public int flags;
            public int position = -1;
            public string path;
            public string name;
            public IntPtr type;
        }

        [DllImport("MAPI32.DLL", CharSet = CharSet.Ansi)]
        private static extern int MAPISendMail(IntPtr session, IntPtr hwnd, MapiMessage message, int flags, int reserved);
        #endregion

        #region Fields
        private readonly List<string> m_lstAttachments = new List<string>();
        #endregion

        #region Methods
        /// <summary>
        /// Adds a file to attach.
        /// </summary>
        public void AddAttachment(string filePath)
        {
            m_lstAttachments.Add(filePath);
        }

        /// <summary>
        /// Opens the mail program's window for a new mail with subject, text and the attachments;
        /// returns the MAPI result (0 = success).
        /// </summary>
        public int SendMailPopup(string subject, string body)
        {
            int nFileDescSize = Marshal.SizeOf(typeof(MapiFileDesc));
            IntPtr pFiles = (m_lstAttachments.Count > 0) ? Marshal.AllocHGlobal(nFileDescSize * m_lstAttachments.Count) : IntPtr.Zero;
            try
            {
                for (int i = 0; i < m_lstAttachments.Count; i++)
                {
                    MapiFileDesc fileDesc = new MapiFileDesc { path = m_lstAttachments[i], name = Path.GetFileName(m_lstAttachments[i]) };
                    Marshal.StructureToPtr(fileDesc, new IntPtr(pFiles.ToInt64() + i * nFileDescSize), false);
                }

                MapiMessage message = new MapiMessage
                {
                    subject = subject,
                    noteText = body,
                    fileCount = m_lstAttachments.Count,
                    files = pFiles
                };

                return MAPISendMail(IntPtr.Zero, IntPtr.Zero, message, MAPI_LOGON_UI | MAPI_DIALOG, 0);
            }
            finally
            {
                if (pFiles != IntPtr.Zero)
                {
                    for (int i = 0; i < m_lstAttachments.Count; i++)
                    {
                        Marshal.DestroyStructure(new IntPtr(pFiles.ToInt64() + i * nFileDescSize), typeof(MapiFileDesc));
                    }

                    Marshal.FreeHGlobal(pFiles);
                }
            }
        }
        #endregion
    }
}
