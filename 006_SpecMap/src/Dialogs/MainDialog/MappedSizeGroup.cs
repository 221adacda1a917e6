/*
 * Plain data holder pairing a display text of sizes with a part family long description; both
 * start empty and accept any value, including null, without notification.
 */
using System;

namespace SpecMap.Dialogs.MainDialog
{
    public class MappedSizeGroup
    {
        #region Fields

        private string _sizesDisplay = string.Empty;
        private string _partFamilyLongDesc = string.Empty;

        #endregion

        #region Properties

        public String SizesDisplay {  get { return _sizesDisplay; } set { _sizesDisplay = value; } }
        public String PartFamilyLongDesc { get { return _partFamilyLongDesc; } set { _partFamilyLongDesc = value; } }

        #endregion
    }
}
