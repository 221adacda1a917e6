using System.Collections.Generic;
using System.Linq;

namespace SpecAPI
{
    /// <summary>The components of one spec file; TallavanExtensions.ReadSpecFile fills them.</summary>
    public class Spec
    {
        public List<SpecComponent> Components { get; set; } = new List<SpecComponent>();
    }

    /// <summary>The components of one catalog file and its path; TallavanExtensions.ReadCatalogFile builds it.</summary>
    public class Catalog
    {
        private readonly List<SpecComponent> _components = new List<SpecComponent>();
        private readonly string _path = string.Empty;

        public Catalog() { }

        public Catalog(List<SpecComponent> components, string path)
        {
            _components = components;
            _path = path;
        }

        public string GetPath() => _path;

        public List<SpecComponent> GetComponents() => _components;

        public Catalog Clone() => new Catalog(_components.Select(component => component.Clone()).ToList(), _path);
    }
}
