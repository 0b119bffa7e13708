/*
 * A directory node whose default name is taken from the string table by a fixed numeric id.
 */
namespace App.Data
{
	public sealed class SecondaryStoreException : DirectoryNode
	{
		protected override string GetDefaultName()
		{
			return StringTable.GetString(27146);
		}

		public SecondaryStoreException()
		{
		}

		public SecondaryStoreException(string message) : base(message)
		{
		}
	}
}
