// Stand-in for the video management server: a camera's data interface that opens MJPEG sessions in memory.
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Dranetia.Serenity.Exceptions;
using Dranetia.Serenity.Interfaces;
using Dranetia.Serenity.Interfaces.Transport;
using Dranetia.Serenity.Resources;

namespace Dranetia.Serenity.InMemory
{
    public class InMemoryDataInterface : ISerDataInterface
    {
        private readonly List<InMemoryDataSession> _sessions = new List<InMemoryDataSession>();
        private readonly bool _liveAvailable;

        public InMemoryDataInterface(string endPoint, StreamProtocol protocol, bool isMulticast, bool liveAvailable = true)
        {
            EndPoint = endPoint;
            Protocol = protocol;
            IsMulticast = isMulticast;
            _liveAvailable = liveAvailable;
        }

        public string EndPoint { get; }

        public StreamProtocol Protocol { get; }

        public bool IsMulticast { get; }

        public IReadOnlyList<InMemoryDataSession> Sessions => _sessions;

        public Task<ISerDataSession> CreateMjpegDataSession(SerNewMjpegDataSession args)
        {
            var session = new InMemoryDataSession(new Uri($"{EndPoint}/mjpeg/{_sessions.Count + 1}"), args, _liveAvailable);
            _sessions.Add(session);
            return Task.FromResult<ISerDataSession>(session);
        }
    }

    public class InMemoryDataSession : ISerDataSession
    {
        private readonly bool _liveAvailable;

        public InMemoryDataSession(Uri dataLink, SerNewMjpegDataSession args, bool liveAvailable)
        {
            _liveAvailable = liveAvailable;
            DataLink = dataLink;
            Quality = args.Quality;
            Time = args.Time ?? default;
            Speed = 1;
            if (args.Time == null)
            {
                SwitchToLive();
            }
        }

        public Uri DataLink { get; }

        public int Quality { get; }

        public bool IsLive { get; private set; }

        public bool IsDeleted { get; private set; }

        public double Speed { get; set; }

        public DateTime Time { get; set; }

        public Task GoLiveAsync()
        {
            ThrowIfDeleted();
            SwitchToLive();
            return Task.CompletedTask;
        }

        public Task SaveAsync()
        {
            ThrowIfDeleted();
            IsLive = false;
            return Task.CompletedTask;
        }

        public Task DeleteAsync()
        {
            ThrowIfDeleted();
            IsDeleted = true;
            return Task.CompletedTask;
        }

        private void SwitchToLive()
        {
            if (!_liveAvailable)
            {
                throw new SerenityException(HttpStatusCode.Forbidden, SerenityCode.LiveStreamNotAvailable);
            }

            IsLive = true;
        }

        private void ThrowIfDeleted()
        {
            if (IsDeleted)
            {
                throw new SerenityException(HttpStatusCode.NotFound, SerenityCode.Unknown);
            }
        }
    }
}
