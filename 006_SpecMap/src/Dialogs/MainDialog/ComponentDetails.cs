/*
 * Plain data holder for one catalog component's descriptive text, where each property reads and
 * writes its own backing field with no checks and no change notification.
 */
using System;

namespace SpecMap.Dialogs.MainDialog
{
    public class ComponentDetails
    {
        #region Fields

        /// <summary>
        /// Every field starts as an empty string, so a new instance returns empty text rather than
        /// null, although a setter can still store null.
        /// </summary>
        private string _catalogId = string.Empty;
        private string _sizeRange = string.Empty;
        private string _pressureClass = string.Empty;        
        private string _shortDescription = string.Empty;
        private string _partFamilyLongDesc = string.Empty;

        #endregion

        #region Properties
        public String CatalogId { get { return _catalogId; } set { _catalogId = value; } }
        public String SizeRange { get { return _sizeRange; } set { _sizeRange = value; } }
        public String PressureClass { get { return _pressureClass; } set { _pressureClass = value; } }
        public String ShortDescription { get { return _shortDescription; } set { _shortDescription = value; } }
        public String PartFamilyLongDesc { get { return _partFamilyLongDesc; } set { _partFamilyLongDesc = value; } }

        #endregion
    }
}
