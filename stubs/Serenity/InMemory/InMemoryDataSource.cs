// Stand-in for the video management server: a data source with recorded clips and an in-memory pixel search over them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dranetia.Serenity.Enums;
using Dranetia.Serenity.Interfaces;
using Dranetia.Serenity.Utils;

namespace Dranetia.Serenity.InMemory
{
    public class InMemoryDataSource : ISerDataSource
    {
        private readonly IReadOnlyList<(DateTime Start, DateTime End)> _clips;

        public InMemoryDataSource(IEnumerable<ISerDataInterface> dataInterfaces, IEnumerable<(DateTime Start, DateTime End)> clips)
        {
            DataInterfaces = dataInterfaces.ToList();
            _clips = clips.ToList();
        }

        public IEnumerable<ISerDataInterface> DataInterfaces { get; }

        public Task<ISerPixelSearch> CreateNewPixelSearch(int rows, int columns, DateTime startTime, DateTime endTime, IEnumerable<System.Windows.Int32Rect> searchZones)
        {
            var found = _clips
                .Where(c => c.Start >= startTime && c.End <= endTime)
                .Select(c => (ISerClip)new InMemoryClip(c.Start.ToString("o"), c.End.ToString("o")))
                .ToList();
            return Task.FromResult<ISerPixelSearch>(new InMemoryPixelSearch(found));
        }
    }

    public class InMemoryPixelSearch : ISerPixelSearch
    {
        private const int PageSize = 2;
        private readonly IReadOnlyList<ISerClip> _clips;
        private bool _isRefreshed;

        public InMemoryPixelSearch(IReadOnlyList<ISerClip> clips)
        {
            _clips = clips;
        }

        public Task<PageData<ISerClip>> GetFirstPageOfClipsAsync() => Task.FromResult(GetPage(0));

        public Task<PixelSearchStatus> RefreshStatus()
        {
            var status = _isRefreshed ? PixelSearchStatus.Complete : PixelSearchStatus.InProgress;
            _isRefreshed = true;
            return Task.FromResult(status);
        }

        public Task GetAllClipsAsync(Func<PageData<ISerClip>, bool> pageCallback)
        {
            for (var start = 0; start < _clips.Count && pageCallback(GetPage(start)); start += PageSize)
            {
            }

            return Task.CompletedTask;
        }

        public Task DeleteAsync() => Task.CompletedTask;

        private PageData<ISerClip> GetPage(int start)
        {
            var data = _clips.Skip(start).Take(PageSize).ToList();
            return new PageData<ISerClip> { Data = data, ItemsRetrieved = start + data.Count, TotalItems = _clips.Count };
        }
    }

    public class InMemoryClip : ISerClip
    {
        public InMemoryClip(string startTime, string endTime)
        {
            StartTime = startTime;
            EndTime = endTime;
        }

        public string StartTime { get; }

        public string EndTime { get; }
    }
}
