/*
 * Manages a device session and the device's list of installed apps, passing each public call
 * through Invoke to a private core method. BeginSession and EndSession keep a nesting counter. The
 * outermost begin posts notifications and creates and locks two files through an AfcClient, and
 * the matching outermost end unlocks, closes and deletes them. GetApps fills appCache once from
 * AMDeviceLookupApplications and returns a copy, and FindApp looks up entries in it.
 * HandleStateChange receives device notifications and either raises the Ready, Connected and
 * Disconnected events or, for three app notifications, compares the device list with the cache.
 */
using Common.Core;
using Common.Core.Logging;
using Common.WinInterop;
using System.Collections.Generic;
using System.IO;
using System.Threading;


namespace App.Data
{

	public sealed partial class DeviceInfo
	{
		/// <summary>
		/// Any notification not listed here is only logged. Event17, Event18 and Event19 are the
		/// ones LoadApps subscribes to, and each starts an incremental reload of appCache.
		/// </summary>
		private void HandleStateChange(NotificationProxy.DeviceNotification notification)
		{
			Logger.Log(StringTable.Get(1910) + notification, LogMessageLevel.Debug);
			switch (notification)
			{
				case NotificationProxy.DeviceNotification.Event01:
					this.RaiseReady();
					break;
				case NotificationProxy.DeviceNotification.Event03:
					this.RaiseDisconnected();
					break;
				case NotificationProxy.DeviceNotification.Event02:
					this.RaiseConnected();
					break;
				case NotificationProxy.DeviceNotification.Event17:
				case NotificationProxy.DeviceNotification.Event18:
				case NotificationProxy.DeviceNotification.Event19:
					this.TryReload();
					break;
			}
		}

		public bool IsReady
		{
			get
			{
				return this.Invoke<bool>(new Func<bool>(this.HasOpenSession));
			}
		}

		/// <summary>
		/// Each true result raises sessionDepth by one, so it must be matched by exactly one
		/// EndSession call.
		/// </summary>
		public bool BeginSession()
		{
			return this.Invoke<bool>(new Func<bool>(this.TryBeginSession));
		}

		/// <summary>
		/// At depth zero, the work only goes on if posting Post01 succeeds, and Post04 and Post02
		/// bracket the file work. If no AfcClient is found for the category, flag keeps the true
		/// result of Post01, so the session still counts as begun with no files held.
		/// </summary>
		private bool TryBeginSession()
		{
			bool flag;
			// sessionDepth counts nested sessions. When a session is already open, the call only adds
			// one more level and touches neither the device nor the files.
			if (this.sessionDepth != 0)
			{
				flag = true;
			}
			else
			{
				try
				{
					// A null watcher makes the start fail before anything is posted.
					NotificationProxy proxy = this.GetWatcher();
					if (proxy != null)
					{
						proxy.ObserveNotification(NotificationProxy.DeviceNotification.Event01);
						proxy.ObserveNotification(NotificationProxy.DeviceNotification.Event03);
						proxy.ObserveNotification(NotificationProxy.DeviceNotification.Event02);
						flag = proxy.PostNotification(NotificationProxy.PostedNotification.Post01);
						if (flag)
						{
							proxy.PostNotification(NotificationProxy.PostedNotification.Post04);
							string category = StringTable.Get(1040);
							AfcClient client;
							// ResolveEntry is tried only when FindEntry returns null.
							if ((client = FindEntry(category)) != null || (client = ResolveEntry(category)) != null)
							{
								string stateFileName = StringTable.Get(2042);
								string indexFileName = StringTable.Get(2097);
								AfcFile stateFile = client.OpenFile(stateFileName, FileAccess.ReadWrite, FileShare.None, FileMode.Create);
								// The state file must be created and locked before the second file
								// is opened. A failure at either step leaves flag false, so the
								// counter is not raised; the files already opened are closed.
								flag = stateFile != null && stateFile.Lock(true);
								if (flag)
								{
									AfcFile lockFile = client.OpenFile(indexFileName, FileAccess.ReadWrite, FileShare.None, FileMode.Create);
									flag = lockFile != null && lockFile.Lock(true);
									if (flag)
									{
										// Both fields are set together, and only after both files
										// are locked. EndSessionCore needs both to be non-null and
										// open before it releases them.
										this.currentState = stateFile;
										this.indexFile = lockFile;
									}
									else if (lockFile != null)
									{
										client.CloseFile(lockFile);
									}
								}
								if (!flag && stateFile != null)
								{
									client.CloseFile(stateFile);
								}
							}
							proxy.PostNotification(NotificationProxy.PostedNotification.Post02);
						}
					}
					else
					{
						flag = false;
					}
				}
				catch
				{
					// Any exception counts as a failed start and leaves sessionDepth unchanged.
					flag = false;
				}
			}
			// A nested call reaches here with flag already true, so depth goes from 1 to 2. A
			// first success goes from 0 to 1.
			if (flag)
			{
				this.sessionDepth++;
			}
			return flag;
		}

