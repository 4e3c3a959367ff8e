// Замена внешней сборки Core: вид сетевой службы LON.
namespace Core.Commands.Adapters
{
    public enum ServiceType
    {
        ACKN,
        UNACKD_RPT,
        UNACKD,
        REQUEST
    }
}
