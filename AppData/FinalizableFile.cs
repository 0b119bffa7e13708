using System.IO;

namespace App.Data
{
	/// <summary>
	/// The base of the device files: a file is finished by <see cref="Complete"/>, which closes it.
	/// </summary>
	public abstract class FinalizableFile
	{
		/// <summary>
		/// The whole file as a stream; null where the file keeps no copy of its own.
		/// </summary>
		public virtual Stream OpenSourceStream()
		{
			return null;
		}

		internal abstract void Close();

		public void Complete()
		{
			Close();
		}
	}
}
