/*
 * Groups the spec components of one part family into a single grid row and tracks how its sources
 * map to target components. Components are added one at a time, and each add refreshes the size
 * range. Descriptive properties read the first component, so at least one must be added before
 * they are read. Mapping pairs are seeded once from the components and then edited by callers.
 * When the row is resolved or warned, they are summarized per target part family into
 * MappedSizeGroups. Icon carries the row's mapping status, and Clone copies state and pairs but
 * not the size groups or the selection.
 */
using System;
using DevExpress.Mvvm;
using DevExpress.Mvvm.Native;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using DevExpress.Mvvm.Xpf;
using SpecAPI;
using SpecMap.Commands;
using SpecMap.Utils;

namespace SpecMap.Dialogs.MainDialog
{
    public class SpecsFamilyModel : DataContextBase
    {
        /// <summary>
        /// Source components of this family, in add order; the first one supplies every descriptive
        /// property below.
        /// </summary>
        private List<SpecComponent> _specComponents = new List<SpecComponent>();
        private List<MappedSpecsModel> _mappedSpecs = new List<MappedSpecsModel>();
        private List<MappedSizeGroup> _mappedSizeGroups = new List<MappedSizeGroup>();
        /// <summary>
        /// Pairs currently selected in the mapping grid; individual mapping and removal work on
        /// these.
        /// </summary>
        private List<MappedSpecsModel> _selectedMappingPairs = new List<MappedSpecsModel>();
        private bool _isFromTarget;
        private bool _isFromCatalog;
        private bool _isFromNewCatalog;
        private string _sizeRange = string.Empty;
        private string _catalogName = string.Empty;
        private double _minSizeRangeValue;
        private double _maxSizeRangeValue;
        private string _icon = MappingStatus.kSpecUnchangedIcon;

        public string Angle = string.Empty;
        public string PartFamilyId = string.Empty;
        public bool IsFirstTimeSelected = true;

        public List<SpecComponent> GetSpecComponents()
        {
            return _specComponents;
        }

        public void AddSpecComponent(SpecComponent specComponent)
        {
            _specComponents.Add(specComponent);
            // Min and max are recomputed over all components on every add: diameters 4, 2, 8 give
            // 2 to 8, and a single size 4 gives just 4.
            _minSizeRangeValue = _specComponents.Min(component => component.NominalDiameter);
            _maxSizeRangeValue = _specComponents.Max(component => component.NominalDiameter);
            _sizeRange = _minSizeRangeValue == _maxSizeRangeValue ? $"{_minSizeRangeValue}" : $"{_minSizeRangeValue} to {_maxSizeRangeValue}";
        }

        /// <summary>
        /// Family-wide mapping reports the whole family's range. Individual mapping reports only
        /// the selected pairs' source diameters and needs at least one selected pair, since Min on
        /// an empty sequence throws.
        /// </summary>
        public ComponentDetails ExtractDetails(bool isIndividualMapping)
        {
            string sizeRange = string.Empty;
            if (!isIndividualMapping)
            {
                sizeRange = _sizeRange;
            }
            else
            {
                double minNominalDiameter = _selectedMappingPairs.Min(p => p.GetSourceSpecComponent().NominalDiameter);
                double maxNominalDiameter = _selectedMappingPairs.Max(p => p.GetSourceSpecComponent().NominalDiameter);

                sizeRange = minNominalDiameter == maxNominalDiameter ? $"{minNominalDiameter}" : $"{minNominalDiameter} to {maxNominalDiameter}";
            }

            return new ComponentDetails
            {
                SizeRange = sizeRange,
                CatalogId = CatalogId,
                PressureClass = PressureClass,
                ShortDescription = ShortDescription,
                PartFamilyLongDesc = PartFamilyLongDesc
            };
        }