		public void EndSession()
		{
			this.Invoke(new Action(this.EndSessionCore));
		}

		/// <summary>
		/// At depth zero it does nothing, so extra calls never make the counter negative. Only the
		/// call that brings the depth to zero releases the files and posts Post03.
		/// </summary>
		public void EndSessionCore()
		{
			if (this.sessionDepth > 0)
			{
				this.sessionDepth--;
				if (this.sessionDepth == 0)
				{
					// The depth is already lowered before this block, so it still reaches zero
					// even if cleanup throws and the exception is swallowed.
					try
					{
						// If either file is null or already closed, the release is skipped and
						// both fields keep their values.
						if (this.currentState != null && this.indexFile != null && !this.currentState.IsClosed && !this.indexFile.IsClosed)
						{
							this.currentState.Unlock();
							this.indexFile.Unlock();
							AfcClient client = FindEntry(StringTable.Get(1040));
							// Without a client the files are neither closed nor deleted, but the
							// fields are still cleared below. Each file is closed before its path
							// is deleted.
							if (client != null)
							{
								client.CloseFile(this.currentState);
								client.DeleteEntry(this.currentState.Path);
								client.CloseFile(this.indexFile);
								client.DeleteEntry(this.indexFile.Path);
							}
							this.currentState = null;
							this.indexFile = null;
						}
						NotificationProxy proxy = this.GetWatcher();
						if (proxy != null)
						{
							proxy.PostNotification(NotificationProxy.PostedNotification.Post03);
						}
					}
					catch
					{
					}
				}
			}
		}

		/// <summary>
		/// Each accessor swaps the delegate with CompareExchange in a loop. If another thread
		/// changed the field between the read and the exchange, the returned value differs from
		/// previous, and the combine or remove is redone on that newer value, so no concurrent
		/// change is lost.
		/// </summary>
		public event Action Connected
		{
			add
			{
				Action current = this.connectedHandlers;
				while (true)
				{
					Action previous = current;
					Action updated = (Action)System.Delegate.Combine(previous, value);
					current = Interlocked.CompareExchange<Action>(ref this.connectedHandlers, updated, previous);
					if (current == previous)
					{
						break;
					}
				}
			}
			remove
			{
				Action current = this.connectedHandlers;
				while (true)
				{
					Action previous = current;
					Action updated = (Action)System.Delegate.Remove(previous, value);
					current = Interlocked.CompareExchange<Action>(ref this.connectedHandlers, updated, previous);
					if (current == previous)
					{
						break;
					}
				}
			}
		}

		private void RaiseConnected()
		{
			// Copying the field to a local first means a concurrent remove that sets the field to
			// null after the check cannot cause a call on null.
			Action handler = this.connectedHandlers;
			if (handler != null)
			{
				handler();
			}
		}

		/// <summary>
		/// Same lock-free add and remove pattern as Connected.
		/// </summary>
		public event Action Disconnected
		{
			add
			{
				Action current = this.disconnectedHandlers;
				while (true)
				{
					Action previous = current;
					Action updated = (Action)System.Delegate.Combine(previous, value);
					current = Interlocked.CompareExchange<Action>(ref this.disconnectedHandlers, updated, previous);
					if (current == previous)
					{
						break;
					}
				}
			}
			remove
			{
				Action current = this.disconnectedHandlers;
				while (true)
				{
					Action previous = current;
					Action updated = (Action)System.Delegate.Remove(previous, value);
					current = Interlocked.CompareExchange<Action>(ref this.disconnectedHandlers, updated, previous);
					if (current == previous)
					{
						break;
					}
				}
			}
		}

		private void RaiseDisconnected()
		{
			Action handler = this.disconnectedHandlers;
			if (handler != null)
			{
				handler();
			}
		}

		/// <summary>
		/// Same lock-free add and remove pattern as Connected.
		/// </summary>
		public event Action Ready
		{
			add
			{
				Action current = this.onReady;
				while (true)
				{
					Action previous = current;
					Action updated = (Action)System.Delegate.Combine(previous, value);
					current = Interlocked.CompareExchange<Action>(ref this.onReady, updated, previous);
					if (current == previous)
					{
						break;
					}
				}
			}
			remove
			{
				Action current = this.onReady;
				while (true)
				{
					Action previous = current;
					Action updated = (Action)System.Delegate.Remove(previous, value);
					current = Interlocked.CompareExchange<Action>(ref this.onReady, updated, previous);
					if (current == previous)
					{
						break;
					}
				}
			}
		}

