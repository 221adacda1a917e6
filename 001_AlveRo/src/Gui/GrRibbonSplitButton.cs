/*
 * Ribbon split button whose ToolTip reads and writes the template's header button tooltip, falling
 * back to the control's own ToolTip when that part is absent.
 */
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace AlveRo.Gui {
    public class GrRibbonSplitButton : System.Windows.Controls.Ribbon.RibbonSplitButton {

        /// <summary>
        /// Declared with new, so a reference typed as a base class still reaches the inherited
        /// ToolTip.
        /// </summary>
        public new object ToolTip
        {
            get
            {
                ButtonBase HeaderButton = (ButtonBase)base.GetTemplateChild("PART_HeaderButton");
                if (HeaderButton != null && HeaderButton.ToolTip != null) return HeaderButton.ToolTip;
                else return base.ToolTip;
            }
            set
            {
                ButtonBase HeaderButton = (ButtonBase)base.GetTemplateChild("PART_HeaderButton");
                if (HeaderButton != null) HeaderButton.ToolTip = value; 
                else base.ToolTip = value;
            }
        }
    }
}
