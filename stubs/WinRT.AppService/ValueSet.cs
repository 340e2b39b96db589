// Stand-in for Windows.Foundation.Collections.ValueSet: the string-keyed set of values an app service message holds.
using System.Collections.Generic;

namespace Windows.Foundation.Collections
{
    public sealed class ValueSet : Dictionary<string, object>
    {
    }
}
