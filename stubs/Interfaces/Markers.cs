// Replacement for the maker's framework (not served by any registry), written from how src/ uses it.
// Marker interfaces of the host: nothing here calls a member of them.
namespace SydeVia.Wattle3.DomainObjects.Interfaces
{
    public interface IDrivenObject
    {
    }

    public interface IDeferredReadyObject
    {
    }
}

namespace SydeVia.Wattle3.Infrastructures.Interfaces.Monitors
{
    public interface IInfrastructureMonitorDrivenObject
    {
    }

    public interface ISnapShotInfrastructureMonitorDrivenObject
    {
    }

    public interface IInfrastructureMonitorQueueProcessor
    {
    }

    public interface IInfrastructureMonitorScheduledService
    {
    }
}