		private void RaiseReady()
		{
			Action handler = this.onReady;
			if (handler != null)
			{
				handler();
			}
		}

		/// <summary>
		/// The caller gets a new dictionary, so adding or removing keys does not change appCache,
		/// but the AppInfo objects are shared. The result is null when no cache could be loaded.
		/// </summary>
		public Dictionary<string, AppInfo> GetApps()
		{
			return this.Invoke<Dictionary<string, AppInfo>>(new Func<Dictionary<string, AppInfo>>(this.LoadApps));
		}

		/// <summary>
		/// Loads only while appCache is null. It subscribes to the three app notifications first,
		/// so that later changes arrive through HandleStateChange and TryReloadCore keeps the cache
		/// current.
		/// </summary>
		private Dictionary<string, AppInfo> LoadApps()
		{
			if (this.appCache == null)
			{
				NotificationProxy proxy = this.GetWatcher();
				if (proxy != null)
				{
					proxy.ObserveNotification(NotificationProxy.DeviceNotification.Event17);
					proxy.ObserveNotification(NotificationProxy.DeviceNotification.Event18);
					proxy.ObserveNotification(NotificationProxy.DeviceNotification.Event19);
				}
				// If verification fails, appCache stays null and the next call tries again.
				if (this.TryVerifyCore())
				{
					DeviceHandle handle = this.ActiveHandle;
					Dictionary<object, object> options = new Dictionary<object, object>
					{
						{
							StringTable.Get(2164),
							StringTable.Get(2195)
						}
					};
					System.IntPtr value;
					// A nonzero status, or a conversion that yields null, also leaves appCache
					// null.
					if (AMDeviceLookupApplications(handle, CoreFoundation.CreateCFDictionaryFromIDictionary(options), out value) == 0)
					{
						Dictionary<string, object> dictionary = CoreFoundation.CFDictionaryToStringDictionary(value, true);
						if (dictionary != null)
						{
							// Entries that ParseApp rejects are skipped, so the cache can hold
							// fewer items than the capacity. If all are rejected, the cache is
							// empty but not null, and no retry happens.
							this.appCache = new Dictionary<string, AppInfo>(dictionary.Count);
							using (Dictionary<string, object>.Enumerator enumerator = dictionary.GetEnumerator())
							{
								while (enumerator.MoveNext())
								{
									KeyValuePair<string, object> current = enumerator.Current;
									Dictionary<object, object> properties = current.Value as Dictionary<object, object>;
									AppInfo app = this.ParseApp(current.Key, properties);
									if (app != null)
									{
										this.appCache[current.Key] = app;
									}
								}
							}
						}
					}
					// DisconnectCore runs after every successful verification, even when the
					// lookup fails.
					this.DisconnectCore();
				}
			}
			if (this.appCache != null)
			{
				return new Dictionary<string, AppInfo>(this.appCache);
			}
			return null;
		}

		/// <summary>
		/// Returns null unless properties holds the same key and value that LoadApps passes as its
		/// lookup option. Missing or empty strings become null fields.
		/// </summary>
		private AppInfo ParseApp(string appId, Dictionary<object, object> properties)
		{
			AppInfo result = null;
			object obj;
			string text;
			if (properties != null && properties.TryGetValue(StringTable.Get(2164), out obj) && !string.IsNullOrEmpty(text = obj as string) && text == StringTable.Get(2195))
			{
				object obj2;
				string name;
				if (!properties.TryGetValue(StringTable.Get(2204), out obj2) || string.IsNullOrEmpty(name = obj2 as string))
				{
					name = null;
				}
				object obj3;
				string displayName;
				// Display name is taken from the first of two keys with a non-empty string, then
				// from name, then from appId. Example: neither key is present and name is null, so
				// displayName equals appId.
				if ((!properties.TryGetValue(StringTable.Get(2241), out obj3) || string.IsNullOrEmpty(displayName = obj3 as string))
					&& (!properties.TryGetValue(StringTable.Get(2280), out obj3) || string.IsNullOrEmpty(displayName = obj3 as string)))
				{
					displayName = name ?? appId;
				}
				object obj4;
				string version;
				if (!properties.TryGetValue(StringTable.Get(2305), out obj4) || string.IsNullOrEmpty(version = obj4 as string))
				{
					version = null;
				}
				object obj5;
				string shortVersion;
				if (!properties.TryGetValue(StringTable.Get(2324), out obj5) || string.IsNullOrEmpty(shortVersion = obj5 as string))
				{
					shortVersion = null;
				}
				object obj6;
				object[] values;
				string[] tags = null;
				// Tags are read only when the value is an object array, and non-string or empty
				// elements are dropped: {"a", 5, ""} gives {"a"}. A missing key leaves tags null
				// rather than an empty array.
				if (properties.TryGetValue(StringTable.Get(2333), out obj6) && (values = obj6 as object[]) != null)
				{
					List<string> list = new List<string>(values.Length);
					for (int i = 0; i < values.Length; i++)
					{
						string item;
						if (!string.IsNullOrEmpty(item = values[i] as string))
						{
							list.Add(item);
						}
					}
					tags = list.ToArray();
				}
				result = new AppInfo(this, appId)
				{
					DisplayName = displayName,
					Version = version,
					ShortVersion = shortVersion,
					Name = name,
					Tags = tags
				};
			}
			return result;
		}

