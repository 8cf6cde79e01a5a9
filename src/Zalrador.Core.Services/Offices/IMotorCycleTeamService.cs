/*
 * Declares one read returning the TeamDto.
 */
using dratatro.umbraco.ModelsStandard.Team;

namespace Zalrador.Core.Services.Offices
{
    public interface IMotorCycleTeamService
    {
        TeamDto GetTeams();
    }
}
