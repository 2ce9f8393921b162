/*
 * Runs one pixel search on a data source and gathers its result clips. Search creates the search,
 * pauses briefly, takes the first page, polls the status at 250 ms intervals until it reports
 * complete, and then pulls all clips. Every page passes through ClipPageCallback, which adds
 * unseen clips to Clips and forwards the raw page to the caller's callback. Cancel sets a token
 * that ends polling and makes the page callback return false. Delete waits for creation to finish
 * before removing the search.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using Dranetia.Phoenix.Common;
using Dranetia.Phoenix.Common.Logging;
using Dranetia.Phoenix.DataTypes.Enum;
using Dranetia.Serenity.Enums;
using Dranetia.Serenity.Interfaces;
using Dranetia.Serenity.Utils;

namespace Dranetia.Phoenix.Services.PixelSearch
{
    public class PixelSearchOperation : NotifyPropertyChangedBase
    {
        private static readonly TimeSpan GET_CLIPS_DELAY = TimeSpan.FromMilliseconds(100);
        private static readonly TimeSpan STATUS_REFRESH_DELAY = TimeSpan.FromMilliseconds(250);

        private readonly CancellationTokenSource _cancellationToken = new CancellationTokenSource();
        private readonly ISerDataSource _dataSource;

        private readonly int _rows;
        private readonly int _columns;
        private readonly DateTime _startTime;
        private readonly DateTime _endTime;
        private readonly IEnumerable<System.Windows.Int32Rect> _searchZones;
        private readonly Action<IEnumerable<ISerClip>> _clipPageCallback;

        private OperationStatus _status;
        private ISerPixelSearch _pixelSearch;
        private Task<ISerPixelSearch> _searchTask;

        public PixelSearchOperation(
            ISerDataSource dataSource,
            int rows,
            int columns,
            DateTime startTime,
            DateTime endTime,
            IEnumerable<System.Windows.Int32Rect> searchZones,
            Action<IEnumerable<ISerClip>> clipPageCallback)
        {
            _dataSource = dataSource ?? throw new ArgumentNullException(nameof(dataSource));
            _rows = rows;
            _columns = columns;
            _startTime = startTime;
            _endTime = endTime;
            _searchZones = searchZones;
            _clipPageCallback = clipPageCallback;
            Clips = new ObservableCollection<PixelSearchClip>();
        }

        public OperationStatus Status
        {
            get => _status;
            set => Set(ref _status, value);
        }

        public ObservableCollection<PixelSearchClip> Clips { get; }

        public async Task Search()
        {
            // An operation runs only once. After the first call _searchTask stays set, so any
            // later call throws, even after completion or failure.
            if (_searchTask != null)
            {
                throw new InvalidOperationException("Search is in progress or complete.");
            }

            try
            {
                Status = OperationStatus.InProgress;

                _searchTask = GetNewSearchTask();

                _pixelSearch = await _searchTask;

                await Task.Delay(GET_CLIPS_DELAY);

                // A cancel during creation or during the pause returns here, and the finally block
                // still marks the status Completed.
                if (_cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                var firstPage = await _pixelSearch.GetFirstPageOfClipsAsync();
                ClipPageCallback(firstPage);

                // Polling stops when RefreshStatus sees PixelSearchStatus.Complete, or on cancel.
                // A search that never completes keeps this loop running.
                while (Status != OperationStatus.Completed && !_cancellationToken.IsCancellationRequested)
                {
                    await Task.Delay(STATUS_REFRESH_DELAY);
                    await RefreshStatus();
                }

                // The full fetch runs only after a natural finish, so the first page is fetched
                // again.
                if (!_cancellationToken.IsCancellationRequested)
                {
                    await GetClips();
                }
            }
            finally
            {
                // Completed is set on success, cancel and exception alike, so Status alone cannot
                // tell these outcomes apart.
                Status = OperationStatus.Completed;
            }
        }

        public async Task Delete()
        {
            // Because Delete waits for creation first, a delete issued during creation still
            // removes the search once it exists. A creation failure is rethrown here.
            if (_searchTask != null)
            {
                await _searchTask;
            }
            if (_pixelSearch != null)
            {
                await _pixelSearch.DeleteAsync();
            }
        }

        public void Cancel()
        {
            _cancellationToken.Cancel();
        }

        private Task<ISerPixelSearch> GetNewSearchTask() =>
            _dataSource.CreateNewPixelSearch(_rows, _columns, _startTime, _endTime, _searchZones);

        private async Task<OperationStatus> RefreshStatus()
        {
            var searchStatus = await _pixelSearch.RefreshStatus();
            if (searchStatus == PixelSearchStatus.Complete)
            {
                Status = OperationStatus.Completed;
            }

            return Status;
        }

        private async Task GetClips()
        {
            await _pixelSearch.GetAllClipsAsync(ClipPageCallback);
        }

        private bool ClipPageCallback(PageData<ISerClip> page)
        {
            Log.Info($"Pixel search page received: {page.ItemsRetrieved}/{page.TotalItems}");
            foreach (var serClip in page.Data)
            {
                var clip = new PixelSearchClip(serClip);
                // Contains uses the start and end time equality, so a clip seen in the first page
                // and again in the full fetch is added only once.
                if (!Clips.Contains(clip))
                {
                    Clips.Add(clip);
                }
            }

            // The caller receives every page's raw clips, including ones already in Clips.
            _clipPageCallback.Invoke(page.Data);

            // Returns false once Cancel has been called. This value goes back to GetAllClipsAsync
            // for each page.
            return !_cancellationToken.IsCancellationRequested;
        }
    }
}
