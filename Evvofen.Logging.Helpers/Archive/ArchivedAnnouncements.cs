/*
 * Keeps the archive of announcement plays from a given number of past minutes. Each service
 * announcement is flattened into one Announcement2 row per activation, so one announcement played
 * twice gives two rows sharing AnnouncementId. The class supplies a comparer on AnnouncementId
 * then PlayInstanceId and a merge that copies only the end time. Timer ticks use the partial
 * query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Evvofen.Logging.Helpers.Archive
{
	public class ArchivedAnnouncements : ObservableLog<Announcement2>
	{
		private Comparer<Announcement2> comparer;
		private const string COMPRESSION_TAG = @"&compression=gzip";
		private const string ADDRESS_FORMAT = @"http://{0}/log/announcements?minutes={1}{2}";
		public ArchivedAnnouncements(Announcement2CustomQuery fullQuery, Announcement2CustomQuery partialQuery) : base(fullQuery, partialQuery)
		{
			// Orders by AnnouncementId and breaks ties with PlayInstanceId, so two plays of one
			// announcement stay distinct.
			comparer = Comparer<Announcement2>.Create((a, b) =>
			{
				int c = a.AnnouncementId.CompareTo(b.AnnouncementId);
				if (c == 0)
				{
					c = a.PlayInstanceId.CompareTo(b.PlayInstanceId);
				}
				return c;
			});
		}
		protected override Comparer<Announcement2> Comparer { get { return comparer; } }
		protected override void Merge(Announcement2 current, Announcement2 @new)
		{
			current.EndedTime = @new.EndedTime;
		}
		protected override async Task AutoUpdateTimerTicked()
		{
			await RefreshPartialAsync();
		}
		public static Announcement2CustomQuery BuildQuery(string logSource, int fetchMinutes, bool useCompression)
		{
			return new Announcement2CustomQuery(new Uri(string.Format(ADDRESS_FORMAT, logSource, fetchMinutes, useCompression ? COMPRESSION_TAG : string.Empty)), useCompression);
		}
	}
	public class Announcement2
	{
		public Guid AnnouncementId { get; set; }
		public Guid PlayInstanceId { get; set; }
		public string Description { get; set; }
		public string AnncType { get; set; }
		public DateTime? RoutedTime { get; set; }
		public DateTime? EndedTime { get; set; }
		public string DesiredZones { get; set; }
		public string ActiveZones { get; set; }
	}
	public class Announcement2CustomQuery : LogWebQuery<Announcement2>
	{
		public Announcement2CustomQuery(Uri logAddress) : this(logAddress, false) { }
		public Announcement2CustomQuery(Uri logAddress, bool compressedLog) : base(logAddress, compressedLog) { }
		protected override Announcement2[] Deserialize(string fetchedResponse)
		{
			return Deserialize<Service.Announcement[]>(fetchedResponse).SelectMany(annc => annc.ActivationCollection, (annc, act) =>
				new Announcement2 {
					AnnouncementId = annc.AnnouncementId,
					PlayInstanceId = act.PlayInstanceId,
					Description = MeaningfulDescription(annc.Type),
					AnncType = annc.Type,
					RoutedTime = act.RoutedTime,
					EndedTime = act.EndedTime,
					DesiredZones = annc.DesiredZones,
					ActiveZones = act.ActiveZones,
				}).ToArray();
		}
		/// <summary>
		/// Maps the three known type codes to readable labels; any other value, null included, is
		/// returned as is.
		/// </summary>
		private string MeaningfulDescription(string anncType)
		{
			switch (anncType)
			{
				case "PrerecordedAlarm":
					return "Pre-recorded Alarm";
				case "Prerecorded":
					return "Pre-recorded Message";
				case "Live":
					return "Live Announcement";
				default:
					return anncType;
			}
		}
	}
}
