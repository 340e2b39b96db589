/*
 * Internal enums name the beginning or ending of a scope and a default or custom value gist.
 * Interfaces describe a named, resettable configuration property with a type, and the value it
 * returns with an optional default flag.
 */
using System;

namespace Torritix.Obviria.Configuration.Transform
{
    internal enum ScopeOccurence
    {
        Beginning,
        Ending
    }
}

namespace Torritix.Obviria.Configuration
{
    internal enum ValueGist
    {
        Default,
        Custom
    }

    internal interface IConfigProperty
    {
        string Name
        {
            get;
        }

        void Reset ();
        Type GetPropertyType ();

        IConfigValue GetValue ();

        void SetValue (object value);
    }

    internal interface IConfigValue
    {
        object Value
        {
            get;
        }

        bool? IsDefault
        {
            get;
        }
    }
}
