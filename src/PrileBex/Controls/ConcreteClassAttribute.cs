using System;

namespace PrileBex.Controls
{
    /// <summary>
    /// Attaches a concrete type to the class it decorates.
    /// </summary>
    /// <seealso cref="System.Attribute" />
    [AttributeUsage(AttributeTargets.Class)]
    internal sealed class ConcreteClassAttribute : Attribute
    {
        private readonly Type _concreteType;

        /// <summary>
        /// The type is stored as given. The attribute applies to classes only and, by default, once
        /// per class.
        /// </summary>
        public ConcreteClassAttribute(Type concreteType)
        {
            _concreteType = concreteType;
        }

        public Type ConcreteType
        {
            get { return _concreteType; }
        }

    }

}
