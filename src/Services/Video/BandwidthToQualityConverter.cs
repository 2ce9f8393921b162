/*
 * Maps a connection bandwidth setting to a quality value through a fixed lookup table, and falls
 * back to Quality.Ninety for any bandwidth the table does not contain.
 */
using System.Collections.Generic;
using Dranetia.Phoenix.DataTypes.Enum;

namespace Dranetia.Phoenix.Services.Video
{
	public class BandwidthToQualityConverter
	{
		/// <summary>
		/// Three and Ten map to Ninety, Fifty maps to Fifty, and OneHundred through Unlimited map
		/// to TwentyFive; nothing in this class adds to or changes the table after construction.
		/// </summary>
		private readonly Dictionary<ServerConnectionBandwidth, Quality> _bandwidthToQualityMap =
			new Dictionary<ServerConnectionBandwidth, Quality>
				{
					{ServerConnectionBandwidth.Three, Quality.Ninety},
					{ServerConnectionBandwidth.Ten, Quality.Ninety},
					{ServerConnectionBandwidth.Fifty, Quality.Fifty},
					{ServerConnectionBandwidth.OneHundred, Quality.TwentyFive},
					{ServerConnectionBandwidth.FiveHundred, Quality.TwentyFive},
					{ServerConnectionBandwidth.OneMega, Quality.TwentyFive},
					{ServerConnectionBandwidth.FiveMega, Quality.TwentyFive},
					{ServerConnectionBandwidth.Unlimited, Quality.TwentyFive}
				};

		public Quality ConvertBandwidthToQuality(ServerConnectionBandwidth bandwidth)
		{
			if (!_bandwidthToQualityMap.TryGetValue(bandwidth, out var quality))
			{
				quality = Quality.Ninety;
			}

			return quality;
		}
	}
}
