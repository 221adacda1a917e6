/*
 * Exposes a native unit manager to managed code through a single lazily created instance. The
 * private constructor fetches the native pointer once. Every instance method checks that pointer
 * for null, casts the managed enums to their native counterparts by numeric value, and forwards
 * the call. Visual units are wrapped in VisualUnitCs objects cached per unit type in a static
 * dictionary, so repeated lookups return the same wrapper, and GC.KeepAlive after each native call
 * keeps the managed object reachable until that call has returned.
 */
using Welvidex.Bim.Tools.Native;
using System;
using System.Collections.Generic;

namespace Welvidex.Bim.Tools.Managed
{
    public class UnitManagerCs : IDisposable
    {
        #region PrivateMembers

        /// <summary>
        /// Holds the single GUI instance, made by the first GetGuiUnitManager.
        /// </summary>
        private static UnitManagerCs guiUnitManagerCs = null;

        /// <summary>
        /// Native manager obtained once in the constructor; while it is null the methods return
        /// null, false or nothing.
        /// </summary>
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

        /// <summary>
        /// Later calls return the instance created by the first call, whose native pointer was
        /// fetched at that time.
        /// </summary>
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
        /// Clears the caller's list and fills it with a fixed set of 39 unit types in this order.
        /// The native manager is not consulted, so the list is the same even when its pointer is
        /// null.
        /// </summary>
        public void GetAllVisualUnits(List<VisualUnitTypeCs> visualUnitList)
        {
            visualUnitList.Clear();
            visualUnitList.Add(VisualUnitTypeCs.eLength);
            visualUnitList.Add(VisualUnitTypeCs.eSmallLengths);
            visualUnitList.Add(VisualUnitTypeCs.eSectionProperty);
            visualUnitList.Add(VisualUnitTypeCs.eDisplacement);
            visualUnitList.Add(VisualUnitTypeCs.eArea);
            visualUnitList.Add(VisualUnitTypeCs.eSection);
            visualUnitList.Add(VisualUnitTypeCs.eSectionModulus);
            visualUnitList.Add(VisualUnitTypeCs.eVolume);
            visualUnitList.Add(VisualUnitTypeCs.eInertiaMoment);
            visualUnitList.Add(VisualUnitTypeCs.eAngle);
            visualUnitList.Add(VisualUnitTypeCs.eAdim);
            visualUnitList.Add(VisualUnitTypeCs.ePercent);
            visualUnitList.Add(VisualUnitTypeCs.ePermille);
            visualUnitList.Add(VisualUnitTypeCs.eForce);
            visualUnitList.Add(VisualUnitTypeCs.eMoment);
            visualUnitList.Add(VisualUnitTypeCs.eConstraint);
            visualUnitList.Add(VisualUnitTypeCs.eAreaForce);
            visualUnitList.Add(VisualUnitTypeCs.eLinearMoment);
            visualUnitList.Add(VisualUnitTypeCs.eLinearForce);
            visualUnitList.Add(VisualUnitTypeCs.eDisplacementStiffness);
            visualUnitList.Add(VisualUnitTypeCs.eRotationalStiffness);
            visualUnitList.Add(VisualUnitTypeCs.eReinforcementLength);
            visualUnitList.Add(VisualUnitTypeCs.eReinforcementSpacing);
            visualUnitList.Add(VisualUnitTypeCs.eReinforcementCover);
            visualUnitList.Add(VisualUnitTypeCs.eBarDiameter);
            visualUnitList.Add(VisualUnitTypeCs.eReinforcementArea);
            visualUnitList.Add(VisualUnitTypeCs.eReinforcementAreaUnitLength);
            visualUnitList.Add(VisualUnitTypeCs.eCrackWidth);
            visualUnitList.Add(VisualUnitTypeCs.eMassDensity);
            visualUnitList.Add(VisualUnitTypeCs.eVisualUnitWeight);
            visualUnitList.Add(VisualUnitTypeCs.eMassUnitArea);
            visualUnitList.Add(VisualUnitTypeCs.eMass);
            visualUnitList.Add(VisualUnitTypeCs.eAcceleration);
            visualUnitList.Add(VisualUnitTypeCs.eSchemaReinforcementLength);
            visualUnitList.Add(VisualUnitTypeCs.eSchemaBendingRadius);
            visualUnitList.Add(VisualUnitTypeCs.eSchemaHookAngle);
            visualUnitList.Add(VisualUnitTypeCs.eLevelAltitude);
            visualUnitList.Add(VisualUnitTypeCs.eReinforcementLengthAnnotation);
            visualUnitList.Add(VisualUnitTypeCs.eReinforcementSpacingAnnotation);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// The first successful lookup for a type creates and caches a wrapper around the native
        /// pointer. Later lookups return that cached wrapper without comparing it with the pointer
        /// the native side now returns. A null native result returns null and caches nothing.
        /// </summary>
        unsafe public VisualUnitCs GetVisualUnit(VisualUnitTypeCs visualUnitType)
        {
            if (pUnitManager == null)
            {
                return null;
            }

            // The managed enum is cast by numeric value, so VisualUnitTypeCs and the native
            // VisualUnitType must keep matching values.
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

        unsafe public void ChangeScale(VisualUnitTypeCs visualUnitType, UnitScaleCs nScale)
        {
            if (pUnitManager == null)
            {
                return;
            }

            // Scale, format and precision changes go straight to the native manager; cached
            // VisualUnitCs wrappers hold no copies of these settings and query their native unit
            // on each call.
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
        /// Returns false without a native manager; otherwise the native result is passed through
        /// unchanged.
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

        unsafe private UnitManagerCs()
        {
            // The pointer is fetched only here, so a null result leaves the single GUI instance
            // without a manager for the life of the process.
            pUnitManager = UnitManagerCs_Module.GetUnitManagerByInterface();
            GC.KeepAlive(this);
        }

        #endregion Constructor und Destructor


        #region IDisposable interface members

        /// <summary>
        /// Runs the Dispose(bool) hook and suppresses finalization; the static cache and the GUI
        /// instance stay as they are.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);

            GC.KeepAlive(this);
        }

        #endregion IDisposable interface members
    }
}
