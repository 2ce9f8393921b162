/*
 * Owns one MJPEG data session whose creation begins in the constructor and is exposed as
 * CreateSessionTask, which ExecuteSessionAction and DeleteSession await before using the session.
 * IsDeleted becomes true after a successful delete or a failed creation. A deleted container never
 * recreates its session; the copy constructor instead builds a new one from the same interface,
 * clock, quality and last play parameter.
 */
using System;
using System.Threading.Tasks;
using NodaTime;
using Dranetia.Phoenix.Common.Logging;
using Dranetia.Phoenix.DataTypes.Enum;
using Dranetia.Phoenix.DataTypes.Extensions;
using Dranetia.Phoenix.DataTypes.Streaming;
using Dranetia.Serenity.Interfaces;
using Dranetia.Serenity.Resources;

namespace Dranetia.Phoenix.Services.Video
{
	public class SessionContainer
	{
		private readonly ISerDataInterface _dataInterface;
		private readonly IClock _clock;
		private readonly Quality _quality;
		private ISerDataSession _dataSession;
		private PlayParameter _lastRequestPlayParameter;

		public SessionContainer(ISerDataInterface dataInterface, IClock clock, Quality quality, PlayParameter playParam)
		{
			_dataInterface = dataInterface;
			_clock = clock;
			_quality = quality;
			_lastRequestPlayParameter = playParam;
			CreateSessionTask = Create(playParam);
		}

		public SessionContainer(SessionContainer containerToClone) :
			this(containerToClone._dataInterface, containerToClone._clock, containerToClone._quality, containerToClone._lastRequestPlayParameter)
		{
		}

		public Task CreateSessionTask { get; }
		public bool IsDeleted { get; private set; }

		public async Task ExecuteSessionAction(PlayParameter playParameter, Func<ISerDataSession, Task> sessionAction)
		{
			if (IsDeleted)
			{
				return;
			}
			
			// This is stored so that a clone made from this container starts from the latest
			// request.
			_lastRequestPlayParameter = playParameter;

			// Make sure the creation of the session has completed since that is likely getting called immediately after
			// constructing this instance. A failed creation leaves no session, so the container counts as deleted.
			try
			{
				await CreateSessionTask;
			}
			catch
			{
				IsDeleted = true;
				throw;
			}

			// If creation completed without a session, the action is skipped without any error.
			if (_dataSession != null)
			{
				await sessionAction(_dataSession);
			}
		}

		public async Task DeleteSession()
		{
			try
			{
				await CreateSessionTask;
				// IsDeleted is set only after DeleteAsync succeeds; if it throws, the error is
				// logged and rethrown and the container stays undeleted, so a later StopSession
				// tries again.
				if (_dataSession != null)
				{
					await _dataSession.DeleteAsync();
					_dataSession = null;
					IsDeleted = true;
				}
			}
			catch (Exception ex)
			{
				Log.Error($"Error deleting session", ex);
				throw;
			}
		}

		private async Task Create(PlayParameter param)
		{
			var sessionArgs = new SerNewMjpegDataSession
				{
					Quality = (int)_quality,
					YResolution = null,
					XResolution = null,
				};

			// Only non-live sessions get a Time, taken from the parameter's current playback time
			// on the clock; live sessions leave Time unset.
			if (param.IsLive() == false)
			{
				var utcTime = param.GetCurrentPlaybackTime(_clock).ToDateTimeUtc();
				Log.Debug($"Creating session at UTC time {utcTime}");
				sessionArgs.Time = utcTime;
			}
			else
			{
				Log.Debug($"Creating session at UTC time <<LIVE>>.");
			}
			_dataSession = await _dataInterface.CreateMjpegDataSession(sessionArgs);
		}
	}
}
