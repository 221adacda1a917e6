using System.Windows.Controls.Ribbon;
using System.Windows.Media;

namespace AlveRo.Gui
{
    public partial class ControlManager
    {
        /// <summary>
        /// Ribbon buttons show their Label, not their content, so the translation goes there.
        /// </summary>
        private void TranslateRibbonButton(Visual visual)
        {
            string translatedString;
            if (visual is RibbonButton && TryGetTranslation(visual, out translatedString)) (visual as RibbonButton).Label = translatedString;
            else if (visual is RibbonToggleButton && TryGetTranslation(visual, out translatedString)) (visual as RibbonToggleButton).Label = translatedString;
            else if (visual is RibbonMenuButton && TryGetTranslation(visual, out translatedString)) (visual as RibbonMenuButton).Label = translatedString;
        }
    }
}
