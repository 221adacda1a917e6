using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace SpecAPI.MappingUtils
{
    public class SpecProps
    {
        public string FileName { get; set; } = string.Empty;
        public string FullPath { get; set; } = string.Empty;
    }

    public class MappingComponents
    {
        [XmlElement("PART_FAMILY_MAP")]
        public List<MappingItem> Items { get; set; } = new List<MappingItem>();
    }

    /// <summary>One source component, the target it is mapped to, and the pairing of their ports.</summary>
    public class MappingItem
    {
        public SpecComponent Source { get; set; }
        public SpecComponent Target { get; set; }

        [XmlElement("SIZE_MAP")]
        public List<SizeMapping> SizeMappings { get; set; } = new List<SizeMapping>();
    }

    /// <summary>A source port's size and the target port paired with it.</summary>
    public class SizeMapping
    {
        public int PortId { get; set; }
        public string PortName { get; set; }
        public string Size { get; set; }
        public string SizeRecordId { get; set; }
        public int PortIdPair { get; set; }
        public string SizeRecordIdPair { get; set; }
        public string SizePair { get; set; }
    }

    /// <summary>
    /// The mapping file, as XmlSerializer writes and reads it. The file's path and the loaded and
    /// modified flags are kept only in memory.
    /// </summary>
    public class MappingXmlFile
    {
        private string _lastXmlPath = string.Empty;
        private bool _isLoaded;
        private bool _isModified;

        public string Version { get; set; }
        public SpecProps SourceSpecProps { get; set; } = new SpecProps();
        public SpecProps TargetSpecProps { get; set; } = new SpecProps();
        public MappingComponents Components { get; set; } = new MappingComponents();

        /// <summary>The path the file was last loaded from or saved to.</summary>
        [XmlIgnore]
        public string FilePath => _lastXmlPath;

        public string GetLastXMLPath() => _lastXmlPath;

        public void SetLastXMLPath(string path) => _lastXmlPath = path ?? string.Empty;

        public bool IsLoaded() => _isLoaded;

        public void SetLoadingStatus(bool isLoaded) => _isLoaded = isLoaded;

        public bool IsModified() => _isModified;

        public void SetModifiedStatus(bool isModified) => _isModified = isModified;

        public void SetSpecsPaths(string sourcePath, string targetPath)
        {
            SourceSpecProps = new SpecProps { FileName = Path.GetFileName(sourcePath), FullPath = sourcePath };
            TargetSpecProps = new SpecProps { FileName = Path.GetFileName(targetPath), FullPath = targetPath };
        }

        /// <summary>Starts a new mapping: no items, no spec paths, no file.</summary>
        public void Clear()
        {
            Components.Items.Clear();
            SourceSpecProps = new SpecProps();
            TargetSpecProps = new SpecProps();
            _lastXmlPath = string.Empty;
            _isModified = false;
        }

        public MappingXmlFile Clone()
        {
            return new MappingXmlFile
            {
                Version = Version,
                SourceSpecProps = new SpecProps { FileName = SourceSpecProps.FileName, FullPath = SourceSpecProps.FullPath },
                TargetSpecProps = new SpecProps { FileName = TargetSpecProps.FileName, FullPath = TargetSpecProps.FullPath },
                Components = new MappingComponents
                {
                    Items = Components.Items.Select(item => new MappingItem
                    {
                        Source = item.Source?.Clone(),
                        Target = item.Target?.Clone(),
                        SizeMappings = item.SizeMappings?.ToList()
                    }).ToList()
                },
                _lastXmlPath = _lastXmlPath,
                _isLoaded = _isLoaded,
                _isModified = _isModified
            };
        }

        /// <summary>
        /// Writes the file to its last path; with saveAs, or with no path yet, the user picks one
        /// first. A cancelled pick writes nothing.
        /// </summary>
        public void GenerateXml(bool saveAs)
        {
            string path = saveAs || string.IsNullOrWhiteSpace(_lastXmlPath) ? AskXmlPath() : _lastXmlPath;
            if (string.IsNullOrWhiteSpace(path))
                return;

            using (var stream = new FileStream(path, FileMode.Create))
                new XmlSerializer(typeof(MappingXmlFile)).Serialize(stream, this);

            _lastXmlPath = path;
            _isModified = false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string AskXmlPath()
        {
            var dialog = new Microsoft.Win32.SaveFileDialog
            {
                Filter = "XML Files (*.xml)|*.xml",
                DefaultExt = ".xml",
                Title = "Save Mapping File",
            };
            return dialog.ShowDialog() == true ? dialog.FileName : null;
        }
    }
}