		public AppInfo FindApp(string appId)
		{
			return this.Invoke<AppInfo, string>(new Func<AppInfo, string>(this.FindAppCore), appId);
		}

		/// <summary>
		/// A null or empty id returns null without loading. Calling LoadApps directly keeps the
		/// work inside the current Invoke, and the lookup runs on a copy.
		/// </summary>
		private AppInfo FindAppCore(string appId)
		{
			AppInfo result;
			if (!string.IsNullOrEmpty(appId))
			{
				Dictionary<string, AppInfo> dictionary;
				if ((dictionary = this.LoadApps()) == null || !dictionary.TryGetValue(appId, out result))
				{
					result = null;
				}
			}
			else
			{
				result = null;
			}
			return result;
		}

		private bool TryReload()
		{
			return this.Invoke<bool>(new Func<bool>(this.TryReloadCore));
		}

		/// <summary>
		/// Without a cache it falls back to a full LoadApps and reports whether a cache was built.
		/// Otherwise it compares the fresh device list with the cached one.
		/// </summary>
		private bool TryReloadCore()
		{
			bool result;
			if (this.appCache != null)
			{
				if (this.TryVerifyCore())
				{
					DeviceHandle handle = this.ActiveHandle;
					Dictionary<object, object> options = new Dictionary<object, object>
					{
						{
							StringTable.Get(2164),
							StringTable.Get(2195)
						}
					};
					System.IntPtr value;
					if (AMDeviceLookupApplications(handle, CoreFoundation.CreateCFDictionaryFromIDictionary(options), out value) != 0)
					{
						result = false;
					}
					else
					{
						Dictionary<string, object> dictionary = CoreFoundation.CFDictionaryToStringDictionary(value, true);
						if (dictionary == null)
						{
							result = false;
						}
						else
						{
							// Cached apps missing from the device list are marked removed and
							// raise a change once. The IsRemoved check stops repeat events, and
							// the entries stay in the cache.
							using (Dictionary<string, AppInfo>.Enumerator enumerator = this.appCache.GetEnumerator())
							{
								while (enumerator.MoveNext())
								{
									KeyValuePair<string, AppInfo> current = enumerator.Current;
									if (!dictionary.ContainsKey(current.Key) && !current.Value.IsRemoved)
									{
										current.Value.MarkRemoved();
										Logger.Log(StringTable.Get(2368) + current.Value.AppIdentifier, LogMessageLevel.Debug);
										this.RaiseChanged(current.Value);
									}
								}
							}
							using (Dictionary<string, object>.Enumerator enumerator2 = dictionary.GetEnumerator())
							{
								while (enumerator2.MoveNext())
								{
									KeyValuePair<string, object> current2 = enumerator2.Current;
									// Keys already cached, including ones marked removed, are
									// skipped, so this pass only adds entries and never replaces
									// or updates an existing AppInfo.
									if (!this.appCache.ContainsKey(current2.Key))
									{
										Dictionary<object, object> properties = current2.Value as Dictionary<object, object>;
										AppInfo app = this.ParseApp(current2.Key, properties);
										if (app != null)
										{
											this.appCache[current2.Key] = app;
											Logger.Log(StringTable.Get(2510) + app.AppIdentifier, LogMessageLevel.Debug);
											this.RaiseUpdated(app);
										}
									}
								}
							}
							result = true;
						}
					}
					// DisconnectCore runs whenever verification succeeded, even if the lookup itself
					// failed.
					this.DisconnectCore();
				}
				else
				{
					result = false;
				}
			}
			else
			{
				result = (this.LoadApps() != null);
			}
			return result;
		}
	}
}
