// Stand-in for the data types, errors and preferences of Serenity, the video management server's client library.
using System;
using System.Collections.Generic;
using System.Net;
using Dranetia.Phoenix.DataTypes.Enum;
using Dranetia.Serenity.Resources;

namespace Dranetia.Serenity.Interfaces.Custom
{
    public interface ISerPhxUserPreferences
    {
        Dictionary<PhoenixAction, List<string>> KeyboardShortcuts { get; }
    }

    public class SerPhxUserPreferences : ISerPhxUserPreferences
    {
        public Dictionary<PhoenixAction, List<string>> KeyboardShortcuts { get; set; }
    }
}

namespace Dranetia.Serenity.Interfaces.Transport
{
    public enum StreamProtocol
    {
        STREAM_PROTOCOL_RTP_UNICAST,
        STREAM_PROTOCOL_JPEG_UNICAST
    }

    public interface ISerenitySerializer
    {
        SerError DeserializeError(string json);
    }
}

namespace Dranetia.Serenity.Resources
{
    public enum SerenityCode
    {
        Unknown,
        SystemBusy,
        LiveStreamNotAvailable,
        EventPositionNotAvailable,
        FrameNotFound
    }

    public class SerNewMjpegDataSession
    {
        public int Quality { get; set; }

        public int? XResolution { get; set; }

        public int? YResolution { get; set; }

        public DateTime? Time { get; set; }
    }

    public class SerError
    {
        public SerenityCode Code { get; set; }
    }
}

namespace Dranetia.Serenity.Exceptions
{
    public class SerenityException : Exception
    {
        public SerenityException(HttpStatusCode httpCode, SerenityCode code) : base($"{(int)httpCode} {code}")
        {
            HttpCode = httpCode;
            Code = code;
        }

        public HttpStatusCode HttpCode { get; }

        public SerenityCode Code { get; }
    }
}

namespace Dranetia.Serenity.Enums
{
    public enum PixelSearchStatus
    {
        InProgress,
        Complete
    }
}

namespace Dranetia.Serenity.Utils
{
    public class PageData<T>
    {
        public int ItemsRetrieved { get; set; }

        public int TotalItems { get; set; }

        public IReadOnlyList<T> Data { get; set; }
    }
}
