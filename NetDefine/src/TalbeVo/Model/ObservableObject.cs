using System;
using System.Linq.Expressions;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace TalbeVo.Model
{
    /// <summary>
    /// Provides the ability to notify clients that properties have changed
    /// </summary>
    [DataContract]
    public abstract class ObservableObject : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised when this object's property's have changed
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Lets subclasses read the event's delegate, which code outside the class can only add to
        /// or remove from.
        /// </summary>
        protected PropertyChangedEventHandler PropertyChangedHandler
        {
            get { return PropertyChanged; }
        }

        /// <summary>
        /// Calls are compiled in only when DEBUG is defined. It throws when the name is not a
        /// public property of the runtime type.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG"), System.Diagnostics.DebuggerStepThrough]
        public void VerifyPropertyName(string propertyName)
        {
            Type type = GetType();
            if (type.GetProperty(propertyName) == null)
                throw new ArgumentException("Property not found", propertyName);
        }

        protected virtual void RaisePropertyChanged(string propertyName)
        {
            // Copying first means a handler removed between the null check and the call cannot
            // leave a null delegate to invoke.
            var clone = PropertyChanged;
            if (clone != null)
            {
                clone(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        protected virtual void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            if (propertyExpression == null)
            {
                return;
            }

            var handler = PropertyChanged;
            if (handler != null)
            {

                var body = propertyExpression.Body as MemberExpression;

                var expression = body.Expression as ConstantExpression;

                // The sender is the instance the lambda reads the member from, as in "() => Prop";
                // this object when that is no constant (a static member, or one reached through a
                // field or local).
                handler(expression != null ? expression.Value : this, new PropertyChangedEventArgs(body.Member.Name));
            }
        }
    }
}
