using Welvidex.Bim.Tools.Native;
using System;
using System.Collections.Generic;

namespace Welvidex.Bim.Tools.Managed
{
    /// <summary>
    /// Managed wrapper over the UnitManager obtained from the module. The private constructor
    /// limits where instances can be created.
    /// </summary>
    public class UnitManagerCs : IDisposable
    {
        #region PrivateMembers

        /// <summary>
        /// Holds the single GUI instance, made by the first GetGuiUnitManager.
        /// </summary>
        private static UnitManagerCs guiUnitManagerCs = null;

        unsafe private UnitManager* pUnitManager;

        // Dictionary
        private static Dictionary<VisualUnitTypeCs, VisualUnitCs> mapVisualUnitCs = 
            new Dictionary<VisualUnitTypeCs, VisualUnitCs>();

        #endregion PrivateMembers

        #region Constructor&Destructor

        protected virtual void Dispose(bool disposing)
        {
        }

        #endregion Constructor&Destructor

        #region Methods

        public static UnitManagerCs GetGuiUnitManager()
        {
            if (guiUnitManagerCs == null)
            {
                guiUnitManagerCs = new UnitManagerCs();
            }
            return guiUnitManagerCs;
        }

        /// <summary>
        /// The generic visual unit: a value without unit, in SI.
        /// </summary>
        public VisualUnitCs GetVisualUnit()
        {
            return GetVisualUnit(VisualUnitTypeCs.eAdim);
        }

        /// <summary>
        /// Replaces the caller's list contents with every visual unit type in a fixed order.
        /// Callers that index into the list depend on that order.
        /// </summary>
        public void GetAllVisualUnits(List<VisualUnitTypeCs> visualUniteList)
        {
            visualUniteList.Clear();
            visualUniteList.Add(VisualUnitTypeCs.eLength);
            visualUniteList.Add(VisualUnitTypeCs.eSmallLengths);
            visualUniteList.Add(VisualUnitTypeCs.eSectionProperty);
            visualUniteList.Add(VisualUnitTypeCs.eDisplacement);
            visualUniteList.Add(VisualUnitTypeCs.eArea);
            visualUniteList.Add(VisualUnitTypeCs.eSection);
            visualUniteList.Add(VisualUnitTypeCs.eSectionModulus);
            visualUniteList.Add(VisualUnitTypeCs.eVolume);
            visualUniteList.Add(VisualUnitTypeCs.eInertiaMoment);
            visualUniteList.Add(VisualUnitTypeCs.eAngle);
            visualUniteList.Add(VisualUnitTypeCs.eAdim);
            visualUniteList.Add(VisualUnitTypeCs.ePercent);
            visualUniteList.Add(VisualUnitTypeCs.ePermille);
            visualUniteList.Add(VisualUnitTypeCs.eForce);
            visualUniteList.Add(VisualUnitTypeCs.eMoment);
            visualUniteList.Add(VisualUnitTypeCs.eConstraint);
            visualUniteList.Add(VisualUnitTypeCs.eAreaForce);
            visualUniteList.Add(VisualUnitTypeCs.eLinearMoment);
            visualUniteList.Add(VisualUnitTypeCs.eLinearForce);
            visualUniteList.Add(VisualUnitTypeCs.eDisplacementStiffness);
            visualUniteList.Add(VisualUnitTypeCs.eRotationalStiffness);
            visualUniteList.Add(VisualUnitTypeCs.eReinforcementLength);
            visualUniteList.Add(VisualUnitTypeCs.eReinforcementSpacing);
            visualUniteList.Add(VisualUnitTypeCs.eReinforcementCover);
            visualUniteList.Add(VisualUnitTypeCs.eBarDiameter);
            visualUniteList.Add(VisualUnitTypeCs.eReinforcementArea);
            visualUniteList.Add(VisualUnitTypeCs.eReinforcementAreaUnitLength);
            visualUniteList.Add(VisualUnitTypeCs.eCrackWidth);
            visualUniteList.Add(VisualUnitTypeCs.eMassDensity);
            visualUniteList.Add(VisualUnitTypeCs.eVisualUnitWeight);
            visualUniteList.Add(VisualUnitTypeCs.eMassUnitArea);
            visualUniteList.Add(VisualUnitTypeCs.eMass);
            visualUniteList.Add(VisualUnitTypeCs.eAcceleration);
            visualUniteList.Add(VisualUnitTypeCs.eSchemaReinforcementLength);
            visualUniteList.Add(VisualUnitTypeCs.eSchemaBendingRadius);
            visualUniteList.Add(VisualUnitTypeCs.eSchemaHookAngle);
            visualUniteList.Add(VisualUnitTypeCs.eLevelAltitude);
            visualUniteList.Add(VisualUnitTypeCs.eReinforcementLengthAnnotation);
            visualUniteList.Add(VisualUnitTypeCs.eReinforcementSpacingAnnotation);
            GC.KeepAlive(this);
        }

        unsafe public VisualUnitCs GetVisualUnit(VisualUnitTypeCs visualUnitType)
        {
            if (pUnitManager == null)
            {
                return null;
            }

            // The cast depends on the managed and native enums sharing numeric values.
            VisualUnit* pSomeVisualUnit = pUnitManager->GetVisualUnit((VisualUnitType)visualUnitType);
            if (pSomeVisualUnit == null)
            {
                GC.KeepAlive(this);
                return null;
            }

            if (! mapVisualUnitCs.ContainsKey(visualUnitType))
            {
                mapVisualUnitCs.Add(visualUnitType, new VisualUnitCs(pSomeVisualUnit));
            }

            VisualUnitCs visualUnit = mapVisualUnitCs[visualUnitType];
            GC.KeepAlive(this);
            return visualUnit;
        }

        /// <summary>
        /// Scale, format and precision changes go straight to native code. Cached VisualUnitCs
        /// wrappers read through their pointer, so they see the new settings.
        /// </summary>
        unsafe public void ChangeScale(VisualUnitTypeCs visualUnitType, UnitScaleCs nScale)
        {
            if (pUnitManager == null)
            {
                return;
            }

            pUnitManager->ChangeScale((VisualUnitType)visualUnitType, (UnitScale)nScale);
            GC.KeepAlive(this);
        }

        unsafe public void ChangeFormat(VisualUnitTypeCs visualUnitType, UnitFormatCs nFormat)
        {
            if (pUnitManager == null)
            {
                return;
            }

            pUnitManager->ChangeFormat((VisualUnitType)visualUnitType, (UnitFormat)nFormat);
            GC.KeepAlive(this);
        }

        unsafe public void ChangePrecision(VisualUnitTypeCs visualUnitType, int precision)
        {
            if (pUnitManager == null)
            {
                return;
            }

            pUnitManager->ChangePrecision((VisualUnitType)visualUnitType, precision);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Returns false when no native manager is present, and otherwise the native save result.
        /// </summary>
        unsafe public bool SaveConfiguration()
        {
            if (pUnitManager == null)
            {
                return false;
            }

            bool bSaveConfig = pUnitManager->SaveConfiguration();
            GC.KeepAlive(this);
            return bSaveConfig;
        }

        #endregion Methods


        #region Constructor und Destructor

        /// <summary>
        /// The native manager may come back null, and every member checks for that before use.
        /// </summary>
        unsafe private UnitManagerCs()
        {
            pUnitManager = UnitManagerCs_Module.GetUnitManagerByInterface();
            GC.KeepAlive(this);
        }

        #endregion Constructor und Destructor


        #region IDisposable interface members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);

            GC.KeepAlive(this);
        }

        #endregion IDisposable interface members
    }
}
