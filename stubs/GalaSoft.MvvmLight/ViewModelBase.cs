// Stand-in for MvvmLight's ViewModelBase. Broadcast messages have no receiver in lantenor, so the broadcast flag changes nothing.
using System;
using System.Linq.Expressions;

namespace GalaSoft.MvvmLight
{
    public abstract class ViewModelBase : ObservableObject
    {
        protected bool Set<T>(string propertyName, ref T field, T newValue, bool broadcast)
        {
            return Set(propertyName, ref field, newValue);
        }

        public virtual void RaisePropertyChanged<T>(string propertyName, T oldValue, T newValue, bool broadcast)
        {
            RaisePropertyChanged(propertyName);
        }

        public virtual void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpression, T oldValue, T newValue, bool broadcast)
        {
            RaisePropertyChanged(GetPropertyName(propertyExpression));
        }
    }
}
