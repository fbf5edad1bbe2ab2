using System;
using System.Windows.Forms;

namespace GALRANIA.Common
{
    /// <summary>
    /// Shows the wait cursor over the control until disposed, then puts its cursor back.
    /// </summary>
    public class WaitCursor : IDisposable
    {
        private readonly Control m_Control;
        private readonly Cursor m_Cursor;

        public WaitCursor(Control control)
        {
            m_Control = control;
            m_Cursor = control.Cursor;
            control.Cursor = Cursors.WaitCursor;
        }

        public void Dispose()
        {
            m_Control.Cursor = m_Cursor;
        }
    }
}
