/*
 * Holds one path fixed at construction, plus a settable copy command that the paths dialog view
 * model assigns.
 */
using SpecMap.Commands;

namespace SpecMap.Dialogs.Paths
{
    public class PathModel
    {
        private string _effectivePath = string.Empty;
        public MyICommand<string> CopyPath { get; set; }

        public PathModel(string path)
        {
            _effectivePath = path;
        }

        public string EffectivePath { get { return _effectivePath; } }
    }
}
