/*
 * Wraps a Catalog read from file for the catalog manager. It exposes the catalog's path, its file
 * name without extension, its components and two flags about its origin; Clone copies the flags
 * and wraps a cloned Catalog.
 */
using System.Collections.Generic;
using System.IO;
using SpecAPI;
using SpecMap.Utils;

namespace SpecMap.Dialogs.CatalogManager
{
    public class CatalogModel
    {
        private Catalog _catalog;
        private bool _isNewCatalog;
        private bool _isFromTarget;
        public bool IsFromTarget
        {
            get { return _isFromTarget; }
            set { _isFromTarget = value; }
        }
        public bool IsNewCatalog
        {
            get { return _isNewCatalog; }
            set { _isNewCatalog = value; }
        }
        public CatalogModel(Catalog catalog)
        {
            _catalog = catalog;
        }
        public string CatalogPath
        {
            get { return _catalog.GetPath(); }
        }
        public string CatalogName
        {
            // For a path ending in Steel.xml this gives Steel; both path properties are derived
            // from the Catalog on every read.
            get { return Path.GetFileNameWithoutExtension(_catalog.GetPath()); }
        }

        public List<SpecComponent> Components
        {
            get { return _catalog.GetComponents(); }
        }

        public CatalogModel Clone()
        {
            var clone = new CatalogModel(this._catalog.Clone())
            {
                _isFromTarget = _isFromTarget,
                _isNewCatalog = _isNewCatalog
            };
            return clone;
        }
    }
}
