/*
 * Drives one MJPEG pull session and reports its failures to the IReceiveStreamMessages receiver.
 * Every session operation goes through CreateOrGetSession, which first swaps a deleted
 * SessionContainer for a fresh clone unless the controller is disposed. It then runs the given
 * action on the session and turns any exception into an error message instead of throwing. Play
 * changes the shared LastRequestedPlayParameter in place before acting, so a replacement session
 * starts where the last request pointed. Errors seen while pulling frames arrive separately
 * through OnErrorDuringFramePull, which reads a SerenityCode out of Forbidden responses.
 */
using System;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Functional.Option;
using NodaTime;
using Dranetia.Phoenix.Common.Extensions;
using Dranetia.Phoenix.Common.Logging;
using Dranetia.Phoenix.DataTypes.Enum;
using Dranetia.Phoenix.DataTypes.Extensions;
using Dranetia.Phoenix.DataTypes.Streaming;
using Dranetia.Phoenix.UI.Tucson.Core;
using Dranetia.Phoenix.UI.Tucson.Core.JpegPull;
using Dranetia.Phoenix.UI.Tucson.Core.Messages;
using Dranetia.Phoenix.UI.Tucson.Properties;
using Dranetia.Serenity.Exceptions;
using Dranetia.Serenity.Interfaces;
using Dranetia.Serenity.Interfaces.Transport;
using Dranetia.Serenity.Resources;

namespace Dranetia.Phoenix.Services.Video
{
	public class JpegPullController: IJpegPullController, IDisposable
	{
		private bool _isDisposed;
		private readonly object _lock = new object();
		private readonly IReceiveStreamMessages _messageReceiver;
		private readonly VideoInfo _videoInfo;
		private readonly ISerenitySerializer _serenitySerializer;
		private SessionContainer _sessionContainer;
		/// <summary>
		/// This is the same object the session container holds and clones from, and Play changes it
		/// through Update, so get-only does not make it constant.
		/// </summary>
		public PlayParameter LastRequestedPlayParameter { get; }

		public JpegPullController(
			ISerDataInterface dataInterface,
			IClock clock,
			PlayParameter playParameter,
			IReceiveStreamMessages messageReceiver,
			Quality quality,
			ISerenitySerializer serenitySerializer)
		{
			_messageReceiver = messageReceiver;
			// This must happen before the container is built, because the container starts
			// creating its session from this parameter right away.
			playParameter ??= PlayParameter.CreateLivePlayParameter(Settings.Default.LiveBuffer);

			_sessionContainer = new SessionContainer(dataInterface, clock, quality, playParameter);
			_videoInfo = new JpegPullVideoInfo(playParameter, dataInterface.EndPoint, messageReceiver);
			
			_serenitySerializer = serenitySerializer;
			LastRequestedPlayParameter = playParameter;
		}

		public async Task<string> FramePullUri()
		{
			Uri framePullUri = null;
			await CreateOrGetSession(session =>
				{
					framePullUri = session.DataLink;
					return Task.CompletedTask;
				});
			
			return framePullUri.ToUncorruptedString();
		}

		public Task Play(PlayParameter param)
		{
			// Updating the shared object first means a replacement container made in
			// CreateOrGetSession clones the new values and creates its session at the requested
			// position.
			LastRequestedPlayParameter.Update(param);

			return CreateOrGetSession(session =>
				{
					// Live requests never touch Speed or Time, and an already live session gets no
					// call at all.
					if (param.IsLive())
					{
						if (session.IsLive)
						{
							Log.Debug($"Stream {_videoInfo.VideoId} is already live.");
							return Task.CompletedTask;
						}

						Log.Debug($"Going live for {_videoInfo.VideoId}.");
						return session.GoLiveAsync();
					}

					// Speed and Time are both set before the single SaveAsync call.
					session.Speed = param.Speed;
					session.Time = param.Anchor.ToDateTimeUtc();

					Log.Debug($"Going to {param.Anchor} at {param.Speed} for {_videoInfo.VideoId}.");

					return session.SaveAsync();
				});
		}

		/// <summary>
		/// DeleteSession logs and rethrows its failures, so the returned task faults when deletion
		/// fails.
		/// </summary>
		public Task StopSession()
		{
			return _sessionContainer.IsDeleted
				? Task.CompletedTask
				: _sessionContainer.DeleteSession();
		}

		/// <summary>
		/// Deleting the session here means the next Play or FramePullUri call creates a new one
		/// through CreateOrGetSession.
		/// </summary>
		public Task EnterGap()
		{
			return StopSession();
		}

		private Task SendError(StreamError error)
		{
			return _messageReceiver.OnError(new BasicStreamErrorMessage(_videoInfo, error));
		}

		private async Task SendFatalError(StreamError error)
		{
			await SendError(error);
		}

		/// <summary>
		/// With CallerMemberName the sender becomes, for example,
		/// "JpegPullController.OnExceptionDuringSessionModification".
		/// </summary>
		private Task SendFatalHttpError(HttpStatusCode statusCode, [CallerMemberName] string caller = null)
		{
			var sender = $"{nameof(JpegPullController)}.{caller}";
			var message = new HttpErrorMessage(
				_videoInfo,
				HttpErrorMessage.Reasons.HttpFailure,
				Option.Create((int)statusCode),
				sender);
			
			return SendFatalHttpError(message);
		}

