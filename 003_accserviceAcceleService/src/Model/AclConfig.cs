/*
 * Holds parsed ACL entries in three domain lists: BypssDomain, DLDomain and SIDomain.
 */
using System.Collections.Generic;

namespace accservice.AcceleService.Model
{
    public class AclConfig
    {
        public List<string> BypssDomain { get; set; }
        public List<string> DLDomain { get;set; }
        public List<string> SIDomain { get;set; }
    }
}
