/*
 * Holds messenger topic summaries sorted newest first, with a loading flag that starts true.
 */
using System.Collections.Generic;
using System.Linq;
using ObsaLia.Models;
using ObsaLia.Utility;
using Maui.BindableProperty.Generator.Core;

namespace ObsaLia.ViewModels
{
	public partial class MessengerTopicsViewModel : BindableObject
	{
		[AutoBindable(DefaultValue = "true")]
		private readonly bool _isLoading;

		public ObservableRangeCollection<MessengerTopicSummary> TopicSummaries { get; } =
			new ObservableRangeCollection<MessengerTopicSummary>();

		public void LoadTopicSummaries(List<MessengerTopicSummary> topicSummaries)
		{
			TopicSummaries.Clear();
			// The list is cleared and refilled on every call, and equal timestamps keep their
			// input order.
			foreach(MessengerTopicSummary topicSummary in topicSummaries.OrderByDescending(ts => ts.MessageDateTime))
			{
				TopicSummaries.Add(topicSummary);
			}
		}
	}
}
