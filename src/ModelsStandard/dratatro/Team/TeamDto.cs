/*
 * Wraps a list of Member entries, and Member itself declares no fields.
 */
using System.Collections.Generic;

namespace dratatro.umbraco.ModelsStandard.Team
{
    public class TeamDto
    {
        public List<Member> members { get; set; }
    }

    public class Member
    {
    }
}