		private async Task SendFatalHttpError(HttpErrorMessage message)
		{
			await _messageReceiver.OnError(message);
		}

		/// <summary>
		/// The lock covers only the check and the swap, and the action runs outside it. Once
		/// disposed, a deleted container is kept, so ExecuteSessionAction returns without running
		/// the action.
		/// </summary>
		private async Task CreateOrGetSession(Func<ISerDataSession, Task> sessionAction)
		{
			lock (_lock)
			{
				if (!_isDisposed && _sessionContainer.IsDeleted)
				{
					// The old session was deleted so create a new session container that will immediately connect to a
					// session and properly handle returning relevant errors.
					_sessionContainer = new SessionContainer(_sessionContainer);
				}
			}

			SerenityException serException = null;
			Exception exception = null;
			try
			{
				await _sessionContainer.ExecuteSessionAction(LastRequestedPlayParameter, sessionAction);
			}
			catch (SerenityException ex)
			{
				serException = ex;
			}
			catch (AggregateException ex)
			{
				// Only the first inner exception is examined. If it is a SerenityException it
				// takes the same path as a direct one; otherwise that inner exception is used, or
				// the aggregate itself when it has none.
				var innerEx = ex.InnerExceptions.FirstOrDefault();
				serException = innerEx as SerenityException;

				if (serException == null)
				{
					exception = innerEx ?? ex;
				}
			}
			catch (Exception ex)
			{
				exception = ex;
			}

			// Nothing is rethrown; failures reach callers only as messages sent to the receiver.
			if (serException != null)
			{
				await OnExceptionDuringSessionModification(serException);
			}
			else if (exception != null)
			{
				Log.DebugException("Sending error to cell due to exception.", exception);
				await SendFatalError(StreamError.General);
			}
		}

		/// <summary>
		/// Forbidden with SystemBusy is dropped silently, and NotFound always becomes an HTTP error
		/// whatever its code. LiveStreamNotAvailable and EventPositionNotAvailable become stream
		/// errors, and any other case becomes an HTTP error carrying the status code.
		/// </summary>
		private Task OnExceptionDuringSessionModification(SerenityException ex)
		{
			Log.DebugException($"Exception during mjpeg streaming: {ex.HttpCode}", ex);

			// When dragging scrubber sometimes lots of 'conflict' errors occur, we don't want to display them
			// as they are requested and setup "incorrectly" by design through the drag.
			if (ex.HttpCode == HttpStatusCode.Forbidden && ex.Code == SerenityCode.SystemBusy)
			{
				return Task.CompletedTask;
			}

			LogErrorFromHttpCode(ex.HttpCode);

			if (ex.HttpCode == HttpStatusCode.NotFound)
			{
				return SendFatalHttpError(ex.HttpCode);
			}

			return ex.Code switch
			{
				SerenityCode.LiveStreamNotAvailable => SendFatalError(StreamError.LiveStreamNotAvailable),
				SerenityCode.EventPositionNotAvailable => SendFatalError(StreamError.EventStreamFrameNotAvailable),
				_ => SendFatalHttpError(ex.HttpCode)
			};
		}

		private void LogErrorFromHttpCode(HttpStatusCode code)
		{
			Log.Debug($"Sending error to cell due to {nameof(SerenityException)} {(int) code}({code})");
		}

		/// <summary>
		/// SystemBusy is ignored. FrameNotFound becomes EventStreamFrameNotAvailable while paused
		/// and NoVideo otherwise, and every other code, including Unknown, forwards the original
		/// message unchanged.
		/// </summary>
		public async Task OnErrorDuringFramePull(HttpErrorMessage message)
		{
			var serenityCode = GetSerenityCodeFromErrorMessage(message);

			switch (serenityCode)
			{
				// These are weird just to match older behavior as much as possible.
				case SerenityCode.SystemBusy:
					break;
				case SerenityCode.FrameNotFound:
					if (LastRequestedPlayParameter.IsPaused())
					{
						await SendFatalError(StreamError.EventStreamFrameNotAvailable);
					}
					else
					{
						await SendError(StreamError.NoVideo);
					}

					break;
				default:
					await SendFatalHttpError(message);
					break;
			}
		}

		private SerenityCode GetSerenityCodeFromErrorMessage(HttpErrorMessage message)
		{
			// Only Forbidden responses have their DebugInfo parsed; a failed parse is logged and
			// yields Unknown, so the message is forwarded as is.
			if (message.StatusCode != (int)HttpStatusCode.Forbidden)
			{
				return SerenityCode.Unknown;
			}

			try
			{
				var error = _serenitySerializer.DeserializeError(message.DebugInfo);
				return error.Code;
			}
			catch (Exception ex)
			{
				Log.WarnException(ex);
				return SerenityCode.Unknown;
			}
		}

		public void Dispose()
		{
			// The flag is set under the lock so a concurrent CreateOrGetSession cannot swap in a
			// new container afterwards; the stop is started and not awaited.
			lock (_lock)
			{
				_isDisposed = true;
			}

			StopSession().RunAsync();
		}
	}
}
