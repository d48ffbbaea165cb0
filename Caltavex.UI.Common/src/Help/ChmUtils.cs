using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Caltavex.UI.Common.Help
{
    /// <summary>
    /// Utility class for displaying Html Help (CHM format) help. For details on the data structures and API read the 
    /// Microsoft HTML Help Workshop documentation.
    /// </summary>
    public class ChmUtils
    {
        #region Members

        /// <summary>
        /// Native methods.
        /// </summary>
        internal class SafeNativeMethods
        {
            /// <summary>
            /// Sequential layouts mirror the native HTML Help structures, so field order and types
            /// must not change.
            /// </summary>
            [StructLayout(LayoutKind.Sequential)]
            public struct POINT
            {
                public int x;
                public int y;

                public POINT(int x, int y)
                {
                    this.x = x;
                    this.y = y;
                }
            } // POINT

            [StructLayout(LayoutKind.Sequential)]
            public struct RECT
            {
                public int left;
                public int top;
                public int right;
                public int bottom;

                public RECT(int left, int top, int right, int bottom)
                {
                    this.left = left;
                    this.top = top;
                    this.right = right;
                    this.bottom = bottom;
                }
            } // RECT

            // Free-text search query struct
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
            public class QUERY
            {
                public int cbStruct;
                [MarshalAs(UnmanagedType.Bool)]
                public bool fUniCodeStrings;
                public string pszSearchQuery;
                public int iProximity;
                [MarshalAs(UnmanagedType.Bool)]
                public bool fStemmedSearch;
                [MarshalAs(UnmanagedType.Bool)]
                public bool fTitleOnly;
                [MarshalAs(UnmanagedType.Bool)]
                public bool fExecute;
                public string pszWindow;

                public QUERY()
                {
                    // The native side checks the size field, so it must be the marshalled size,
                    // not a managed size.
                    cbStruct = Marshal.SizeOf(typeof(QUERY));
                    fUniCodeStrings = true;
                    pszSearchQuery = null;
                    iProximity = 0;
                    fStemmedSearch = false;
                    fTitleOnly = false;
                    fExecute = false;
                    pszWindow = null;
                }
            } // QUERY

            // Keyword search struct
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
            public class KEYWORD
            {
                public int cbStruct;
                [MarshalAs(UnmanagedType.Bool)]
                public bool fReserved;
                public string pszKeywords;
                public string pszUrl;
                public string pszMsgText;
                public string pszMsgTitle;
                public string pszWindow;
                [MarshalAs(UnmanagedType.Bool)]
                public bool fIndexOnFail;

                public KEYWORD()
                {
                    cbStruct = Marshal.SizeOf(typeof(KEYWORD));
                    fReserved = false;
                    pszUrl = null;
                    pszMsgText = null;
                    pszMsgTitle = null;
                    pszWindow = null;
                }
            } // KEYWORD

            // Keyword association-link struct
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
            public class ALINK
            {
                public int cbStruct;
                [MarshalAs(UnmanagedType.Bool)]
                public bool fReserved;
                public string pszKeywords;
                /// <summary>
                /// The native side may treat this as a pointer into a URL list, not a plain string.
                /// </summary>
                public string pszUrl;		// This may be a pointer into a url-list!
                public string pszMsgText;
                public string pszMsgTitle;
                public string pszWindow;
                [MarshalAs(UnmanagedType.Bool)]
                public bool fIndexOnFail;

                public ALINK()
                {
                    cbStruct = Marshal.SizeOf(typeof(ALINK));
                    fReserved = false;
                    pszUrl = null;
                    pszMsgText = null;
                    pszMsgTitle = null;
                    pszWindow = null;
                    fIndexOnFail = false;
                }
            } // ALINK

            // Keyword popup struct
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
            public class POPUP
            {
                public int cbStruct;
                public IntPtr hinst;
                public uint idString;
                public string pszText;
                public POINT pt;
                public int clrForeground;
                public int clrBackground;
                public RECT rcMargins;
                public string pszFont;

                public POPUP()
                {
                    cbStruct = Marshal.SizeOf(typeof(POPUP));
                    hinst = IntPtr.Zero;
                    idString = 0;
                    pszText = null;
                    pt = new POINT(0, 0);
                    clrForeground = 0;
                    clrBackground = 0;
                    rcMargins = new RECT(0, 0, 0, 0);
                    pszFont = null;
                }
            } // POPUP

            /// <summary>
            /// These overloads share one native entry point; the last argument's type picks how the
            /// command's parameter is marshalled.
            /// </summary>
            [DllImport("hhctrl.ocx", CharSet = CharSet.Auto, EntryPoint = "HtmlHelp")]
            public static extern int HtmlHelp(HandleRef hwnd, string helpFile, uint command, uint param);

            [DllImport("hhctrl.ocx", CharSet = CharSet.Auto, EntryPoint = "HtmlHelp")]
            public static extern int HtmlHelp(HandleRef hwnd, string helpFile, uint command, string param);

            [DllImport("hhctrl.ocx", CharSet = CharSet.Auto, EntryPoint = "HtmlHelp")]
            public static extern int HtmlHelp(HandleRef hwnd, string helpFile, uint command, QUERY query);

            [DllImport("hhctrl.ocx", CharSet = CharSet.Auto, EntryPoint = "HtmlHelp")]
            public static extern int HtmlHelp(HandleRef hwnd, string helpFile, uint command, KEYWORD keyword);

            [DllImport("hhctrl.ocx", CharSet = CharSet.Auto, EntryPoint = "HtmlHelp")]
            public static extern int HtmlHelp(HandleRef hwnd, string helpFile, uint command, ALINK alink);

            [DllImport("hhctrl.ocx", CharSet = CharSet.Auto, EntryPoint = "HtmlHelp")]
            public static extern int HtmlHelp(HandleRef hwnd, string helpFile, uint command, POPUP popup);
        }

        #endregion

        #region Static API

        /// <summary>
        /// Display the Table of Contents or Contents tab.
        /// </summary>
        /// <param name="parent">Parent window.</param>
        /// <param name="helpFile">Fully qualified path to a CHM file.</param>
        public static void DisplayTocTab(Control parent, string helpFile)
        {
            // A null parent is replaced by a fresh control so a valid window handle can still be
            // passed.
            if (parent == null)
            {
                parent = new Control();
            }

            SafeNativeMethods.HtmlHelp(new HandleRef(parent, parent.Handle), helpFile, HhCommands.HH_DISPLAY_TOC, 0);
        }

        /// <summary>
        /// Display the Index tab.
        /// </summary>
        /// <param name="parent">Parent window.</param>
        /// <param name="helpFile">Fully qualified path to a CHM file.</param>		
        public static void DisplayIndexTab(Control parent, string helpFile)
        {
            if (parent == null)
            {
                parent = new Control();
            }

            SafeNativeMethods.HtmlHelp(new HandleRef(parent, parent.Handle), helpFile, HhCommands.HH_DISPLAY_INDEX, 0);
        }

        /// <summary>
        /// Display the Search tab.
        /// </summary>
        /// <param name="parent">Parent window.</param>
        /// <param name="helpFile">Fully qualified path to a CHM file.</param>		
        public static void DisplaySearchTab(Control parent, string helpFile)
        {
            if (parent == null)
            {
                parent = new Control();
            }

            SafeNativeMethods.QUERY query = new SafeNativeMethods.QUERY();

            SafeNativeMethods.HtmlHelp(new HandleRef(parent, parent.Handle), helpFile, HhCommands.HH_DISPLAY_SEARCH, query);
        }

        /// <summary>
        /// Display the specified topic.
        /// </summary>
        /// <param name="parent">Parent window.</param>
        /// <param name="helpFile">Fully qualified path to a CHM file.</param>		
        public static void DisplayTopic(Control parent, string helpFile, string topic)
        {
            if (parent == null)
            {
                parent = new Control();
            }

            SafeNativeMethods.HtmlHelp(new HandleRef(parent, parent.Handle), helpFile, HhCommands.HH_DISPLAY_TOPIC, topic);
        }

        /// <summary>
        /// Lookup a keyword. If more than one match is found the disambiguation topic (Index tab) is shown.
        /// </summary>
        /// <param name="parent">Parent window.</param>
        /// <param name="helpFile">Fully qualified path to a CHM file.</param>
        /// <param name="keywords">Keyword to search for.</param>		
        public static void LookupKeyword(Control parent, string helpFile, string keywords)
        {
            if (parent == null)
            {
                parent = new Control();
            }
            SafeNativeMethods.KEYWORD k = new SafeNativeMethods.KEYWORD();
            k.pszKeywords = keywords;
            // If no keyword matches, the Index tab opens instead of failing quietly.
            k.fIndexOnFail = true;

            SafeNativeMethods.HtmlHelp(new HandleRef(parent, parent.Handle), helpFile, HhCommands.HH_KEYWORD_LOOKUP, k);
        }

        /// <summary>
        /// Lookup an ALink. If more than one match is found the disambiguation topic (Index tab) is shown.
        /// </summary>
        /// <param name="parent">Parent window.</param>
        /// <param name="helpFile">Fully qualified path to a CHM file.</param>
        /// <param name="keywords"></param>		
        public static void LookupALink(Control parent, string helpFile, string keywords)
        {
            if (parent == null)
            {
                parent = new Control();
            }
            SafeNativeMethods.ALINK al = new SafeNativeMethods.ALINK();
            al.pszKeywords = keywords;

            SafeNativeMethods.HtmlHelp(new HandleRef(parent, parent.Handle), helpFile, HhCommands.HH_ALINK_LOOKUP, al);
        }

        /// <summary>
        /// Display context help for the specified topic ID.
        /// </summary>
        /// <param name="parent">Parent window.</param>
        /// <param name="helpFile">Fully qualified path to a CHM file.</param>
        /// <param name="topicId"></param>
        /// <remarks>
        /// Only works if the topic was specific was authored with the special comment in the OBJECT element.
        /// </remarks>
        public static void DisplayContextHelp(Control parent, string helpFile, uint topicId)
        {
            if (parent == null)
            {
                parent = new Control();
            }
            int result = SafeNativeMethods.HtmlHelp(new HandleRef(parent, parent.Handle), helpFile, HhCommands.HH_HELP_CONTEXT, topicId);

            // A zero result means the context ID was not found, so the table of contents is shown
            // instead.
            if (result == 0)
            {
                DisplayTocTab(null, helpFile);
            }
        }

        /// <summary>
        /// Use this method to synchronize with the Help Viewer. 
        /// </summary>
        /// <remarks>
        /// In order to load the index only once, HtmlHelp keeps it in memory and reuses it on subsequent calls instead of restarting the Help task each time.
        /// This allows HtmlHelp to handle the HH_DISPLAY_INDEX command the next time it is called by optimizing to perform a single lookup in the index.
        /// Call this method to unload the index and clear resources, such as the Help window, the Help task, and extra memory that is being used.
        /// </remarks>
        public static void Sync()
        {
            // Null window and file mean the command applies to the HTML Help system as a whole.
            SafeNativeMethods.HtmlHelp(new HandleRef(), (string)null, HhCommands.HH_SYNC, 0);
        }

        /// <summary>
        /// Close all child windows of the specified parent.
        /// </summary>
        public static void CloseAll()
        {
            SafeNativeMethods.HtmlHelp(new HandleRef(), (string)null, HhCommands.HH_CLOSE_ALL, 0);
        }

        #endregion
    }
}
