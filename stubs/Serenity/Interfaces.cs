// Stand-in for the interfaces of Serenity, the video management server's client library.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dranetia.Serenity.Enums;
using Dranetia.Serenity.Interfaces.Transport;
using Dranetia.Serenity.Resources;
using Dranetia.Serenity.Utils;

namespace Dranetia.Serenity.Interfaces
{
    public interface ISerDataSource
    {
        IEnumerable<ISerDataInterface> DataInterfaces { get; }

        Task<ISerPixelSearch> CreateNewPixelSearch(int rows, int columns, DateTime startTime, DateTime endTime, IEnumerable<System.Windows.Int32Rect> searchZones);
    }

    public interface ISerDataInterface
    {
        string EndPoint { get; }

        StreamProtocol Protocol { get; }

        bool IsMulticast { get; }

        Task<ISerDataSession> CreateMjpegDataSession(SerNewMjpegDataSession args);
    }

    public interface ISerDataSession
    {
        Uri DataLink { get; }

        bool IsLive { get; }

        double Speed { get; set; }

        DateTime Time { get; set; }

        Task GoLiveAsync();

        Task SaveAsync();

        Task DeleteAsync();
    }

    public interface ISerPixelSearch
    {
        Task<PageData<ISerClip>> GetFirstPageOfClipsAsync();

        Task<PixelSearchStatus> RefreshStatus();

        // The callback returns false to stop paging.
        Task GetAllClipsAsync(Func<PageData<ISerClip>, bool> pageCallback);

        Task DeleteAsync();
    }

    public interface ISerClip
    {
        string StartTime { get; }

        string EndTime { get; }
    }
}
