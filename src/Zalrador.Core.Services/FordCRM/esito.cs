/*
 * Outcome codes numbered from zero, so default(esito) is OK.
 */
namespace Zalrador.Core.Services.FordCRM
{
    public enum esito
    {
        OK = 0,
        KO = 1,
        STOP = 2
    }
}
