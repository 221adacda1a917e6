/*
 * Holds one source-to-target component pair for the mapping grid, with an icon naming its mapping
 * state. A pair built with a source only starts as unchanged; one built with both sides starts as
 * resolved or not found, depending on whether a target was given. SetTargetSpecComponent and
 * SetNotFoundStatus change that state later. SourceSize and TargetSize format each side's size for
 * display, and Clone copies both components through their own Clone.
 */
using SpecAPI;
using SpecMap.Utils;

namespace SpecMap.Dialogs.MainDialog
{
    public class MappedSpecsModel : DataContextBase
    {
        private SpecComponent _srcSpecComp;
        private SpecComponent _targetSpecComp;
        private string _icon = MappingStatus.kSpecUnchangedIcon;

        public MappedSpecsModel() { }
        /// <summary>
        /// Source-only pairs keep the unchanged icon until a target is set or the pair is marked
        /// not found.
        /// </summary>
        public MappedSpecsModel(SpecComponent srcSpecComp)
        {
            _srcSpecComp = srcSpecComp;
        }
        public MappedSpecsModel(SpecComponent srcSpecComp, SpecComponent targetSpecComp)
        {
            _srcSpecComp = srcSpecComp;
            _targetSpecComp = targetSpecComp;
            _icon = _targetSpecComp == null ? MappingStatus.kNotFoundIcon : MappingStatus.kResolvedIcon;
        }
        public string SourceSize
        {
            get
            {
                if (_srcSpecComp == null)
                {
                    return string.Empty;
                }

                // Default text is the diameter and its unit; the port list replaces it only when
                // there are at least two ports and PortsAreEqual reports them unequal.
                var size = $"{_srcSpecComp?.NominalDiameter} {_srcSpecComp?.NominalUnit}";
                if (_srcSpecComp.Ports.Count >= 2 && !_srcSpecComp.PortsAreEqual())
                {
                    var tempVal = string.Empty;
                    size = "(";
                    // Each later port is compared only with the first port's value and is skipped
                    // when equal: with unit mm, ports 100, 100, 50 give (100x50) mm, while 150,
                    // 100, 100 give (150x100x100) mm.
                    for (int i = 0; i < _srcSpecComp.Ports.Count; i++)
                    {
                        if (tempVal.Equals(string.Empty))
                        {
                            size += _srcSpecComp.Ports[i].NominalValue;
                            tempVal = _srcSpecComp.Ports[i].NominalValue;
                            continue;
                        }

                        if (!_srcSpecComp.Ports[i].NominalValue.Equals(tempVal))
                        {
                            size += "x";
                            size += _srcSpecComp.Ports[i].NominalValue;
                        }
                    }

                    size = size + ") " + _srcSpecComp.NominalUnit;
                }

                return size;
            }
        }
        public string TargetSize
        {
            get
            {
                if (_targetSpecComp == null)
                {
                    return string.Empty;
                }
                // Same format as SourceSize, built from the target component.
                var size = $"{_targetSpecComp?.NominalDiameter} {_targetSpecComp?.NominalUnit}";
                if (_targetSpecComp.Ports.Count >= 2 && !_targetSpecComp.PortsAreEqual())
                {
                    var tempVal = string.Empty;
                    size = "(";
                    for (int i = 0; i < _targetSpecComp.Ports.Count; i++)
                    {
                        if (tempVal.Equals(string.Empty))
                        {
                            size += _targetSpecComp.Ports[i].NominalValue;
                            tempVal = _targetSpecComp.Ports[i].NominalValue;
                            continue;
                        }

                        if (!_targetSpecComp.Ports[i].NominalValue.Equals(tempVal))
                        {
                            size += "x";
                            size += _targetSpecComp.Ports[i].NominalValue;
                        }
                    }

                    size = size + ") " + _targetSpecComp.NominalUnit;
                }

                return size;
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
        /// Requires a source component to be set.
        /// </summary>
        public double GetSrcNominalDiameter()
        {
            return _srcSpecComp.NominalDiameter;
        }
        public SpecComponent GetSourceSpecComponent()
        {
            return _srcSpecComp;
        }
        public SpecComponent GetTargetSpecComponent()
        {
            return _targetSpecComp;
        }
        /// <summary>
        /// Writes the field directly, so no Icon change event is raised for this update.
        /// </summary>
        public void SetTargetSpecComponent(SpecComponent targetSpecComp)
        {
            _targetSpecComp = targetSpecComp;
            _icon = MappingStatus.kResolvedIcon;
        }
        /// <summary>
        /// Also sets the field directly, without raising the Icon change event.
        /// </summary>
        public void SetNotFoundStatus()
        {
            _icon = MappingStatus.kNotFoundIcon;
        }
        /// <summary>
        /// Components are copied through their own Clone; a null icon becomes an empty string.
        /// </summary>
        public MappedSpecsModel Clone()
        {
            var clone = new MappedSpecsModel
            {
                _srcSpecComp = _srcSpecComp?.Clone(),
                _targetSpecComp = _targetSpecComp?.Clone(),
                _icon = _icon != null ? string.Copy(_icon) : string.Empty
            };
            return clone;
        }
    }
}
