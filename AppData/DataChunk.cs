/*
 * Reads and writes payload objects, choosing the concrete payload class from a
 * DataAtom.DataObjectType. ReadObject is the factory: it creates a TextPayload for the listed
 * text-like types or a PlaylistPositionChunk for the playlist position type, then lets that object
 * read itself. Serialize writes a payload into a memory buffer and returns the bytes.
 */
using App.Data;
using System.IO;

namespace App.Data
{
	abstract class DataChunk
	{
		/// <summary>
		/// Returns null for any type not listed below; in that case nothing is read, so the caller
		/// must skip the payload bytes itself.
		/// </summary>
		public static DataChunk ReadObject(DataAtom.DataObjectType type, BinaryReader reader)
		{
			DataChunk chunk;
			switch (type)
			{
			case DataAtom.DataObjectType.Title:
			case DataAtom.DataObjectType.Location:
			case DataAtom.DataObjectType.Album:
			case DataAtom.DataObjectType.Artist:
			case DataAtom.DataObjectType.Genre:
			case DataAtom.DataObjectType.Filetype:
			case DataAtom.DataObjectType.EQSetting:
			case DataAtom.DataObjectType.Comment:
			case DataAtom.DataObjectType.Category:
			case DataAtom.DataObjectType.Composer:
			case DataAtom.DataObjectType.Grouping:
			case DataAtom.DataObjectType.Description:
			case DataAtom.DataObjectType.TVShow:
			case DataAtom.DataObjectType.AlbumArtist:
			case DataAtom.DataObjectType.ArtistSort:
			case DataAtom.DataObjectType.TitleSort:
			case DataAtom.DataObjectType.AlbumSort:
			case DataAtom.DataObjectType.AlbumArtistSort:
			case DataAtom.DataObjectType.ComposerSort:
			case DataAtom.DataObjectType.TVShowSort:
			case DataAtom.DataObjectType.AlbumInAlbumList:
			case DataAtom.DataObjectType.ArtistInAlbumList:
			case DataAtom.DataObjectType.ArtistSortInAlbumList:
			case DataAtom.DataObjectType.TVShowInAlbumList:
				chunk = new TextPayload();
				break;
			case DataAtom.DataObjectType.PlaylistItemPosition:
				chunk = new PlaylistPositionChunk();
				break;
			default:
				chunk = null;
				break;
			}
			if (chunk != null)
			{
				chunk.Read(reader);
			}
			return chunk;
		}
		protected abstract void Read(BinaryReader reader);
		/// <summary>
		/// Writes the chunk into a fresh memory stream and returns the bytes, so callers can
		/// measure or embed the payload before writing it out.
		/// </summary>
		internal static byte[] Serialize(DataChunk chunk)
		{
			byte[] result;
			using (BinaryWriter binaryWriter = new BinaryWriter(new MemoryStream()))
			{
				chunk.Write(binaryWriter);
				result = ((MemoryStream)binaryWriter.BaseStream).ToArray();
			}
			return result;
		}
		protected abstract void Write(BinaryWriter writer);
	}
}
