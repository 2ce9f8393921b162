/*
 * Supplies the TaskScheduler that UI-bound work is scheduled on.
 */
using System.Threading.Tasks;

namespace Dranetia.Phoenix.Common.Threading
{
    public interface ISchedulerFactory
    {
        TaskScheduler GetUIScheduler();
    }
}
