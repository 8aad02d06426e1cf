/*
 * A base collection for log views: it fills itself from web queries and keeps its items sorted by
 * the derived class's Comparer. A full refresh clears the list and inserts fetched items, skipping
 * duplicates. A partial refresh keeps the list and either merges a fetched item into its match or
 * inserts it in order. An optional DispatcherTimer calls the derived tick handler at
 * AutoUpdateFrequency.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace Evvofen.Logging.Helpers
{
	public abstract class ObservableLog<T> : ObservableCollection<T> where T : new()
	{
	    /// <summary>
	    /// A null timer means auto-update is off.
	    /// </summary>
	    private DispatcherTimer timer;

	    protected WebQuery<T> fullQuery;
		protected WebQuery<T> partialQuery;

        public ObservableLog(WebQuery<T> fullQuery)
			: this(fullQuery, null)
		{ }

		public ObservableLog(WebQuery<T> fullQuery, WebQuery<T> partialQuery)
		{
			// The default frequency is set before Reset. Derived constructors and initializers may
			// replace it, but only before AutoUpdate is turned on.
			AutoUpdateFrequency = TimeSpan.FromSeconds(10.0d);
			Reset(fullQuery, partialQuery);
		}

		public DateTime LastRefreshed { get; private set; }

		public bool AutoUpdate
		{
			get
			{
				return timer != null;
			}
			set
			{
				if (value)
				{
					if (timer != null)
						return;

					timer = new DispatcherTimer();
					// Exceptions are swallowed so that a failed fetch does not escape the
					// dispatcher. The timer keeps ticking and the next tick tries again.
					timer.Tick += async (o, args) =>
					{
					    try
					    {
					        await this.AutoUpdateTimerTicked();
					    }
					    catch (Exception)
					    {
					        // ignored
					    }
					};

                    // The interval is read only here, so a later change to AutoUpdateFrequency
                    // takes effect only after AutoUpdate is turned off and on again.
                    timer.Interval = AutoUpdateFrequency;
                    timer.Start();
				}
				else
				{
				    if (timer == null)
				        return;

                    timer.Stop();
                    timer = null;
				}
			}
		}

	    protected abstract Task AutoUpdateTimerTicked();

	    public TimeSpan AutoUpdateFrequency { get; set; }

		public async Task RefreshFullAsync()
		{
			await this.RefreshFullAsync(this.fullQuery);
		}

		public async Task RefreshFullAsync(WebQuery<T> query)
		{
			fullQuery = query;
			// Items are cleared before the fetch, so the list stays empty until the fetch
			// completes or if it throws; a fetch overtaken by a Reset adds nothing.
			this.Clear();
			await query.RefreshAsync();
			if (query == fullQuery)
				this.FullUpdate(query);
		}

		public async Task RefreshPartialAsync()
		{
			await this.RefreshPartialAsync(this.partialQuery);
		}

		public async Task RefreshPartialAsync(WebQuery<T> query)
		{
			// The query is stored first, so a later call with another query makes this one's
			// result be discarded below.
			partialQuery = query;
			await query.RefreshAsync();
			// Unlike a full refresh, the list is not cleared, so the existing items stay visible
			// while the fetch runs.
			if (query == partialQuery)
				this.PartialUpdate(query);
		}

		public void Reset(WebQuery<T> fullQuery)
		{
			Reset(fullQuery, null);
		}

		public void Reset(WebQuery<T> fullQuery, WebQuery<T> partialQuery)
		{
			this.fullQuery = fullQuery;
			this.partialQuery = partialQuery;
			// MinValue marks the list as never refreshed until an update completes.
			this.LastRefreshed = DateTime.MinValue;
			this.Clear();
		}

		/// <summary>
		/// Enumerating the query reads its fetched array. Each item goes to its sorted position,
		/// and items equal under Comparer are skipped.
		/// </summary>
		private void FullUpdate(IEnumerable<T> collection)
		{
			this.LastRefreshed = DateTime.Now;
			foreach (var item in collection)
			{
				// For example, with stored ids [1, 3], fetching 2 returns ~1, so 2 is inserted at
				// index 1. Fetching 3 finds index 2 and is skipped.
				var index = this.Items.BinarySearch(item, this.Comparer);
				if (index < 0)
					this.Items.Insert(~index, item);
			}

			// Items are inserted directly into Items, which raises no per-item events, so one
			// Reset notification is sent afterwards to make bindings reload.
			this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}

		private void PartialUpdate(IEnumerable<T> collection)
		{
			LastRefreshed = DateTime.Now;
			foreach (var item in collection)
			{
				// The binary search only works if Items is already sorted by this Comparer, which
				// holds because every insert goes to the position ~index.
				var index = Items.BinarySearch(item, Comparer);
				if (index >= 0)
					Merge(Items[index], item);
				else
					Items.Insert(~index, item);
			}

			this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}

		/// <summary>
		/// Derived classes override this to give the sort key. The default comparer orders T by its
		/// IComparable implementation.
		/// </summary>
		protected virtual Comparer<T> Comparer
		{
			get
			{
				return Comparer<T>.Default;
			}
		}

		/// <summary>
		/// By default a matched item is left unchanged.
		/// </summary>
		protected virtual void Merge(T current, T @new)
		{
			return;
		}
	}
}
