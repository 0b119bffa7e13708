/*
 * Lets TagLib read and write tags on an already open Stream, serving the same stream for both
 * reads and writes.
 */
using TagLib;
using System.IO;

namespace App.Data {
	public sealed class StreamFileAbstraction : TagLib.File.IFileAbstraction {
		private string name;
		private Stream readStream;
		public StreamFileAbstraction (string name, Stream readStream) {
			this.name = name;
			this.readStream = readStream;
		}
		public string Name {
			get {
				return name;
			}
		}
		public Stream ReadStream {
			get {
				return readStream;
			}
		}
		public Stream WriteStream {
			get {
				return readStream;
			}
		}
		/// <summary>
		/// Closing is left to the caller who owns the stream.
		/// </summary>
		public void CloseStream (Stream stream) {
			//No-op.
		}
	}
}
