/*
 * A directory node whose default name comes from the string table entry with a fixed id.
 */
namespace App.Data
{
	public sealed class PrimaryStoreException : DirectoryNode
	{
		protected override string GetDefaultName()
		{
			return StringTable.GetString(27113);
		}

		public PrimaryStoreException()
		{
		}

		public PrimaryStoreException(string message) : base(message)
		{
		}
	}
}
