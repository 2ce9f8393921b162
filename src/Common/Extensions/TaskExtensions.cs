/*
 * Lets a task run without being awaited: the async void method awaits it and logs any exception
 * instead of leaving it unobserved.
 */
using System;
using System.Threading.Tasks;
using Dranetia.Phoenix.Common.Logging;

namespace Dranetia.Phoenix.Common.Extensions
{
    public static class TaskExtensions
    {
        public static async void RunAsync(this Task task)
        {
            try
            {
                await task;
            }
            catch (Exception ex)
            {
                Log.Error("Background task failed", ex);
            }
        }
    }
}
