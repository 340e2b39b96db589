/*
 * Pairs a list of selected paths with a list of unselected paths.
 */
using System.Collections.Generic;

namespace Torritix.Services.SupportAssist.DomainModel.CDM
{
    public class CDMMigrationCommonFolder
    {
        public List<string> UnselectedPath { get; set; }
        public List<string> SelectedPath { get; set; }
    }
}
