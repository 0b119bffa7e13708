/*
 * Sends a set of local media files into a device bundle and reports progress through events.
 * PrepareFile classifies each local file by extension and name pattern, picks a parent folder node
 * on the device storage, creates a track entry and records it with its source file and settings in
 * TracksWithSources. SendBundle subscribes to storage events, opens a device session and hands a
 * file-open routine plus hashing callbacks to Storage.SendFileAndReceiveFileDescriptor.
 * TransferFile, given a device path, finds the recorded entry and either copies the source in
 * fixed chunks or feeds it through the native transcoder's chunk and seek callbacks, then drops
 * the entry. One shared cancelation object is checked at each stage; RemoveBundle sets it and
 * ResetCancelation replaces it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using AMDeviceLib.Media;
using App.Data;
using Common.Core.Synchronization;

namespace App {
    internal sealed class BundleTransferSession {
        /// <summary>
        /// Pairs the device track entry with its local source file and the settings PrepareFile
        /// filled in; TransferFile opens FileInfo as the source and reads MetaData.NeedTranscode to
        /// pick between chunked copy and transcoding.
        /// </summary>
        public sealed class TrackWithSource {
            private MediaEntry track;
            private FileInfo fileInfo;
            private MediaConversionSettings metaData;
            public MediaEntry Track {
                get {
                    return track;
                }
                set {
                    track = value;
                }
            }
            public FileInfo FileInfo {
                get {
                    return fileInfo;
                }
                set {
                    fileInfo = value;
                }
            }
            public MediaConversionSettings MetaData {
                get {
                    return metaData;
                }
                set {
                    metaData = value;
                }
            }
        }
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="bundleID">bundle id</param>
		internal BundleTransferSession(string bundleID) {
			this.BundleId = bundleID;
            this.CurrentFileCreateFileParams = new MediaConversionSettings() {
                Access = FileAccess.Write,
                Mode = FileMode.Create,
                Share =  FileShare.ReadWrite
            };
		}
        /// <summary>
        /// PrepareFile rejects any destination folder whose section type is not in this list.
        /// </summary>
        private readonly List<TracksSectionType> acceptedTracksSectionTypes = new List<TracksSectionType>() {
                TracksSectionType.Movie,
                TracksSectionType.Music,
                TracksSectionType.Audiobook, 
                TracksSectionType.Playlist,
                TracksSectionType.Podcast,
                TracksSectionType.Radio,
                TracksSectionType.TVShow,
                TracksSectionType.Audio,
                TracksSectionType.Memo,
                TracksSectionType.SpokenContentMedia,
                TracksSectionType.Ringtone
        };
        /// <summary>
        /// Starts empty, and while it is empty ComputeRequiredSpace subtracts nothing.
        /// </summary>
        private readonly List<TracksSectionType> notAcceptedTracksSectionTypes = new List<TracksSectionType>();
        /// <summary>
        /// Once cancelation is requested it stays set, because ResetCancelation swaps in a new
        /// object rather than clearing this one.
        /// </summary>
        private CancelationObject cancelationObject = new CancelationObject();

		internal string BundleId { get; set; }
		internal MediaConversionSettings CurrentFileCreateFileParams { get; set; }

		internal DeviceInfo Device {
			get;
			set;
		}

		internal DeviceStorage Storage {
			get;
			set;
		}

		internal List<TrackWithSource> TracksWithSources {
			get;
			set;
		}

        internal event EventHandler<UploadProgressEventArgs> WriteProgressed;
        internal event EventHandler<EventArgs> Started;
        internal event EventHandler<EventArgs> Finished;
        internal event Action<string, string, bool> FileTransferred;
        internal event Action<string, string> FileProcessing;
        internal event Action<bool> TransferCompleted;
        internal event Action<string, bool> SyncEnded;
        internal event EventHandler<EventArgs> BundleChanged;
        internal event Action<Stream> StreamReady;

		/// <summary>
		/// A null device is ignored and the earlier device, storage and track list are kept;
		/// otherwise the track list is replaced by an empty one. The other methods read Device,
		/// Storage and TracksWithSources without null checks, so this runs first.
		/// </summary>
		internal void AttachDevice(DeviceInfo amDevice) {
			if(amDevice == null) {
				return;
			}
			Device = amDevice;
			this.Storage = Device.GetStorage();
			TracksWithSources = new List<TrackWithSource>();
		}

		/// <summary>
		/// Starts from the storage's total size and subtracts the size of each listed section the
		/// storage holds; sections it lacks are skipped. Example: total 1000 and one present listed
		/// section of 300 gives 700.
		/// </summary>
		internal long ComputeRequiredSpace() {
			long currentUsedSpace = Storage.TotalSize;
			TracksSection tracksSection = null;
			foreach(var section in this.notAcceptedTracksSectionTypes) {
				// The ref variable is reused across iterations and is only read after a successful
				// lookup.
				if(!Storage.TryGetTracksSection(section, ref tracksSection)) {
					continue;
				}
				currentUsedSpace = currentUsedSpace - tracksSection.TotalSize;
			}
			return currentUsedSpace;
		}

		internal bool RemoveBundle() {
			// The transcoder is shut down and its callbacks cleared only when Sequence equals 1.
			if(NativeTranscoder.Instance.Sequence == 1) {
				NativeTranscoder.Instance.Shutdown();
				NativeTranscoder.Instance.ClearCallbacks();
			}
			// Cancelation is requested before removal so that running copy and write loops stop at
			// their next check.
			cancelationObject.RequestCancelation();
			return Storage.RemoveBundle(this.Device.ResolveEntry(BundleId));
		}

		/// <summary>
		/// Reset cancelation flag
		/// </summary>
		internal void ResetCancelation() {
			this.cancelationObject = new CancelationObject();
		}

		internal bool SendBundle(Common.Core.Func<bool, string, string, string> inputFileStreamOpenRoutine,
			int howTimesToRetryOnFail = 0) {
			// OnBundleChanged passes the device Udid as the handler's sender argument.
			OnBundleChanged(Device.Udid, EventArgs.Empty);
			AfcClient bundle = Device.ResolveEntry(BundleId);
			// A transport stream change is reported as a sync end with terminatedByWrongHash set
			// to true.
			Storage.TransportStreamChanged += OnStorageTransportStreamChanged;
			Storage.TransferCompleted += OnTransferCompleted;
			Device.BeginSession();
			bool success = Storage.SendFileAndReceiveFileDescriptor(bundle, inputFileStreamOpenRoutine,
				DeviceConnectionMonitor.Instance.ComputeHash, DeviceConnectionMonitor.Instance.ComputeChecksum,
				ReceiveInputStream, cancelationObject, howTimesToRetryOnFail);
			// On failure every non-null recorded entry is dropped, so a later TransferFile finds
			// nothing to send.
			if(!success) {
				this.TracksWithSources.RemoveAll(track => track != null);
			}
			Device.EndSession();
			Storage.TransferCompleted -= OnTransferCompleted;
			// SyncEnded fires with false after every call, whether or not the send succeeded.
			OnSyncEnded(Device.Udid, false);
			return success;
		}

		internal SyncStatusFlags PrepareFile(MediaConversionSettings parameter) {
			// A cancelled session returns flags with IsEnabled false, neither rejected nor
			// finished.
			if(this.cancelationObject.IsCancelationRequested) {
				return new SyncStatusFlags() {
					IsEnabled = false
				};
			}
			string resultPath;
			string resultFileName;
			bool isAudio, needsTranscode;
			string tvShowTitle;
			int? seasonNumber, serieNumber;
			if(!CreateResultTrackPath(parameter.OriginalName, out resultPath, out resultFileName, out isAudio,
					out needsTranscode, out tvShowTitle, out seasonNumber, out serieNumber)) {
				return new SyncStatusFlags() {
					IsRejected = true,
					IsEnabled = false
				};
			}
			string fileName = Path.GetFileName(parameter.OriginalName);
			parameter.ResultFileName = resultFileName;
			parameter.IsAudio = isAudio;
			parameter.NeedTranscode = needsTranscode;
			parameter.TvShowTitle = tvShowTitle;
			if(serieNumber.HasValue) {
				parameter.SerieNumber = serieNumber.Value;
			}
			if(seasonNumber.HasValue) {
				parameter.SeasonNumber = seasonNumber.Value;
			}
			// An empty section path after a successful classification is reported as finished
			// rather than rejected.
			if(string.IsNullOrEmpty(resultPath)) {
				return new SyncStatusFlags() {
					IsEnabled = false,
					IsFinished = true
				};
			}
			MediaEntry existingTrack = null;
			// Matching uses the original local name, not the renamed result name: exact FileName
			// first, otherwise any entry whose Name appears inside it. Example: "song.flac" will
			// not match a stored "song.m4a" by FileName, but can match by a Name of "song".
			if(!string.IsNullOrEmpty(fileName)) {
				MediaEntry trackByName = Storage.FindFile(item => item.FileName == fileName);
				MediaEntry trackByTitle = Storage.FindFile(item => fileName.Contains(item.Name));
				existingTrack = trackByName ?? trackByTitle;
			}
			TracksSection folder;
			// The folder is keyed by the section name from CreateResultTrackPath and must exist,
			// be unlocked and have an accepted section type.
			if(!Storage.Folders.TryGetValue(resultPath, out folder) || folder.IsLocked ||
				!acceptedTracksSectionTypes.Contains(folder.SectionType)) {
				return new SyncStatusFlags() {
					IsRejected = true,
					IsEnabled = false
				};
			}
			FolderNode showNode = null;
			// For TV shows any earlier match is discarded; the parent is the album "{title} season
			// {n}" if present, else an album named after the title is fetched or added. Example:
			// title "Show", season 2 looks up "Show season 2".
			if(folder.SectionType == TracksSectionType.TVShow) {
				existingTrack = null;
				parameter.IsTvShow = true;
				NamedItem season;
				if(folder.Albums.TryGetValue(string.Format("{0} season {1}", parameter.TvShowTitle, parameter.SeasonNumber), out season)) {
					showNode = season;
				} else {
					showNode = folder.GetOrAddAlbum(parameter.TvShowTitle);
				}
			}
			// Parent precedence: the matched track's parent, then the TV show node, then the
			// section folder.
			FolderNode parentNode = existingTrack != null ? existingTrack.Parent : (showNode ?? folder);
			return WriteToFileSystem(parameter.Mode, parentNode, parameter);
		}

		/// <summary>
		/// Only readable streams with nonzero length are passed on through StreamReady.
		/// </summary>
		private void ReceiveInputStream(Stream artworkStream) {
			if(artworkStream != null && artworkStream.CanRead && artworkStream.Length > 0) {
				OnStreamReady(artworkStream);
			}
		}

		/// <summary>
		/// Only Create, CreateNew, OpenOrCreate and Append are accepted; Open and Truncate, like a
		/// cancelled session, yield rejected flags. A null result from MediaEntry.Load yields
		/// access denied.
		/// </summary>
		private SyncStatusFlags WriteToFileSystem(FileMode mode, FolderNode parentNode, MediaConversionSettings parameter) {
			if(mode == FileMode.Create || mode == FileMode.CreateNew || mode == FileMode.OpenOrCreate ||
				mode == FileMode.Append) {
				if(!this.cancelationObject.IsCancelationRequested) {
					MediaEntry trackSourceView = MediaEntry.Load(parameter.ResultFileName, parentNode);
					if(trackSourceView != null) {
						AfcClient bundle = this.Device.ResolveEntry(BundleId);
						// When the bundle does not resolve, no entry is recorded but default flags
						// are still returned.
						if(bundle != null) {
							this.TracksWithSources.Add(new TrackWithSource() {
								Track = trackSourceView,
								FileInfo = new FileInfo(parameter.OriginalName),
                                MetaData = parameter
							});
							// Audio tracks get a read stream on the original local file; TV show
							// tracks instead get show name, season and episode set.
							if(parameter.IsAudio) {
								trackSourceView.Stream = new FileStream(parameter.OriginalName,
									FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                            } else if(parameter.IsTvShow) {
                                trackSourceView.TvShowName = parameter.TvShowTitle;
                                trackSourceView.TvShowSeason = parameter.SeasonNumber;
                                trackSourceView.TvShowSeries = parameter.SerieNumber;
                            }
							trackSourceView.CreateTrackContext();
							ResetTracksList(trackSourceView);
						}
						return new SyncStatusFlags();
					}
					return new SyncStatusFlags() {
						IsAccessDenied = true,
						IsEnabled = false
					};
				}
			}
			return new SyncStatusFlags() {
				IsRejected = true,
				IsEnabled = false
			};
		}

		/// <summary>
		/// Needs no pending cancelation and a nonempty track list. First throws when no entry's
		/// FilePath equals sourcePath; the empty catch swallows that and any other failure, so the
		/// result is false. The finally removes the found entry whatever happens, so a recorded
		/// track is sent at most once.
		/// </summary>
		internal bool TransferFile(string sourcePath, string displayName, string remotePath) {
			bool succeeded = false;
			if(!this.cancelationObject.IsCancelationRequested && TracksWithSources != null && TracksWithSources.Count > 0) {
				TrackWithSource track = null;
				try {
					try {
						AfcClient bundle = Device.ResolveEntry(BundleId);
						track = TracksWithSources.First(item => item.Track.FilePath.Equals(sourcePath));
						if(track.MetaData.NeedTranscode) {
							OnFileProcessing(Device.Udid, track.FileInfo.Name);
							// The source length is the progress denominator; transcoded output
							// size differs, so FlushStream sends a final progress of 1.
							long totalLength = 0;
							using(var fileStream = new FileStream(track.FileInfo.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
								totalLength = fileStream.Length;
							}
							AfcFile deviceFile = bundle.OpenFile(sourcePath,
								FileAccess.ReadWrite, FileShare.ReadWrite, FileMode.Open);
							// Callbacks are cleared before subscribing so handlers from an earlier
							// file do not write into this one.
							NativeTranscoder.Instance.ClearCallbacks();
							NativeTranscoder.Instance.ChunkReady += chunk => {
								Storage.DoesSendFileAndReceiveFileDescriptorCallbacksCalled = true;
								WriteBytes(deviceFile, chunk, remotePath, displayName, totalLength);
							};
							NativeTranscoder.Instance.SeekCallback += (offset, origin) => {
								Storage.DoesSendFileAndReceiveFileDescriptorCallbacksCalled = true;
								SeekStream(deviceFile, offset, origin, totalLength, remotePath, displayName);
							};
							// succeeded is set only by Finished; if it never fires the result
							// stays false.
							NativeTranscoder.Instance.Finished += () => {
								succeeded = FlushStream(deviceFile, remotePath, displayName);
							};
							// Join makes this call wait for TranscodeFile to return before
							// succeeded is read.
							Thread thread = new Thread(delegate() {
								NativeTranscoder.Instance.TranscodeFile(track.FileInfo.FullName, !track.MetaData.IsAudio, null);
							});
							thread.IsBackground = true;
							thread.Start();
							thread.Join();
							// FileTransferred is raised with true whether or not the transfer
							// succeeded.
							OnFileTransferred(Device.Udid, sourcePath, true);
							if(succeeded) {
								track.Track.CreateTrackContext();
								if(deviceFile != null) {
									track.Track.Duration = deviceFile.GetSize();
								}
							}
							var finalizableFile = deviceFile as FinalizableFile;
							if(finalizableFile != null) {
								finalizableFile.Complete();
							}
						} else {
							OnFileProcessing(Device.Udid, track.FileInfo.Name);
							var deviceFile = bundle.OpenFile(sourcePath, FileAccess.ReadWrite, FileShare.ReadWrite, FileMode.Open);
							using(var fileStream = new FileStream(track.FileInfo.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
								fileStream.Seek(0, SeekOrigin.Begin);
								// Chunk size is 2 MiB, 2,097,152 bytes; remotePath and displayName
								// go in as CopyInChunks' source and deviceDestinationPath.
								succeeded = CopyInChunks(deviceFile, fileStream, remotePath, displayName, 1024 * 1024 * 2);
								OnFileTransferred(Device.Udid, sourcePath, true);
								if(succeeded) {
									track.Track.CreateTrackContext();
									if(deviceFile != null) {
										track.Track.Duration = deviceFile.GetSize();
									}
								}
								fileStream.Close();
								var finalizableFile = deviceFile as FinalizableFile;
								if(finalizableFile != null) {
									finalizableFile.Complete();
								}
							}
						}
					} catch(Exception) {
					}
				} finally {
					if(track != null) {
						TracksWithSources.Remove(track);
					}
				}
			}
			return succeeded;
		}

        /// <summary>
        /// Waits 100 ms, clears the storage's callbacks-called flag, which CopyInChunks and the
        /// transcoder callbacks set again, then calls ProgressTrackFilled on the new entry.
        /// </summary>
        private void ResetTracksList(MediaEntry trackSourceView) {
            Thread.Sleep(100);
            Storage.DoesSendFileAndReceiveFileDescriptorCallbacksCalled = false;
            trackSourceView.ProgressTrackFilled();
        }

        /// <summary>
        /// Writes floor(length / chunkSize) full chunks, then the remainder, then sets the device
        /// size to the source length. Example: 5 MiB with 2 MiB chunks writes two chunks (4 MiB),
        /// then 1 MiB, then size 5 MiB. A zero-length source writes nothing and returns false.
        /// </summary>
        private bool CopyInChunks(AfcFile deviceFile, Stream fs, string source, string deviceDestinationPath, uint chunkSize = 1024 * 1024 * 2) {
			var bundle = Device.ResolveEntry(BundleId);
			if(bundle == null) {
				return false;
			}
			if(deviceFile != null) {
				if(!deviceFile.IsClosed) {
					this.Storage.DoesSendFileAndReceiveFileDescriptorCallbacksCalled = true;
					byte[] buffer = new byte[chunkSize];
					uint chunksCount = (uint)(fs.Length / chunkSize);
					long writePosition = 0;
					for(uint i = 0; i < chunksCount; i++) {
						if(this.cancelationObject.IsCancelationRequested) {
							break;
						}
						fs.Read(buffer, 0, (int)chunkSize);
						deviceFile.WriteBlock(buffer, writePosition, chunkSize);
						writePosition += chunkSize;
						// Progress is the device file position divided by the source length.
						double progress = ((double)deviceFile.GetPosition() / fs.Length);
						Device.SendFileProgress(progress, deviceDestinationPath, source);
						OnWriteProgressed(Device.Udid, new UploadProgressEventArgs() {
							WritedBytesPortion = chunkSize
						});
					}
					// On cancelation the remainder and SetSize are skipped, leaving a partial file
					// that still counts as success if any bytes were written.
					if(!this.cancelationObject.IsCancelationRequested) {
						fs.Read(buffer, 0, (int)(fs.Length - writePosition));
						deviceFile.WriteBlock(buffer, writePosition, (uint)(fs.Length - writePosition));
						double progress = ((double)deviceFile.GetPosition() / fs.Length);
						Device.SendFileProgress(progress, deviceDestinationPath, source);
						OnWriteProgressed(Device.Udid, new UploadProgressEventArgs() {
							WritedBytesPortion = (ulong)(fs.Length - writePosition)
						});
						deviceFile.SetSize((ulong)fs.Length);
					}
					// The passed-in source stream is closed here as well as by the caller's using
					// block.
					fs.Flush();
					fs.Close();
				}
				return (deviceFile.GetSize() > 0);
			}
			return false;
		}

		/// <summary>
		/// Delegates straight to the device file's Seek with the transcoder's offset and origin.
		/// </summary>
		public bool SeekStream(AfcFile fileStream, long offset, SeekOrigin origin, long length, string source, string deviceDestinationPath) {
			return fileStream.Seek(offset, origin);
		}

		/// <summary>
		/// Sets the device size to its current size and always reports progress 1, returning only
		/// the SetSize result.
		/// </summary>
		public bool FlushStream(AfcFile fileStream, string source, string deviceDestinationPath) {
            bool flushed = fileStream.SetSize((ulong)fileStream.GetSize());
            Device.SendFileProgress(1d, deviceDestinationPath, source);
            return flushed;
		}

		/// <summary>
		/// Each chunk is written at the device file's current position, so writes follow the
		/// transcoder's seeks. Returns false without writing when the bundle does not resolve, the
		/// file is null or closed, or cancelation is pending.
		/// </summary>
		public bool WriteBytes(AfcFile fileStream, byte[] chunk, string source, string deviceDestinationPath, long length) {
		    var bundle = Device.ResolveEntry(BundleId);
			bool writed = false;
			if(bundle != null) {
				if(fileStream != null) {
					if(!fileStream.IsClosed) {
						if(!this.cancelationObject.IsCancelationRequested) {
							writed = fileStream.WriteBlock(chunk, fileStream.GetPosition(), (uint)chunk.Length);
							
							double progress = ((double)fileStream.GetPosition() / length);
							Device.SendFileProgress(progress, deviceDestinationPath, source);
							OnWriteProgressed(Device.Udid, new UploadProgressEventArgs() {
								WritedBytesPortion = (uint)chunk.Length
							});
						}
					}
				}
			}
			return writed;
		}

        /// <summary>
		/// Try transform meta paths of tracks in result track paths
		/// </summary>
		/// <param name="metaDataPath">input path as metaData</param>
		/// <param name="resultPath">output default device folder path of the track section</param>
		/// <param name="fileName">output file name of metaDataPath</param>
		/// <param name="isAudio">output param stored info about if input file name contains extension of audio file types</param>
		/// <param name="needsTranscode"></param>
		/// <param name="tvShowTitle"></param>
		/// <param name="seasonNumber"></param>
		/// <param name="serieNumber"></param>
		private bool CreateResultTrackPath(string metaDataPath, out string resultPath, out string fileName, out bool isAudio,
                                                       out bool needsTranscode, out string tvShowTitle,
                                                       out int? seasonNumber, out int? serieNumber) { 
            // Returns true only when a section type other than Unknown is found; on false
            // resultPath stays empty.
            bool successed = false;
			needsTranscode = false;
			resultPath = string.Empty;
			fileName = string.Empty;
			seasonNumber = null;
			serieNumber = null;
			tvShowTitle = string.Empty;
			isAudio = false;
			if(!string.IsNullOrEmpty(metaDataPath)) {
				fileName = Path.GetFileName(metaDataPath);
				if(!string.IsNullOrEmpty(fileName)) {
					string ext = Path.GetExtension(fileName);
					// The classifier gives the section type and the needsTranscode and isAudio
					// flags from the extension alone.
					var trackSectionType = MediaClassifier.GetSectionType(ext, out needsTranscode, out isAudio);
					var newFileNameWithoutExt = Path.GetFileNameWithoutExtension(fileName);
					// Audio needing transcoding is renamed to .m4a, e.g. "song.flac" becomes
					// "song.m4a".
					if(isAudio && needsTranscode) {
						fileName = newFileNameWithoutExt + ".m4a";
					} else if(!isAudio) {
						// Unanchored match of a non-space name, a separator, S and digits, an
						// optional dot, then E and digits. Example: "My Show.S01E02" gives
						// tvShowName "Show" (the space ends \S), season 1, episode 2 and file
						// "Show.m4v". A digit run too large for int makes int.Parse throw
						// OverflowException, which is not caught here.
						Regex nameWithTvShowExps = new Regex(@"(?<tvShowName>\S{1,})[\._,-][sS]{1}(?<seasonNumber>\d{1,})\.{0,1}[eE]{1}(?<serieNumber>\d{1,})[\._,-]{0,}\S{0,}");
						if(newFileNameWithoutExt != null) {
							var m = nameWithTvShowExps.Match(newFileNameWithoutExt);
							if(m.Success) {
								// A match forces the TV show section even when the classifier
								// returned Unknown.
								trackSectionType = TracksSectionType.TVShow;
								tvShowTitle = m.Groups["tvShowName"].Value;
								seasonNumber = int.Parse(m.Groups["seasonNumber"].Value);
								serieNumber = int.Parse(m.Groups["serieNumber"].Value);
								fileName = tvShowTitle + ".m4v";
							} else if(needsTranscode) {
								fileName = newFileNameWithoutExt + ".m4v";
							}
						}
					}
					if(trackSectionType != TracksSectionType.Unknown) {
						resultPath = TracksSection.GetSectionTypeName(trackSectionType, false);
						successed = true;
					}
				}
			}
			return successed;
		}

		/// <summary>
		/// Each raiser copies the event to a local before the null check so a subscriber removed
		/// between check and call cannot cause a null invoke.
		/// </summary>
		private void OnStreamReady(Stream stream) {
			var handler = StreamReady;
			if(handler != null) {
				handler(stream);
			}
		}

		private void OnBundleChanged(string deviceId, EventArgs e) {
			var handler = BundleChanged;
			if(handler != null) {
				handler(deviceId, e);
			}
		}

		/// <summary>
		/// terminatedByWrongHash is true when raised from a transport stream change and false at
		/// the end of SendBundle.
		/// </summary>
		private void OnSyncEnded(string deviceId, bool terminatedByWrongHash) {
			var handler = SyncEnded;
			if(handler != null) {
				handler(deviceId, terminatedByWrongHash);
			}
		}

		private void OnFileProcessing(string deviceId, string fileName) {
			var handler = FileProcessing;
			if(handler != null) {
				handler(deviceId, fileName);
			}
		}

		private void OnFileTransferred(string deviceId, string fileName, bool countUploaded = true) {
			var handler = FileTransferred;
			if(handler != null) {
				handler(deviceId, fileName, countUploaded);
			}
		}

		private void OnWriteProgressed(string deviceId, UploadProgressEventArgs e) {
			var handler = WriteProgressed;
			if(handler != null) {
				handler(deviceId, e);
			}
		}

		private void OnTransferCompleted(bool succeeded) {
			var handler = TransferCompleted;
			if(handler != null) {
				handler(succeeded);
			}
		}

		private void OnStorageTransportStreamChanged(object sender, EventArgs e) {
			OnSyncEnded(Device.Udid, true);
		}
	}
}
