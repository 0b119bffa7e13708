/*
 * Directory node that can be created with or without a local path and takes its default name from
 * the string table.
 */
using System.Text;

namespace App.Data
{
    public sealed class NamedItem : DirectoryNode
    {
        public NamedItem()
            : base()
        {
        }

        public NamedItem( string localPath )
            : base( localPath )
        {
        }

        protected override string GetDefaultName()
        {
            return StringTable.GetString( 27075 );
        }
    }
}