        public void RefreshMappedSizeGroups()
        {
            // Only resolved or warning rows are summarized; for any other status the existing
            // groups are left as they are.
            if (_icon != MappingStatus.kResolvedIcon && _icon != MappingStatus.kWarningIcon)
            {
                return;
            }
            _mappedSizeGroups.Clear();
            // Unmapped pairs are dropped, and the rest are grouped by their target's part family
            // description, so sources mapped into one target family share a group.
            var resolvedPairGrouping = _mappedSpecs.Where(pair => pair.GetTargetSpecComponent() != null)
                                                    .ToList()
                                                    .GroupBy(pair => pair.GetTargetSpecComponent().PartFamilyLongDesc);

            foreach (var pairGroup in resolvedPairGrouping)
            {
                var sizeValues = pairGroup.Select(p => p.GetSourceSpecComponent().NominalDiameter)
                                            .Distinct()
                                            .Select(d => d)
                                            .OrderBy(d => d)
                                            .ToList();
                // Source diameters are deduplicated and sorted: 4, 2, 4 give 2, 4, and a single
                // value is shown alone.
                var sizeDisplay = sizeValues.Count > 1 ? string.Join(", ", sizeValues) : sizeValues.FirstOrDefault().ToString();

                _mappedSizeGroups.Add(new MappedSizeGroup()
                {
                    PartFamilyLongDesc = pairGroup.Key,
                    SizesDisplay = sizeDisplay
                });
            }

            // MappedSizeGroups builds a fresh collection on each read, so this event is what makes
            // the view pick up the new groups.
            FirePropertyChanged("MappedSizeGroups");
        }

        public void SetInitialMappedComponentsStatus()
        {
            // Seeds one target-less pair per component only when no pairs exist yet, so a second
            // call keeps earlier mappings.
            if (!_mappedSpecs.Any())
            {
                _mappedSpecs.AddRange(_specComponents.Select(srcSpecComponent => new MappedSpecsModel(srcSpecComponent)));
            }
        }

        public void AddMappedSpecsPair(MappedSpecsModel pairSpecs)
        {
            _mappedSpecs.Add(pairSpecs);
        }

        public bool HasUnmappedSources()
        {
            return _mappedSpecs.Any(pair => pair.GetTargetSpecComponent() == null);
        }

        /// <summary>
        /// On an empty pair list, both this and HasAllSourcesUnmapped return true, while
        /// HasUnmappedSources returns false.
        /// </summary>
        public bool HasAllSourcesMapped()
        {
            return _mappedSpecs.All(pair => pair.GetTargetSpecComponent() != null);
        }

        public bool HasAllSourcesUnmapped()
        {
            return _mappedSpecs.All(pair => pair.GetTargetSpecComponent() == null);
        }

        public void ClearAllMappedSpecs()
        {
            _mappedSpecs.Clear();
        }

        public void ClearAllMappedSizeGroups()
        {
            _mappedSizeGroups.Clear();
        }

        /// <summary>
        /// The selection list itself is kept, so it still holds the removed pairs until
        /// SelectedMappingPairs is set again.
        /// </summary>
        public void RemoveSelectedMappingPairs()
        {
            foreach (MappedSpecsModel pair in _selectedMappingPairs)
            {
                _mappedSpecs.Remove(pair);
            }
        }

        public MyICommand DeleteCurrentMapping { get; set; } = null;
        public MyICommand OpenCatalogInteraction { get; set; } = null;
        /// <summary>
        /// This and the other descriptive getters throw InvalidOperationException from First when
        /// no component has been added.
        /// </summary>
        public string PartCategory
        {
            get { return _specComponents.First().PartCategory; }
        }

        public ObservableCollection<MappedSizeGroup> MappedSizeGroups
        {
            get { return _mappedSizeGroups.ToObservableCollection(); }
        }

        public List<MappedSpecsModel> SelectedMappingPairs
        {
            get { return _selectedMappingPairs; }
            set
            {
                _selectedMappingPairs = value;
                FirePropertyChanged("SelectedMappingPairs");
            }
        }

        public string Icon
        {
            get { return _icon; }
            set
            {
                _icon = value;
                FirePropertyChanged("Icon");
            }
        }

