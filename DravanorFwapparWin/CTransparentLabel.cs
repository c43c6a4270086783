/*
 * A label whose AllowTransparency switch toggles the control style that lets BackColor carry an
 * alpha below 255. The ISupportInitialize methods are empty, so designer begin/end calls do
 * nothing.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace DravanorFwapparWin
{
    /// <summary>
    /// 半透明の背景色を持てるラベル（グラデーションの覆い）
    /// </summary>
    public class CTransparentLabel : Label, ISupportInitialize
    {
        private bool m_bAllowTransparency;

        /// <summary>
        /// 半透明の背景色を許すか
        /// </summary>
        public bool AllowTransparency
        {
            get { return m_bAllowTransparency; }
            set
            {
                m_bAllowTransparency = value;
                SetStyle(ControlStyles.SupportsTransparentBackColor, value);
            }
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }
}
