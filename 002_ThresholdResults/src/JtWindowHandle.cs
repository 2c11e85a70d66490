using System;
using System.Windows.Forms;

namespace ThresholdResults
{
    /// <summary>
    /// Implementation of IWin32Window to be used when launching forms as a child of Revit
    /// </summary>
    public class JtWindowHandle : IWin32Window
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="h">Window handle of top level parent window</param>
        public JtWindowHandle(System.IntPtr h)
        {
            // Stores the handle exactly as given. Zero is accepted, and this class never releases
            // the handle.
            _hwnd = h;
        }

        IntPtr _hwnd;

        /// <summary>
        /// Implementation required by IWin32Window interface
        /// </summary>
        public IntPtr Handle
        {
            get
            {
                return _hwnd;
            }
        }
    }
}
