/*
 * Base for bindable objects. It raises PropertyChanged for one name or for several in turn, and
 * offers an empty Update that subclasses may override.
 */
using System.ComponentModel;

namespace SpecMap.Utils
{
    public class DataContextBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void FirePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void FirePropertiesChanged(params string[] propertyNames)
        {
            // A null array raises nothing. Otherwise each name is raised in the order given.
            if (propertyNames != null)
            {
                foreach (string propertyName in propertyNames)
                {
                    FirePropertyChanged(propertyName);
                }
            }
        }

        public virtual void Update() { }
    }
}
