/*
 * Dependency links of an update as lists of Guid ids: what it requires, what requires it, and its
 * roots.
 */
namespace Torritix.Services.SupportAssist.DomainModel
{
    using System;
    using System.Collections.Generic;

    public class UpdateDependency
    {
        public List<Guid> Requires { get; set; }
        public List<Guid> RequiredBy { get; set; }
        public List<Guid> Roots { get; set; }
    }
}
