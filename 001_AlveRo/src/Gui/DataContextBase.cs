/*
 * Base for view models that raises PropertyChanged for one name or several in turn; Update is an
 * overridable hook that does nothing here.
 */
using System.ComponentModel;


namespace AlveRo.Gui {
    
    public class DataContextBase : INotifyPropertyChanged{
        public event PropertyChangedEventHandler PropertyChanged;
        public void FirePropertyChanged(string name) {
            // The handler is read once, so the null check and the call use the same delegate.
            PropertyChangedEventHandler tmp = this.PropertyChanged;
            if (tmp != null) tmp(this, new PropertyChangedEventArgs(name));
        }
        public void FirePropertiesChanged(params string[] names) {
            if (names != null) foreach (string tmp in names) FirePropertyChanged(tmp);
        }
        public virtual void Update() { }
    }
}