        /// <summary>
        /// A new observable copy is built on each read; editing it does not change the stored
        /// pairs, which AddMappedSpecsPair and the other methods edit.
        /// </summary>
        public ObservableCollection<MappedSpecsModel> MappedSpecs
        {
            get { return _mappedSpecs.ToObservableCollection(); }
        }
        public bool IsFromTarget
        {
            get { return _isFromTarget; }
            set { _isFromTarget = value; }
        }
        public bool IsFromCatalog
        {
            get { return _isFromCatalog; }
            set { _isFromCatalog = value; }
        }
        public bool IsFromNewCatalog
        {
            get { return _isFromNewCatalog; }
            set {_isFromNewCatalog = value; }
        }
        /// <summary>
        /// Text form of the range kept by AddSpecComponent; empty until the first add.
        /// </summary>
        public string Size
        {
            get
            {
                return _sizeRange;
            }
        }

        public string ShortDescription
        {
            get { return _specComponents.First().ShortDesc; }
        }

        public string Material
        {
            get { return _specComponents.First().Material; }
        }
        public string MaterialCode
        {
            get { return _specComponents.First().MaterialCode; }
        }
        
        public string PressureClass
        {
            get { return _specComponents.First().PressureClass; }
        }

        public string Manufacturer
        {
            get { return _specComponents.First().Manufacturer; }
        }
  
        public string NominalUnit
        {
            get { return _specComponents.First().NominalUnit; }
        }

        public string IsoSymbol
        {
            get { return _specComponents.First().ContentIsoSymbolDefinition; }
        }

        public string IsoKey
        {
            get { return _specComponents.First().GetIsoKey(); }
        }

        public string IsoType
        {
            get { return _specComponents.First().GetIsoType(); }
        }

        public string IsoKeyPrefix
        {
            get { return _specComponents.First().GetIsoKeyPrefix(); }
        }
        public string PnPClassName
        {
            get { return _specComponents.First().ClassName; }
        }
        /// <summary>
        /// Rows taken from a loaded or new catalog report the name given to SetCatalogName; all
        /// others report the first component's own CatalogId.
        /// </summary>
        public string CatalogId
        {
            get
            {
                if (_isFromCatalog || _isFromNewCatalog)
                {
                    return _catalogName;
                }

                return _specComponents.First().CatalogId;
            }
        }

        /// <summary>
        /// Both values are 0 until a component is added.
        /// </summary>
        public Tuple<double, double> SizeRange
        {
            get
            {
                return new Tuple<double, double>(_minSizeRangeValue,  _maxSizeRangeValue);
            }
        }

        public string PartFamilyLongDesc
        {
            get { return _specComponents.First().PartFamilyLongDesc; }
        }

        public void SetCatalogName(string catalogName)
        {
            _catalogName = catalogName;
        }

        /// <summary>
        /// Copies the flags, size range, strings, and cloned pairs and components. The size groups,
        /// selected pairs and the two commands are not copied, so the clone starts with none of
        /// them.
        /// </summary>
        public SpecsFamilyModel Clone()
        {
            var clone = new SpecsFamilyModel
            {
                _isFromTarget = _isFromTarget,
                _isFromCatalog = _isFromCatalog,
                _isFromNewCatalog = _isFromNewCatalog,
                IsFirstTimeSelected = IsFirstTimeSelected,
                _minSizeRangeValue = _minSizeRangeValue,
                _maxSizeRangeValue = _maxSizeRangeValue,
                _icon = _icon != null ? string.Copy(_icon) : string.Empty,
                Angle = Angle != null ? string.Copy(Angle) : string.Empty,
                _sizeRange = _sizeRange != null ? string.Copy(_sizeRange) : string.Empty,
                _catalogName = _catalogName != null ? string.Copy(_catalogName) : string.Empty,
                PartFamilyId = PartFamilyId != null ? string.Copy(PartFamilyId) : string.Empty,
                _mappedSpecs = _mappedSpecs?.Select(item => item.Clone()).ToList() ?? new List<MappedSpecsModel>(),
                _specComponents = _specComponents?.Select(spec => spec.Clone()).ToList() ?? new List<SpecComponent>()
            };

            return clone;
        }
    }
}
